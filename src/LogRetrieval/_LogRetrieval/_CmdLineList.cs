using System;
using System.Collections.Generic;
using System.IO;
using RALDARA.Utilities;
using RALDARA.LogRetrieval.Utilities;
using RALDARA.LogRetrieval.Logs;
using log = RALDARA.LogRetrieval.Utilities.Log;

namespace RALDARA.LogRetrieval
{
    /// <summary>
    /// Shared instances created once when this type is first used. cmd_line is this parser, and
    /// status holds the progress figures read by InterfaceStatus.
    /// </summary>
    public class GLOBALS
    {
        public static RALDARA.LogRetrieval.Forms.frmGraphicalRetrieval
            frm_graphical_retrieval =
                new RALDARA.LogRetrieval.Forms.frmGraphicalRetrieval();
        public static Nex15_FileList                               device = new Nex15_FileList();
        public static RALDARA.Utilities.CmdLineList                    cmd_line = new _CmdLineList();
        public static InterfaceStatus                               status = new InterfaceStatus();
    }

	/// <summary>
	/// Tags are handled in command-line order. -f, -user, -minimal, -graphical and -retlog take
	/// effect while parsing. The other tags queue a CmdLineObj through Add, which runs later.
	/// Settings applied during parsing therefore hold for every queued command, wherever the tag
	/// appeared.
	/// </summary>
	public class _CmdLineList : RALDARA.Utilities.CmdLineList
	{
		// Command Line Tags
		public class CL_TAGS
		{
			/// <summary>
			/// Tags are matched exactly by a case-sensitive switch, so "-F" or "/f" is skipped as
			/// unknown.
			/// </summary>
			public const string CL_CMD_FILE="-f";
			public const string CL_CMD_CONNECT="-c";
			public const string CL_CMD_USER="-user";
			public const string CL_CMD_LOCAL_PATH="-l";
			public const string CL_CMD_RETRIEVE="-r";
			public const string CL_CMD_EXPORT="-e";
			/// <summary>
			/// -re has no CMD_TAGS entry because it expands into a queued RETRIEVE followed by a
			/// queued EXPORT.
			/// </summary>
			public const string CL_CMD_RET_EXPORT = "-re";
			public const string CL_CMD_PARTIAL_CHECK="-pr";
			public const string CL_CMD_SILENT="-silent";
			public const string CL_CMD_MINIMAL="-minimal";
			public const string CL_CMD_GRAPHICAL="-graphical";
			public const string CL_CMD_FULL="-full";
            public const string CL_CMD_INTERPROC = "-inter";
            public const string CL_CMD_HELP = "?";
			public const string CL_CMD_DO_NOTHING="-do_nothing";
			public const string CL_CMD_RETLOG="-retlog";
		}

		// Execution Command Tags
		public class CMD_TAGS
		{
			public const string CL_CMD_FILE="CMD_FILE";
			public const string CL_CMD_CONNECT="CMD_CONNECT";
			public const string CL_CMD_USER="CMD_USER";
			public const string CL_CMD_LOCAL_PATH="CMD_LOCAL_PATH";
			public const string CL_CMD_RETRIEVE="CMD_RETRIEVE";
			public const string CL_CMD_EXPORT="CMD_EXPORT";
			public const string CL_CMD_PARTIAL_CHECK="CMD_PARTIAL_CHECK";
			public const string CL_CMD_SILENT="CMD_SILENT";
			public const string CL_CMD_MINIMAL="CMD_MINIMAL";
			public const string CL_CMD_GRAPHICAL="CMD_GRAPHICAL";
			public const string CL_CMD_FULL="CMD_FULL";
			public const string CL_CMD_INTERPROC="CMD_INTERPROC";
			public const string CL_CMD_HELP="CMD_HELP";
			public const string CL_CMD_DO_NOTHING="CMD_DO_NOTHING";
			public const string CL_CMD_RETLOG="CMD_RETLOG";
		}

		// overloaded Parse function
		public override int Parse(string cmdline)
		{
			//Parse CmdLine
			string[] tokens = this.parse_token(cmdline);
			// Tokens split from a string, such as script text, carry no executable name. Parsing
			// therefore starts at token 0 and the single-argument script shortcut does not apply.
			return Parse(tokens, false);

		}

		// overloaded Parse function
		public override int Parse(string[] cmdline)
		{
            // An array is treated as having the executable name at index 0, which is skipped.
            return Parse(cmdline, true);
		}

