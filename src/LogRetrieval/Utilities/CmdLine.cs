/*
 * Turns command-line tokens into retrieval work. Each recognised switch and the arguments after it
 * are consumed by a parse_ method. That method either applies its setting at once (command file,
 * credentials, interface level, return-log filename) or adds a CmdLineObj bound to an exec_ method
 * to the inherited List for later execution. Argument collection stops at the first token
 * beginning with "-", so switches mark each other's bounds. Parse returns the number of queued
 * commands, or -1 after clearing the list when a parse_ method signals an error. The exec_ methods
 * work through shared static state (LogRetrievalManager, Settings, GLOBALS, ReturnStatus), so
 * queued commands see each other's effects in queue order, for example a local path queued before
 * an export.
 */
using System;
using System.IO;
using RALDARA.Utilities;
using RALDARA.FtpLogRetrieval.Logs;
using RALDARA.FtpLogRetrieval.Utilities;
using RALDARA.FtpLogRetrieval.Logs.RecordObjs;

namespace RALDARA.FtpLogRetrieval
{
	/// <summary>
	/// Commands read from a file with -f land in the same List at the point where -f appeared,
	/// because the file's text is parsed by this same instance.
	/// </summary>
	public class _CmdLineList : RALDARA.Utilities.CmdLineList
	{
		#region Parse
		
		/// <summary>
		/// Splits one string with the base class's parse_token and treats every token as a switch
		/// or argument, since text such as file contents has no program name in front.
		/// </summary>
		public override int Parse(string cmdline)
		{
			string[] stokens = parse_token(cmdline);
			
			int retval = Parse(stokens, false);
			
			return retval;
		}
		
		/// <summary>
		/// Entry point for an argument array whose first element is the program name.
		/// </summary>
		public override int Parse(string[] cmdline)
		{
			return Parse(cmdline, true);
		}
		
		public int Parse(string[] cmdline, bool include_exe)
		{
			// No args
			if(cmdline.Length <= 1) {
				// With only the program name, nothing is parsed and 0 is returned. Without
				// include_exe, an empty array falls through to return List.Count, and a one-token
				// array is parsed as a switch.
				if(include_exe) {
					return 0;
				}
			}
			
			// Single file argument
			if(cmdline.Length == 2) {
				// A lone argument, as in "prog cmds.txt", is read as a command file even without
				// "-f". The file command's own code (1, or -1, -2, -3 on failure) is returned
				// instead of the list count.
				if(include_exe) {
					
					string[] args = new string[1];
					args[0] = cmdline[1];
					
					CmdLineObj cmd = new CmdLineObj(CMD_TAGS.CL_CMD_FILE, args);
					cmd.Execute = new RALDARA.Utilities.CmdLineObj.ExecFuncDelegate(exec_CMD_FILE);
					
					int retval = cmd.Execute(cmd.parameters);
					return retval;
				}
			}
			
			
			// Skips the program name when it is present.
			int i = include_exe ? 1 : 0;
			
			// Parse list of commands
			while(i < cmdline.Length) {
				
				// Each parse_ method returns the index of the next unconsumed token, moving at
				// least one step forward, so the loop always ends.
				int index = parse_CMD(i, cmdline);
				
				// Only a tag mismatch (-2) yields a negative index. The whole list is discarded,
				// including commands from earlier switches, but settings already applied during
				// parsing stay in place.
				if(index < 0) {
					//error
					List.Clear();
					return -1;
				}
				
				i = index;
			}
			
			return List.Count;
		}
		
		#endregion
		
		#region Parse commands
		
		/// <summary>
		/// Matching is exact and case-sensitive. Unknown tokens, including stray arguments, reach
		/// the end and are skipped one at a time.
		/// </summary>
		protected int parse_CMD(int index, string[] cmdline)
		{
			switch(cmdline[index]) {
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

			}
			
			return index + 1;
		}
		
		protected int parse_CMD_FILE(int index, string []cmdline)
		{
			int tokens = 1;
			
			// If no token follows, only the tag is consumed.
			if(index + 2 > cmdline.Length) return index + 1;
			if(cmdline[index] != CL_TAGS.CL_CMD_FILE) return -2;
			
			string arg1 = cmdline[index + 1];
			// A following switch is not taken as a file name; only the tag is consumed and that
			// switch is parsed next.
			if(arg1.StartsWith("-")) return index + 1;
			tokens ++;
			
			CmdLineObj cmd = new CmdLineObj(CMD_TAGS.CL_CMD_FILE, new string[]{arg1});
			cmd.Execute = new RALDARA.Utilities.CmdLineObj.ExecFuncDelegate(exec_CMD_FILE);
			// The file is read and parsed now, so its commands are appended ahead of anything
			// after -f. The file command's result code is dropped here.
			cmd.Execute(cmd.parameters);
			
			return index + tokens;
		}
		
