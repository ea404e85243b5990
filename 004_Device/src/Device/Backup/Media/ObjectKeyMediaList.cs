/*
 * Lists that find an item by a linear scan and return the first match or null. One lookup compares
 * object ids with Object.Equals, so a boxed id must match in both type and value; the other
 * compares paths case-insensitively under the current culture.
 */
using System;

namespace ZALRELIN.Device.Backup {
    internal class ObjectKeyDataItemList<T, TI> : DataItemList<T, TI>
        where T : class, TI, IDataItem
        where TI : class, IObjectIdKeyDataItem {
        public TI Find(object id) {
            foreach(TI item in this) {
                if(Object.Equals(item.Id, id))
                    return item;
            }
            return null;
        }
    }

    internal class ObjectKeyMediaList<T, TI> : ObjectKeyDataItemList<T, TI>
        where T : class, TI, IDataItem
        where TI : class, IObjectIdKeyDataItem, IFileMedia {

        public TI Find(string path) {
            foreach(TI item in this) {
                if(String.Equals(item.Path,path, StringComparison.CurrentCultureIgnoreCase))
                    return item;
            }
            return null;
        }

    }
}