        // overloaded Parse function
        public int Parse(string[] cmdline, bool include_exe)
        {
			string[] argv;
			// With the executable included, an array holding only its name queues nothing and
			// returns 0. An empty array without it falls through and returns List.Count.
			if(cmdline.Length <= 1)
			{
				if(include_exe)
				{
					return 0;
				}

			}

			// Exactly one argument after the executable is always taken as a script path and run
			// at once, even if it starts with "-". "app -silent" tries to open a file named
			// "-silent".
			if(cmdline.Length == 2)
			{
				if(include_exe)
				{
					//Execute script
					argv = new string[1];
					argv[0] = cmdline[1];
					CmdLineObj tmp_command_obj = new CmdLineObj(CMD_TAGS.CL_CMD_FILE, argv);
					tmp_command_obj.Execute = new CmdLineObj.ExecFuncDelegate(
						exec_CMD_FILE);
					// This path returns exec_CMD_FILE's code (1, -1, -2 or -3), not a command
					// count.
					int _ret_val = tmp_command_obj.Execute(tmp_command_obj.parameters);
					return _ret_val;
				}
			}


			//Add Commands
			int index;
			index = include_exe ? 1 : 0;
			while(index < cmdline.Length)
			{
				// Each parse_CMD_ method returns the next index to examine. A negative value means
				// the tag did not match its handler.
				index = parse_CMD(index, cmdline);
				if(index < 0)
				{
					// Only queued commands are discarded. Settings already applied during parsing
					// stay in effect.
					List.Clear();
					return -1;
				}
			}
			// Commands run during parsing are not counted, only those queued.
			return List.Count;
		}

		protected int parse_CMD(int index, string[] cmdline) //Determines correct command and forwards to individual parse commands
		{
			// Determine correct Cmdline parse and forward
			switch(cmdline[index])
			{
				case CL_TAGS.CL_CMD_FILE:
					return parse_CMD_FILE(index, cmdline);
					
				case CL_TAGS.CL_CMD_CONNECT:
					return parse_CMD_CONNECT(index, cmdline);
					
				case CL_TAGS.CL_CMD_USER:
					return parse_CMD_USER(index, cmdline);
					
				case CL_TAGS.CL_CMD_LOCAL_PATH:
					return parse_CMD_LOCAL_PATH(index, cmdline);
					
				case CL_TAGS.CL_CMD_RETRIEVE:
					return parse_CMD_RETRIEVE(index, cmdline);
					
				case CL_TAGS.CL_CMD_EXPORT:
					return parse_CMD_EXPORT(index, cmdline);

				case CL_TAGS.CL_CMD_RET_EXPORT:
					return parse_CMD_RET_EXPORT(index, cmdline);

				case CL_TAGS.CL_CMD_PARTIAL_CHECK:
					return parse_CMD_PARTIAL_CHECK(index, cmdline);
					
				case CL_TAGS.CL_CMD_SILENT:
					return parse_CMD_SILENT(index, cmdline);
					
				case CL_TAGS.CL_CMD_MINIMAL:
					return parse_CMD_MINIMAL(index, cmdline);
					
				case CL_TAGS.CL_CMD_GRAPHICAL:
					return parse_CMD_GRAPHICAL(index, cmdline);
					
				case CL_TAGS.CL_CMD_FULL:
					return parse_CMD_FULL(index, cmdline);
					
				case CL_TAGS.CL_CMD_INTERPROC:
					return parse_CMD_INTERPROC(index, cmdline);
					
				case CL_TAGS.CL_CMD_HELP:
					return parse_CMD_HELP(index, cmdline);
					
				case CL_TAGS.CL_CMD_DO_NOTHING:
					return parse_CMD_DO_NOTHING(index, cmdline);

				case CL_TAGS.CL_CMD_RETLOG:
					return parse_CMD_RETLOG(index, cmdline);


                // Unknown tokens, including values that no tag consumed, are skipped one at a
                // time.
                default:
                    return index + 1;
			}
		}

		/// <summary>
		/// The script runs immediately and its commands are parsed into this same List, so they sit
		/// where -f appeared. Its return code is ignored here.
		/// </summary>
		protected int parse_CMD_FILE(int index, string[] cmdline)
		{
			// Command Line Counter
			int ind_count;
			ind_count = 1;

			//Check parameters
			if(index + 2 > cmdline.Length) return index + 1; //Next Parameter does not qualify with CmdLine Syntax
			if(cmdline[index] != CL_TAGS.CL_CMD_FILE) return -2; // cmdline type does not match

			//Parameters to parse:
			string scripfilename;

			//Get Parameters
			scripfilename = cmdline[index+1];
			// A value starting with "-" is read as the next tag, so the tag is skipped and that
			// token parsed again. Paths beginning with "-" cannot be passed this way.
			if(scripfilename.StartsWith("-")) return index + 1;
			ind_count+=1;

			//Action, add parsed command to control structure
			string[] argv = new string[1];
			argv[0] = scripfilename;
			CmdLineObj tmp_command_obj =                                                                 new CmdLineObj(CMD_TAGS.CL_CMD_FILE, argv);
			tmp_command_obj.Execute = new CmdLineObj.ExecFuncDelegate(exec_CMD_FILE);
			tmp_command_obj.Execute(tmp_command_obj.parameters);
			return index + ind_count;
		}

