/*
 * Drives a meter session through static methods: connect opens GLOBALS.device, the query methods
 * load programmable settings, meter settings and per-log headers, retrieve_log walks each log's
 * ring of records through an ExportManager, and the export methods write retrieved records or
 * settings into folders built from the meter's designation and serial number. All state is static
 * and shared: GLOBALS.device must be set by connect before any other call, and the current_*
 * fields and GLOBALS.status carry progress for a UI to read. Aborting is cooperative: Abort sets
 * _abort, long loops check it between steps and leave through _abort_exit, and Resume clears it
 * before the next run. Results are int codes, mostly negative on failure, with 2 coming back from
 * an abort.
 */
using System;
using System.Diagnostics;
using RALDARA.LogRetrieval.Logs;
using RALDARA.LogRetrieval.Logs.RecordObjs;
using RALDARA.Utilities;
using RALDARA.Utilities.IO;

namespace RALDARA.LogRetrieval.Utilities
{
    /// <summary>
    /// Every member is static, so all callers share the same device, flags, progress fields and
    /// byte counters.
    /// </summary>
    public class LogRetrievalManager
    {
        /// <summary>
        /// Signature of the UI callback that ReportStatus posts to report_status_form; it takes
        /// only the message text.
        /// </summary>
        public delegate void REPORT_STATUS_FUNC(string str);
        
        /// <summary>
        /// Credentials handed to GLOBALS.device.open by connect; they must be set before connect is
        /// called.
        /// </summary>
        public static string username = "";
        public static string password = "";
        
        /// <summary>
        /// _aborted turns true once an abort has taken effect, either when _abort_exit runs or when
        /// the timeout in aborted passes; _abort_time holds Environment.TickCount at the moment
        /// Abort was called.
        /// </summary>
        protected static bool _aborted = false;
        protected static int _abort_time = 0;
        /// <summary>
        /// Cooperative stop request checked by the loops and export steps below; it is public, so
        /// other code can read or set it directly, though only Abort also stamps the time.
        /// </summary>
        public static bool _abort = false;
        
        /// <summary>
        /// Reports whether an abort has completed. Besides returning the value _abort_exit set, the
        /// getter forces it true when an abort is requested and more than Settings.abort_timeout
        /// ticks have passed since Abort: timeout 5000, Abort at tick 10000 and a read at 15001
        /// gives true even if no loop has reached a check yet.
        /// </summary>
        public static bool aborted
        {
            get
            {
                // Subtracting TickCount values keeps the elapsed time right across the counter
                // wrapping, as int arithmetic is unchecked by default.
                if (Environment.TickCount - _abort_time > Settings.abort_timeout)
                {
                    if (_abort == true)
                    {
                        _aborted = true;
                    }
                }
                return _aborted;
            }
        }
        /// <summary>
        /// Both must be set for ReportStatus to deliver anything; report_status_form supplies the
        /// thread the callback runs on.
        /// </summary>
        public static REPORT_STATUS_FUNC ReportStatusFn = null;
        public static System.Windows.Forms.Form report_status_form = null;

        /// <summary>
        /// Progress snapshot written by _update_currents and the export loops; current_record is -1
        /// and the total 0 when no log is in progress.
        /// </summary>
        public static LOG_TYPES current_log = LOG_TYPES.UNKNOWN;
        public static int current_record = -1;
        public static int current_total_records = 0;

        /// <summary>
        /// Byte count of the current transfer; the setter folds each change into
        /// total_bytes_transferred.
        /// </summary>
        protected static int _current_bytes_transferred = 0;
        public static int current_bytes_transferred
        {
            get
            {
                return _current_bytes_transferred;
            }
            // A smaller value is taken as the start of a new transfer: the current count resets to
            // 0 before the delta is added. At 100, setting 150 adds 50 to the total; then setting
            // 20 resets and adds 20, so the total grows by 70 across both.
            set
            {
                if (value < _current_bytes_transferred)
                    _current_bytes_transferred = 0;
                total_bytes_transferred += value - _current_bytes_transferred;
                _current_bytes_transferred = value;
            }
        }
        /// <summary>
        /// Running sum over all transfers, raised only by the setter above; nothing here resets it.
        /// </summary>
        public static int total_bytes_transferred = 0;

        /// <summary>
        /// Requests a stop: sets _abort, clears _aborted so aborted reads false until the abort
        /// takes effect, and records the tick count that the timeout in aborted is measured from.
        /// </summary>
        public static void Abort()
        {
            _abort = true;
            _aborted = false;
            _abort_time = Environment.TickCount;
        }
        /// <summary>
        /// Clears only the request; _aborted keeps its value, so aborted can still read true after
        /// Resume.
        /// </summary>
        public static void Resume()
        {
            _abort = false;
        }
        
        /// <summary>
        /// Common exit for every abort check: it resets progress, logs the name of the method that
        /// called it, marks the run as aborted in ReturnStatus and in _aborted, and returns 2,
        /// which callers pass straight up as their own result.
        /// </summary>
        protected static int _abort_exit()
        {
            _update_currents("Aborting Retrieval...");
            StackTrace stackTrace = new StackTrace(true);
            // Frame 0 is _abort_exit itself, so frame 1 is the method whose abort check fired.
            StackFrame stackFrame = stackTrace.GetFrame(1);
            String str = "<color=FF000066>" + stackFrame.GetMethod().Name + "<color=FF000000> ";
            Log.print("---<color=FFFF0000> Command Aborted: " + str + "<color=FFFF0000><color=FF000000>---");

            ReturnStatus.SetReturnCode(ReturnStatus.CODES.ABORTED);
            _aborted = true;
            return 2;
        }

