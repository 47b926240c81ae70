/*
 * Tracks the application's exit status and writes a per-run return log when the program ends.
 * SetReturnCode keeps the most severe code in Environment.ExitCode. ControlledExit turns that code
 * into a SUCCESS_CODE on the MASTER entry, optionally opens the day's error log in Notepad, then
 * appends every entry of the shared static ReturnLog to its .ret file. The log is null until
 * init() runs, which Settings.init does before giving it a filename, so init must come before any
 * use of log or ControlledExit. ReturnLog keeps LogStatus entries looked up by LOG_TYPES and
 * created on first access, and each Fields object prints only the values that were assigned.
 */
using System;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using RALDARA.Utilities;
using RALDARA.LogRetrieval.Logs;

namespace RALDARA.LogRetrieval.Utilities
{
    public class ReturnStatus
    {
        /// <summary>
        /// Magnitude orders severity: OK 0, ABORTED 1, ERROR 1000, INDETERMINATE_ERROR 1100,
        /// CRITICAL_ERROR 1200. SetReturnCode compares absolute values and relies on this ordering.
        /// </summary>
        public enum CODES { CRITICAL_ERROR = -1200, INDETERMINATE_ERROR = -1100, ERROR = -1000, 
                                        ABORTED = -1, OK = 0 };

        /// <summary>
        /// Shared return log; null until init() is called (Settings.init does this), so
        /// ControlledExit and any reader of log[...] depend on that call having happened.
        /// </summary>
        public static ReturnLog		log;

        /// <summary>
        /// Only raises severity: the new code replaces the current exit code when its magnitude is
        /// at least the current one. With ExitCode at ERROR (-1000), ABORTED (-1) is ignored
        /// because 1000 &gt; 1, while CRITICAL_ERROR (-1200) replaces it because 1000 &lt;= 1200.
        /// OK (0) therefore only sticks while the exit code is still 0.
        /// </summary>
        public static void SetReturnCode(ReturnStatus.CODES retcode)
        {
            if ((int)Math.Abs(Environment.ExitCode) <= Math.Abs((int)retcode))
                Environment.ExitCode = (int)retcode;
        }

        public static int GetReturnCode() { return Environment.ExitCode; }

        /// <summary>
        /// Builds output_location + "\" + ERROR_LOG_NAME + "__" + date + ".txt"; with the name
        /// Settings sets, this is LogRetrieval_error_log__yyyy-MM-dd.txt. A negative offset moves
        /// back that many days, so -1 names the previous day's file. The path is only predicted
        /// from these parts; nothing here checks that the file exists.
        /// </summary>
        public static string GuesstimateErrorLogFilename(int dayOffsetFromNow)
        {
            DateTime dt = DateTime.Now;
            if (dayOffsetFromNow != 0)
                dt = dt.AddDays((double) dayOffsetFromNow);
            return ErrorLog.output_location + @"\" + ErrorLog.ERROR_LOG_NAME + @"__" + dt.ToString("yyyy-MM-dd") + ".txt";
        }