		protected int parse_CMD_CONNECT(int index, string[] cmdline)
		{
			// Command Line Counter
			int ind_count;
			ind_count = 1;

			//Check parameters
			if(index + 2 > cmdline.Length) return index + 1; //Next Parameter does not qualify with CmdLine Syntax
			if(cmdline[index] != CL_TAGS.CL_CMD_CONNECT) return -2; // cmdline type does not match

			//Parameters to parse:
			string ipaddress;

			//Get Parameters
			ipaddress = cmdline[index+1];
			if(ipaddress.StartsWith("-")) return index + 1;
			ind_count+=1;

			//Action, add parsed command to control structure
			string[] argv = new string[1];
			argv[0] = ipaddress;
			CmdLineObj tmp_command_obj = 
				new CmdLineObj(CMD_TAGS.CL_CMD_CONNECT, argv);

			tmp_command_obj.Execute = new CmdLineObj.ExecFuncDelegate( exec_CMD_CONNECT );
			this.Add(tmp_command_obj);
			return index + ind_count;
		}

		protected int parse_CMD_USER(int index, string[] cmdline)
		{
			// Command Line Counter
			int ind_count;
			ind_count = 1;

			//Check parameters
			if(index + 3 > cmdline.Length) return index + 1; //Next Parameter does not qualify with CmdLine Syntax
			if(cmdline[index] != CL_TAGS.CL_CMD_USER) return -2; // cmdline type does not match

			//Parameters to parse:
			string username;
			string password;

			//Get Parameters
			username = cmdline[index+1];
			if(username.StartsWith("-")) return index + 1;
			ind_count+=1;
			password = cmdline[index+2];
			// Returning index + 1 makes the loop revisit the username token as an unknown token,
			// then parse the password token as a tag.
			if(password.StartsWith("-")) return index + 1;
			ind_count+=1;

			//Action, add parsed command to control structure
			string[] argv = new string[2];
			argv[0] = username;
			argv[1] = password;
            // Credentials are stored during parsing, so they apply to a queued -c even when -user
            // comes after it.
            exec_CMD_USER(argv);
			return index + ind_count;
		}

		protected int parse_CMD_LOCAL_PATH(int index, string[] cmdline)
		{
			// Command Line Counter
			int ind_count;
			ind_count = 1;

			//Check parameters
			if(index + 2 > cmdline.Length) return index + 1; //Next Parameter does not qualify with CmdLine Syntax
			if(cmdline[index] != CL_TAGS.CL_CMD_LOCAL_PATH) return -2; // cmdline type does not match

			//Parameters to parse:
			string path;

			//Get Parameters
			path = cmdline[index+1];
			if(path.StartsWith("-")) return index + 1;
			ind_count+=1;

			//Action, add parsed command to control structure
			string[] argv = new string[1];
			argv[0] = path;
			CmdLineObj tmp_command_obj = 
				new CmdLineObj(CMD_TAGS.CL_CMD_LOCAL_PATH, argv);

			tmp_command_obj.Execute = new CmdLineObj.ExecFuncDelegate( exec_CMD_LOCAL_PATH );
						this.Add(tmp_command_obj);
			return index + ind_count;
		}

		/// <summary>
		/// Up to three optional values follow: log type, old index and old time. Reading stops at
		/// the first token starting with "-". "-r X 120" yields ["X", "120", ""].
		/// </summary>
		protected int parse_CMD_RETRIEVE(int index, string[] cmdline)
		{
			// Command Line Counter
			int ind_count;
			ind_count = 1;

			//Check parameters
			if(index > cmdline.Length) return index + 1; //Next Parameter does not qualify with CmdLine Syntax
			if(cmdline[index] != CL_TAGS.CL_CMD_RETRIEVE) return -2; // cmdline type does not match

			//Parameters to parse:
			string logtype, old_index, old_time;
			//Get Parameters if exist, else default to RETRIEVE ALL!
			logtype = "ALL_LOGS";
			old_index = "";
			old_time = "";

			while ( (ind_count < 4) && ( (index + ind_count) < cmdline.Length) && (cmdline[index + ind_count].StartsWith("-") == false) )
			{
				if(ind_count ==1)
				{
					logtype = cmdline[index + ind_count];
					ind_count++;
				}
				else if(ind_count ==2)
				{
					old_index = cmdline[index + ind_count];
					ind_count++;
				}
				else if(ind_count ==3)
				{
					old_time = cmdline[index + ind_count];
					ind_count++;
				}
			}

			if(ind_count <= 0) return index+ind_count; //Next Parameter does not qualify with CmdLine Syntax

			//Action, add parsed command to control structure
			string[] tmp_argv = new string[3];
			tmp_argv[0] = logtype;
			tmp_argv[1] = old_index;
			tmp_argv[2] = old_time;

			CmdLineObj tmp_command_obj =                                                                      new CmdLineObj(CMD_TAGS.CL_CMD_RETRIEVE, tmp_argv);
			tmp_command_obj.Execute = new CmdLineObj.ExecFuncDelegate( exec_CMD_RETRIEVE );
			this.Add(tmp_command_obj);
            // The log is added to the progress list during parsing, before any retrieval runs.
            // num_logs counts an UNKNOWN entry as every device log.
            GLOBALS.status.logs_to_retrieve.Add(
                nex15_util.logtype_from_string(logtype));
			
			return index+ind_count;
		}