		protected int parse_CMD_CONNECT(int index, string[] cmdline)
		{
			int tokens = 1;
			
			if(index + 2 > cmdline.Length) return index + 1;
			if(cmdline[index] != CL_TAGS.CL_CMD_CONNECT) return -2;
			
			string arg1 = cmdline[index + 1];
			if(arg1.StartsWith("-")) return index + 1;
			tokens ++;
			
			CmdLineObj cmd = new CmdLineObj(CMD_TAGS.CL_CMD_CONNECT, new string[]{arg1});
			cmd.Execute = new RALDARA.Utilities.CmdLineObj.ExecFuncDelegate(exec_CMD_CONNECT);
			// The connection is deferred until the list runs. Credentials from -user are stored
			// during parsing, so they are in place even when -user appears after -c.
			Add(cmd);
			
			return index + tokens;
		}
		
		protected int parse_CMD_USER(int index, string[] cmdline)
		{
			int tokens = 1;
			
			// Both username and password tokens are needed. With fewer than two tokens left, or
			// either one starting with "-", only the tag is consumed and the following tokens are
			// parsed as switches or skipped.
			if(index + 3 > cmdline.Length) return index + 1;
			if(cmdline[index] != CL_TAGS.CL_CMD_USER) return -2;
			
			string arg1 = cmdline[index + 1];
			if(arg1.StartsWith("-")) return index + 1;
			tokens ++;

			string arg2 = cmdline[index + 2];
			if(arg2.StartsWith("-")) return index + 1;
			tokens ++;
			
			string[] temp = new string[2];
			temp[0] = arg1;
			temp[1] = arg2;
			// Credentials are stored immediately; the reported result is not used.
			exec_CMD_USER(temp);
			
			return index + tokens;
		}
		
		protected int parse_CMD_LOCAL_PATH(int index, string[] cmdline)
		{
			int tokens = 1;
			
			if(index + 2 > cmdline.Length) return index + 1;
			if(cmdline[index] != CL_TAGS.CL_CMD_LOCAL_PATH) return -2;
			
			string arg1 = cmdline[index + 1];
			if(arg1.StartsWith("-")) return index + 1;
			tokens ++;
			
			CmdLineObj cmd = new CmdLineObj(CMD_TAGS.CL_CMD_LOCAL_PATH, new string[]{arg1});
			cmd.Execute = new RALDARA.Utilities.CmdLineObj.ExecFuncDelegate(exec_CMD_LOCAL_PATH);
			// Queued, so the path applies only to exports that run after it.
			Add(cmd);
			
			return index + tokens;
		}
		
		protected int parse_CMD_RETRIEVE(int index, string[] cmdline)
		{
			int tokens = 1;
			
			if(index > cmdline.Length) return index + 1;
			if(cmdline[index] != CL_TAGS.CL_CMD_RETRIEVE) return -2;
			
			
			
			// These defaults make "-r" alone retrieve all logs. Up to three following non-switch
			// tokens fill arg1 (log type), arg2 (start index) and arg3 (a time or end index),
			// which exec_CMD_RETRIEVE interprets. Example: "-r X 5 -e" gives "X", "5", "" and
			// returns index + 3, leaving "-e" next.
			string arg1 = "ALL_LOGS";
			string arg2 = "";
			string arg3 = "";
			
			// If index > cmdlinelength, then use ALL_LOGS
			// If next char in cmdline starts with '-' use all logs
			// else, use next 3 arguments
			
			while(tokens < 4 && (index + tokens < cmdline.Length && !cmdline[index + tokens].StartsWith("-"))) {
				// Logtype
				if(tokens == 1) {
					arg1 = cmdline[index + tokens];
					tokens++;
				}
				else if(tokens == 2) {
					arg2 = cmdline[index + tokens];
					tokens++;
				}
				else if(tokens == 3) {
					arg3 = cmdline[index + tokens];
					tokens++;
				}
			}
			
			if(tokens <= 0) {
				return index + tokens;
			}
			
			// Add command
			CmdLineObj cmd = new CmdLineObj(CMD_TAGS.CL_CMD_RETRIEVE, new string[]{
			                                	arg1, arg2, arg3});
			cmd.Execute = new RALDARA.Utilities.CmdLineObj.ExecFuncDelegate(exec_CMD_RETRIEVE);
			// During parsing, before any retrieval runs, the log type converted from arg1 (default
			// ALL_LOGS included) is also added to GLOBALS.status.logs_to_retrieve.
			Add(cmd);
			
			// Add specified logs to list of all logs that should exist by the end of the process
			// This allows us to detect logs in which some were retrieved, but not all. This application
			// should catch those cases and return a failure code
			GLOBALS.status.logs_to_retrieve.Add(RALDARA.FtpLogRetrieval.Utilities.nex15_util.logtype_from_string(arg1));
			
			return index + tokens;
		}
		