        /// <summary>
        /// Posts the message to report_status_form's UI thread with BeginInvoke, so the caller does
        /// not wait for the handler; it does nothing until both the form and ReportStatusFn are
        /// set.
        /// </summary>
        public static void ReportStatus(string str)
        {
            if (report_status_form == null)
                return;
            
            if (ReportStatusFn == null)
                return;
            
            report_status_form.BeginInvoke(ReportStatusFn, new object[] { str });
        }

        /// <summary>
        /// Resets the progress fields and clears the status text; the string overload below does
        /// the same but shows the given text instead.
        /// </summary>
        protected static void _update_currents()
        {
            current_log = LOG_TYPES.UNKNOWN;
            current_record = -1;
            current_total_records = 0;
            GLOBALS.status.current_status = "";
        }
        protected static void _update_currents(String status)
        {
            current_log = LOG_TYPES.UNKNOWN;
            current_record = -1;
            current_total_records = 0;
            GLOBALS.status.current_status = status;
        }
        /// <summary>
        /// Sets the progress for one log and builds the status text: PQ_LOG with 3 and 10 gives
        /// "Retrieving Log PQ_LOG 3/10".
        /// </summary>
        protected static void _update_currents(LOG_TYPES logtype, int cur_rec, int cur_tot_recs)
        {
            current_log = logtype;
            current_record = cur_rec;
            current_total_records = cur_tot_recs;
            GLOBALS.status.current_status = "Retrieving Log " + logtype.ToString() + " " + current_record + "/" + current_total_records;
        }
        
        /// <summary>
        /// Opens the device named by str with username and password, then maps the open result to 1
        /// for any non-negative code or -1 for failure.
        /// </summary>
        public static int connect(String str)
        {
            _update_currents("Connecting");
            Log.print("Connecting to '<color=FF006600>" + str + "<color=FF000000>'... ");
            // The device object is created only on first use and is reused by later calls until a
            // failed open drops it.
            if (GLOBALS.device == null)
                GLOBALS.device = new Nex15_FileList();
            //
            int rtn = GLOBALS.device.open(str, username, password);
            //
            if (rtn < 0)
            {
                // -4007 is the one failure code given its own login message; every other negative
                // code reports a generic failure.
                if(rtn == -4007)
                    ReportStatus("Connection Failed, unable to Login.");
                else
                    ReportStatus("Connection Failed.");
                Log.append("<color=FFFF0000>Failed: " + rtn.ToString());
                // Dropping the device on failure makes the next connect build a new Nex15_FileList
                // rather than reuse the one that failed.
                GLOBALS.device = null;
                return -1;
            }
            else if (rtn == 1)
            {
                // Codes 1, 2 and 3 name the kind of directory that was opened; any other
                // non-negative code still counts as connected.
                Log.append("<color=FF0000FF>FTP Directory Connected.");
            }
            else if (rtn == 2)
            {
                Log.append("<color=FF0000FF>File Directory Connected.");
            }
            else if (rtn == 3)
            {
                Log.append("<color=FF0000FF>Modbus File Directory Connected.");
            }
            else
            {
                Log.append("<color=FF0000FF>Connected ???.");
            }
            return 1;
        }
        /// <summary>
        /// Requires GLOBALS.device to have been set by a successful connect. The device object is
        /// kept after closing, so a later connect reuses it.
        /// </summary>
        public static int disconnect()
        {
            _update_currents("Disconnecting");
            Log.print("Disconnecting from '<color=FF006600>" + GLOBALS.device.dir.location + "<color=FF000000>'...");
            int rtn = GLOBALS.device.close();
            if (rtn < 0)
            {
                Log.append("<color=FFFF0000>Failed: " + rtn.ToString());
                return -1;
            }
            Log.append("<color=FF0000FF>Success.");
            return 1;
        }
        
        /// <summary>
        /// Asks the device for its programmable settings; a zero result counts as failure here,
        /// unlike query_log_settings, where only negative codes fail.
        /// </summary>
        public static int query_ps()
        {
            _update_currents("Retrieving Programmable Settings");
            Log.print("Querying Programmable Settings... ");
            int rtn = GLOBALS.device.query_ps();
            if (rtn <= 0)
            {
                Log.append("<color=FFFF0000>Failed: " + rtn.ToString() + ".");
                return -1;
            }
            Log.append("<color=FF0000FF>Retrieved.");
            return 1;
        }
        