		/// <summary>
		/// Defaults are ALL_LOGS and NBL, and each value read overrides one default in order.
		/// </summary>
		protected int parse_CMD_EXPORT(int index, string[] cmdline)
		{
			// Command Line Counter
			int ind_count;
			ind_count = 1;

			//Check parameters
			if(index > cmdline.Length) return index + 1; //Next Parameter does not qualify with CmdLine Syntax
			if(cmdline[index] != CL_TAGS.CL_CMD_EXPORT) return -2; // cmdline type does not match

			//Parameters to parse:
			string logtype, format, start;
			//Get Parameters if exist, else default to RETRIEVE ALL!
			logtype = "ALL_LOGS";
			format = "NBL";
			start = "";

			while ( (ind_count < 4) && ( (index + ind_count) < cmdline.Length) && (cmdline[index + ind_count].StartsWith("-") == false) )
			{
				if(ind_count ==1)
				{
					logtype = cmdline[index + ind_count];
					ind_count++;
				}
				else if(ind_count ==2)
				{
					format = cmdline[index + ind_count];
					ind_count++;
				}
				else if(ind_count ==3)
				{
					start = cmdline[index + ind_count];
					ind_count++;
				}
			}

			if(ind_count <= 0) return index+ind_count; //Next Parameter does not qualify with CmdLine Syntax

			//Action, add parsed command to control structure
			string[] tmp_argv = new string[3];
			tmp_argv[0] = logtype;
			tmp_argv[1] = format;
			tmp_argv[2] = start;

			CmdLineObj tmp_command_obj =                                                                          new CmdLineObj(CMD_TAGS.CL_CMD_EXPORT, tmp_argv);
			tmp_command_obj.Execute = new CmdLineObj.ExecFuncDelegate( exec_CMD_EXPORT );
			this.Add(tmp_command_obj);
			return index+ind_count;
		}


		/// <summary>
		/// The second and third values reach RETRIEVE as OLD_INDEX and OLD_TIME, despite the local
		/// names. The export queued after it is always ALL-format NBL for the same log type with no
		/// start.
		/// </summary>
		protected int parse_CMD_RET_EXPORT(int index, string[] cmdline)
		{
			// Command Line Counter
			int ind_count;
			ind_count = 1;

			//Check parameters
			if(index > cmdline.Length) return index + 1; //Next Parameter does not qualify with CmdLine Syntax
			if(cmdline[index] != CL_TAGS.CL_CMD_RET_EXPORT) return -2; // cmdline type does not match

			//Parameters to parse:
			string logtype, format, start;
			//Get Parameters if exist, else default to RETRIEVE ALL!
			logtype = "ALL_LOGS";
			format = "";
			start = "";

			while ( (ind_count < 4) && ( (index + ind_count) < cmdline.Length) && (cmdline[index + ind_count].StartsWith("-") == false) )
			{
				if(ind_count ==1)
				{
					logtype = cmdline[index + ind_count];
					ind_count++;
				}
				else if(ind_count ==2)
				{
					format = cmdline[index + ind_count];
					ind_count++;
				}
				else if(ind_count ==3)
				{
					start = cmdline[index + ind_count];
					ind_count++;
				}
			}

			if(ind_count <= 0) return index+ind_count; //Next Parameter does not qualify with CmdLine Syntax

			//Action, add parsed command to control structure
			string[] tmp_retrieve_argv = new string[3];
			tmp_retrieve_argv[0] = logtype;
			tmp_retrieve_argv[1] = format;
			tmp_retrieve_argv[2] = start;

			CmdLineObj tmp_retrieve_command_obj = 
				new CmdLineObj(CMD_TAGS.CL_CMD_RETRIEVE, tmp_retrieve_argv);
			tmp_retrieve_command_obj.Execute = 
				new CmdLineObj.ExecFuncDelegate(exec_CMD_RETRIEVE);
			this.Add(tmp_retrieve_command_obj);

			//Action, add parsed command to control structure
			string[] tmp_export_argv = new string[3];
			tmp_export_argv[0] = logtype;
			tmp_export_argv[1] = "NBL";
			tmp_export_argv[2] = "";

			CmdLineObj tmp_export_command_obj = 
				new CmdLineObj(CMD_TAGS.CL_CMD_EXPORT, tmp_export_argv);
			tmp_export_command_obj.Execute = 
				new CmdLineObj.ExecFuncDelegate( exec_CMD_EXPORT );
			this.Add(tmp_export_command_obj);

			GLOBALS.status.logs_to_retrieve.Add(
				nex15_util.logtype_from_string(logtype));

			return index+ind_count;
		}

