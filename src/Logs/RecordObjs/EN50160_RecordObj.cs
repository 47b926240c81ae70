/*
 * Describes EN50160 log records with a fixed 354-byte size. It takes nothing from
 * ProgrammableSettings and keeps only the log header passed to init.
 */
using System.Xml.Serialization;

using RALDARA.LogRetrieval;
using RALDARA.LogRetrieval.Logs;
using RALDARA.LogRetrieval.Utilities;
using RALDARA.Utilities;
using RALDARA.Utilities.IO;

namespace RALDARA.LogRetrieval.Logs.RecordObjs
{
    public class rd_EN50160_RecordObj : RecordDescriptor
    {
        /// <summary>
        /// Fixed size reported by record_size, whatever the header or settings hold.
        /// </summary>
        private const int RECORD_SIZE = 354;

        protected LogHeader _header;

        // ***************************
        // Options
        // ***************************
        public override long record_size { get { return RECORD_SIZE; } }
        public override LOG_TYPES log_type
        {
            get
            {
                return _log_type;
            }
            set
            {
                switch (value)
                {
                    case LOG_TYPES.EN50160: { _log_type = value; return; }
                    // Any other log type is ignored, so _log_type keeps its previous value.
                    default: { return; }
                }
            }
        }

        public override int init(ProgrammableSettings ps) { return 0; }
        public override int init(LogHeader header) { _header = header; return 1; }
        /// <summary>
        /// Assigned through the property, so the setter's filter applies.
        /// </summary>
        public rd_EN50160_RecordObj() { log_type = LOG_TYPES.EN50160; }
    }
}
