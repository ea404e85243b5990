/*
 * Declares an entry that exposes only a name, and a file service interface with no members.
 */
using System;

namespace ZALRELIN.Device.Misc
{
    public interface IFileSystemInfo
    {
        string Name { get; }
    }

    public interface IFileService
    {
    }
}