		protected int parse_CMD_PARTIAL_CHECK(int index, string[] cmdline)
		{
			// Command Line Counter
			int ind_count;
			ind_count = 1;

			//Check parameters
			if(index + 2 > cmdline.Length) return index + 1; //Next Parameter does not qualify with CmdLine Syntax
			if(cmdline[index] != CL_TAGS.CL_CMD_PARTIAL_CHECK) return -2; // cmdline type does not match

			//Parameters to parse:
			string logtype, format;
			logtype = "";
			format = "";

			while ( (ind_count < 3) && ( (index + ind_count) < cmdline.Length) && (cmdline[index + ind_count].StartsWith("-") == false) )
			{
				if(ind_count ==1)
				{
					logtype = cmdline[index + ind_count];
					ind_count++;
				}
				else if(ind_count ==2)
				{
					format = cmdline[index + ind_count];
					ind_count++;
				}
			}

			// ind_count reaches 3 only when both log type and format were read. Otherwise nothing
			// is queued and only the consumed tokens are skipped.
			if(ind_count <= 2) return index+ind_count; //Next Parameter does not qualify with CmdLine Syntax

			//Action, add parsed command to control structure
			string[] tmp_pr_argv = new string[2];
			tmp_pr_argv[0] = logtype;
			tmp_pr_argv[1] = format;

			CmdLineObj tmp_PR_Command =
				new CmdLineObj(CMD_TAGS.CL_CMD_PARTIAL_CHECK, tmp_pr_argv);

			tmp_PR_Command.Execute = new CmdLineObj.ExecFuncDelegate(
				exec_CMD_PARTIAL_CHECK);
			this.Add(tmp_PR_Command);
			return index+ind_count;
		}

		protected int parse_CMD_SILENT(int index, string[] cmdline)
		{
			// Command Line Counter
			int ind_count;
			ind_count = 1;

			//Check parameters
			if(index > cmdline.Length) return index + 1; //Next Parameter does not qualify with CmdLine Syntax
			if(cmdline[index] != CL_TAGS.CL_CMD_SILENT) return -2; // cmdline type does not match

			//Action, add parsed command to control structure
			CmdLineObj tmp_command_obj = 
				new CmdLineObj(CMD_TAGS.CL_CMD_SILENT);
			tmp_command_obj.Execute = new CmdLineObj.ExecFuncDelegate(exec_CMD_SILENT);
			this.Add(tmp_command_obj);
			return index+ind_count;
		}

		protected int parse_CMD_MINIMAL(int index, string[] cmdline)
		{
			// Command Line Counter
			int ind_count;
			ind_count = 1;

			//Check parameters
			if(index > cmdline.Length) return index + 1; //Next Parameter does not qualify with CmdLine Syntax
			if(cmdline[index] != CL_TAGS.CL_CMD_MINIMAL) return -2; // cmdline type does not match

			// Issue it now!
			exec_CMD_MINIMAL(new string[0]);


			return index+ind_count;
		}

		protected int parse_CMD_GRAPHICAL(int index, string[] cmdline)
		{
			// Command Line Counter
			int ind_count;
			ind_count = 1;

			//Check parameters
			if(index > cmdline.Length) return index + 1; //Next Parameter does not qualify with CmdLine Syntax
			if(cmdline[index] !=                                                                                CL_TAGS.CL_CMD_GRAPHICAL) return -2; // cmdline type does not match


			// Issue it now!
			exec_CMD_GRAPHICAL(new string[0]);


			return index+ind_count;
		}

		protected int parse_CMD_FULL(int index, string[] cmdline)
		{
			// Command Line Counter
			int ind_count;
			ind_count = 1;

			//Check parameters
			if(index > cmdline.Length) return index + 1; //Next Parameter does not qualify with CmdLine Syntax
			if(cmdline[index] != CL_TAGS.CL_CMD_FULL) return -2; // cmdline type does not match

			//Action, add parsed command to control structure
			CmdLineObj tmp_command_obj = 
				new CmdLineObj(CMD_TAGS.CL_CMD_FULL);
			tmp_command_obj.Execute = new CmdLineObj.ExecFuncDelegate(exec_CMD_FULL);
			this.Add(tmp_command_obj);
			return index+ind_count;
		}

		protected int parse_CMD_INTERPROC(int index, string[] cmdline)
		{
            // Only the tag is consumed and nothing is queued.
            return (index + 1);
		}


        protected int parse_CMD_HELP(int index, string[] cmdline)
        {
            return (index + 1);
		}


		protected int parse_CMD_DO_NOTHING(int index, string[] cmdline)
		{
			// Command Line Counter
			int ind_count;
			ind_count = 1;

			//Check parameters
			if(index > cmdline.Length) return index + 1; //Next Parameter does not qualify with CmdLine Syntax
			if(cmdline[index] !=                                                                        CL_TAGS.CL_CMD_DO_NOTHING) return -2; // cmdline type does not match

			//Action, add parsed command to control structure
			CmdLineObj tmp_command_obj = 
				new CmdLineObj(CMD_TAGS.CL_CMD_DO_NOTHING);
			tmp_command_obj.Execute = new CmdLineObj.ExecFuncDelegate(exec_CMD_DO_NOTHING);
			Add(tmp_command_obj);
			return index+ind_count;
		}

