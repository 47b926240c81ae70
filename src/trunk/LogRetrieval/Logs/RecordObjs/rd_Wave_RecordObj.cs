namespace RALDARA.LogRetrieval.Logs.RecordObjs
{
    /// <Summary>
    /// Record descriptor for waveform logs. The record size comes from the log's header.
    /// </Summary>
    public class rd_Wave_RecordObj : RecordDescriptor
    {
        protected LogHeader _header;  // holds this record's parent's header's information.

        /// <summary>
        /// Record size as given by the log header.
        /// </summary>
        public override long record_size
        {
            get
            {
                // Only valid after init(LogHeader) has stored a header; until then _header is null
                // and reading this throws NullReferenceException.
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
                // Any type other than WAVEFORM is silently ignored, so the descriptor stays a
                // waveform type.
                if (value != LOG_TYPES.WAVEFORM)
                    return;

                _log_type = value;
            }
        }

        public override int init(ProgrammableSettings ps)
        {
            return 0;
        }

        public override int init(LogHeader header)
        {            
            //holding onto the header for its record size.
            _header = header;
            return 1;
        }

        public rd_Wave_RecordObj() : base()
        {
            // Goes through the setter, which accepts WAVEFORM.
            log_type = LOG_TYPES.WAVEFORM;
        }
    }
}
