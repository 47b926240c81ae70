/*
 * Describes waveform log records: the record size comes from the log header passed to init, and
 * the log type is fixed to WAVEFORM.
 */
using RALDARA.Utilities;

using RALDARA.FtpLogRetrieval.Logs;


namespace RALDARA.FtpLogRetrieval.Logs.RecordObjs
{
    public class rd_Wave_RecordObj : RecordDescriptor
    {
        protected LogHeader _header;
        public override long record_size
        {
            get
            {
                // init(LogHeader) must run before record_size is read, since the size is taken
                // from that header.
                return _header.record_size;
            }
        }

        public override LOG_TYPES log_type
        {
            get
            {
                return _log_type;
            }
            set
            {
                // Values other than WAVEFORM are ignored, leaving the type unchanged.
                switch (value)
                {
                    case LOG_TYPES.WAVEFORM:
                        _log_type = value;
                        break;
                    default:
                        return;
                }
            }
        }

        public override int init( ProgrammableSettings ps )
        {
            // Settings are not used by this descriptor; this returns 0, while the header overload
            // returns 1.
            return 0;
        }

        public override int init( LogHeader header )
        {
            _header = header;
            return 1;
        }

        #region COMMON_ATTRIBUTES
        public rd_Wave_RecordObj()
        {
            log_type = LOG_TYPES.WAVEFORM;
        }
        #endregion COMMON_ATTRIBUTES
    }
}
