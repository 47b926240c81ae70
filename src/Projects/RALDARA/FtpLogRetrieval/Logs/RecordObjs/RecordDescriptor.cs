namespace RALDARA.FtpLogRetrieval.Logs.RecordObjs
{
    /// <summary>
    /// Base descriptor: items is null and init(ps) does nothing, so derived classes must supply
    /// both.
    /// </summary>
    public class RecordDescriptor
    {
        protected int _record_size;
        protected LOG_TYPES _log_type;
        /// <summary>
        /// Size of entire record
        /// </summary>
        public virtual long record_size
        {
            get { return _record_size; }
        }
        /// <summary>
        /// The log type.  I made this property settable in case multiple logs only
        /// used slightly different formats.  (e.g., Interval logs only differ
        /// by the log Number.
        /// </summary>
        public virtual LOG_TYPES log_type
        {
            get { return _log_type; }
            set { _log_type = value; }
        }
        /// <summary>
        /// Derived classes will write their own initialization functions to
        /// populate these values.
        /// </summary>
        public virtual FTypeItem[] items
        {
            // Int_RecordObj.import uses items.Length, so a descriptor of this base type makes it
            // throw.
            get { return null; }
        }
        /// <summary>
        /// Initialize based on the ProgrammableSettings.
        /// </summary>
        public virtual int init(ProgrammableSettings ps)
        {
            return 0;
        }
        public virtual int init(LogHeader header)
        {
            // rd_Int_RecordObj overrides this, so there record_size never comes from the header.
            _record_size = (int)header.record_size;
            return 0;
        }
        public RecordDescriptor() { }
        public RecordDescriptor(LOG_TYPES type)
        {
            this.log_type = type;
        }
    }
}
