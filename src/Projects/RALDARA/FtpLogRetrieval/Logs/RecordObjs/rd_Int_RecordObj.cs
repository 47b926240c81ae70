/*
 * Describes interval and event-triggered log records: an 8-byte header plus a data block whose
 * size comes from the programmable settings for the log type. The log_type setter silently ignores
 * any other type. So init(ps), which looks up items and sizes by _log_type, must come after a
 * valid type is set. Until then the sizes stay zero and _items stays null.
 */
namespace RALDARA.FtpLogRetrieval.Logs.RecordObjs
{
    public class rd_Int_RecordObj : RecordDescriptor
    {
        protected LogHeader _header;
        public long size_record_header;
        public long size_record_data;
        protected FTypeItem[] _items;
        public override long record_size
        {
            get
            {
                return size_record_header + size_record_data;
            }
        }
        public override LOG_TYPES log_type
        {
            get { return _log_type; }
            set
            {
                LOG_TYPES ft = value;
                switch (ft)
                {
                    case LOG_TYPES.INTERVAL_1:
                    case LOG_TYPES.INTERVAL_2:
                    case LOG_TYPES.INTERVAL_3:
                    case LOG_TYPES.INTERVAL_4:
                    case LOG_TYPES.INTERVAL_5:
                    case LOG_TYPES.INTERVAL_6:
                    case LOG_TYPES.INTERVAL_7:
                    case LOG_TYPES.INTERVAL_8:
                    case LOG_TYPES.EVENT_TRIGGERED:
                        _log_type = value;
                        break;
                }
            }
        }
        public override FTypeItem[] items
        {
            // Each read returns a new clone, so every record parses into its own item objects.
            get { return RALDARA.FtpLogRetrieval.Logs.FTypeItemFactory.clone_ftype_list(_items); }
        }
        public override int init(ProgrammableSettings ps)
        {
            _items = (FTypeItem[])ps.get_item_log(_log_type).query_ItemDescriptors();
            size_record_header = 8; /* Record Header: 8 bytes */
            size_record_data = ps.get_item_log(_log_type).record_size; /* record Data [size] */
            return 0;
        }
        /// <summary>
        /// Only stores the header. It sets neither size, so record_size still depends on init(ps).
        /// </summary>
        public override int init(LogHeader header)
        {
            _header = header;
            return 1;
        }
        public rd_Int_RecordObj() { }
        public rd_Int_RecordObj(LOG_TYPES logtype)
        {
            log_type = logtype;
        }

    }
}