		protected int parse_CMD_EXPORT(int index, string[] cmdline)
		{
			int tokens = 1;
			
			if(index > cmdline.Length) return index + 1;
			if(cmdline[index] != CL_TAGS.CL_CMD_EXPORT) return -2;
			
			// Collection works as for -r, with arg1 the log type and arg2 the format. "-e" alone
			// exports all logs in NBL format.
			string arg1 = "ALL_LOGS";
			string arg2 = "NBL";
			string arg3 = "";
			
			// If index > cmdlinelength, then use ALL_LOGS
			// If next char in cmdline starts with '-' use all logs
			// else, use next 3 arguments
			
			while(tokens < 4 && (index + tokens < cmdline.Length && !cmdline[index + tokens].StartsWith("-"))) {
				// Logtype
				if(tokens == 1) {
					arg1 = cmdline[index + tokens];
					tokens++;
				}
				
				// Format
				else if(tokens == 2) {
					arg2 = cmdline[index + tokens];
					tokens++;
				}
				// Param
				else if(tokens == 3) {
					arg3 = cmdline[index + tokens];
					tokens++;
				}
			}
			
			// Add command
			CmdLineObj cmd = new CmdLineObj(CMD_TAGS.CL_CMD_EXPORT, new string[]{
			                                	arg1, arg2, arg3});
			cmd.Execute = new RALDARA.Utilities.CmdLineObj.ExecFuncDelegate(exec_CMD_EXPORT);
			// Unlike -r, nothing is added to logs_to_retrieve.
			Add(cmd);
			
			return index + tokens;		
		}
		
		protected int parse_CMD_RET_EXPORT(int index, string[] cmdline)
		{
			int tokens = 1;
			
			if(index > cmdline.Length) return index + 1;
			if(cmdline[index] != CL_TAGS.CL_CMD_RET_EXPORT) return -2;
			
			// Setup retrieval command
			
			string arg1 = "ALL_LOGS";
			// Arguments are collected exactly as for -r.
			string arg2 = "";
			string arg3 = "";
			
			// If index > cmdlinelength, then use ALL_LOGS
			// If next char in cmdline starts with '-' use all logs
			// else, use next 3 arguments
			
			while(tokens < 4 && (index + tokens < cmdline.Length && !cmdline[index + tokens].StartsWith("-"))) {
				// Logtype
				if(tokens == 1) {
					arg1 = cmdline[index + tokens];
					tokens++;
				}
				else if(tokens == 2) {
					arg2 = cmdline[index + tokens];
					tokens++;
				}
				else if(tokens == 3) {
					arg3 = cmdline[index + tokens];
					tokens++;
				}
			}
			
			if(tokens <= 0) {
				return index + tokens;
			}
			
			// Add command
			CmdLineObj cmd = new CmdLineObj(CMD_TAGS.CL_CMD_RETRIEVE, new string[]{
			                                	arg1, arg2, arg3});
			// Two commands are queued back to back. The first is a retrieval with all three
			// arguments.
			cmd.Execute = new RALDARA.Utilities.CmdLineObj.ExecFuncDelegate(exec_CMD_RETRIEVE);
			Add(cmd);
			
			// Export command
			cmd = new CmdLineObj(CMD_TAGS.CL_CMD_EXPORT, new string[]{
			                     	arg1, "NBL", ""});
			// The export reuses only arg1, with the format fixed to NBL and an empty third value,
			// so the index or time arguments affect only the retrieval.
			cmd.Execute = new RALDARA.Utilities.CmdLineObj.ExecFuncDelegate(exec_CMD_EXPORT);
			Add(cmd);
			
			// Add specified logs to list of all logs that should exist by the end of the process
			// This allows us to detect logs in which some were retrieved, but not all. This application
			// should catch those cases and return a failure code
			GLOBALS.status.logs_to_retrieve.Add(RALDARA.FtpLogRetrieval.Utilities.nex15_util.logtype_from_string(arg1));
			
			return index + tokens;
		}
		
