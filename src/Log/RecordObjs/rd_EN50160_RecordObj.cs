/*
 * Describes EN50160 records, whose size is the fixed 354 bytes whatever the settings; the
 * settings-based init does nothing, while the header-based init keeps the header it is given.
 */
namespace RALDARA.FtpLogRetrieval.Logs.RecordObjs
{

    using RALDARA.Utilities;
    using RALDARA.FtpLogRetrieval.Utilities;

    /// <summary>
    /// Represents a RecordDescriptor for EN50160 Reports
    /// </summary>
    public class rd_EN50160_RecordObj : RecordDescriptor
    {
        private const int RECORD_SIZE = 354;
        /// <summary>
        /// Holds the header passed to init(LogHeader).
        /// </summary>
        protected LogHeader _header;

        public override long record_size { get { return RECORD_SIZE; } }

        public override LOG_TYPES log_type
        {
            get { return this._log_type; }
            // Only EN50160 is accepted; other values leave the type unchanged, so the value set by
            // the constructor persists.
            set
            {
                switch (value)
                {
                    case LOG_TYPES.EN50160:
                        this._log_type = value;
                        break;
                    default:
                        break;
                }
            }
        }

        public rd_EN50160_RecordObj()
        {
            this.log_type = LOG_TYPES.EN50160;
        }

        /// <summary>
        /// Initialize based on the provided programmable settings.
        /// </summary>
        public override int init(ProgrammableSettings ps)
        {
            // Returns 0 without reading the settings, whereas init(LogHeader) returns 1.
            return 0;
        }

        /// <summary>
        /// Initialize based on the provided header.
        /// </summary>
        public override int init(LogHeader header)
        {
            this._header = header;
            return 1;
        }

    }
}
