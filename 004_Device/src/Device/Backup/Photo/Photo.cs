/*
 * Represents one photo in a backup photo folder, keeping its id, orientation, location and
 * resolution in a PhotoRecord and reaching files through the folder's device.
 */
using System;
using System.Drawing;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.Utility;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup{
	internal class Photo : Media<PhotoRecord>, IPhoto{
		PhotoFolder folder;
		public Photo(PhotoFolder folder, PhotoRecord record) {
			this.folder = folder;
			this.Record = record;
		}
		/// <summary>
		/// Used when a photo is added at run time: base(fullName) sets up the file, then the given
		/// id, media type and times are written.
		/// </summary>
		public Photo(PhotoFolder folder, long id, string fullName, MediaType mediaType, DateTime createTime, DateTime modifiedTime) :base(fullName){
			this.folder = folder;
			this.Record.Id = id;
			this.MediaType = mediaType;
			this.AddedTime = createTime;
			this.ModifiedTime = modifiedTime;
		}							 

		public override FileManager FileManager {
			// Resolved through folder.Owner on each read, so the photo must belong to a folder
			// whose manager has a device.
			get { return folder.Owner.Device.FileManager; }
		}

		public override void Assign(object source){
			// Adds the photo-specific fields on top of base.Assign; a source that is not an IPhoto
			// gets only what the base copies.
			base.Assign (source);
			IPhoto p = source as IPhoto;
			if(p != null) {
				this.Record.Orientation = p.Orientation;
				this.Record.Latitude = p.Latitude;
				this.Record.Longitude = p.Longitude;
				this.Record.Resolution = p.Resolution;
			}
		}

    #region properties
		public PhotoOrientation Orientation{
			get{
				return this.Record.Orientation;
			}
		}
		#endregion
		#region IPhoto Members

		public object Id{
			get{
				return this.Record.Id;
			}
		}
		public double Latitude{
			get{
				return this.Record.Latitude;
			}
			set{
				this.Record.Latitude = value;
			}
		}

		public double Longitude{
			get{
				return this.Record.Longitude;
			}
			set{
				this.Record.Longitude = value;
			}
		}

		public Size Resolution{
			get{
				return this.Record.Resolution;
			}
			set{
				this.Record.Resolution = value;
			}
		}
		#endregion
	}
}
