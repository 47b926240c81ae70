/*
 * Describes digital-input log records by extending the interval descriptor with a 16-byte details
 * block, so record_size is 8 + 16 + the data size. The log_type setter accepts only DIGITAL_INPUT
 * and leaves the stored type unchanged for any other value. init sets the data size to the summed
 * size of the configured items, not the log's stated record size.
 */
namespace RALDARA.FtpLogRetrieval.Logs.RecordObjs
{
    public class rd_DI_RecordObj : rd_Int_RecordObj
    {
        public long size_record_details;
        public override long record_size
        {
            get
            {
                return size_record_header + size_record_details + size_record_data;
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
                    case LOG_TYPES.DIGITAL_INPUT:
                        _log_type = value; break;
                }
            }
        }

        public override int init(ProgrammableSettings ps)
        {
            _items = (FTypeItem[])ps.get_item_log(_log_type).query_ItemDescriptors();
            size_record_header = 8; /* Record Header: 8 bytes */
            size_record_details = 16; /* Record Details: 16 bytes */
            // Set the log type before calling init, since the item list is looked up by _log_type.
            size_record_data = FTypeItemFactory.get_ftype_list_size(_items);
            return 0;
        }

        public rd_DI_RecordObj() { }
        public rd_DI_RecordObj(LOG_TYPES logtype)
        {
            log_type = logtype;
        }

    }
}
