/*
 * Describes how large a digital-output record is and which items it carries; init must run against
 * the programmable settings before record_size means anything.
 */
namespace RALDARA.FtpLogRetrieval.Logs.RecordObjs
{
    using RALDARA.FtpLogRetrieval.Utilities;

    /// <summary>
    /// Record descriptor for primary Digital Output Logs.
    /// </summary>
    public class rd_DO_RecordObj : rd_Int_RecordObj
    {
        public long size_record_details;

        /// <summary>
        /// Sum of the three parts, e.g. 8 + 64 + 20 = 92 for items totalling 20 bytes.
        /// </summary>
        public override long record_size
        {
            get { return this.size_record_header + this.size_record_details + this.size_record_data; }
        }

        public override LOG_TYPES log_type
        {
            get { return this._log_type; }
            // Any type other than DIGITAL_OUTPUT is ignored and the previous value stays.
            set
            {
                switch (value)
                {
                    case LOG_TYPES.DIGITAL_OUTPUT:
                        this._log_type = value;
                        break;
                    default:
                        break;
                }
            }
        }

        public rd_DO_RecordObj() { }

        public rd_DO_RecordObj(LOG_TYPES logtype)
        {
            this.log_type = logtype;
        }

        public override int init(ProgrammableSettings ps)
        {
            this._items = ps.get_item_log(this._log_type).query_ItemDescriptors();
            this.size_record_header = 8;
            // 64 covers the 8-byte timestamp and the 56 info bytes that DO_RecordObj.import reads
            // before the item data at offset 72.
            this.size_record_details = 64;
            this.size_record_data = FTypeItemFactory.get_ftype_list_size(this._items);

            return 0;
        }

    }
}
