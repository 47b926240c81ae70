/*
 * Tracks the process exit code and a per-log-type status record, then writes those records as text
 * to a return file when the application exits. SetReturnCode raises Environment.ExitCode by
 * magnitude as problems occur, and ControlledExit maps the final code onto the MASTER entry's
 * Success field before exporting. The static log must be created by init before ControlledExit
 * runs, since ControlledExit dereferences it. ReturnLog keeps LogStatus entries in an ArrayList
 * keyed by LOG_TYPES, and each LogStatus's Fields prints only the values that were assigned.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;

using RALDARA.Utilities;
using RALDARA.FtpLogRetrieval.Logs;

namespace RALDARA.FtpLogRetrieval.Utilities
{
	public class ReturnStatus
	{
		/// <summary>
		/// Replaced wholesale by each init call, which drops any statuses gathered so far.
		/// </summary>
		public static ReturnLog log;

		/// <summary>
		/// Failure codes are negative and grow in magnitude with severity, which is what
		/// SetReturnCode's comparison relies on.
		/// </summary>
		public enum CODES { CRITICAL_ERROR = -1200, INDETERMINATE_ERROR = -1100, ERROR = -1000, ABORTED = -1, OK = 0 };

		/// <summary>
		/// Keeps the code with the larger magnitude: with ExitCode at -1000 (ERROR), passing
		/// ABORTED (-1) returns early since 1000 &gt; 1, while CRITICAL_ERROR (-1200) replaces it
		/// since 1000 &gt; 1200 is false. OK (0) can never replace a nonzero code, and an equal
		/// magnitude just rewrites the same value.
		/// </summary>
		public static void SetReturnCode( CODES retcode)
		{
			//critcal error will not be overwritten...
			if (Math.Abs(Environment.ExitCode) > Math.Abs((int)retcode))
				return;
			else
				Environment.ExitCode = (int)retcode;
		}

		/// <summary>
		/// Exits the application with an Environment.ExitCode Status code compatible with
		/// the RALDARA FileRetrieval Return Code definitions.
		/// 
		/// Status Codes are set when a warning has occurred before, this consistent status
		/// code access can only be acesssed via a single function so that this can be 
		/// consolidated later
		/// </summary>
		/// <returns></returns>
		public static int ControlledExit()
		{
			//only case, Object retcode is set to something
			switch ((CODES) Environment.ExitCode)
			{
				// All three error codes collapse to FAILED_UNKNOWN; an ExitCode that matches no
				// CODES member hits no case, and Success keeps whatever value was set earlier.
				case CODES.CRITICAL_ERROR:
				case CODES.INDETERMINATE_ERROR:
				case CODES.ERROR:
					log[LOG_TYPES.MASTER].fields.Success = ReturnStatus.ReturnLog.Fields.SUCCESS_CODE.FAILED_UNKNOWN;
					break;
				case CODES.OK:
					log[LOG_TYPES.MASTER].fields.Success = ReturnStatus.ReturnLog.Fields.SUCCESS_CODE.OK;
					break;
				case CODES.ABORTED:
					log[LOG_TYPES.MASTER].fields.Success = ReturnStatus.ReturnLog.Fields.SUCCESS_CODE.ABORTED;
					break;
			}

			// Reading log[MASTER] creates the MASTER entry if nothing else did.
			MsgLog.report("Application Exiting with status code: " + log[LOG_TYPES.MASTER].fields.Success.ToString(), MsgLog.InfoType.IMPORTANT_INFO);
			// Export's result is ignored; the value returned is the exit code SetReturnCode
			// settled on.
			log.Export();
			return Environment.ExitCode;
		}


		/// <summary>
		/// Settings' initialization calls this and then replaces the new log's default file name.
		/// </summary>
		public static void init()
		{
			//create the log
			log = new ReturnLog();
		}

		private ReturnStatus()
		{
			//default constructor
			init();
		}

		/// <summary>
		/// Holds one LogStatus per log type and appends their text to filename on Export.
		/// </summary>
		public class ReturnLog
		{
			public const string FILETAG = "FtpLogRetrieval_ReturnLog";
			public const int FILEVERSION = 1;

			private string _filename;

			/// <summary>
			/// Holds LogStatus objects; lookups are linear scans matching on type.
			/// </summary>
			private System.Collections.ArrayList _statuses;

			public string filename
			{
				get { return _filename; }
				// Creates the target folder first; if splitting the path or creating the folder
				// throws, the exception is swallowed and _filename keeps its previous value, which
				// is null before the first successful set.
				set 
				{
					//Make directory if it doesnt exist as well
					try
					{
						string dir, fname;
						util.split_filename(value, out dir, out fname);

						//Create the directory... just in case
						Directory.CreateDirectory(dir);

						_filename = value;
					}
					catch (System.Exception)
					{
						//ignore errors...
					}
				}
			}

			//Should be indexed by LOG_TYPE... allowing easy change
			public LogStatus this[LOG_TYPES logtype]
			{
				// Reading a type that has no entry adds a new LogStatus for it, so every type ever
				// read is later written by Export. With duplicate types the first match wins.
				get
				{
					//search... and see if there is a different one...
					for (int i = 0; i < _statuses.Count; i++)
					{
						LogStatus ls = (LogStatus) _statuses[i];
						if (ls.type == logtype)
							return ls;
					}

					//otherwise create one....
						LogStatus mls = new LogStatus();
					mls.type = logtype;
					_statuses.Add(mls);

					return mls;
				}
				// An existing entry for the type is replaced in place; otherwise value's type is
				// overwritten with logtype and it is appended.
				set
				{
					LogStatus ls = null;
					int i = 0;
					for (i = 0; i < _statuses.Count; i++)
					{
						ls = (LogStatus) _statuses[i];
						if (ls.type == logtype)
							break;
					}

					//already there
					if (i < _statuses.Count)
					{_statuses[i] = value; return;}

					//add it
					value.type = logtype;
					_statuses.Add(value);
				}
			}
				
			/// <summary>
			/// Writes every entry in list order and stops at the first call whose result is not 1;
			/// an empty list returns 1 without writing anything.
			/// </summary>
			public int Export()
			{
				//Export all...
				int retval = 1; //success
				for(int i = 0; i < _statuses.Count; i++)
				{
					retval = Export(((LogStatus)_statuses[i]).type);
					if(retval != 1) break;
				}
				return retval;
			}

			public int Export(LOG_TYPES type)
			{
				// Goes through the indexer, so exporting a type with no entry creates one whose
				// Fields have nothing set, which still writes its type line followed by a blank
				// line.
				LogStatus ls = this[type];

				string str = ls.ToString();

				int retval = append(str);
				return retval;
			}

			/// <summary>
			/// Opens the file in append mode on each call, so repeated exports pile up in the same
			/// file. Any exception, including one from a null filename, is caught and reported as
			/// INVISIBLE_ERROR, and the report's result becomes the return value.
			/// </summary>
			private int append(string str)
			{
				try
				{
					FileStream fs = new FileStream(filename, FileMode.Append, FileAccess.Write);
					StreamWriter sw = new StreamWriter(fs);
					sw.WriteLine(str);
					// The writer is closed first so its buffer is flushed into the stream before
					// the stream closes.
					sw.Close();
					fs.Close();
				}
				catch (Exception e)
				{
					e.ToString();

					return ErrorLog.report(RALDARA.Utilities.ERROR_CODES.INVISIBLE_ERROR);
				}

				return ErrorLog.report(RALDARA.Utilities.ERROR_CODES.SUCCESS);
			}


			/// <summary>
			/// Default name: the process id padded to four digits (id 123 becomes 0123), an
			/// underscore, the local time in yyyy-MM-dd_HH-mm form and a .ret extension, built
			/// against the executable's path.
			/// </summary>
			public ReturnLog()
			{
				//default filename... filename #1
				string processid = System.Diagnostics.Process.GetCurrentProcess().Id.ToString("d4");
				this.filename = util.make_filename(Application.ExecutablePath, processid + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm") + ".ret");

				//empty status...
				_statuses = new System.Collections.ArrayList();
			}

			/// <summary>
			/// Defines a return status for a particular logtype.
			/// 
			/// Logtype = MASTER is a special logtype that represents the return status for the entire
			/// LogRetrieval app
			/// </summary>
			public class LogStatus
			{
				public LOG_TYPES type;
				public Fields fields;

				/// <summary>
				/// Yields the type name line followed by the Fields lines, or an empty string when
				/// fields is null; the Fields text already ends in CRLF, so each entry ends with a
				/// blank line.
				/// </summary>
				public override string ToString()
				{
					string str = "";

					//Type of Log Here... (MASTER is the master designation
					string logtype;
					if (type == LOG_TYPES.MASTER) logtype = "MASTER";
					else logtype = type.ToString();

					//Fields
					if (fields != null)
					{
						str += logtype + "\r\n"; //Loggertype
						str += fields.ToString() + "\r\n";
					}

					return str;
				}

				/// <summary>
				/// Both constructors route here, so fields is never null after construction; only
				/// assigning null later makes ToString return an empty string.
				/// </summary>
				private void init(LOG_TYPES logtype)
				{
					type = logtype;
					fields = new Fields();
				}

				public LogStatus()
				{
					init(LOG_TYPES.MASTER);
				}

				public LogStatus(LOG_TYPES logtype)
				{
					init(logtype);
				}
			};

			public class Fields
			{
				/// <summary>
				/// Values written into the return file by name; these differ from the CODES values
				/// kept in the exit code.
				/// </summary>
				public enum SUCCESS_CODE { OK = 0, ABORTED = 1, FAILED_INVALID_DATA = 2, FAILED_ERROR_IN_DATA=3, FAILED_UNKNOWN = 4 };
				
				//Internal variables
				private SUCCESS_CODE _success;
				private string _message;
				private TimeSpan _retrieval_time;
				private uint _start_record;
				private uint _end_record;
				private uint _num_records;
				private uint _num_records_success;
				private uint _num_records_error;
				private string _output_file_NBL;
				private System.DateTime _start_time;
				private CmdLineList _cmd_line;
				private uint _processID;


				/// <summary>
				/// Each flag records whether its property setter has run, so ToString prints only
				/// assigned values; assigning a default such as 0 still marks it set, and nothing
				/// clears a flag.
				/// </summary>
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

				public SUCCESS_CODE Success { get { return _success; } set { _success = value; _set_success = true; } }
				public string Message { get { return _message; } set { _message = value; _set_message = true; } }
				public TimeSpan RetrievalTime { get { return _retrieval_time; } set { _retrieval_time = value; _set_retrieval_time = true; } }
				public uint StartRecord { get { return _start_record; } set { _start_record = value; _set_start_record = true; } }
				public uint EndRecord { get { return _end_record; } set { _end_record = value; _set_end_record = true; } }
				public uint NumRecords { get { return _num_records; } set { _num_records = value; _set_num_records = true; } }
				public uint NumRecords_Success { get { return _num_records_success; } set { _num_records_success = value; _set_num_records_success = true; } }
				public uint NumRecords_Error { get { return _num_records_error; } set { _num_records_error = value; _set_num_records_error = true; } }
				public string OutputFile_NBL { get { return _output_file_NBL; } set { _output_file_NBL = value; _set_output_file_NBL = true; } }
				public DateTime StartTime { get { return _start_time; } set { _start_time = value; _set_start_time = true; } }
				public CmdLineList CmdLine { get { return _cmd_line; } set { _cmd_line = value; _set_cmd_line = true; } }
				public uint ProcessID { get { return _processID; } set { _processID = value; _set_processID = true; } }

				/// <summary>
				/// Each assigned field becomes a line of the form " , Name, value"; for example
				/// Success set to ABORTED and NumRecords set to 5 give " , Success, ABORTED" then "
				/// , NumRecords, 5", each followed by CRLF.
				/// </summary>
				public override string ToString()
				{
					string str = "";

					if (_set_success) str = str + " , Success, " + _success + "\r\n";
					if (_set_message) str = str + " , Message, " + _message + "\r\n";

					if (_set_retrieval_time) str = str + " , RetrievalTime, " + _retrieval_time.ToString() + "\r\n";

					if (_set_start_record) str = str + " , StartRecord, " + _start_record + "\r\n";
					if (_set_end_record) str = str + " , EndRecord, " + _end_record + "\r\n";
					if (_set_num_records) str = str + " , NumRecords, " + _num_records + "\r\n";
					if (_set_num_records_success) str = str + " , NumRecords_Success, " + _num_records_success + "\r\n";
					if (_set_num_records_error) str = str + " , NumRecords_Error, " + _num_records_error + "\r\n";
					if (_set_output_file_NBL) str = str + " , OutputFile_NBL, " + _output_file_NBL + "\r\n";

					if (_set_start_time) str = str + " , StartTime, " + _start_time + "\r\n";

					// Writes one CmdLine line per entry in the list.
					if (_set_cmd_line) 
						for(int n = 0; n < _cmd_line.Count; n++)
							str = str + " , CmdLine, " + _cmd_line[n].ToString() + "\r\n";

					if (_set_processID) str = str + " , ProcessID, " + _processID + "\r\n";
					
					return str;
				}

				/// <summary>
				/// bool fields already start false, so these assignments only make the starting
				/// state explicit.
				/// </summary>
				public Fields()
				{
					//default init 
					_set_success = false;
					_set_message = false;
					_set_retrieval_time = false;
					_set_start_record = false;
					_set_end_record = false;
					_set_num_records = false;
					_set_num_records_success = false;
					_set_num_records_error = false;
					_set_output_file_NBL = false;
					_set_start_time = false;
					_set_cmd_line = false;
					_set_processID = false;
				}
			}
		}
	}
}
