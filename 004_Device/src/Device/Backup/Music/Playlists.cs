/*
 * Keeps the backup device's playlists in memory and persists them as one property-list file.
 * Playlists loads every PlaylistRecord from that file, wraps each one in a Playlist, wraps its
 * item records in PlaylistItem objects held by a PlaylistItems list, and marks them all unchanged.
 * On save it turns the playlists back into records, and each Playlist's Record getter embeds its
 * current item records. Adding, removing or clearing items flags the owning playlist as modified.
 * Playlist ids come from a per-collection counter, and item ids come from one static counter
 * shared by every playlist.
 */
using System;

using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.Utility;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup{
	internal class Playlist : DeviceObject<PlaylistRecord>, IPlaylist{
		Playlists owner;
		PlaylistItems items;
		/// <summary>
		/// Fixed attribute set that Attributes reports for every playlist; nothing in this class
		/// changes it.
		/// </summary>
		MediaAttributes attrs = 
            MediaAttributes.Editable | 
            MediaAttributes.Readonly | 
            MediaAttributes.Accessible |
            MediaAttributes.StatAccessible;

		internal Playlist(Playlists owner, PlaylistRecord record){
			this.owner = owner;
			this.items = new PlaylistItems(this);
			Record = record;
		}
		/// <summary>
		/// Used for playlists created at run time; Playlists.Add sets the Id right after
		/// construction.
		/// </summary>
		internal Playlist(Playlists owner, string name){
			this.owner = owner;
			this.items = new PlaylistItems(this);
			this.Record.Title = name;
		}
		#region Initialize
    
		public override void Assign(object src) {
            base.Assign(src);
			// Only IPlaylist sources get their playlist fields copied; any other source gets just
			// what base.Assign copies.
			IPlaylist p = src as IPlaylist;
			if(p != null){
				Record.Title = p.Title;
                // ParentId is exposed as object, so it is copied only when the source boxes a
                // long; otherwise the record keeps its current parent.
                if(p.ParentId is long)
				    Record.ParentId = (long)(p.ParentId);
				Record.PlayOrder = p.PlayOrder;
				Record.Category = p.Category;
				Record.Type = p.Type;
				Record.Kind = p.Kind;
				Record.SmartCriteria = p.SmartCriteria;
				Record.SmartInfo = p.SmartInfo;
				// DateTime.MinValue marks an unset time on the source; such times are skipped
				// instead of converted, which leaves the record's value unchanged.
				if(p.AddedTime != DateTime.MinValue)
					Record.AddedTime = DateTimeUtility.LocalToUtc(p.AddedTime);
				if(p.ModifiedTime != DateTime.MinValue)
					Record.ModifiedTime = DateTimeUtility.LocalToUtc(p.ModifiedTime);
			}
		}
    #endregion

	#region Params

		public override PlaylistRecord Record {
			get {
				PlaylistRecord record = base.Record;
				// The item records are rebuilt on every read, so the record handed on for
				// serialization carries the current item list; each read of Record therefore costs
				// a pass over all items.
				record.Items = items.GetRecords<PlaylistItemRecord>();
				return record;
			}
		}
		/// <summary>
		/// Accepts the playlist's own state and then each item's, so after a save the playlist is
		/// unchanged at both levels.
		/// </summary>
		public override void AcceptChanges() {
			base.AcceptChanges ();
			items.AcceptChanges();
		}

		public IAsyncTask GetThumbnail(IFileConsumer storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState) {
			return null;
		}
		#endregion

		#region IPlaylists Members

		public int Id{
			get{
				return (int)Record.Id;
			}
			set{
				Record.Id = value;
			}
		}
        object IObjectIdKeyDataItem.Id {
            get {
                return Record.Id;
            }
        }
        public string Title {
            get {
                return Record.Title;
            }
            set {
                Record.Title = value;
            }
        }

		public MediaFolderKind Kind{
			get{
				return Record.Kind;
			}
		}

		public PlaylistType Type{
			get{
				return Record.Type;
			}
		}

		public MediaAttributes Attributes{
			get{
				return attrs;
			}
		}

		public MediaFolderCategory Category{
			get { return this.Record.Category; }
		}
		IPlaylistItems IPlaylist.Items{
			get{
				return items;
			}
		}
		public PlaylistItems Items{
			get{
				return items;
			}
		}
        private long ParentId {
            get { return Record.ParentId; }
        }
        object IPlaylist.ParentId {
			get { return Record.ParentId; }
		}
        /// <summary>
        /// Bit test on Kind: true when the Smart flag is set, whatever other flags are combined
        /// with it.
        /// </summary>
        public bool IsSmart{
			get{
				return (Kind & MediaFolderKind.Smart) == MediaFolderKind.Smart;
			}
		}
		public byte[] SmartCriteria{
			get{
				return Record.SmartCriteria;
			}
		}
		public byte[] SmartInfo{
			get{
				return Record.SmartInfo;
			}
		}
		public DateTime AddedTime{
			get{
				return Record.AddedTime;
			}
		}
		public DateTime ModifiedTime{
			get{
				return Record.ModifiedTime;
			}
		}
		public int PlayOrder{
			get{
				return Record.PlayOrder;
			}
		}
		#endregion
	}
	internal class PlaylistItem : DeviceObject<PlaylistItemRecord>, IPlaylistItem{
		private Playlist owner;
		private IPlayableMedia music;

        /// <summary>
        /// Static, so one counter serves all PlaylistItem instances in the process: loading raises
        /// it to the largest item id seen, and each new item takes the next value, e.g. loaded ids
        /// 3 and 7 give the next added item the id 8.
        /// </summary>
        static int maxId = 0;//当播放列表为空时，从零开始计数
		
		public PlaylistItem(Playlist owner, PlaylistItemRecord record){
			this.owner = owner;
			this.Record = record;
			if(record.Id > maxId)
				maxId = (int)record.Id;
		}
		public PlaylistItem(Playlist owner, long mediaid){
			this.owner = owner;
			Record.MediaId = mediaid;
			Record.Id = ++maxId;
		}

		#region 播放列表项需要的属性        
		public object MediaId{
			get{
				return Record.MediaId;
			}
		}

		public int Order{
			get{
				return Record.Order;
			}
			set{
				Record.Order = value;
			}
		}
        object IObjectIdKeyDataItem.Id {
            get {
                return Record.Id;
            }
        }
        #endregion

		#region IPlaylistItem Members
		public int Id{
			get{
				return (int)Record.Id;
			}
			set{
				Record.Id = value;
			}
		}

		/// <summary>
		/// 播放列表转换过程中，检测某项是否已转移到播放列表中。
		/// </summary>
		public bool Checked{
			get;
            set;
		}
		/// <summary>
		/// 播放列表转换过程中，缓存项。
		/// </summary>
		public IPlayableMedia Media{
			get{
				return this.music;
			}
			set{
				this.music = value;
			}
		}

		#endregion
	}

	internal class PlaylistItems : DataItemList<PlaylistItem, IPlaylistItem>, IPlaylistItems{
		private Playlist owner;
		public PlaylistItems(Playlist owner){
			this.owner = owner;
		}
		protected override void OnItemChanged(DataItemChangeEventArgs e) {
			base.OnItemChanged (e);
			switch (e.Action) {
				case DataItemAction.Add:
				case DataItemAction.Remove:
				case DataItemAction.Clear:
					// Only an unmodified playlist is switched to modified; a playlist in any other
					// state is left as it is.
					if(owner.ItemState == DataItemState.UnModified){
						owner.SetModified();
					}
					break;
			}
		}
		#region IPlaylistItems Members
		/// <summary>
		/// mediaId is unboxed with (long), so it must be a boxed long; a boxed int raises
		/// InvalidCastException.
		/// </summary>
		IPlaylistItem IPlaylistItems.Add(object mediaId){
			PlaylistItem item = new PlaylistItem(owner, (long)mediaId);
			this.Add (item);
			return item;
		}

		public IPlaylistItem FindById(object id){
			foreach (PlaylistItem e in this) {
				// Ids are compared with object.Equals on the boxed Record.Id, so the id must be
				// boxed as the same numeric type to match.
				if(((IObjectIdKeyDataItem)e).Id.Equals(id))
					return e;
			}
			return null;
		}
		public bool RemoveById(object id){
			// Scans from the end and removes only the first match it meets, that is, the last item
			// with that id.
			for (int i = this.Count - 1; i >= 0; i--) {
				if(((IObjectIdKeyDataItem)this[i]).Id.Equals(id)) {
					this.RemoveAt(i);
					return true;
				}
			}
			return false;
		}

		#endregion
	}
	internal class Playlists : ReadWriteSyncItemList<Playlist, IPlaylist>, IPlaylists{
		private BackupDevice device;
		private const string PlayListName = "Playlist.list";
        /// <summary>
        /// Highest playlist id seen by OnLoad or handed out by Add; new playlists take the next
        /// value.
        /// </summary>
        private int maxId;

        internal Playlists(BackupDevice device) {
            this.device = device;
        }

        /// <summary>
        /// A missing file (null content) leaves the collection empty and still reports a successful
        /// load.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, object userState) {
            base.ListClear();
            PlaylistContent content = device.FileManager.LoadPList<PlaylistContent>(PlayListName);
            if (content != null) {
                foreach (PlaylistRecord playlistRecord in content.Playlists) {
                    Playlist playlist = new Playlist(this, playlistRecord);
                    if (playlistRecord.Id > maxId)
                        maxId = (int)playlistRecord.Id;
                    base.ListAdd(playlist);
                    // Entries go in through ListAdd and then AcceptChanges, so loaded playlists
                    // and items start as unchanged. The playlist is accepted before its items are
                    // added, and each item is then accepted on its own.
                    playlist.AcceptChanges();
                    foreach (PlaylistItemRecord playlistItemRecord in playlistRecord.Items) {
                        PlaylistItem playlistItem = new PlaylistItem(playlist, playlistItemRecord);
                        playlist.Items.ListAdd(playlistItem);
                        playlistItem.AcceptChanges();
                    }
                }
            }
            return true;
        }
        protected override bool OnSave(AsyncTask task, object userState) {
            PlaylistContent content = new PlaylistContent();
            content.Playlists = this.GetRecords<PlaylistRecord>();

			bool saved = device.FileManager.SavePList(PlayListName, content);
			// Change states are accepted only after the file write succeeds; on failure they stay
			// as they were and false is returned.
			if(saved) {
				this.AcceptChanges();
			}
			return saved;
        }

		#region IPlaylists Members

        IPlaylist IPlaylists.Find(object id) {
            // Convert.ToInt32 accepts any convertible id, e.g. a long 5 finds playlist 5; a null
            // id becomes 0.
            return Find(Convert.ToInt32(id));
        }
        public Playlist Find(int id){
			foreach(Playlist list in this){
				if(list.Id == id)
					return list;
			}
			return null;
		}
		public IPlaylist Add(string name){
			Playlist playlist = new Playlist(this, name);
			// The id comes from ++maxId, e.g. after loading ids 2 and 5 the new playlist gets 6.
			playlist.Id = ++this.maxId;
			base.Add(playlist);
			return playlist;
		}

		#endregion
	}
}
