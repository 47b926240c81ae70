/*
 * Writes log records to CSV files in the meter's "logs\<log type>\csv" folder. For streaming log
 * types, a caller opens one timestamped file, calls export once per record, and then closes it.
 * For WAVEFORM and TRANSIENT, open() creates nothing. Instead each export call opens a file named
 * from that record, writes the record and closes the file. The directory and file handles are held
 * in fields shared by open, export and close, so calls must come in that order.
 */
namespace RALDARA.LogRetrieval
{
    using System;
    using RALDARA.Utilities;
    using RALDARA.Utilities.IO;
    using RALDARA.LogRetrieval.Logs;
    using RALDARA.LogRetrieval.Logs.RecordObjs;
    using RALDARA.LogRetrieval.Utilities;

    public class CsvDocument
    {
        protected DirectoryInterface di;
        /// <summary>
        /// Null until open(base_RecordObj) succeeds and set back to null by close. export checks it
        /// before writing streaming rows.
        /// </summary>
        protected FileInterface fi;

        protected String _root_folder;

        protected LOG_TYPES logtype;

        public CsvDocument(String root_folder, LOG_TYPES log_type)
        {
            fi = null;
            _root_folder = root_folder;
            logtype = log_type;
        }

        /// <summary>
        /// Returns the result of open(null) for streaming types. It returns 1 for WAVEFORM and
        /// TRANSIENT without creating a file, and -1 for any other log type.
        /// </summary>
        public int open()
        {
            switch (logtype)
            {
                case LOG_TYPES.INTERVAL_1:
                case LOG_TYPES.INTERVAL_2:
                case LOG_TYPES.INTERVAL_3:
                case LOG_TYPES.INTERVAL_4:
                case LOG_TYPES.INTERVAL_5:
                case LOG_TYPES.INTERVAL_6:
                case LOG_TYPES.INTERVAL_7:
                case LOG_TYPES.INTERVAL_8:
                case LOG_TYPES.DIGITAL_INPUT:
                case LOG_TYPES.DIGITAL_OUTPUT:
                case LOG_TYPES.FLICKER:
                case LOG_TYPES.SYSTEM_EVENT:
                case LOG_TYPES.EVENT_TRIGGERED:
                case LOG_TYPES.LIMIT_LOG:
                case LOG_TYPES.PQ_LOG:
                case LOG_TYPES.EN50160:
                    {
                        return this.open(null);
                    }
                case LOG_TYPES.WAVEFORM:
                case LOG_TYPES.TRANSIENT:
                    {
                        // Nothing is opened here because export opens a separate file for each
                        // record of these types.
                        return 1;
                    }
                default:
                    {
                        return -1;
                    }
            }
        }

        /// <summary>
        /// Reads GLOBALS.device, so the device must already be loaded. Builds the folder path,
        /// creates the file handle and opens it for writing. Returns 1 on success, or -1 when
        /// fi.open returns zero or less.
        /// </summary>
        public int open(base_RecordObj obj)
        {
            Nex15_FileList device = GLOBALS.device;
            ProgrammableSettings ps = GLOBALS.device.ps;
            MeterId_File id = GLOBALS.device.meterid;
            int r = -1;
           
            string file = "";
            var designation = ps.meter_id.meter_designation;
            string serial = id.serial_number;
            String folder = LogRetrievalManager.get_meter_root_folder(this._root_folder);

            // For example, with INTERVAL_1 the path becomes the meter root folder, then
            // "logs\INTERVAL_1", then "csv".
            folder = RALDARA.Utilities.util.make_filename(folder, "logs\\" + logtype.ToString());
            folder = RALDARA.Utilities.util.make_filename(folder, "csv");
            di = new di_FileSystem();
            di.location = folder;
            di.mode = DI_MODE.CREATE;
            if (obj == null)
            {
                // With no record, the name is the log type, an underscore and the current local
                // time down to milliseconds, for example "FLICKER_" followed by that time pattern.
                file = logtype.ToString() + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + ".csv";
            }
            else
            {
                // With a record, the name holds the log type, the record number passed through
                // util.toHex, and the record's own timestamp. This gives each waveform or
                // transient record its own file.
                file = logtype.ToString() + "_" + util.toHex((int)obj.record_num) + "_" + obj.timestamp.ToString("yyyy-MM-dd_HH-mm-ss-fff") + ".csv";
            }
            fi = di.query_fi();
            fi.filename = file;
            fi.mode = FI_OPEN_MODE.WRITE_ONLY;
            int i = fi.open();
            if (i <= 0)
            {
                r = -1;
                return r;
            }
            r = 1;
            return r;
        }

        /// <summary>
        /// Returns -1 if a streaming file was never opened, otherwise the data row's export result.
        /// For per-record types it returns -2 if the open fails, -3 if the export fails, or close's
        /// result. Other log types return 0.
        /// </summary>
        public int export(base_RecordObj obj)
        {
            int r = 0;
            switch (this.logtype)
            {
                case LOG_TYPES.INTERVAL_1:
                case LOG_TYPES.INTERVAL_2:
                case LOG_TYPES.INTERVAL_3:
                case LOG_TYPES.INTERVAL_4:
                case LOG_TYPES.INTERVAL_5:
                case LOG_TYPES.INTERVAL_6:
                case LOG_TYPES.INTERVAL_7:
                case LOG_TYPES.INTERVAL_8:
                case LOG_TYPES.DIGITAL_INPUT:
                case LOG_TYPES.DIGITAL_OUTPUT:
                case LOG_TYPES.FLICKER:
                case LOG_TYPES.SYSTEM_EVENT:
                case LOG_TYPES.EVENT_TRIGGERED:
                case LOG_TYPES.PQ_LOG:
                case LOG_TYPES.LIMIT_LOG:
                case LOG_TYPES.EN50160:
                    {
                        if (this.fi == null)
                        {
                            return -1;
                        }
                        // A file position of zero means nothing has been written yet, so the
                        // header row goes in once, ahead of the first data row.
                        if (this.fi.cur_pos == 0)
                        {
                            r = obj.export(this.fi, EXPORT_FORMAT.TEXT_FILE_CSV_HEADER);
                        }
                        r = obj.export(fi, EXPORT_FORMAT.TEXT_FILE_CSV);
                        break;
                    }
                case LOG_TYPES.WAVEFORM:
                case LOG_TYPES.TRANSIENT:
                    {
                        if (this.open(obj) <= 0)
                        {
                            r = -2;
                        }
                        else if (obj.export(this.fi, EXPORT_FORMAT.TEXT_FILE_CSV) <= 0)
                        {
                            r = -3;
                        }
                        else
                        {
                            // close clears fi, so the next record starts from a fresh open.
                            r = this.close();
                        }
                        break;
                    }
            }
            return r;
        }

        /// <summary>
        /// Closes whichever handles exist and clears fi, but leaves di assigned. Always returns 1.
        /// </summary>
        public int close()
        {
            if (this.fi != null)
            {
                this.fi.close();
            }
            if (this.di != null)
            {
                this.di.close();
            }
            this.fi = null;
            return 1;
        }
    }
}