		protected int parse_CMD_RETLOG(int index, string[] cmdline)
		{
			// Command Line Counter
			int ind_count;
			ind_count = 1;

			//Check parameters
			if(index + 2 > cmdline.Length) return index + 1; // Next Parameter does not qualify with CmdLine Syntax
			if(cmdline[index] != CL_TAGS.CL_CMD_RETLOG) return -2; // cmdline type does not match

			//Parameters to parse:
			string filetowrite;

			//Get Parameters
			filetowrite = cmdline[index+1];
			if(filetowrite.StartsWith("-")) return index + 1;
			ind_count+=1;

			//Action, write the file name to return log
			string[] argv = new string[1];
			argv[0] = filetowrite;
			
			// The return log filename is set during parsing, so it holds before any queued command
			// runs.
			exec_CMD_RETLOG(argv);
			return index + ind_count;
		}

		/// <summary>
		/// Returns err unchanged so callers can log and return in one statement.
		/// </summary>
		protected int _exec_exit(string cmd, string step, int err)
		{
			log.print("---<color=FFFF0000> Command '<color=FF999900>" + cmd + "<color=FFFF0000>' Execute failed on step '" + step + "': " + err + "<color=FF000000>---");
			return err;
		}

		/// <summary>
		/// Full retrieval runs when old_index &lt; 0 or new_index &lt; -1. Otherwise a time after
		/// 1990 selects the time-checked partial path, and an earlier time selects the plain index
		/// range.
		/// </summary>
		protected int _exec_retrieve_log(LOG_TYPES logtype, long old_index, 
			long new_index, DateTime old_time)
		{
            // Counted before the settings query, so logs that fail still advance the counter.
            GLOBALS.status.current_log_num++;
			

			// Query Settings
			int err = LogRetrievalManager.query_log_settings(logtype);
			// A settings result of 0 is a failure here. A retrieval result of 0 is later passed
			// back as is, since only negative values are reported at the end.
			if(err <= 0)
				return _exec_exit("RETRIEVE", "QUERY_LOG_SETTINGS:" + logtype, err);

			// Retrieve Log
			if(old_index < 0 || new_index < -1)
				err = LogRetrievalManager.retrieve_log(logtype);
			else
			{
				DateTime near_time = new DateTime(1990, 1, 1, 0, 0, 0, 0); // near the zero time
				if(old_time > near_time ) // if time is provided insteads of old_index,
				{
					DateTime newest = GLOBALS.device.logs[logtype].header.newest_time;
					DateTime old = old_time;
					// Rounds milliseconds down to a multiple of 10, e.g. 123 ms to 120 ms, before
					// the equality test against newest_time.
					old = old.AddMilliseconds(-(old.Millisecond%10));
					if(newest == old) // no new records since last poll...
					{
						log.print("<color=FF000099>  No new records, skipping " + logtype + " log<color=FF000000>.") ;
						ReturnStatus.log[logtype].fields.Success = 
							ReturnStatus.ReturnLog.Fields.SUCCESS_CODE.OK;
						ReturnStatus.log[logtype].fields.Message = "No records to retrieve.";
						// Treated as success with nothing transferred, and recorded in
						// ReturnStatus as OK.
						err = 1;

						// goto next log
					}
					else if(old>GLOBALS.device.logs[logtype].header.oldest_time &&
						old<GLOBALS.device.logs[logtype].header.newest_time) // if inside this log... we can assume the old_index to be valid...
					{

						log.print("Querying Partial Retrieval Record " + 
							old_index + " [<color=FF006600>" + old_time.ToShortDateString() + " " + old_time.ToShortTimeString()+"<color=FF000000>]...");
						Logs.RecordObjs.base_RecordObj obj;
						// old_index is 1-based here, so record old_index - 1 is read.
						err = GLOBALS.device.logs[logtype].retrieve_record_e(out obj, 
							(int)old_index - 1);
						if(err <= 0)
						{
							log.print("<color=FF990000>  Invalid Partial Record. Retrieving all records<color=FF000000>.");
							err = LogRetrievalManager.retrieve_log(logtype);
						}else if(obj.timestamp == old_time)
						{
							log.print("<color=FF000099>  Records Match. Continuing Partial Retrieval<color=FF000000>.");
							err = LogRetrievalManager.retrieve_log(	 
								logtype, 
								(uint)old_index, 
								GLOBALS.device.logs[logtype].header.newest_external_index);
						}else
						{
							log.print("<color=FF990000>  Records Don't Match. Retrieving all records<color=FF000000>.");
							err = LogRetrievalManager.retrieve_log(logtype);
						}	
					}
					else
					{
						// out of range time, retrieve all
						log.print("<color=FF990000>  Partial time outside of valid range. Retrieving all records<color=FF000000>.");
						err = LogRetrievalManager.retrieve_log(logtype);
					}
				}
				else
				{
					// Both indices are cast to uint at this point.
					err = LogRetrievalManager.retrieve_log(logtype, (uint)old_index , (uint)new_index);
				}
			}

			if(err < 0)
				return _exec_exit("RETRIEVE", "RETRIEVE_RECORDS:" + logtype, err);
			return err;
		}