		protected int parse_CMD_PARTIAL_CHECK(int index, string[] cmdline)
		{
			int tokens = 1;
			
			// At least one token must follow the tag.
			if(index + 2 > cmdline.Length) return index + 1;
			if(cmdline[index] != CL_TAGS.CL_CMD_PARTIAL_CHECK) return -2;
			
			string arg1 = "";
			string arg2 = "";
			
			while(tokens < 3 && (index + tokens < cmdline.Length && !cmdline[index + tokens].StartsWith("-"))) {
				if(tokens == 1) {
					arg1 = cmdline[index + tokens];
					tokens++;
				}
				else if(tokens == 2) {
					arg2 = cmdline[index + tokens];
					tokens++;
				}
			}
			
			// Nothing is queued unless both arguments were found (tokens == 3). The tag and any
			// single argument already read are still consumed.
			if(tokens <= 2) {
				return index + tokens;
			}
			
			CmdLineObj cmd = new CmdLineObj(CMD_TAGS.CL_CMD_PARTIAL_CHECK, new string[]{arg1, arg2});
			cmd.Execute = new CmdLineObj.ExecFuncDelegate(exec_CMD_PARTIAL_CHECK);
			Add(cmd);
			return index + tokens;
		}
		
		
		protected int parse_CMD_SILENT(int index, string[] cmdline)
		{
			int tokens = 1;
			
			if(index > cmdline.Length) return index + 1;
			if(cmdline[index] != CL_TAGS.CL_CMD_SILENT) return -2;
			
			CmdLineObj cmd = new CmdLineObj(CMD_TAGS.CL_CMD_SILENT);
			cmd.Execute = new RALDARA.Utilities.CmdLineObj.ExecFuncDelegate(exec_CMD_SILENT);
			Add(cmd);
			
			return index + tokens;
		}
		
		protected int parse_CMD_MINIMAL(int index, string[] cmdline)
		{
			int tokens = 1;
			
			if(index > cmdline.Length) return index + 1;
			if(cmdline[index] != CL_TAGS.CL_CMD_MINIMAL) return -2;
			
			// The interface level is set during parsing, so it holds before any queued command
			// runs, wherever -minimal appears.
			exec_CMD_MINIMAL(new string[0]);
			
			return index + tokens;
		}
		
		protected int parse_CMD_GRAPHICAL(int index, string[] cmdline)
		{
			int tokens = 1;
			
			if(index > cmdline.Length) return index + 1;
			if(cmdline[index] != CL_TAGS.CL_CMD_GRAPHICAL) return -2;
			
			// Like -minimal, applied during parsing, but selects the graphical variant.
			exec_CMD_GRAPHICAL(new string[0]);
			
			return index + tokens;
		}
		
		protected int parse_CMD_FULL(int index, string[] cmdline)
		{
			int tokens = 1;
			
			if(index > cmdline.Length) return index + 1;
			if(cmdline[index] != CL_TAGS.CL_CMD_FULL) return -2;
			
			CmdLineObj cmd = new CmdLineObj(CMD_TAGS.CL_CMD_FULL);
			cmd.Execute = new RALDARA.Utilities.CmdLineObj.ExecFuncDelegate(exec_CMD_FULL);
			Add(cmd);
			
			return index + tokens;
		}
		
		/// <summary>
		/// -inter consumes only its tag and queues nothing.
		/// </summary>
		protected int parse_CMD_INTERPROC(int index, string[] cmdline)
		{
			return index + 1;
		}
		
		/// <summary>
		/// "?" consumes only itself and queues nothing.
		/// </summary>
		protected int parse_CMD_HELP(int index, string[] cmdline)
		{
			return index + 1;
		}
		
		protected int parse_CMD_DO_NOTHING(int index, string[] cmdline)
		{
			int tokens = 1;
			
			if(index > cmdline.Length) return index + 1;
			if(cmdline[index] != CL_TAGS.CL_CMD_DO_NOTHING) return -2;
			
			// Queued like other commands. When run, it blocks until LogRetrievalManager._abort is
			// set.
			CmdLineObj cmd = new CmdLineObj(CMD_TAGS.CL_CMD_DO_NOTHING);
			cmd.Execute = new RALDARA.Utilities.CmdLineObj.ExecFuncDelegate(exec_CMD_DO_NOTHING);
			Add(cmd);
			
			return index + tokens;
		}
		