        // These conditions should no longer trigger exits from other parts of the application... instead, the application
        //  should exit itself in a controlled manner with Exit() and Exit(int retval) calls.  When an exit is triggered,
        //  ReturnStatus.ControlledExit() should be triggered to complete the return status of the application.
        public static int ControlledExit()
        {
            // Reads Environment.ExitCode back as a CODES value; an exit code matching no member
            // falls to default and leaves the MASTER Success untouched.
            switch ((CODES)Environment.ExitCode)
            {
                case CODES.OK:
                    ReturnStatus.log[LOG_TYPES.MASTER].fields.Success = ReturnLog.Fields.SUCCESS_CODE.OK;
                    break;
                case CODES.ERROR:
                    // Opens the error log only when the shell_error_log registry setting is true.
                    // Today's file is tried first, then yesterday's, which covers a log whose date
                    // differs from the exit day; if neither exists, nothing is started.
                    if (Settings.shell_error_log)
                    {
                        Process notepad = new Process();
                        notepad.StartInfo.FileName = "Notepad";
                        notepad.StartInfo.Arguments = ReturnStatus.GuesstimateErrorLogFilename(0);
                        if (!System.IO.File.Exists(notepad.StartInfo.Arguments))
                        {
                            notepad.StartInfo.Arguments = ReturnStatus.GuesstimateErrorLogFilename(-1);
                        }                        
                        notepad.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                        if(System.IO.File.Exists(notepad.StartInfo.Arguments))
                            notepad.Start();
                    }
                    // Plain ERROR is recorded as FAILED_UNKNOWN, the same outcome as the two more
                    // severe codes below.
                    ReturnStatus.log[LOG_TYPES.MASTER].fields.Success = ReturnLog.Fields.SUCCESS_CODE.FAILED_UNKNOWN;
                    break;
                // CRITICAL_ERROR and INDETERMINATE_ERROR share one branch that does the same work
                // as ERROR.
                case CODES.CRITICAL_ERROR:
                case CODES.INDETERMINATE_ERROR:
                    if (Settings.shell_error_log)
                    {
                        Process notepad = new Process();
                        notepad.StartInfo.FileName = "Notepad";
                        notepad.StartInfo.Arguments = ReturnStatus.GuesstimateErrorLogFilename(0);
                        if (!System.IO.File.Exists(notepad.StartInfo.Arguments))
                        {
                            notepad.StartInfo.Arguments = ReturnStatus.GuesstimateErrorLogFilename(-1);
                        }   
                        notepad.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                        if (System.IO.File.Exists(notepad.StartInfo.Arguments))
                            notepad.Start();
                    }
                    ReturnStatus.log[LOG_TYPES.MASTER].fields.Success = ReturnLog.Fields.SUCCESS_CODE.FAILED_UNKNOWN;
                    break;
                case CODES.ABORTED:
                    ReturnStatus.log[LOG_TYPES.MASTER].fields.Success = ReturnLog.Fields.SUCCESS_CODE.ABORTED;
                    break;
                default:
                    break;
            }
            // Reading log[MASTER] creates the MASTER entry if no branch did. When Success was
            // never assigned (the default case), the getter returns the enum's zero value OK for
            // this message, yet Fields.ToString omits the Success line because its set flag is
            // still false.
            MsgLog.report("Application Exiting with status code: " + ReturnStatus.log[LOG_TYPES.MASTER].fields.Success.ToString(), MsgLog.InfoType.ANY_VERBOSE_ERROR_MESSAGE);
            // Appends every status entry to the .ret file; the export result is discarded, and the
            // exit code is returned as it stands.
            ReturnStatus.log.Export();
            return Environment.ExitCode;
        }

        /// <summary>
        /// Replaces the shared log with a fresh ReturnLog, so calling it again mid-run drops every
        /// status collected so far.
        /// </summary>
        public static void init()
        {
            log = new ReturnLog();
        }

        /// <summary>
        /// Private, so outside code cannot create instances; all members are used statically.
        /// </summary>
        private ReturnStatus()
        {
            init();
        }

        /// <summary>
        /// Log object that allows to track the status of the return status.
        /// </summary>
        public class ReturnLog
        {
            /// <summary>
            /// Names the file from the process id padded to at least four digits and the current
            /// time to the minute: pid 42 gives 0042_yyyy-MM-dd_HH-mm.ret, and pid 123456 gives
            /// 123456_..., since d4 sets only a minimum width. The name is joined to the executable
            /// path via util.make_filename; Settings.init later replaces it with a name under
            /// ErrorLog.output_location.
            /// </summary>
            public ReturnLog()
            {
                int processID = System.Diagnostics.Process.GetCurrentProcess().Id;
                string processIDStr = String.Format("{0:d4}", processID);
                string str = processIDStr + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm") + ".ret";
                this.filename = util.make_filename(Application.ExecutablePath, str);

                this._statuses = new ArrayList();
            }

