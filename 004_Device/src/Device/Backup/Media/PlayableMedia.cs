/*
 * Media item whose playback metadata (duration, artist, album, genre, year) is kept in its record,
 * together with an object-typed Id that the record stores as a 64-bit integer.
 */
using System;

namespace ZALRELIN.Device.Backup {
    internal abstract class PlayableMedia<T> : Media<T> where T: Serialization.PlayableMediaRecord, new() {

        public PlayableMedia() {
        }

        public PlayableMedia(T record)
            : base(record) {
        }

        public PlayableMedia(String fullName, MediaCategoryType category)
            : base(fullName) {
            this.Record.Category = category;
        }

        /// <summary>
        /// Runs the base copy first, then copies the playback fields only when the source is also
        /// IPlayableMedia; Id is not copied.
        /// </summary>
        public override void Assign(object source) {
            base.Assign(source);

            IPlayableMedia playable = source as IPlayableMedia;
            if (playable != null) {
                Record.Duration = playable.Duration;
                Record.Artist = playable.Artist;
                Record.Album = playable.Album;
                Record.Genre = playable.Genre;
                Record.Year = playable.Year;
            }
        }

        public Object Id {
            get {
                return this.Record.Id;
            }
            // The value must be a boxed Int64: a boxed Int32 or any other type throws
            // InvalidCastException on the unboxing cast, and null throws NullReferenceException.
            set {
                this.Record.Id = (System.Int64)value;
            }
        }

        public double Duration {
            get {
                return this.Record.Duration;
            }
            set { this.Record.Duration = value; }
        }

        public String Artist {
            get { return this.Record.Artist; }
            set { this.Record.Artist = value; }
        }

        public String Album {
            get { return this.Record.Album; }
            set { this.Record.Album = value; }
        }

        public String Genre {
            get { return this.Record.Genre; }
            set { this.Record.Genre = value; }
        }

        public Int32 Year {
            get { return Record.Year; }
            set { Record.Year = value; }
        }
    }
}