		protected int parse_CMD_RETLOG(int index, string[] cmdline)
		{
			int tokens = 1;
			
			// A filename token must follow. The return-log filename changes immediately during
			// parsing, not when the list runs.
			if(index + 2 > cmdline.Length) return index + 1;
			if(cmdline[index] != CL_TAGS.CL_CMD_RETLOG) return -2;
			
			string arg1 = cmdline[index + 1];
			if(arg1.StartsWith("-")) return index + 1;
			tokens ++;
			
			string[] param = new string[]{arg1};
			exec_CMD_RETLOG(param);
			
			return index + tokens;
		}
		
		#endregion
		
		
		#region Exec commands

		/// <summary>
		/// Logs a failure line with inline color tags naming the command, the step and the code,
		/// then returns the code unchanged so callers can return this call directly.
		/// </summary>
		protected int _exec_exit(string cmd, string step, int err)
		{
			Log.print("---<color=FFFF0000> Command '<color=FF999900>" + cmd
			          + "<color=FFFF0000>' Execute failed on step '"
			          + step + "': " + err +"<color=FF000000>---");
			return err;
		}
		
		protected int _exec_retrieve_log(Logs.LOG_TYPES  logtype, long old_index, long new_index, DateTime old_time)
		{
			// Counts every log attempted, including ones that then fail or are skipped.
			GLOBALS.status.current_log_num ++;
				
			// Settings for the log must be queried first; a result of 0 or less stops this log
			// before any retrieval.
			int retval = LogRetrievalManager.query_log_settings(logtype);
			if(retval <= 0) {
				return _exec_exit("RETRIEVE", "QUERY_LOG_SETTINGS:" + logtype, retval);
			}
			
			// A full retrieval happens when old_index is below 0 (-1 when no or a non-numeric
			// start index was given) or new_index is below -1 (-2 when the third argument was
			// neither a time nor an index). Example: "-r X" yields -1 and -2.
			if(old_index < 0 || new_index < -1) {
				
				retval = LogRetrievalManager.retrieve_log(logtype);
				
			}

			// Partial-retrieve. Verify record at old_index matches time at last iteration
			else {
			
				// Partial-retrieve based on supplied time
				DateTime date1 = new DateTime(1990, 1, 1, 0, 0, 0, 0);
				// A time no later than the start of 1990, including the DateTime(1,1,1) default
				// from exec_CMD_RETRIEVE, counts as no time given, and the index-only branch below
				// is used.
				if(old_time > date1) {
					// If partial time is after most recent record, do nothing...
					DateTime date2 = GLOBALS.device.logs[logtype].header.newest_time;
					
					// Strip milliseconds to ignore rounding errors
					DateTime date3 = old_time;
					// Drops the last digit of the milliseconds before comparing: 537 ms becomes
					// 530 ms, since 537 % 10 = 7.
					date3 = date3.AddMilliseconds(-(date3.Millisecond % 10));
					
					// A match with the header's newest time means no new records: the log is
					// marked OK and retval is 1 without any transfer.
					if(date2 == date3) {
						Log.print("<color=FF000099>  No new records, skipping " + logtype + " log<color=FF000000>.");
						ReturnStatus.log[logtype].fields.Success = ReturnStatus.ReturnLog.Fields.SUCCESS_CODE.OK;
						ReturnStatus.log[logtype].fields.Message = "No records to retrieve.";
						retval = 1;
					}
					
					// If within range, verify record at supplied index matches supplied time
					else if(date3 > GLOBALS.device.logs[logtype].header.oldest_time &&
					        date3 < GLOBALS.device.logs[logtype].header.newest_time) {
										
						// The time must lie strictly between the header's oldest and newest times.
						// A time equal to the oldest, or outside that span, goes to the full
						// retrieval in the final else branch.
						Log.print("Querying Partial Retrieval Record " + old_index + " [<color=FF006600>"
						          + old_time.ToShortDateString() + " " + old_time.ToShortTimeString() + "<color=FF000000>]...");
											
						Logs.RecordObjs.base_RecordObj ret_rec = null;
						// Reads the record at old_index - 1. A failed read (retval <= 0) falls
						// back to a full retrieval.
						retval = GLOBALS.device.logs[logtype].retrieve_record_e(out ret_rec, (int)old_index - 1);
						if(retval <= 0) {
							Log.print("<color=FF990000>  Invalid Partial Record. Retrieving all records<color=FF000000>.");
							retval = LogRetrievalManager.retrieve_log(logtype);
						}
						else {
							// This comparison uses old_time without the millisecond truncation, so
							// any difference counts as a mismatch and forces a full retrieval.
							if(ret_rec.timestamp == (DateTime)old_time) {
								Log.print("<color=FF000099>  Records Match. Continuing Partial Retrieval<color=FF000000>.");
								// On a match, records are retrieved from old_index through the
								// header's newest_external_index.
								retval = LogRetrievalManager.retrieve_log(logtype, (uint)old_index, GLOBALS.device.logs[logtype].header.newest_external_index);
							}
							else {
								Log.print("<color=FF990000>  Records Don't Match. Retrieving all records<color=FF000000>.");
								retval = LogRetrievalManager.retrieve_log(logtype);
							}
						}
					}
					
					// If before oldest record, retrieve all records
					else {
						Log.print("<color=FF990000>  Partial time outside of valid range. Retrieving all records<color=FF000000>.");
						retval = LogRetrievalManager.retrieve_log(logtype);
					}

				}
				// Partial-retrieve based on supplied index only
				else {
					// With no usable time, both indices are passed as given, cast to uint.
					// new_index can be -1 here, since only values below -1 were excluded above.
					retval = LogRetrievalManager.retrieve_log(logtype, (uint)old_index, (uint)new_index);
				}
			}
						
			// Only negative results are logged as failures; a 0 from retrieval is returned without
			// a log line.
			if(retval < 0) {
				return _exec_exit("RETRIEVE", "RETRIEVE_RECORDS:" + logtype, retval);
			}
			
			return retval;
		}
		