		// Parameters:
		// 0:	script_file
		protected int exec_CMD_FILE(string[] parameters)
		{
			if(parameters.Length < 1) return -1;


			//Form input filename and check to see if it exist.
			string scriptfilename = parameters[0];

			//Open filestream in read mode
			StreamReader InputStream;
			try
			{
				InputStream = new StreamReader(
                    new FileStream(scriptfilename, FileMode.Open));
			}
			catch(Exception e)
			{
				// Codes: -1 no path, -2 cannot open, -3 read failed.
				return -2; //Unable to open script file
			}

			//acquire a string from the text file
			string strin;
			try
			{
				strin = InputStream.ReadToEnd();
			}
			catch(Exception e)
			{
				return -3; // error during file read
			}

			Parse(strin); //Parse acquired string
			return 1;
		}

		//Paramaters:
		//0:	ip_address
		protected int exec_CMD_CONNECT(string[] parameters)
		{
			if(parameters.Length < 1) return -1;

			//Local Variables
			string target = parameters[0]; //TargetIP

			// Make Connection
			int err = LogRetrievalManager.connect(target);
			if( err <= 0) 
				return _exec_exit("CONNECT", "CONNECT", err);

			// Retrieve device file list
			err = LogRetrievalManager.query_ps();
			if(err <= 0)
                return _exec_exit("CONNECT", "QUERY_PS", err);

			// Retrieve meter settings
			err = LogRetrievalManager.query_meter_settings();
			if(err <= 0)
                return _exec_exit("CONNECT", "QUERY_METER_SETTINGS", err);

			return 1;
		}

		// Parameters:
		// 0:	USERNAME
		// 1:	PASSWORD
		protected int exec_CMD_USER(string[] parameters)
		{
			if(parameters.Length < 2) return ErrorLog.report(ERROR_CODES.INVALID_PARAMETER);

			LogRetrievalManager.username = parameters[0];
			LogRetrievalManager.password = parameters[1];

			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}


		// Parameters:
		// 0:	PATH
		protected int exec_CMD_LOCAL_PATH(string[] parameters)
		{
			if(parameters.Length < 1) return -1;


			//Local Variables
			string path = parameters[0]; //Local Path
			// Existence is checked only when validate_paths is set. Otherwise any string is stored
			// as the local path.
			if(Settings.validate_paths == true && Directory.Exists(path) == false)
			{
				log.print("Invalid Local path: '<color=FFFF0000>" + path + "<color=FF000000>'.");
				return -2;
			}
			Settings.cur_local_path = path;
			log.print("Local path set to '<color=FF006600>" + path + "<color=FF000000>'.");
			return 1;
		}

		// Parameters:
		// 0:	LOGTYPE
		// 1:	OLD_INDEX
		// 2:	NEW_INDEX or OLD_TIME
		protected int exec_CMD_RETRIEVE(string[] parameters)
		{
			if(parameters.Length < 0) return -1;

			//Local variables
			string logtype = parameters.Length>0 ? parameters[0] : "";
			long start_index = -1;
			long stop_index = -2;
			DateTime old_time = new DateTime(1, 1, 1, 0, 0, 0, 0);
			try
			{
				// A missing or unparsable old index gives start -1 and stop -2, which means full
				// retrieval. An empty third value fails both DateTime.Parse and long.Parse, so
				// stop becomes -2. "-r X 120" alone therefore retrieves everything.
				start_index = parameters.Length>1 ? long.Parse(parameters[1]) : -1;
				try
				{
					old_time = parameters.Length>2 ? DateTime.Parse(parameters[2]) : new DateTime(1, 1, 1, 0, 0, 0, 0);
					// A parsed time, or no third value at all, sets stop to -1. That keeps the
					// partial path open while marking that no stop index was given.
					stop_index = -1;
				}
				catch(FormatException e)
				{
					e.ToString();
					old_time = new DateTime(1, 1, 1, 0, 0, 0, 0);
					try
					{
						stop_index = parameters.Length>2 ? long.Parse(parameters[2]) : -1;
					}
					catch(Exception){ stop_index = -2; }
				}
			}
			catch(Exception){ start_index = -1; stop_index = -2; }

			// Determine Log type
			LOG_TYPES log_type = nex15_util.logtype_from_string(logtype);
			int err=0;

			// Every device log is retrieved in array order with the same index and time arguments,
			// and the code of the last log processed is returned. The abort flag is checked only
			// between logs.
			if(logtype == "ALL_LOGS" || logtype == "")
			{
				for(int i=0;i<GLOBALS.device.logs.Length;i++)
				{
					err = _exec_retrieve_log(GLOBALS.device.logs[i].log_type, 
						start_index, stop_index, old_time);
					// Don't bother retrieving the rest of the logs
					if(LogRetrievalManager._abort)
					{
						break;
					}
				}
			}
			else
				err = _exec_retrieve_log(log_type, start_index, stop_index, 
					old_time);
			return err;
		}

