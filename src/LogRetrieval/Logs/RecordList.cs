/*
 * Keeps records on disk rather than in memory: each added record is serialized into one shared
 * TempFileObj, and the list holds only the TempObj handles. The indexer deserializes on every
 * read, so a returned record is a fresh copy and edits to it are lost unless assigned back through
 * the setter, which appends a new serialized copy at the end of the file. Remove drops the first
 * handle whose record_num and timestamp match but leaves its bytes in the file.
 */
namespace RALDARA.LogRetrieval.Logs
{
    using RALDARA.LogRetrieval.Logs.RecordObjs;
    using System.Collections;    
    using System.Windows.Forms;

    public class RecordList : CollectionBase
    {
        protected TempFileObj file;

        public RecordList()
        {
            this.file = new TempFileObj();
        }

        /// <summary>
        /// Returns the list index on success, or Store's result when that is 0 or less.
        /// </summary>
        public int Add(base_RecordObj value)
        {
            TempObj item = new TempObj(this.file);
            item.format = TempObj.TEMPOBJ_FORMAT.SERIALIZED;
            item.obj_size = value.GetSize();
            int result = item.Store(value);
            if (result > 0)
            {
                result = base.List.Add(item);
            }
            return result;
        }

        public void Remove(base_RecordObj value)
        {
            for (int i = 0; i < base.List.Count; i++)
            {
                // Each comparison reads and deserializes one record from the file.
                base_RecordObj rec = this[i];
                if (rec.record_num == value.record_num && rec.timestamp == value.timestamp)
                {
                    base.List.RemoveAt(i);
                    return;
                }
            }
        }

        public void Insert(int index, base_RecordObj value)
        {
            TempObj item = new TempObj(this.file);
            item.format = TempObj.TEMPOBJ_FORMAT.SERIALIZED;
            item.obj_size = value.GetSize();
            if (item.Store(value) > 0)
            {
                base.List.Insert(index, item);
            }
        }

        /// <summary>
        /// Closes and deletes the shared temp file when the list is finalized.
        /// </summary>
        ~RecordList()
        {
            if (this.file != null)
            {
                this.file.clean();
            }
            this.file = null;
        }

        // Properties
        public base_RecordObj this[int index]
        {
            get
            {
                TempObj item = (TempObj)base.List[index];
                return (base_RecordObj)item.Recover();
            }
            set
            {
                ((TempObj)base.List[index]).Store(value);
            }
        }
    }
}