		protected int exec_CMD_FILE(string[] parameters)
		{
			// Return codes: -1 for no parameter, -2 when the file can't be opened, -3 when it
			// can't be read, otherwise 1.
			if(parameters.Length < 1) return -1;
			
			string parameter = parameters[0];
			
			// Open file for input
			StreamReader fstream;
			try{
				fstream = new StreamReader(new FileStream(parameter, FileMode.Open));
			}
			catch(Exception) {
				return -2;
			}

			// Read file
			string strings;
			try{
				strings = fstream.ReadToEnd();
			}
			catch(Exception) {
				return -3;
			}
			
			// Parse's result is not passed on. If the file contains an error, Parse clears the
			// entire List, including commands queued before -f.
			Parse(strings);
			
			return 1;
		}
		
		protected int exec_CMD_CONNECT(string[] parameters)
		{
			if(parameters.Length < 1) return -1;
			
			string parameter = parameters[0];
			
			// Three steps run in order: connect to the given target, query_ps, then
			// query_meter_settings. Each must return above 0; the first failure is logged with its
			// step name and its code is returned.
			int retval = LogRetrievalManager.connect(parameter);
			
			if(retval <= 0) {
				return _exec_exit("CONNECT", "CONNECT", retval);
			}
			
			retval = LogRetrievalManager.query_ps();
			if(retval <= 0) {
				return _exec_exit("CONNECT", "QUERY_PS", retval);
			}
			
			retval = LogRetrievalManager.query_meter_settings();
			if(retval <= 0) {
				return _exec_exit("CONNECT", "QUERY_METER_SETTINGS", retval);
			}
			
			return 1;
		}
		
		protected int exec_CMD_USER(string[] parameters)
		{
			// username, password
			if(parameters.Length < 2) {
				// Both username and password are needed; the result is whatever ErrorLog.report
				// returns for the code.
				return ErrorLog.report(ERROR_CODES.INVALID_PARAMETER);
			}
			
			LogRetrievalManager.username = parameters[0];
			LogRetrievalManager.password = parameters[1];
			
			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}

		
		protected int	exec_CMD_LOCAL_PATH(string[] parameters)
		{
			if(parameters.Length < 1) return -1;
			
			string parameter = parameters[0];
			// The directory is checked only when Settings.validate_paths is set; otherwise any
			// string is accepted.
			if(Settings.validate_paths && !Directory.Exists(parameter)) {
				Log.print("Invalid Local path: '<color=FFFF0000>" + parameter + "<color=FF000000>'.");
				return -2;
			}
			
			// exec_CMD_EXPORT reads Settings.cur_local_path, so this must run before the exports
			// meant to use it.
			Settings.cur_local_path = parameter;
			Log.print("Local path set to '<color=FF006600>" + parameter + "<color=FF000000>'.");
			
			return 1;

		}
		