            public const string FILETAG		= "LogRetrieval_ReturnLog";
            public const int	FILEVERSION	= 1;

            #region Accessors
            private string _filename;
            public string filename
            {
                get
                {
                    return _filename;
                }
                // Creates the target directory before storing the path, so append can open the
                // file later; CreateDirectory does nothing if the directory exists. If splitting
                // or creating throws, the exception is swallowed and _filename keeps its previous
                // value, which is null if the first assignment fails.
                set
                {
                    try
                    {
                        string pathname;
                        string filename;

                        util.split_filename(value, out pathname, out filename);
                        DirectoryInfo dir = System.IO.Directory.CreateDirectory(pathname);
                        _filename = value;
                    }
                    catch(Exception)
                    {
                        return;
                    }
                }
            }
            /// <summary>
            /// LogStatus objects in insertion order; Export writes them in this order.
            /// </summary>
            private ArrayList _statuses;
            /// <summary>
            /// Lookup is a linear scan by type. The getter never returns null: a missing type gets
            /// a new empty LogStatus appended and returned, so merely reading log[X] adds an entry
            /// that Export will write. The setter swaps an existing entry at the same position, or
            /// stamps the type on value and appends it.
            /// </summary>
            public LogStatus this[LOG_TYPES logtype]
            {
                get
                {
                    for (int i = 0; i < this._statuses.Count; i++)
                    {
                        LogStatus tmp = (LogStatus)(this._statuses[i]);
                        if (tmp.type == logtype)
                            return tmp;// it is not necessary to have an explicit break; here after a return
                    }
                    // none were found, so we are going to create one, add it to our return status vector, and then return it
                    LogStatus new_status = new LogStatus();
                    new_status.type = logtype;
                    this._statuses.Add(new_status);
                    return new_status;
                }
                set
                {
                    LogStatus ls = null;
                    int i = 0;
                    for (i = 0; i < _statuses.Count; i++)
                    {
                        ls = (ReturnLog.LogStatus)_statuses[i];
                        if(ls.type == logtype)
                            break;
                    }
                    if (i < _statuses.Count)
                    {
                        _statuses[i] = value;
                    }
                    else
                    {
                        value.type = logtype;
                        _statuses.Add(value);
                    }
                }
            }

            #endregion

            #region Exports
            /// <summary>
            /// Writes each entry in list order and stops at the first result other than SUCCESS,
            /// returning that result, so later entries are not written. An empty list returns
            /// SUCCESS without touching the file.
            /// </summary>
            public int Export()
            {
                int retval = (int)ERROR_CODES.SUCCESS;
                for (int i = 0; i < _statuses.Count; i++)
                {
                    retval = Export(((LogStatus)_statuses[i]).type);
                    if (retval != (int)ERROR_CODES.SUCCESS)
                        break;
                }
                return retval;
            }

            /// <summary>
            /// Goes through the indexer, so exporting a type with no entry first creates an empty
            /// one and writes only its type-name line.
            /// </summary>
            public int Export(LOG_TYPES type)
            {
                LogStatus ls = this[type];
                string outstr = ls.ToString();
                return append(outstr);
            }

            /// <summary>
            /// Opens the file in append mode, which creates it when it is missing, so repeated
            /// exports within one run accumulate. Any failure (null or bad path, IO error) is
            /// caught and reported as INVISIBLE_ERROR. The returned int is whatever ErrorLog.report
            /// gives for the code, and Export compares it with ERROR_CODES.SUCCESS.
            /// </summary>
            private int append(string str)
            {
                FileStream fs;
                try
                {
                    fs = new FileStream(filename, FileMode.Append, FileAccess.Write);
                    StreamWriter sw = new StreamWriter(fs);
                    // WriteLine adds a newline after the block from LogStatus.ToString, which
                    // already ends in "\r\n\r\n", so entries are separated by blank lines.
                    sw.WriteLine(str);
                    // Closing the writer flushes the buffered text and also closes the underlying
                    // FileStream.
                    sw.Close();
                    fs.Close();
                }
                catch (Exception e)
                {
	                e.ToString();
                    return ErrorLog.report(ERROR_CODES.INVISIBLE_ERROR);
                }
                return ErrorLog.report(ERROR_CODES.SUCCESS);
            }
            #endregion

