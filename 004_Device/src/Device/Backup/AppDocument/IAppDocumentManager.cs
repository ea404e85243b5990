/*
 * Declares per-app document lists. Apps are added or found by app id, each app holds a list of
 * document files, and each file points back to the app that owns it.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IAppDocumentManager
    {
        IAppDocumentList Apps { get; }
    }

    public interface IAppDocumentList : IMobileList<IAppDocumentItem>
    {
        IAppDocumentItem Add(string appId, string appName, string sandboxName);
        IAppDocumentItem Find(string appId);
    }

    public interface IAppDocumentItem
    {
        IAppDocumentFileList Documents { get; }
        string AppId { get; }
        string AppName { get; }
        string SandBoxName { get; }
    }

    public interface IAppDocumentFileList : IMobileList<IAppDocumentFile>
    {
        IAppDocumentFile AddFile(string fileName);
    }

    public interface IAppDocumentFile : IFileMedia
    {
        IAppDocumentItem Owner { get; }
    }
}