		protected int	exec_CMD_RETRIEVE(string[] parameters)
		{
			if(parameters.Length < 0) return -1;
			
			#region Parse parameters
			
			string parameter1 = parameters.Length > 0 ? parameters[0] : "";
			
			// parameter2 becomes old_index, retlog_index becomes new_index and ret2_time becomes
			// old_time in _exec_retrieve_log. The defaults -1, -2 and DateTime(1,1,1) select a
			// full retrieval.
			long parameter2 = -1;
			long retlog_index = -2;
			System.DateTime ret2_time = new DateTime(1, 1, 1, 0,0,0,0);
			if(parameters.Length > 1) {
				try {
					// A blank or non-numeric second argument, such as the empty default from
					// parse_CMD_RETRIEVE, leaves -1.
					parameter2 = Int64.Parse(parameters[1]);
				}
				catch(Exception) {
					parameter2 = -1;
					retlog_index = -2;
				}
				
				if(parameters.Length > 2) {
					try {
						// A third argument that parses as a date selects the time-based path, and
						// retlog_index is set to -1 so it passes the new_index < -1 check.
						ret2_time = DateTime.Parse(parameters[2]);
						retlog_index = -1;
					}
					catch(FormatException fe) {
						fe.ToString();
						ret2_time = new DateTime(1, 1, 1, 0,0,0,0);
						// If parse as date failed, attempt to parse as index
						try {
							// Otherwise the third argument is tried as an end index. An empty
							// string fails both attempts and gives -2, so "-r X 5" with only a
							// start index still retrieves everything.
							retlog_index = parameters.Length > 2 ? Int64.Parse(parameters[2]) : -1;
						}
						catch(Exception) {
							retlog_index = -2;
						}
					}
				}
			}
			#endregion
			
			// Retrieve
			Logs.LOG_TYPES logtype = nex15_util.logtype_from_string(parameter1);
			int retval = 0;
			// ALL_LOGS or an empty type retrieves every device log in array order, stopping early
			// when _abort is set. retval holds only the last log's result.
			if(parameter1 == "ALL_LOGS" || parameter1 == "") {
				for(int i = 0; i < GLOBALS.device.logs.Length; i++) {
					retval = _exec_retrieve_log(GLOBALS.device.logs[i].log_type, parameter2, retlog_index, ret2_time);
					if(LogRetrievalManager._abort) {
						break;
					}
				}
			}
			else {
				retval = _exec_retrieve_log(logtype, parameter2, retlog_index, ret2_time);
			}
			
			return retval;
		}

		protected int	exec_CMD_EXPORT(string[] parameters)
		{
			if(parameters.Length < 0) return -1;
			
			#region Parse parameters
			string parameter1 = parameters.Length > 0 ? parameters[0] : "";
			string parameter2 = parameters.Length > 1 ? parameters[1] : "";
			string parameter3 = parameters.Length > 2 ? parameters[2] : "";
			#endregion
			
			Logs.LOG_TYPES logtype = nex15_util.logtype_from_string(parameter1);
			
			int retval = 0;
			Logs.RecordObjs.EXPORT_FORMAT format;
			// "NBL" and "CSV" are matched exactly; any other value, including empty, falls back to
			// NBL.
			switch(parameter2)
			{
			case "NBL":
				format = EXPORT_FORMAT.NBL_LOG;
				break;
			case "CSV":
				format = EXPORT_FORMAT.TEXT_FILE_CSV;
				break;
			default:
				format = EXPORT_FORMAT.NBL_LOG;
				break;
			}
			
			GLOBALS.status.current_status = "Exporting...";

			if(parameter1 == "ALL_LOGS" || parameter1 == "") {
				// For all logs, the progress counters count logs: current_record is the index
				// being exported and is set to the log count once the loop ends.
				LogRetrievalManager.current_total_records = GLOBALS.device.logs.Length;
				
				for(int i = 0; i < GLOBALS.device.logs.Length; i++) {
					LogRetrievalManager.current_record = i;
					retval = LogRetrievalManager.export_log(Settings.cur_local_path, format, GLOBALS.device.logs[i].log_type);
					// A failed log is logged, and the loop continues with the next one.
					if(retval <= 0) {
						retval = _exec_exit("EXPORT", "EXPORT_LOG[" + logtype + "]", retval);
					}
					
					if(LogRetrievalManager._abort) {
						break;
					}
				}
				LogRetrievalManager.current_record = GLOBALS.device.logs.Length;
			}
			else {
				// A single-log export sets current_total_records to 0.
				LogRetrievalManager.current_total_records = 0;
				retval = LogRetrievalManager.export_log(Settings.cur_local_path, format, logtype);
				if(retval <= 0) {
					retval = _exec_exit("EXPORT", "EXPORT_LOG[" + logtype + "]", retval);
				}
			}
			
			// any_errors follows the retval left at this point, which for ALL_LOGS is the last
			// log's result.
			if(retval <= 0) {
				GLOBALS.status.any_errors = true;
			}
			
			return retval;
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
			// Also reachable only through -minimal, which calls this during parsing.
			Settings.interface_level = Settings.INTERFACE_LEVEL.MINIMAL;
			return 1;
		}
		
