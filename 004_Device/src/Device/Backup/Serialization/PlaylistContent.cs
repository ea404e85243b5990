/*
 * Root of a playlist backup, where Playlists holds each PlaylistRecord with its items.
 */
using System.Reflection;

namespace ZALRELIN.Device.Backup.Serialization
{
    class PlaylistContent
    {
        [Obfuscation]
        public PlaylistRecord[] Playlists;
    }
}
