using System;

namespace ZALRELIN.Device
{
    public interface IAppDocumentManager
    {
        IAppDocumentList Apps { get; }
    }

    public interface IAppDocumentList : IMobileList<IAppDocumentItem>
    {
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
    }

    public interface IAppDocumentFile : IFileMedia
    {
        IAppDocumentItem Owner { get; }
    }
}