		protected int exec_CMD_GRAPHICAL(string[] parameters)
		{
			Settings.interface_level = Settings.INTERFACE_LEVEL.MINIMAL_GRAPHICAL;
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
		
		/// <summary>
		/// Loops every 50 ms until _abort is set, writing |sin(dt)| × 1048576 to
		/// current_bytes_transferred, so the value stays between 0 and 1048576. A tick is 100 ns,
		/// so dt = Ticks / 2.5e7 advances 0.4 per second and the value repeats about every 7.85 s
		/// (π / 0.4).
		/// </summary>
		protected int exec_CMD_DO_NOTHING(string[] parameters)
		{
			DateTime now = DateTime.Now;
			double start = now.Ticks;
			now = DateTime.Now;
			double dt = now.Ticks - start;
			
			while(!LogRetrievalManager._abort) {
				
				LogRetrievalManager.current_bytes_transferred = (int)Math.Abs(Math.Sin(dt) * 1048576.0);
				System.Threading.Thread.Sleep(50);
				
				now = DateTime.Now;
				dt = now.Ticks / 2.5e7;
				now = DateTime.Now;
				start = now.Ticks;
			}
			return 1;
		}
		
		protected int exec_CMD_RETLOG(string[] parameters)
		{
            // An empty parameter array reports INVALID_PARAMETER and leaves the filename
            // unchanged.
            if (parameters.Length < 1)
                return ErrorLog.report(ERROR_CODES.INVALID_PARAMETER);

            string filename = parameters[0];
            
            // Change return log path            
            ReturnStatus.log.filename = filename;
            
            return ErrorLog.report(ERROR_CODES.SUCCESS);
		}
		#endregion
		
		/// <summary>
		/// Switches are compared exactly. "?" has no leading "-", so when it follows a switch that
		/// collects arguments it is taken as one of that switch's arguments.
		/// </summary>
		public class CL_TAGS
		{
			public const string CL_CMD_FILE = "-f";
			public const string CL_CMD_CONNECT = "-c";
			public const string CL_CMD_USER = "-user";
			public const string CL_CMD_LOCAL_PATH = "-l";
			public const string CL_CMD_RETRIEVE = "-r";
			public const string CL_CMD_EXPORT = "-e";
			public const string CL_CMD_RET_EXPORT = "-re";
			public const string CL_CMD_PARTIAL_CHECK = "-pr";
			public const string CL_CMD_SILENT = "-silent";
			public const string CL_CMD_MINIMAL = "-minimal";
			public const string CL_CMD_GRAPHICAL = "-graphical";
			public const string CL_CMD_FULL = "-full";
			public const string CL_CMD_INTERPROC = "-inter";
			public const string CL_CMD_HELP = "?";
			public const string CL_CMD_DO_NOTHING = "-do_nothing";
			public const string CL_CMD_RETLOG = "-retlog";
		}
		
		/// <summary>
		/// Identifiers stored on each CmdLineObj. -re has no entry of its own because it queues one
		/// RETRIEVE and one EXPORT object.
		/// </summary>
		public class CMD_TAGS
		{
			public const string CL_CMD_FILE = "CMD_FILE";
			public const string CL_CMD_CONNECT = "CMD_CONNECT";
			public const string CL_CMD_USER = "CMD_USER";
			public const string CL_CMD_LOCAL_PATH = "CMD_LOCAL_PATH";
			public const string CL_CMD_RETRIEVE = "CMD_RETRIEVE";
			public const string CL_CMD_EXPORT = "CMD_EXPORT";
			public const string CL_CMD_PARTIAL_CHECK = "CMD_PARTIAL_CHECK";
			public const string CL_CMD_SILENT = "CMD_SILENT";
			public const string CL_CMD_MINIMAL = "CMD_MINIMAL";
			public const string CL_CMD_GRAPHICAL = "CMD_GRAPHICAL";
			public const string CL_CMD_FULL = "CMD_FULL";
			public const string CL_CMD_INTERPROC = "CMD_INTERPROC";
			public const string CL_CMD_HELP = "CMD_HELP";
			public const string CL_CMD_DO_NOTHING = "CMD_DO_NOTHING";
			public const string CL_CMD_RETLOG = "CMD_RETLOG";
		}
	}
}
