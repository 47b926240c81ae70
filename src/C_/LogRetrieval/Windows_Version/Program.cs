/*
 * Tracks the progress of a log retrieval run and starts the program. InterfaceStatus holds the
 * requested log types and per-file timings. It combines them with GLOBALS.device and with
 * LogRetrievalManager's current log and record total to derive counts, speeds and time estimates.
 * Main initialises settings, parses the command line into the master return-status log and runs
 * the form chosen by the interface level. On exit it records the elapsed time and returns the exit
 * code from ReturnStatus.ControlledExit().
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using RALDARA.Utilities;
using RALDARA.FtpLogRetrieval.Utilities;
using RALDARA.FtpLogRetrieval;

namespace RALDARA.FtpLogRetrieval
{
	public class InterfaceStatus
	{
		public string current_status = null;
		public int current_log_num = 0;
		public ArrayList logs_to_retrieve = null;

		public ArrayList speed_per_file = null;

		public int num_logs
		{
			get
			{
				int num_logs = 0;
				// UNKNOWN counts as every log on the device, or as 15 when the device or its logs
				// are absent; any other type counts as one. For example, [UNKNOWN, other] with
				// four device logs gives 5.
				foreach(Logs.LOG_TYPES log_type in logs_to_retrieve)
				{
					switch(log_type)
					{
						case Logs.LOG_TYPES.UNKNOWN:
							if(GLOBALS.device == null || GLOBALS.device.logs == null)
							{
								num_logs += 15;
							}
							else
							{
								num_logs += GLOBALS.device.logs.Length;
							}
							break;
						default:
							num_logs += 1;
							break;
					}
				}
				return num_logs;
			}
		}

		public float transfer_speed
		{
			get
			{
				float avg_speed = avg_speed_per_file;
				// 2^20 is 1048576, so an average of 512 gives 2048; a zero average returns 0
				// rather than dividing by zero.
				int num_secs = (int)Math.Pow(2, 20);
				if(avg_speed == 0)
					return 0.0f;

				return num_secs / avg_speed;
            }
		}

		public int num_files_retrieved
		{
			get
			{
				if(GLOBALS.device == null) { return 0; }
				if(GLOBALS.device.logs == null) { return 0; }
				// Uses the log at LogRetrievalManager.current_log; any log that is not a
				// li_Nex15_File counts as a single file.
				Logs.LogInterface l = GLOBALS.device.logs[LogRetrievalManager.current_log];
                if(l is li_Nex15_File)
				{
					li_Nex15_File l2 = l as li_Nex15_File;
					if(l2 == null) { return 0; }
					return l2.num_files_retrieved;
				}
				return 1;
			}
		}

		public float avg_speed_per_file
		{
			get
			{
				if(speed_per_file == null)
					return 0.0f;
				if(speed_per_file.Count == 0)
					return 0.0f;
				float num = 0.0f;
				for(int i = 0; i < (speed_per_file.Count); ++i)
				{
                    object x = speed_per_file[i];
					// Each entry must be a boxed float; unboxing a boxed double or int here throws
					// InvalidCastException.
					float num2 = (float)x;
					num += num2;
                }

				return num / speed_per_file.Count;
            }
		}
        public int num_files_total
		{
			get
			{
				if(GLOBALS.device == null) { return 0; }
				if(GLOBALS.device.logs == null) { return 0; }
				int num_files = 0;
                Logs.LogInterface l = GLOBALS.device.logs[LogRetrievalManager.current_log]; 
                if(l is li_Nex15_File)
				{
					li_Nex15_File l2 = l as li_Nex15_File;
					if(l2 != null && l2.mapping != null) {
						int num_rec_on_file = (int)l2.mapping.records_per_file;
						if(num_rec_on_file <= 0) num_rec_on_file = 1;
						// Rounds records divided by records-per-file to the nearest whole number
						// by adding 0.5 and truncating. For example, 1000 records at 300 per file
						// gives 3.33 + 0.5 = 3.83, which becomes 3. A records-per-file value at or
						// below zero is treated as 1.
						float total_files = (float)LogRetrievalManager.current_total_records/(float)num_rec_on_file; 
						total_files += 0.5f;
						int total_files2 = (int)total_files;
						num_files += total_files2;
					}
					return num_files;
				}
                return 1;
            }
		}

		public int seconds_total
		{
			get
			{
				// The cast truncates toward zero: an average of 250 over 10 files gives 2.5, which
				// becomes 2.
				return (int)(avg_speed_per_file*num_files_total / 1000.0f);
            }
		}

		public float seconds_remaining
		{
			get
			{
				int num_total_files = (int)num_files_total;
				int num_remaining_files = num_total_files - num_files_retrieved;
				// Can go negative when more files have been retrieved than the rounded estimate of
				// the total.
				float secs_remaining = num_remaining_files * avg_speed_per_file/1000.0f;
				return secs_remaining;
			}
		}

		/// <summary>
		/// The constructor calls this; calling it again discards collected timings and requested
		/// logs.
		/// </summary>
		public void init()
		{
			speed_per_file = new ArrayList();
			logs_to_retrieve = new ArrayList();
			current_log_num = 0;
        }

		public InterfaceStatus()
		{
			init();
		}
	}
	public class LogParser
	{
		/// <summary>
		/// Records each missing name in the caller's list so it can be reported together with the
		/// others.
		/// </summary>
		static private bool check_assembly(string str, ArrayList list)
		{
			bool status = SysUtil.check_for_assembly(str);
			if(status) return true;
			list.Add(str);
			return false;
        }
		static private bool check_files()
		{
			bool retVal = true;
			ArrayList failed = new ArrayList();
			if(!retVal)
			{
				string msg = "The following files were not found:\n";
				for(int i = 0; i < failed.Count; ++i)
				{
					msg += "'"+(string)failed[i] +"'\n";
				}
				ErrorLog.append(msg);
			}
			return retVal;
        }
		[STAThread]
		static int Main()
		{
		    Settings.Init();
			ErrorLog.append("-----------------------------------["+DateTime.Now.ToString("HH:mm:ss")+"]-----------------------------------");
			if (!check_files())
			{
				ErrorLog.append("File Check failed.  Exiting program.");
				MessageBox.Show("File Check failed.  Exiting program.");
				return -1;
			}
			int height = Settings.default_window_height;
			string[] arg_array = Environment.GetCommandLineArgs();
			MsgLog.report("Command line arguements:  "+ util.strConcat(arg_array, " "), MsgLog.InfoType.CHAN_INFO);
			GLOBALS.cmd_line.Parse(arg_array);

			// Command line, process id and start time are stored before any form runs, so
			// RetrievalTime can be computed from StartTime at exit.
			ReturnStatus.log[Logs.LOG_TYPES.MASTER].fields.CmdLine = GLOBALS.cmd_line;

			ReturnStatus.log[Logs.LOG_TYPES.MASTER].fields.ProcessID = (uint)System.Diagnostics.Process.GetCurrentProcess().Id;

			ReturnStatus.log[Logs.LOG_TYPES.MASTER].fields.StartTime = DateTime.Now;

			try
			{
                switch (Settings.interface_level)
                {
                    case Settings.INTERFACE_LEVEL.MINIMAL:
                        Application.Run(GLOBALS.frm_minimal_retrieval);
                        break;
                    case Settings.INTERFACE_LEVEL.MINIMAL_GRAPHICAL:
                        Application.Run(GLOBALS.frm_graphical_retrieval);
                        break;
                    // No form runs; execution goes straight to the exit bookkeeping.
                    case Settings.INTERFACE_LEVEL.NONE:
                        break;
                    default:
                        Application.Run(GLOBALS.frm_logtest);
                        break;
                }
			}
			catch(Exception ex)
			{
				// Stops command-line handling and retrieval before showing the exception;
				// afterwards execution still falls through to record the time and exit through
				// ReturnStatus.
				GLOBALS.cmd_line.Abort();
				LogRetrievalManager.Abort();
				string title = Application.ProductName + " " + Application.ProductVersion;
				MessageBox.Show(ex.ToString(),title);
			}

			ReturnStatus.log[Logs.LOG_TYPES.MASTER].fields.RetrievalTime = DateTime.Now - ReturnStatus.log[Logs.LOG_TYPES.MASTER].fields.StartTime;
			Settings.uninit();
			return ReturnStatus.ControlledExit();
		}
	}
}
