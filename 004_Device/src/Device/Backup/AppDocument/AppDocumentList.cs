/*
 * Top-level list of app document items, saved together with their files in one plist,
 * AppDocuments.list. OnSave attaches each item's file records to its AppDocumentRecord before
 * writing. OnLoad rebuilds the items and then each item's files from the nested records. Loaded
 * items and files are accepted immediately, so only later edits count as changes.
 */
using ZALRELIN.Device.Backup.Serialization;
using ZALRELIN.Device.Base;
using ZALRELIN.Device;
using ZALRELIN.Device.Misc;

namespace ZALRELIN.Device.Backup
{
    internal class AppDocumentList : ReadWriteSyncItemList<AppDocumentItem, IAppDocumentItem>, IAppDocumentList
    {
        private const string AppDocsListName = "AppDocuments.list";

        private AppDocumentManager owner;

        public AppDocumentList(AppDocumentManager owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Each item's Record.Documents is refreshed from its file list before the plist is
        /// written. Changes are accepted and the list marked fully read only when the write
        /// succeeds.
        /// </summary>
        protected override bool OnSave(ZALRELIN.Device.AsyncTask task, object userState)
        {
            AppDocumentContent content = new AppDocumentContent();
            content.Apps = GetRecords<AppDocumentRecord>();
            foreach (AppDocumentItem doc in this)
            {
                AppDocumentRecord record = doc.Record;
                record.Documents = doc.Documents.GetRecords<AppDocumentFileRecord>();
            }

            bool ret = owner.Device.FileManager.SavePList(AppDocsListName, content);
            if (ret)
            {
                AcceptChanges();
                this.syncState = SyncState.FullRead;
            }
            return ret;
        }

        protected override bool OnLoad(ZALRELIN.Device.AsyncTask task, object userState)
        {
            this.ListClear();
            AppDocumentContent content = owner.Device.FileManager.LoadPList<AppDocumentContent>(AppDocsListName);
            if (content != null && content.Apps != null)
            {
                foreach (AppDocumentRecord record in content.Apps)
                {
                    AppDocumentItem item = new AppDocumentItem(owner, record);
                    ListAdd(item);
                    item.AcceptChanges();

                    if (record.Documents != null)
                    {
                        foreach (AppDocumentFileRecord fileRecord in record.Documents)
                        {
                            // Files are added with ListAdd and then accepted, so loading does not
                            // mark them as new.
                            AppDocumentFile file = new AppDocumentFile(item, fileRecord);
                            item.Documents.ListAdd(file);
                            file.AcceptChanges();
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// When sandboxName is empty, the constructor gives the new item a generated folder name.
        /// </summary>
        public IAppDocumentItem Add(string appId, string appName, string sandboxName)
        {
            AppDocumentItem item = new AppDocumentItem(owner, appId, appName, sandboxName);
            this.Add(item);
            return item;
        }

        /// <summary>
        /// Returns the first item whose AppId matches exactly, or null.
        /// </summary>
        public IAppDocumentItem Find(string appId)
        {
            foreach (IAppDocumentItem item in this)
            {
                if (item.AppId == appId)
                    return item;
            }
            return null;
        }
    }
}