            #region F_field
            /// <summary>
            /// Pairs a log type with its Fields. Both constructors build an empty Fields; the
            /// parameterless one, used by the indexer, defaults the type to MASTER before the
            /// indexer overwrites it.
            /// </summary>
            public class LogStatus
            {
                public LOG_TYPES type;
                public Fields fields;
                public LogStatus()
                {
                    init(LOG_TYPES.MASTER);

                }
                
                public LogStatus(LOG_TYPES logtype)
                {
                    init(logtype);
                }

                private void init(LOG_TYPES logtype)
                {
                    type = logtype;
                    fields = new ReturnStatus.ReturnLog.Fields();
                }

                public override string ToString()
                {
                    string ret = "";
                    string typestr;
                    // MASTER is written by explicit name and other types by their enum name. With
                    // Success set to OK the result is "MASTER\r\n , Success, OK\r\n\r\n"; with
                    // fields null it is an empty string.
                    typestr = (this.type==LOG_TYPES.MASTER)?"MASTER":this.type.ToString();
                    if (this.fields != null)
                    {
                        ret += typestr + "\r\n";
                        ret += this.fields.ToString() + "\r\n";
                    }
                    return ret;
                } 
            }

            /// <summary>
            /// Holds one run's statistics, each paired with a _set_ flag raised by its setter, so
            /// ToString can tell an assigned zero from a field that was never assigned.
            /// </summary>
            public class Fields
            {
                #region enums
                public enum SUCCESS_CODE { OK, ABORTED, FAILED_INVALID_DATA, FAILED_ERROR_IN_DATA, FAILED_UNKNOWN };
                #endregion
                #region fields
                private   SUCCESS_CODE	            _success;
                private   string		            _message;
                private   TimeSpan	                _retrieval_time;
                private   UInt32		            _start_record;
                private   UInt32		            _end_record;
                private   UInt32	                _num_records;
                private   UInt32					_num_records_success;
                private	  UInt32					_num_records_error;
                private   string		            _output_file_NBL;
                private   DateTime	                _start_time;
                private   CmdLineList               _cmd_line;
                private   UInt32                   _processID;
                #endregion
                #region nominal put/get
                /// <summary>
                /// Every setter below follows this pattern: store the value and mark it assigned.
                /// Nothing clears a flag, so once a field is written it is printed on every later
                /// export.
                /// </summary>
                public SUCCESS_CODE Success
                {
                    get
                    {
         	            return _success;
                    }
                    set
                    {
         	            _success = value;
                        _set_success = true;
                    }
                }

                public string Message
                {
                    get
                    {
         	            return _message;
                    }
                    set
                    {
         	            _message = value;
                        _set_message = true;
                    }
                }