		// Parameters:
		// 0:	LOGTYPE		: LOGNAME or "ALL_LOGS"
		// 1:	FORMAT		: NBL or TXT or CSV
		// 2:	START		: DATE/TIME to start at...
		protected int exec_CMD_EXPORT(string[] parameters)
		{
			if(parameters.Length < 0) return -1;

			//Local variables
			string logtype = parameters.Length>0 ? parameters[0] : "";
			string formatting = parameters.Length>1 ? parameters[1] : "";
			string start = parameters.Length>2 ? parameters[2] : "";

			// Determine Log type
			LOG_TYPES log_type = nex15_util.logtype_from_string(logtype);
			int err = 0;
			Logs.RecordObjs.EXPORT_FORMAT export_formatting;
			// Only "CSV" selects text output. Every other value, including "TXT" and "", exports
			// NBL.
			switch(formatting)
			{
				case "NBL":
					export_formatting = Logs.RecordObjs.EXPORT_FORMAT.NBL_LOG; break;
				case "CSV":
					export_formatting = 
					RALDARA.LogRetrieval.Logs.RecordObjs.EXPORT_FORMAT.TEXT_FILE_CSV;
					break;
				default:
					export_formatting = Logs.RecordObjs.EXPORT_FORMAT.NBL_LOG; break;

			}

			GLOBALS.status.current_status = "Exporting...";
			if(logtype == "ALL_LOGS" || logtype == "")
			{
				// During an all-log export, current_record/current_total_records count logs rather
				// than records. A single-log export sets the total to 0.
				LogRetrievalManager.current_total_records = 
					GLOBALS.device.logs.Length;
			

                for (int i = 0; i < GLOBALS.device.logs.Length; i++)
				{
					LogRetrievalManager.current_record = i;
					err = LogRetrievalManager.export_log(Settings.cur_local_path, 
						export_formatting, 
							GLOBALS.device.logs[i].log_type);
					if(err <= 0)
						err = _exec_exit("EXPORT", 
							"EXPORT_LOG[" + log_type + "]", err);

					// Don't bother exporting the rest of the logs
					if(LogRetrievalManager._abort)
					{
						break;
					}
				}
				LogRetrievalManager.current_record = GLOBALS.device.logs.Length;
			}
			else
			{
				LogRetrievalManager.current_total_records = 0;
				err = LogRetrievalManager.export_log(Settings.cur_local_path, 
					export_formatting, 
					log_type);
				if(err <= 0)
					err = _exec_exit("EXPORT", 
						"EXPORT_LOG[" + log_type + "]", err);
			}
			return err;
		}
		protected int exec_CMD_PARTIAL_CHECK(string[] parameters)
		{
			return 0;
		}


		protected int exec_CMD_SILENT(string[] parameters)
		{
			return _exec_exit("SILENT", "Not Implemented", 0);
		}

		protected int exec_CMD_MINIMAL(string[] parameters)
		{
			Settings.interface_level = 
				Settings.INTERFACE_LEVEL.MINIMAL;
			return 1; 
		}

		protected int exec_CMD_GRAPHICAL(string[] parameters)
		{
			Settings.interface_level = 
				Settings.INTERFACE_LEVEL.MINIMAL_GRAPHICAL;
			return 1; 
		}

		protected int exec_CMD_FULL(string[] parameters)
		{
			return _exec_exit("FULL", "Not Implemented", 0);
		}

		protected int exec_CMD_INTERPROC(string[] parameters)
		{
			return _exec_exit("INTERPROC", "Not Implemented", 0);
		}

		protected int exec_CMD_HELP(string[] parameters)
		{
			return _exec_exit("HELP", "Not Implemented", 0);
		}

		protected int exec_CMD_DO_NOTHING(string[] parameters)
		{
			DateTime dt = DateTime.Now;
			double tt1 = dt.Ticks;
			double tt2 = DateTime.Now.Ticks - tt1;
			// This blocks the calling thread until _abort is set. Every 50 ms it reports |sin(t)|
			// × 1,048,576 bytes, with t = ticks / 25,000,000, i.e. in units of 2.5 s. The value
			// swings between 0 and 1 MiB about every 7.85 s.
			while(!LogRetrievalManager._abort)
			{

                LogRetrievalManager.current_bytes_transferred = 
                    (int)Math.Abs(Math.Sin(tt2) * 1.048576e6);
				System.Threading.Thread.Sleep(50);
				tt2 = DateTime.Now.Ticks / 25000000.0;
				tt1 = DateTime.Now.Ticks;
			}
			return 1;
		}


		protected int exec_CMD_RETLOG(string[] parameters)
		{
			// Parameters:
			// 0:	Filename to write info to
			if(parameters.Length < 1) return ErrorLog.report(ERROR_CODES.INVALID_PARAMETER);

			string filetowrite = parameters[0];
			ReturnStatus.log.filename = filetowrite;
			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}
	}
}