        /// <summary>
        /// Asks the device for its settings. A positive result is the number of logs and is logged
        /// as such, while zero or a negative result returns -3. On success it may retitle the
        /// graphical retrieval form with designation_serial.
        /// </summary>
        public static int query_meter_settings()
        {
            _update_currents("Retrieving Meter Settings");
            Log.print("Querying Meter Settings, building internals... ");
            int rtn = GLOBALS.device.query_settings();
            if (rtn <= 0)
            {
                Log.append("<color=FFFF0000>Failed: " + rtn.ToString() + ".");
                return -3;
            }
            else
            {
                Log.append("<color=FF0000FF>Done, " + rtn.ToString() + " logs.");

                // Only DEVICE_NAME changes the title, and both interface levels then set the same
                // title on GLOBALS.frm_graphical_retrieval, so that form must exist when this
                // runs.
                switch (Settings.title_bar_type)
                {
                    case Settings.TITLE_BAR_TYPE.DEVICE_NAME:
                        // Uses the same designation_serial pair that get_meter_root_folder builds
                        // folder names from.
                        String title = GLOBALS.device.ps.meter_id.meter_designation + "_" + GLOBALS.device.meterid.serial_number;
                        switch (Settings.interface_level)
                        {
                            case Settings.INTERFACE_LEVEL.MINIMAL_GRAPHICAL:
                                GLOBALS.frm_graphical_retrieval.SetTitleBar(title);
                                break;
                            default:
                                GLOBALS.frm_graphical_retrieval.SetTitleBar(title);
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }
            return 1;
        }
        
        /// <summary>
        /// Loads one log's header from the device; the count in the log line is the device's return
        /// value, and any non-negative result counts as success.
        /// </summary>
        public static int query_log_settings(LOG_TYPES logtype)
        {
            _update_currents("Retrieving Log Settings");
            Log.print("Querying log " + logtype.ToString() + " Settings... ");
            int rtn = GLOBALS.device.query_log(logtype);
            if (rtn < 0)
            {
                Log.append("<color=FFFF0000>Failed: " + rtn.ToString() + ".");
                return -1;
            }
            Log.append("<color=FF0000FF>Success: " + rtn.ToString() + " records.");
            return 1;
        }
        /// <summary>
        /// Queries each log in GLOBALS.device.logs in order and returns the sum of the results, 1
        /// for each success and -1 for each failure, so four logs with one failure give 2.
        /// </summary>
        public static int query_all_log_settings()
        {
            int rtn = 0;
            Log.print("Querying Log Settings... ");
            //
            for (int i = 0; i < GLOBALS.device.logs.Length; i++)
            {
                // The abort is checked before each log, so a log query that has already started
                // always finishes.
                if (_abort == true) return _abort_exit();
                LOG_TYPES log = GLOBALS.device.logs[i].log_type;
                rtn += query_log_settings(log);

            }
            //
            return rtn;
        }
        
        /// <summary>
        /// Dispatches on format; only TEXT_FILE_CSV is handled, and every other format returns -1.
        /// </summary>
        public static int retrieve_export_log(String root_folder, LOG_TYPES logtype, EXPORT_FORMAT format, uint old_ext_index, uint new_ext_index)
        {
            switch (format)
            {
                case EXPORT_FORMAT.TEXT_FILE_CSV:
                    return retrieve_export_csv_log(root_folder, logtype, old_ext_index, new_ext_index);
                default:
                    return -1;
            }
        }
        /// <summary>
        /// Streams the records from old_ext_index through new_ext_index straight from the device
        /// into one CSV file, without keeping them in retrieved_records. The indices address a ring
        /// of mapping.total_records slots, so the range may wrap past the end back to 0.
        /// </summary>
        public static int retrieve_export_csv_log(String root_folder, LOG_TYPES logtype, uint old_ext_index, uint new_ext_index)
        {
            // maxrecs is the highest valid index, one less than the ring size.
            uint maxrecs = ((li_Nex15_File)GLOBALS.device.logs[logtype]).mapping.total_records - 1;
            uint records;
            // Counts the range inclusively, and wraps it when old is past new: ring size 100
            // (maxrecs 99), old 95 and new 4 give 99 - 95 + 4 + 2 = 10, that is indices 95 to 99
            // then 0 to 4.
            if(old_ext_index <= new_ext_index)
                records = new_ext_index - old_ext_index + 1;
            else
                records = maxrecs - old_ext_index + new_ext_index + 2;
            // A count above the ring size means the indices are out of range, and nothing is
            // opened.
            if (records > maxrecs + 1)
                return -1;

            _update_currents(logtype, 0, (int)records);
            //
            Log.print("Querying " + logtype.ToString() + ": ext_index " + old_ext_index + "->" + new_ext_index + ", " + records + " records.");
            //
            DirectoryInterface di = _setup_export_log_CSV(root_folder, logtype);
            // The folder is root/designation_serial/logs\TYPE/csv, as built by
            // _setup_export_log_CSV.
            if (di == null)
            {
                Log.print("  <color=FFFF0000>Unable to open '<color=FF006600>" + root_folder + "<color=FFFF0000>'.");
                return -2;
            }
            Log.print("Exporting " + LOG_TYPES.PQ_LOG.ToString() + " '<color=FF006600>" + di.location + "<color=FF000000>' to CSV.");

            // The file name is the oldest index in hex from util.toHex followed by the local time
            // to the second, so exports of the same range get distinct names when run at least a
            // second apart.
            String str = util.toHex((int)old_ext_index) + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv";
            FileInterface fi = di.query_fi();
            fi.filename = str;
            fi.mode = FI_OPEN_MODE.WRITE_ONLY;
            int rtn = fi.open();
            if (rtn <= 0)
            {
                Log.print("  <color=FFFF0000>Open Failed: " + rtn.ToString() + ".");
                return -1;
            }
            //
            LogInterface li = GLOBALS.device.logs[logtype];
            // cur_rec counts the indices visited so far, while i walks the ring itself starting
            // from old_ext_index.
            uint cur_rec = 0;
            uint i = old_ext_index;
            Log.print("  Record ##########:######## |[YYYY/MM/DD HH:MM:SS.FF]");
            while (cur_rec < records)
            {
                // On abort the file is closed before _abort_exit supplies the return value.
                if (_abort == true)
                {
                    fi.close();
                    return _abort_exit();
                }
                //
                base_RecordObj ro;
                // Records that fail to read are skipped without a log line; the index still
                // advances and they still count toward records.
                rtn = li.retrieve_record_e(out ro, (int)i);
                if (rtn > 0)
                {
                    // Fraction done for the progress bar in the log line, from 0 up to just under
                    // 1.
                    float per = ((float)cur_rec / (float)records);
                    Log.update("  Record " + String.Format("{0,8:X}", i) + ":" + String.Format("{0,8:X}", ro.record_num) + " | [" + ro.timestamp.ToString("yyyy/MM/dd HH:mm:ss.ff") + "]<color=FF0000FF><bar width=100,value=" + per.ToString("0.00") + ">");
                    rtn = ro.export(fi, EXPORT_FORMAT.TEXT_FILE_CSV);
                    _update_currents(logtype, (int)cur_rec, (int)records);
                }
                cur_rec++;
                // Wraps i back to 0 after maxrecs, following the ring.
                i = (i + 1) % (maxrecs + 1);
            }
            //
            {
                Log.update("  " + records + " records parsed.", true);
                rtn = fi.close();
            }
            // Returns the planned record count, not the number actually written.
            return (int)records;
        }

        /// <summary>
        /// Retrieves the whole range the log's header reports, from the oldest to the newest
        /// external index.
        /// </summary>
        public static int retrieve_log(LOG_TYPES logtype)
        {
            LogInterface li = GLOBALS.device.logs[logtype];
            uint old_ext_index = li.header.oldest_external_index;
            uint new_ext_index = li.header.newest_external_index;
            return retrieve_log(logtype, old_ext_index, new_ext_index);
        }
        /// <summary>
        /// Main retrieval loop for one log: works out how many records the index range covers,
        /// reads each from the device, exports it through an ExportManager with NBL files split at
        /// a per-log limit, keeps the records in li.retrieved_records when there are few enough,
        /// and fills ReturnStatus.log[logtype] with counts, timing and a success code. Returns the
        /// record count, an ErrorLog.report result, 2 from _abort_exit, or -1002 on a file write
        /// error.
        /// </summary>
        public static int retrieve_log(LOG_TYPES logtype, uint old_ext_index, uint new_ext_index)
        {
            uint records = 0;
            try
            {
                LogInterface li = GLOBALS.device.logs[logtype];
                // The ring size; unlike the CSV export above, indices here wrap modulo
                // total_records itself.
                uint max_ext_index = li.total_records;

                if (li.header.record_count > 0)
                {
                    if (old_ext_index < new_ext_index)
                    {
                        // When the range starts at 0 and reaches past the filled part, new is
                        // clamped to the last filled slot: record_count 50, old 0 and new 80 give
                        // new 49 and 50 records.
                        if ((old_ext_index == 0) && (new_ext_index >= li.header.record_count))
                            new_ext_index = li.header.record_count - 1;
                        records = new_ext_index - old_ext_index + 1;
                    }
                    else if (old_ext_index > new_ext_index)
                    {
                        // Wrapped range: ring size 100, old 95 and new 4 give 100 - 95 + 4 + 1 =
                        // 10 records.
                        records = max_ext_index - old_ext_index + new_ext_index + 1;
                    }
                    else
                    {
                        // Equal indices mean a single record, provided the ring has any slots.
                        if (max_ext_index > 0) records = 1;
                    }
                    // More records than slots can only come from bad indices, so the log is marked
                    // FAILED_INVALID_DATA and retrieval stops before anything is opened.
                    if (records > max_ext_index)
                    {
                        ReturnStatus.log[logtype].fields.Success = ReturnStatus.ReturnLog.Fields.SUCCESS_CODE.FAILED_INVALID_DATA;
                        ReturnStatus.log[logtype].fields.Message = "Too many records to retrieve.";
                        return ErrorLog.report(ERROR_CODES.INVALID_PARAMETER, 0, "Too many records to retrieve.");
                    }
                }
                else
                    records = 0;
                
                // The progress total is set before the empty check, so the status shows 0 of 0 for
                // an empty log.
                _update_currents(logtype, 0, (int)records);
                // An empty log counts as OK, with a message, rather than as a failure.
                if (records <= 0)
                {
                    Log.print("  ! No " + logtype.ToString() + " Records to retrieve. !");
                    ReturnStatus.log[logtype].fields.Success = ReturnStatus.ReturnLog.Fields.SUCCESS_CODE.OK;
                    ReturnStatus.log[logtype].fields.Message = "No records to retrieve.";
                    return ErrorLog.report(ERROR_CODES.SUCCESS, 1, "No records to retrieve.");
                }
                // We'll just always retrieve them....
                RecordList records_retrieved = new RecordList();
                //
                Log.print("Querying " + logtype.ToString() + ": ext_index " + old_ext_index + "->" + new_ext_index + ", " + records + " records.");
                //
                int rtn;
                //
                ExportManager em = new ExportManager(logtype, Settings.auto_export_nbl, Settings.auto_export_csv);
                // The ExportManager writes NBL and/or CSV output as Settings.auto_export_nbl and
                // auto_export_csv select. It is opened before begin_retrieval, so the first NBL
                // file name is known for the master list entry below.
                rtn = em.open();
                // num_rec counts the records in the current NBL file and file_count the files
                // already rolled over; both drive the split in the loop.
                int num_rec = 0;
                int file_count = 0;
                uint start_rec = 0;
                // List of NBL files for this log under Settings.cur_local_path; each file gets an
                // entry naming the ring index it starts at.
                MasterNBLlist mnbl_list = new MasterNBLlist(Settings.cur_local_path, logtype);
                //

                uint cur_rec = 0;
                uint i = old_ext_index;
                // One past the newest index, wrapped, stored as EndRecord until a split overwrites
                // it; with ring size 100 and new 99 it is 0.
                uint end = (new_ext_index + 1) % max_ext_index;
                //
                start_rec = i;
                {
                    String entry_string = "Start: " + start_rec;
                    mnbl_list.AddEntry(em.nbl.filename, logtype, entry_string);
                }
                // Opens the retrieval on the log; the abort path and the normal end both close it
                // with end_retrieval.
                if(li.begin_retrieval() < 0)
                {
                    Log.append("  <color=FFFF0000>Unable to begin log retrieval for " + logtype.ToString() + ".<color=FF000000>");
                    ReportStatus("Unable to begin log retrieval for " + logtype.ToString() + ".");
                    return ErrorLog.report(ERROR_CODES.COMMAND_FAILED, 2, "Unable to begin log retrieval for " + logtype.ToString() + ".");
                }
                //
                ReturnStatus.log[logtype].fields.Success = ReturnStatus.ReturnLog.Fields.SUCCESS_CODE.FAILED_UNKNOWN;
                ReturnStatus.log[logtype].fields.StartTime = System.DateTime.Now;
                ReturnStatus.log[logtype].fields.StartRecord = i;
                ReturnStatus.log[logtype].fields.EndRecord = end;
                //
                Log.print("  Record ##########:######## |[YYYY/MM/DD HH:MM:SS.FF]");
                // Visits exactly records indices, reading failures included.
                while (cur_rec < records)
                {
                    // On abort the export files are closed and the log retrieval ended before
                    // handing off to _abort_exit.
                    if (_abort == true)
                    {
                        em.close();
                        li.end_retrieval();
                        return _abort_exit();
                    }
                    //
                    base_RecordObj ro;
                    rtn = li.retrieve_record_e(out ro, (int)i);
                    // NumRecords counts every attempt, good or bad; the success and error counts
                    // below split it.
                    ReturnStatus.log[logtype].fields.NumRecords += 1;
                    if (rtn > 0)
                    {
                        // The comparison is against the whole planned count, so either all good
                        // records are kept in memory or none are; exporting happens either way.
                        if (records < Settings.max_records_stored)
                            records_retrieved.Add(ro);
                        //
                        float per = ((float)cur_rec / (float)records);
                        Log.update("  Record " + String.Format("{0,8:X}", i) + ":" + String.Format("{0,8:X}", ro.record_num) + " | [" + ro.timestamp.ToString("yyyy/MM/dd HH:mm:ss.ff") + "]<color=FF0000FF><bar width=100,value=" + per.ToString("0.00") + ">");
                        //
                        if ((Settings.max_records_per_nbl[(int)logtype] > 0) && (num_rec >= Settings.max_records_per_nbl[(int)logtype]))
                        {
                            ReturnStatus.log[logtype].fields.EndRecord = (start_rec + cur_rec) % max_ext_index;
                            //
                            String nbl_filename = em.reopen_NBL(file_count);
                            ReturnStatus.log[logtype].fields.StartRecord = (start_rec + cur_rec + 1) % max_ext_index;
                            {
                                String entry_string = "Start: " + ReturnStatus.log[logtype].fields.StartRecord;
                                mnbl_list.AddEntry(nbl_filename, logtype, entry_string);
                            }
                            //
                            file_count++;
                            num_rec = 0;
                        }
                        //
                        rtn = em.export(ro);
                        // A failed export still counts the record as read, but adds to
                        // NumRecords_Error instead of NumRecords_Success.
                        if (rtn > 0)
                            ReturnStatus.log[logtype].fields.NumRecords_Success += 1;
                        else
                            ReturnStatus.log[logtype].fields.NumRecords_Error += 1;
                        // Counts only records that were read, so the split limit applies to
                        // records sent to the exporter.
                        num_rec++;
                        //
                        _update_currents(logtype, (int)cur_rec, (int)records);
                    }
                    else
                    {
                        // A read failure is counted and logged to the screen, to ErrorLog and to
                        // the status form, and the record is not exported; ro's number and
                        // timestamp are printed from whatever retrieve_record_e put out.
                        ReturnStatus.log[logtype].fields.NumRecords_Error += 1;
                        float per = ((float)cur_rec / (float)records);
                        Log.update("  <color=FFFF0000>Error " + String.Format("{0,8:X}", i) + ":" + String.Format("{0,8:X}", ro.record_num) + " | [" + ro.timestamp.ToString("yyyy/MM/dd HH:mm:ss.ff") + "]<color=FFFF0000><bar width=100,value=" + per.ToString("0.00") + ">");
                        ErrorLog.append("  Error in " + logtype.ToString() + " record " + i.ToString("X8") + ":" + ro.record_num.ToString("X8") + " | [" + ro.timestamp.ToString("yyyy/MM/dd HH:mm:ss.ff") + "].  Record not exported.");
                        // The negative code is cast to ERROR_CODES, so the message shows its enum
                        // name when one is defined.
                        ReportStatus("Error [" + (ERROR_CODES)rtn + "] in " + logtype.ToString() + " record.  Record not exported.");
                        // -1000 ends the retrieval at once and is returned as it is; any other
                        // error moves on to the next index.
                        if (rtn == -1000)
                            return rtn;
                    }
                    cur_rec++;
                    // Advances around the ring modulo its size, so index max - 1 is followed by 0.
                    i = (i + 1) % max_ext_index;
                }
                //
                {
                    Log.update("  " + records + " records parsed.", true);
                    // Replaces any earlier list; when records reached Settings.max_records_stored
                    // it is an empty list rather than null, so the null checks in the export
                    // methods still pass.
                    li.retrieved_records = records_retrieved;
                    rtn = em.close();
                    //
                    ReturnStatus.log[logtype].fields.RetrievalTime = DateTime.Now - ReturnStatus.log[logtype].fields.StartTime;
                    
                    // Final tally: any read or export error gives FAILED_ERROR_IN_DATA with the
                    // error count, no attempts at all gives FAILED_INVALID_DATA, and otherwise OK.
                    if (ReturnStatus.log[logtype].fields.NumRecords > 0)
                    {
                        if (ReturnStatus.log[logtype].fields.NumRecords_Error > 0)
                        {
                            ReturnStatus.log[logtype].fields.Success = ReturnStatus.ReturnLog.Fields.SUCCESS_CODE.FAILED_ERROR_IN_DATA;
                            ReturnStatus.log[logtype].fields.Message = "Records found with errors: " + ReturnStatus.log[logtype].fields.NumRecords_Error;
                        }
                        else
                            ReturnStatus.log[logtype].fields.Success = ReturnStatus.ReturnLog.Fields.SUCCESS_CODE.OK;
                    }
                    else
                    {
                        ReturnStatus.log[logtype].fields.Success = ReturnStatus.ReturnLog.Fields.SUCCESS_CODE.FAILED_INVALID_DATA;
                        ReturnStatus.log[logtype].fields.Message = "No records parsed.";
                    }

                    // A failure to end the retrieval is reported, but it changes neither the
                    // return value nor Success.
                    if (li.end_retrieval() < 0)
                    {
                        Log.append("  <color=FFFF0000>Unable to end log retrieval for " + logtype.ToString() + ".<color=FF000000>");
                        ReportStatus("Unable to end log retrieval for " + logtype.ToString() + ".");
                        ErrorLog.report(ERROR_CODES.COMMAND_FAILED, 3, "Unable to end log retrieval for " + logtype.ToString() + ".");
                    }
                }
                // Returns the number of indices visited, which includes records that failed.
                return (int)records;
            }
            catch (System.Threading.ThreadAbortException)
            {
                // A thread abort is handled like a cooperative abort; the runtime rethrows
                // ThreadAbortException at the end of this block unless ResetAbort is called, so
                // _abort_exit's logging runs but its value may not reach the caller.
                return _abort_exit();
            }
            catch (System.IO.IOException)
            {
                // Write failures from the export files land here; the log's ReturnStatus keeps
                // whatever the loop had set, and -1002 is returned.
                Log.append("  <color=FFFF0000>Unable to write log file for " + logtype.ToString() + ".<color=FF000000>");
                ReportStatus("Unable to write log file for " + logtype.ToString() + ".");
                ErrorLog.report(ERROR_CODES.UNABLE_TO_WRITE_FILE, 4, "Unable to write log file for " + logtype.ToString() + ".");
                return -1002;
            }
        }

        /// <summary>
        /// Writes a log's retrieved records to CSV. It returns -1 when the log has no entry and -2
        /// when nothing was retrieved; otherwise it returns the result of _export_log_CSV, which
        /// handles only WAVEFORM and PQ_LOG.
        /// </summary>
        public static int export_log_CSV(String root_folder, LOG_TYPES logtype)
        {
            if (GLOBALS.device.logs[logtype] == null)
                return -1;
            if (GLOBALS.device.logs[logtype].retrieved_records == null)
                return -2;
            DirectoryInterface di = _setup_export_log_CSV(root_folder, logtype);
            if (di != null)
                return _export_log_CSV(di, logtype);
            else
                return -5;
        }
        /// <summary>
        /// Exports a retrieved log through the device's NBL writer into
        /// root/designation_serial/logs\TYPE/nbl under a timestamped name, then copies that file
        /// one folder up as TYPE.nbl. Returns 1, or -2 when the export failed but the file was
        /// still closed and copied; -5 and -6 mean a missing log or missing records, and -1, -3 and
        /// -4 mean open, close and copy failures.
        /// </summary>
        public static int export_log_NBL(String root_folder, LOG_TYPES logtype)
        {
            if (GLOBALS.device.logs[logtype] == null)
                return -5;
            if (GLOBALS.device.logs[logtype].retrieved_records == null)
                return -6;
            String meter_root_dir = "";
            String nbl_filename = "";
            //
            meter_root_dir = LogRetrievalManager.get_meter_root_folder(root_folder);
            meter_root_dir = util.make_filename(meter_root_dir, @"logs\" + logtype.ToString());
            meter_root_dir = util.make_filename(meter_root_dir, "nbl");

            //
            DirectoryInterface di = new di_FileSystem();
            di.location = meter_root_dir;
            di.mode = DI_MODE.CREATE;
            //
            nbl_filename = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".nbl";
            //
            FileInterface fi = di.query_fi();
            fi.filename = nbl_filename;
            fi.mode = FI_OPEN_MODE.WRITE_ONLY;


            Log.print("Exporting " + logtype.ToString() + " to '<color=FF006600>" + util.make_filename(meter_root_dir, nbl_filename) + "<color=FF000000>'.");
            Log.print("  Opening... ");
            //
            int rtn = fi.open();
            if (rtn > 0)
                Log.append("<color=FF0000FF>Success.");
            else
            {
                Log.append("<color=FFFF0000>Failed: " + rtn.ToString() + ".");
                return -1;
            }
            //
            if (_abort == true)
                return _abort_exit();
            //
            Log.print("  Exporting... ");
            // The device writes the log itself; retrieved_records was only checked for null above.
            rtn = GLOBALS.device.export(fi, logtype, EXPORT_FORMAT.NBL_LOG);
            int rtn_count;
            if (rtn > 0)
            {
                Log.append("<color=FF0000FF>Success.");
                rtn_count = 1;
            }
            else
            {
                Log.append("<color=FFFF0000>Failed: " + rtn.ToString() + ".");
                rtn_count = -2;
            }
            //
            if (_abort == true)
                return _abort_exit();
            //
            Log.print("  Closing the file... ");
            rtn = fi.close();
            if (rtn > 0)
                Log.append("<color=FF0000FF>Success.");
            else
            {
                Log.append("<color=FFFF0000>Failed: " + rtn.ToString() + ".");
                return -3;
            }
            //
            if (_abort == true)
                return _abort_exit();
            //
            Log.print("  Copying the backup to the log folder... ");
            // A second directory interface points at the same nbl folder; move_up steps to its
            // parent, the logs\TYPE folder, where the fixed-name copy goes.
            DirectoryInterface di_log_folder = new di_FileSystem();
            di_log_folder.location = meter_root_dir;
            //
            di_log_folder.open();
            di_log_folder.move_up();
            FileInterface fi_log_folder = di_log_folder.query_fi();
            fi_log_folder.filename = logtype.ToString() + ".nbl";
            // The copy's result is cast to int, and any value above 0 counts as success.
            rtn = (int)fi.copy(fi_log_folder);
            //
            if (rtn > 0)
                Log.append("<color=FF0000FF>Success.");
            else
            {
                Log.append("<color=FFFF0000>Failed: " + rtn.ToString() + ".");
                return -4;
            }
            //
            return rtn_count;
        }

        /// <summary>
        /// Routes NBL and CSV exports; any other format returns -1.
        /// </summary>
        public static int export_log(String root_folder, EXPORT_FORMAT format, LOG_TYPES logtype)
        {
            switch (format)
            {
                case EXPORT_FORMAT.NBL_LOG:
                    return export_log_NBL(root_folder, logtype);
                case EXPORT_FORMAT.TEXT_FILE_CSV:
                    return export_log_CSV(root_folder, logtype);
                default:
                    return -1;
            }
        }
        
        /// <summary>
        /// Writes the programmable settings as a flat file into
        /// root/designation_serial/prog_settings under a timestamped .nps name. Failures return the
        /// raw open or export code rather than a fixed one.
        /// </summary>
        public static int export_ps_FLAT_FILE(String root_folder)
        {
            String PqmPath = LogRetrievalManager.get_meter_root_folder(root_folder);
            //
            DirectoryInterface ps_di = new di_FileSystem();
            ps_di.location = util.make_filename(PqmPath, "prog_settings");
            ps_di.mode = DI_MODE.CREATE;
            
            int rtn = ps_di.open();
            if (rtn <= 0)
            {
                Log.print("<color=FFFF0000>Failed to export Programmable Settings: <color=FF660000>ps_di.open()<color=FFFF0000> = " + rtn + ".");
                return rtn;
            }
            //
            if (_abort == true)
                return _abort_exit();
            //
            FileInterface ps_fi = ps_di.query_fi();
            ps_fi.filename = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".nps";
            ps_fi.mode = FI_OPEN_MODE.WRITE_ONLY;
            //
            rtn = ps_fi.open();
            if (rtn <= 0)
            {
                Log.print("<color=FFFF0000>Failed to export Programmable Settings: <color=FF660000>ps_fi.open()<color=FFFF0000> = " + rtn + ".");
                return rtn;
            }
            //
            if (_abort == true)
                return _abort_exit();
            //
            Log.print("Exporting Programmable Settings to '<color=FF00FF00>"+util.make_filename(ps_di.location, ps_fi.filename)+"<color=FF000000>'.");
            rtn = GLOBALS.device.ps.export(ps_fi, EXPORT_FORMAT.FLAT_FILE);
            // The file is closed whatever the export returned, and the close result is not part of
            // the return value.
            ps_fi.close();
            if (rtn > 0)
                Log.append("<color=FF0000FF>Success.");
            else
                Log.append("<color=FFFF0000>Failed: " + rtn.ToString() + ".");
            return rtn;
        }
        public static int export_ps(String root_folder, EXPORT_FORMAT format)
        {
            switch (format)
            {
                case EXPORT_FORMAT.FLAT_FILE:
                    return export_ps_FLAT_FILE(root_folder);
                default:
                    return -1;
            }
        }
        
        /// <summary>
        /// Writes each retrieved waveform record to its own CSV, named by its record number in hex
        /// and its timestamp. Null entries are skipped, and a failed record export is only logged,
        /// while a failed open returns -1 and a failed close -3.
        /// </summary>
        protected static int _export_wave_CSV(DirectoryInterface di)
        {
            RecordList rl = GLOBALS.device.logs[LOG_TYPES.WAVEFORM].retrieved_records;
            Log.print("Exporting " + LOG_TYPES.WAVEFORM.ToString() + "<color=FF006600><bar width=20,value=0> '<color=FF006600>" + di.location + "<color=FF000000>'.");
            // The progress total is set to the list size before the loop.
            current_record = 0;
            current_total_records = rl.Count;
            for (int i = 0; i < rl.Count; i++)
            {
                base_RecordObj ro = rl[i];
                if (ro != null)
                {
                    String str = util.toHex((int)ro.record_num) + "_" + ro.timestamp.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv";
                    FileInterface fi = di.query_fi();
                    fi.filename = str;
                    fi.mode = FI_OPEN_MODE.WRITE_ONLY;
                    float per = ((float)i / (float)rl.Count);
                    Log.update("Exporting " + LOG_TYPES.WAVEFORM.ToString() + "<color=FF006600><bar width=20,value=" + per.ToString("0.00") + "> '<color=FF006600>" + util.make_filename(di.location, str) + "<color=FF000000>'.");
                    //
                    int rtn = fi.open();
                    if (rtn <= 0)
                    {
                        Log.print("  <color=FFFF0000>Open Failed: " + rtn.ToString() + ".");
                        return -1;
                    }
                    if (_abort == true)
                        return _abort_exit();
                    //
                    rtn = ro.export(fi, EXPORT_FORMAT.TEXT_FILE_CSV);
                    if (rtn <= 0)
                    {
                        Log.print("  <color=FFFF0000>Export Failed: " + rtn.ToString() + ".");
                    }
                    if (_abort == true)
                        return _abort_exit();
                    //
                    rtn = fi.close();
                    if (rtn <= 0)
                    {
                        Log.print("  <color=FFFF0000>Close Failed: " + rtn.ToString() + ".");
                        return -3;
                    }
                }
            }
            Log.update("Exporting " + LOG_TYPES.WAVEFORM.ToString() + ".");
            Log.print("  <color=FF0000FF>Success<color=FF000000>.");
            return 1;
        }
        /// <summary>
        /// Writes all retrieved PQ records into one CSV named after the first record's number and
        /// timestamp; the file is opened once before the loop and closed once after. Returns -4 for
        /// an empty list, -1, -2 and -3 for open, export and close failures, and 1 on success.
        /// </summary>
        protected static int _export_pq_CSV(DirectoryInterface di)
        {
            RecordList rl = GLOBALS.device.logs[LOG_TYPES.PQ_LOG].retrieved_records;
            if (rl.Count <= 0)
                return -4;
            //
            Log.print("Exporting " + LOG_TYPES.PQ_LOG.ToString() + " to CSV <color=FF006600><bar width=20,value=0> '<color=FF006600>" + di.location + "<color=FF000000>'.");
            base_RecordObj ro = rl[0];
            current_record = 0;
            current_total_records = rl.Count;
            String str = util.toHex((int)ro.record_num) + "_" + ro.timestamp.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv";
            FileInterface fi = di.query_fi();
            fi.filename = str;
            fi.mode = FI_OPEN_MODE.WRITE_ONLY;
            // Open it once, then operate on it....
            int rtn = fi.open();
            if (rtn <= 0)
            {
                Log.print("  <color=FFFF0000>Open Failed: " + rtn.ToString() + ".");
                return -1;
            }
            //
            for (int i = 0; i < rl.Count; i++)
            {
                ro = rl[i];
                if (ro != null)
                {
                    float per = ((float)i / (float)rl.Count);
                    Log.update("Exporting " + LOG_TYPES.PQ_LOG.ToString() + "<color=FF006600><bar width=20,value=" + per.ToString("0.00") + "> '<color=FF006600>" + util.make_filename(di.location, str) + "<color=FF000000>'.");
                    if (_abort == true)
                        return _abort_exit();
                    //
                    rtn = ro.export(fi, EXPORT_FORMAT.TEXT_FILE_CSV);
                    if (rtn <= 0)
                    {
                        Log.print("  <color=FFFF0000>Export Failed: " + rtn.ToString() + ".");
                        return -2;
                    }
                    //
                    if (_abort == true)
                        return _abort_exit();
                }
            }
            // Close it once now, done with it
            rtn = fi.close();
            if (rtn <= 0)
            {
                Log.print("  <color=FFFF0000>Close Failed: " + rtn.ToString() + ".");
                return -3;
            }
            Log.update("Exporting " + LOG_TYPES.PQ_LOG.ToString() + " to CSV.");
            Log.print("  <color=FF0000FF>Success<color=FF000000>.");
            return 1;
        }

        /// <summary>
        /// Only WAVEFORM and PQ_LOG have CSV writers; other log types return -1.
        /// </summary>
        protected static int _export_log_CSV(DirectoryInterface di, LOG_TYPES logtype)
        {
            switch (logtype)
            {
                case LOG_TYPES.WAVEFORM:
                    return _export_wave_CSV(di);
                case LOG_TYPES.PQ_LOG:
                    return _export_pq_CSV(di);
                default:
                    return -1;
            }
        }
        /// <summary>
        /// Builds a directory interface for root/designation_serial/logs\TYPE/csv in CREATE mode
        /// without opening it; callers create files through query_fi.
        /// </summary>
        protected static DirectoryInterface _setup_export_log_CSV(String root_folder, LOG_TYPES logtype)
        {
            String meter_root_dir = "";

            meter_root_dir = LogRetrievalManager.get_meter_root_folder(root_folder);
            meter_root_dir = util.make_filename(meter_root_dir, @"logs\" + logtype.ToString());
            meter_root_dir = util.make_filename(meter_root_dir, "csv");

            //
            DirectoryInterface di = new di_FileSystem();
            di.location = meter_root_dir;
            di.mode = DI_MODE.CREATE;
            //
            return di;
        }

        /// <summary>
        /// Names the per-meter folder as root_folder joined by util.make_filename with
        /// designation_serial, so designation X and serial 123 give the folder X_123 under
        /// root_folder. It reads GLOBALS.device.ps and meterid, so both must be loaded before any
        /// export.
        /// </summary>
        public static String get_meter_root_folder(String root_folder)
        {
            String designation = GLOBALS.device.ps.meter_id.meter_designation;
            String serial_number = GLOBALS.device.meterid.serial_number;
            
            return util.make_filename(root_folder, designation + "_" + serial_number);
        }
    }
}
