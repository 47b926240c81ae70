/*
 * Fans each record of one log type out to an NBL document, a CSV document, or both, chosen once in
 * the constructor. Callers open the manager, pass each record to export, then close it. Each of
 * those calls forwards to whichever documents exist and skips the null ones. A document stays null
 * when its flag is off or the log type is not in that format's case list, so open, export and
 * close then do nothing for it.
 */
namespace RALDARA.LogRetrieval
{
    using RALDARA.LogRetrieval.Utilities;
    using RALDARA.LogRetrieval.Logs;
    using RALDARA.LogRetrieval.Logs.RecordObjs;

    public class ExportManager
    {
        /// <summary>
        /// Null unless NBL export was requested for a supported log type; callers reach it through
        /// the nbl property.
        /// </summary>
        protected NblDocument _nbl;
        /// <summary>
        /// Null unless CSV export was requested for a supported log type.
        /// </summary>
        protected CsvDocument _csv;

        protected LOG_TYPES logtype;

        public ExportManager(LOG_TYPES log_type, bool export_nbl, bool export_csv)
        {
            if (export_nbl)
            {
                // The NBL list includes FLICKER while the CSV list below does not, so a FLICKER
                // log with both flags set gets only an NBL document.
                switch (log_type)
                {
                    case LOG_TYPES.INTERVAL_1:
                    case LOG_TYPES.INTERVAL_2:
                    case LOG_TYPES.INTERVAL_3:
                    case LOG_TYPES.INTERVAL_4:
                    case LOG_TYPES.INTERVAL_5:
                    case LOG_TYPES.INTERVAL_6:
                    case LOG_TYPES.INTERVAL_7:
                    case LOG_TYPES.INTERVAL_8:
                    case LOG_TYPES.DIGITAL_OUTPUT:
                    case LOG_TYPES.DIGITAL_INPUT:
                    case LOG_TYPES.FLICKER:
                    case LOG_TYPES.SYSTEM_EVENT:
                    case LOG_TYPES.PQ_LOG:
                    case LOG_TYPES.EVENT_TRIGGERED:
                    case LOG_TYPES.LIMIT_LOG:
                    case LOG_TYPES.EN50160:
                    case LOG_TYPES.WAVEFORM:
                    case LOG_TYPES.TRANSIENT:
                        // The NBL document takes its settings and log object from the global
                        // device, so the device must already hold an entry for this log type in
                        // its logs collection.
                        _nbl = new NblDocument(Settings.cur_local_path, log_type);
                        _nbl.ps = GLOBALS.device.ps;
                        _nbl.log = GLOBALS.device.logs[log_type];
                        break;
                    default:
                        _nbl = null;
                        break;
                }
            }

            if (export_csv)
            {
                switch (log_type)
                {
                    case LOG_TYPES.INTERVAL_1:
                    case LOG_TYPES.INTERVAL_2:
                    case LOG_TYPES.INTERVAL_3:
                    case LOG_TYPES.INTERVAL_4:
                    case LOG_TYPES.INTERVAL_5:
                    case LOG_TYPES.INTERVAL_6:
                    case LOG_TYPES.INTERVAL_7:
                    case LOG_TYPES.INTERVAL_8:
                    case LOG_TYPES.DIGITAL_OUTPUT:
                    case LOG_TYPES.DIGITAL_INPUT:
                    case LOG_TYPES.SYSTEM_EVENT:
                    case LOG_TYPES.EVENT_TRIGGERED:
                    case LOG_TYPES.WAVEFORM:
                    case LOG_TYPES.PQ_LOG:
                    case LOG_TYPES.LIMIT_LOG:
                    case LOG_TYPES.EN50160:
                    case LOG_TYPES.TRANSIENT:
                        _csv = new CsvDocument(Settings.cur_local_path, log_type);
                        break;
                    default:
                        _csv = null;
                        break;
                }
            }
            logtype = log_type;
        }

        public NblDocument nbl
        {
            get { return _nbl; }
        }

        /// <summary>
        /// Closes the current NBL document and opens the next one of the log.
        /// </summary>
        /// <returns>the file name of the new document</returns>
        public string reopen_NBL(int file_count)
        {
            // Dereferences _nbl directly, so it requires a manager built with NBL export on for a
            // supported type. The same NblDocument object is reused, and filename is read after
            // open so it reflects whatever name open set.
            _nbl.close();
            _nbl.open();
            return _nbl.filename;
        }

        public int open()
        {
            // Returns 1 whatever happens, without checking whether either document opened.
            if (_nbl != null)
            {
                _nbl.open();
            }
            if (_csv != null)
            {
                _csv.open();
            }
            return 1;
        }

        /// <summary>
        /// Both documents get the record even if the first one fails. The result is 1 only when
        /// every present document returns a positive value, so a manager with no documents returns
        /// 1, and an NBL result of 0 with a CSV result of 1 gives -1.
        /// </summary>
        public int export(base_RecordObj obj)
        {
            int rtn = 1;
            if (_nbl != null)
            {
                if (_nbl.export(obj) <= 0)
                    rtn = -1;
            }
            if (_csv != null)
            {
                if (_csv.export(obj) <= 0)
                    rtn = -1;
            }
            return rtn;
        }

        public int close()
        {
            // Like open, it returns 1 whatever the documents do.
            if (_nbl != null)
            {
                _nbl.close();
            }
            if (_csv != null)
            {
                _csv.close();
            }
            return 1;
        }
    }
}