                public TimeSpan RetrievalTime
                {
                    get
                    {
         	            return _retrieval_time;
                    }
                    set
                    {
         	            _retrieval_time = value;
                        _set_retrieval_time = true;
                    }
                }
                public UInt32 StartRecord
                {
                    get
                    {
         	            return _start_record;
                    }
                    set
                    {
         	            _start_record = value;
                        _set_start_record = true;
                    }
                }
                public UInt32 EndRecord
                {
                    get
                    {
         	            return _end_record;
                    }
                    set
                    {
         	            _end_record = value;
                        _set_end_record = true;
                    }
                }
                public UInt32 NumRecords
                {
                    get
                    {
         	            return _num_records;
                    }
                    set
                    {
         	            _num_records = value;
                        _set_num_records = true;
                    }
                }
                public UInt32 NumRecords_Success
                {
                    get
                    {
         	            return _num_records_success;
                    }
                    set
                    {
         	            _num_records_success = value;
                        _set_num_records_success = true;
                    }
                }
                public UInt32 NumRecords_Error
                {
                    get
                    {
         	            return _num_records_error;
                    }
                    set
                    {
         	            _num_records_error = value;
                        _set_num_records_error = true;
                    }
                }
                public string OutputFile_NBL
                {
                    get
                    {
         	            return _output_file_NBL;
                    }
                    set
                    {
         	            _output_file_NBL = value;
                        _set_output_file_NBL = true;
                    }
                }
                public DateTime StartTime
                {
                    get
                    {
         	            return _start_time;
                    }
                    set
                    {
         	            _start_time = value;
                        _set_start_time = true;
                    }
                }
                public CmdLineList CmdLine
                {
                    get
                    {
         	            return _cmd_line;
                    }
                    set
                    {
         	            _cmd_line = value;
                        _set_cmd_line = true;
                    }
                }
                public UInt32 ProcessID
                {
                    get
                    {
         	            return _processID;
                    }
                    set
                    {
         	            _processID = value;
                        _set_processID = true;
                    }
                }
                #endregion
                /// <summary>
                /// Emits one " , Name, value" line per assigned field in this fixed order, whatever
                /// order they were set in. With Success = FAILED_UNKNOWN and NumRecords = 5 the
                /// result is " , Success, FAILED_UNKNOWN\r\n , NumRecords, 5\r\n"; with nothing
                /// assigned it is empty.
                /// </summary>
                public override string ToString()
                {
                    string ret = "";
                    if (this._set_success)
                        ret += " , Success, " + this._success + "\r\n";
                    if (this._set_message)
                        ret += " , Message, " + this._message + "\r\n";
                    if (this._set_retrieval_time)
                        ret += " , RetrievalTime, " + this._retrieval_time + "\r\n";
                    if (this._set_start_record)
                        ret += " , StartRecord, " + this._start_record + "\r\n";
                    if (this._set_end_record)
                        ret += " , EndRecord, " + this._end_record + "\r\n";
                    if (this._set_num_records)
                        ret += " , NumRecords, " + this._num_records + "\r\n";
                    if (this._set_num_records_success)
                        ret += " , NumRecords_Success, " + this._num_records_success + "\r\n";
                    if (this._set_num_records_error)
                        ret += " , NumRecords_Error, " + this._num_records_error + "\r\n";
                    if (this._set_output_file_NBL)
                        ret += " , OutputFile_NBL, " + this._output_file_NBL + "\r\n";
                    if (this._set_start_time)
                        ret += " , StartTime, " + this._start_time + "\r\n";
                    // CmdLine expands to one line per list entry rather than one joined line; an
                    // empty list adds nothing.
                    if (this._set_cmd_line)
                    {
                        for (int i = 0; i < this._cmd_line.Count; i++)
                            ret += " , CmdLine, " + this._cmd_line[i] + "\r\n";
                    }
                    if (this._set_processID)
                        ret += " , ProcessID, " + this._processID + "\r\n";

                    return ret;
                }
                #region Set Flags
                private bool _set_success;
                private bool _set_message;
                private bool _set_retrieval_time;
                private bool _set_start_record;
                private bool _set_end_record;
                private bool _set_num_records;
						private bool _set_num_records_success;
						private bool _set_num_records_error;
                private bool _set_output_file_NBL;
                private bool _set_start_time;
                private bool _set_cmd_line;
                private bool _set_processID;
                #endregion
                /// <summary>
                /// Starts with every flag false, so a new Fields prints nothing until a setter
                /// runs.
                /// </summary>
                public Fields()
                {
                    this._set_success = false;
                    this._set_message = false;
                    this._set_retrieval_time = false;
                    this._set_start_record = false;
                    this._set_end_record = false;
                    this._set_num_records = false;
                    this._set_num_records_success = false;
                    this._set_num_records_error = false;
                    this._set_output_file_NBL = false;
                    this._set_start_time = false;
                    this._set_cmd_line = false;
                    this._set_processID = false;
                }
            }
            #endregion
        }        
    }
}
