/*
 * Abstract registry of LogInterface objects, one per added log type. add_log asks the subclass's
 * query_li for the concrete log, appends it and attaches the record descriptor that matches the
 * type. Lookups by position, by type or by the type's name return the first match or null. The
 * same type may be added twice, and then the type and name indexers reach only the first one.
 * clean passes on to every log and also runs from the finalizer.
 */
namespace RALDARA.FtpLogRetrieval.Logs
{
    using RALDARA.FtpLogRetrieval.Logs.LogTypes;
    using RALDARA.FtpLogRetrieval.Logs.RecordObjs;
    using RALDARA.Utilities;
    using System;
    using System.Windows.Forms;

    public abstract class LogList
    {
        protected LogInterface[] _logs;

        public LogList()
        {
            this._logs = new LogInterface[0];
        }

        public int add_log(LOG_TYPES logtype)
        {
            // Grows the array by one per call: with 2 logs a 3-slot array is made, the new log
            // goes to slot 2 and 2 is returned. The log is already in _logs before its log_type
            // and rec_desc are set.
            LogInterface[] interfaceArray = new LogInterface[this._logs.Length + 1];
            LogInterface item = this.query_li(logtype);
            interfaceArray[this._logs.Length] = item;
            Array.Copy(this._logs, interfaceArray, this._logs.Length);
            this._logs = interfaceArray;
            item.log_type = logtype;
            // Types not listed keep whatever rec_desc query_li gave; FLICKER and SYSTEM_EVENT get
            // the generic RecordDescriptor, and EVENT_TRIGGERED, the eight interval logs and
            // UNKNOWN share rd_Int_RecordObj.
            switch (logtype)
            {
                case LOG_TYPES.DIGITAL_INPUT:
                    item.rec_desc = new rd_DI_RecordObj(logtype);
                    break;

                case LOG_TYPES.DIGITAL_OUTPUT:
                    item.rec_desc = new rd_DO_RecordObj(logtype);
                    break;

                case LOG_TYPES.FLICKER:
                    item.rec_desc = new RecordDescriptor(logtype);
                    break;

                case LOG_TYPES.SYSTEM_EVENT:
                    item.rec_desc = new RecordDescriptor(logtype);
                    break;

                case LOG_TYPES.LIMIT_LOG:
                    item.rec_desc = new rd_Limit_RecordObj(logtype);
                    break;

                case LOG_TYPES.WAVEFORM:
                    item.rec_desc = new rd_Wave_RecordObj();
                    break;

                case LOG_TYPES.PQ_LOG:
                    item.rec_desc = new rd_PQ_RecordObj();
                    break;

                case LOG_TYPES.TRANSIENT:
                    item.rec_desc = new rd_Transient_RecordObj();
                    break;

                case LOG_TYPES.EN50160:
                    item.rec_desc = new rd_EN50160_RecordObj();
                    break;

                case LOG_TYPES.EVENT_TRIGGERED:
                case LOG_TYPES.INTERVAL_1:
                case LOG_TYPES.INTERVAL_2:
                case LOG_TYPES.INTERVAL_3:
                case LOG_TYPES.INTERVAL_4:
                case LOG_TYPES.INTERVAL_5:
                case LOG_TYPES.INTERVAL_6:
                case LOG_TYPES.INTERVAL_7:
                case LOG_TYPES.INTERVAL_8:
                case LOG_TYPES.UNKNOWN:
                    item.rec_desc = new rd_Int_RecordObj(logtype);
                    break;
            }
            return (this._logs.Length - 1);
        }

        public void clean()
        {
            for (int i = 0; i < this._logs.Length; i++)
            {
                this._logs[i].clean();
            }
        }

        public abstract LogInterface query_li(LOG_TYPES logtype);

        ~LogList()
        {
            this.clean();
        }

        // Properties
        public int Length
        {
            get
            {
                return this._logs.Length;
            }
        }

        public LogInterface this[int index]
        {
            get
            {
                // An out-of-range index gives null rather than an exception.
                if ((index >= 0) && (index < this._logs.Length))
                {
                    return this._logs[index];
                }
                return null;
            }
        }

        public LogInterface this[LOG_TYPES logtype]
        {
            get
            {
                for (int i = 0; i < this._logs.Length; i++)
                {
                    if (this._logs[i].log_type == logtype)
                    {
                        return this._logs[i];
                    }
                }
                return null;
            }
        }

        public LogInterface this[string logname]
        {
            get
            {
                for (int i = 0; i < this._logs.Length; i++)
                {
                    // Compares with the enum member name using ordinal, case-sensitive string
                    // equality, so "INTERVAL_1" finds LOG_TYPES.INTERVAL_1 but "interval_1" finds
                    // nothing.
                    if (this._logs[i].log_type.ToString() == logname)
                    {
                        return this._logs[i];
                    }
                }
                return null;
            }
        }
    }
}
