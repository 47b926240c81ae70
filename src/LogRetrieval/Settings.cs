/*
 * Loads application-wide settings from the registry into static fields the first time Settings is
 * touched, because the static constructor runs init. init sets ErrorLog defaults, records the
 * machine byte order and sizes max_records_per_nbl. load_registry then reads each value with a
 * fallback default, and afterwards the live fields such as cur_local_path and interface_level are
 * copied from their default_* counterparts. init also registers a MsgLog listener when
 * log_to_output is on and creates the ReturnStatus log under the error log directory, while
 * save_registry, reached through uninit, writes a subset back. nex15_util maps command-line log
 * names to LOG_TYPES.
 */
using System;
using RALDARA.Utilities;
using RALDARA.Controls;
using RALDARA.LogRetrieval.Logs;
using RALDARA.LogRetrieval.Logs.RecordObjs;
using RALDARA.Utilities.IO;

namespace RALDARA.LogRetrieval.Utilities
{
	public class Settings
	{
		#region Static Fields
		public static string					ERROR_LOG_NAME;

		public static string					default_conn_path;
		public static string					default_local_path;

		public static string					cur_local_path;

		public enum INTERFACE_LEVEL
		{ NONE = 0, MINIMAL = 10, MINIMAL_GRAPHICAL = 11, FULL = 20 };
		public static INTERFACE_LEVEL			default_interface_level;
		public static INTERFACE_LEVEL			interface_level;

		public static bool						default_close_on_completion;
		public static bool						close_on_completion;

		public static int						default_close_wait_time;
		public static int						close_wait_time;

		public static int						default_window_width;
		public static int						default_window_height;

		public static int						abort_timeout;

		public enum TITLE_BAR_TYPE {LOG_RETRIEVAL = 0, REGISTRY_SETTING = 10, DEVICE_NAME = 20};
		public static TITLE_BAR_TYPE			title_bar_type;
		public static string					app_title_bar;

		public enum VERBOSITY {NONE = 0, LOW_TAGS = 10, MED_DESC = 20, HIGH_DET = 30};

		public static bool						default_show_details;
		public static bool						default_validate_paths;
		public static bool						validate_paths;

		public static string					resource_directory;

		public static EXPORT_FORMAT				default_auto_export;
		public static EXPORT_FORMAT				auto_export;

		public static int						max_records_stored;

		public static bool						auto_export_nbl;
		public static bool						auto_export_csv;
		public static bool						auto_store_binary;
		public static int[]						max_records_per_nbl;
		/// <summary>
		/// Reads one count for each LOG_TYPES value from 10 through 99 under records_per_nbl, using
		/// the enum name as the value name, or its digits when the number has no name. A missing or
		/// unparsable value leaves -1, because finally stores recnum whether or not Parse threw.
		/// Slots 0-9 and 100-149 of the 150-element array stay 0. The array must already exist,
		/// which is why init allocates it before load_registry.
		/// </summary>
		private static void						_load_registry_records_per_nbl()
		{
			const int DEFAULT_MAX_RECORDS_PER_NBL = -1;
			for (int i = 10; i < 100; i++)
			{
				LOG_TYPES j = (LOG_TYPES)i;
				string recstr = reg_settings.GetValue(@"Settings\records_per_nbl", j.ToString(), DEFAULT_MAX_RECORDS_PER_NBL.ToString());
				int recnum = DEFAULT_MAX_RECORDS_PER_NBL;
				try
				{
					recnum = Int32.Parse(recstr);
				}
				catch(Exception ) {}
				finally
				{
					max_records_per_nbl[i] = recnum;
				}
			}
		}

		public static bool						auto_store_debug_log;
		public static string					debug_log_location;

		public static string					comm_logging_dir;

		public static bool						shell_error_log;
		#endregion

		#region Persistent Data (INI/Registry/???)
		/// <summary>
		/// Reassigned by both load_registry and save_registry; _load_registry_records_per_nbl reads
		/// through whatever instance load_registry left here.
		/// </summary>
		protected static RegistryLocation		reg_settings; //for use with registry functions
		protected static void load_registry()
		{
			// Set to OUTPUT_STREAM in place of the MSGBOX mode init chose, until the output_mode
			// registry value is read below.
			ErrorLog.output_mode = ErrorLog.MESSAGE_OUTPUT.OUTPUT_STREAM;

            reg_settings = new RegistryLocation(false);
            reg_settings.app_root = @"ei_software\LogRetrieval";
            // Tries the plain root first, then the Wow6432Node root when location comes back
            // empty; if both are empty, the plain root is restored for the reads that follow.
            if (reg_settings.location == "")
            {
                reg_settings.app_root = @"Wow6432Node\ei_software\LogRetrieval";
                if (reg_settings.location == "") //if nothing was found
                    reg_settings.app_root = @"ei_software\LogRetrieval";
            }
            
            // Meter Data under the user's Personal folder serves as the fallback for the local
            // path, the error log, the resource and debug log locations.
            string default_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			    default_path = util.make_filename(default_path,"Meter Data");

			default_conn_path		= reg_settings.GetValue("Settings","default_conn_path","ftp://203.0.113.15");
			default_local_path		= reg_settings.GetValue("Settings","default_local_path",default_path);

			//output mode (for error and message logging)
			ErrorLog.output_mode	 = (ErrorLog.MESSAGE_OUTPUT)Int32.Parse( reg_settings.GetValue(@"Settings\ErrorLog","output_mode",((int)ErrorLog.MESSAGE_OUTPUT.DEFAULT).ToString()) );
			ErrorLog.output_location = reg_settings.GetValue(@"Settings\ErrorLog","output_location",default_path);
			ErrorLog.append("Registry location: "+reg_settings.location);

			// Boolean settings are true only for the exact string "true"; "True" or "1" read as
			// false.
			default_validate_paths	= (reg_settings.GetValue("Settings","default_validate_paths","false") == "true");

			default_interface_level = (INTERFACE_LEVEL)Int32.Parse( reg_settings.GetValue("Settings","default_interface_level",((int)INTERFACE_LEVEL.FULL).ToString()) );

			default_close_on_completion = (reg_settings.GetValue("Settings","default_close_on_completion","true") == "true");

			default_close_wait_time = int.Parse( reg_settings.GetValue("Settings","default_close_wait_time","1000") );

			default_window_width	= int.Parse( reg_settings.GetValue("Settings","default_window_width","320") );
			default_window_height	= int.Parse( reg_settings.GetValue("Settings","default_window_height","240") );

			abort_timeout = int.Parse( reg_settings.GetValue("Settings","abort_timeout","5000") );

			default_auto_export = (EXPORT_FORMAT)int.Parse(reg_settings.GetValue("Settings","default_auto_export",((int)EXPORT_FORMAT.EXPORT_NONE).ToString()));
			max_records_stored = int.Parse( reg_settings.GetValue("Settings","max_records_stored","0") );

			auto_export_nbl = (reg_settings.GetValue("Settings","auto_export_nbl","true") == "true");
			auto_export_csv = (reg_settings.GetValue("Settings","auto_export_csv","true") == "true");
			auto_store_binary = (reg_settings.GetValue("Settings","auto_store_binary","true") == "true");
            TypeSerializer.SAVE_DYNAMIC_CODE_ASSEMBLY_ON_ERROR = (reg_settings.GetValue("Settings", "SAVE_DYNAMIC_CODE_ASSEMBLY_ON_ERROR", "false") == "true");

			title_bar_type = (TITLE_BAR_TYPE)Int32.Parse( reg_settings.GetValue("Settings","title_bar_type",((int)TITLE_BAR_TYPE.LOG_RETRIEVAL).ToString()) );
			app_title_bar = reg_settings.GetValue("Settings","app_title_bar","LogRetrieval");
			default_show_details = (reg_settings.GetValue("Settings","default_show_details","false") == "true");
			resource_directory = reg_settings.GetValue("Settings","resource_directory",default_path+"\\SysImage");

				debug_log_location = reg_settings.GetValue("Settings","debug_log_location",default_path);
				auto_store_debug_log = (reg_settings.GetValue("Settings","auto_store_debug_log","true") == "true");

			Log.log_to_output = (reg_settings.GetValue(@"Settings\ErrorLog","log_to_output","true") == "true")
							  ? true : false;

			comm_logging_dir = reg_settings.GetValue("Settings","comm_logging_dir","");

			fi_Modbus.local_temp_dir			= reg_settings.GetValue("Settings","local_temp_dir","");
			fi_Modbus.delete_temp_files			= reg_settings.GetValue("Settings","delete_temp_files","false")=="true";
			fi_Modbus.use_random_temp_filenames = reg_settings.GetValue("Settings","use_random_temp_filenames","false")=="true";

			_load_registry_records_per_nbl();

            shell_error_log = (reg_settings.GetValue("Settings", "shell_error_log", "false") == "true");
        }

		/// <summary>
		/// Writes back only output_mode and six default_* values; runtime values and the other
		/// loaded settings are not saved. The root lookup repeats load_registry's fallback.
		/// </summary>
		protected static void save_registry()
		{
			reg_settings = new RegistryLocation(true);
			reg_settings.app_root = @"ei_software\LogRetrieval";
            if (reg_settings.location == "")
            {
                reg_settings.app_root = @"Wow6432Node\ei_software\LogRetrieval";
                if (reg_settings.location == "") //if nothing was found
                    reg_settings.app_root = @"ei_software\LogRetrieval";
            }


			reg_settings.SetValue("Settings\\ErrorLog","output_mode",((int)ErrorLog.output_mode).ToString());

			reg_settings.SetValue("Settings","default_validate_paths",default_validate_paths ? "true" : "false");
			reg_settings.SetValue("Settings","default_interface_level",((int)default_interface_level).ToString());
			reg_settings.SetValue("Settings","default_close_on_completion",default_close_on_completion ? "true" : "false");
			reg_settings.SetValue("Settings","default_window_width",default_window_width.ToString());
			reg_settings.SetValue("Settings","default_window_height",default_window_height.ToString());
			reg_settings.SetValue("Settings","default_auto_export",((int)default_auto_export).ToString());
		}
		#endregion

		/// <summary>
		/// Order matters here. ErrorLog is set up before load_registry logs to it, the array is
		/// allocated before the per-log counts are stored, and live values are copied only after
		/// their defaults have been loaded.
		/// </summary>
		protected static void init()
		{
			ErrorLog.ERROR_LOG_NAME = "LogRetrieval_error_log";
			ErrorLog.LOG_ERRORS = true;
			ErrorLog.output_mode = ErrorLog.MESSAGE_OUTPUT.MSGBOX;
			// Byte-order probe: the int 1 is stored as 01 00 00 00 on little-endian machines, so
			// bytes[0] == 1 marks the system as LSB-first.
			int val = 0x00000001;
			byte[] bytes = BitConverter.GetBytes(val);
			if (bytes[0] == 1)
				util.IS_SYSTEM_LSB = true;
			else
				util.IS_SYSTEM_LSB = false;

			max_records_per_nbl = new int[150];
			load_registry();
			cur_local_path = default_local_path;
			validate_paths = default_validate_paths;
			interface_level = default_interface_level;
			close_on_completion = default_close_on_completion;
			close_wait_time = default_close_wait_time;
			auto_export = default_auto_export;

			// Forwards MsgLog output to the error log through Log.msglog_print, only when
			// log_to_output was read as true.
			if(Log.log_to_output)
				MsgLog.add("LOG_ALL_OUTPUT",new MsgLog.MsgListenerFn(Log.msglog_print));

            // Builds the same pid_yyyy-MM-dd_HH-mm.ret name as the ReturnLog constructor, but
            // places it under ErrorLog.output_location, which load_registry has just set.
            int processID= System.Diagnostics.Process.GetCurrentProcess().Id;
            string processIDStr = String.Format("{0:d4}", processID);
            string str = processIDStr + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm") + ".ret";
            ReturnStatus.init();
            ReturnStatus.log.filename = util.make_filename(ErrorLog.output_location, str);
		}


		public static void uninit()
		{
			save_registry();
		}

		/// <summary>
		/// Has no body; calling it still triggers the static constructor the first time, which
		/// loads everything.
		/// </summary>
		public static void Init() {}


		static Settings()
		{
			init();
		}
    }

	//converts a string to the appropriate log type
	//this is used for command-line parsing
	public class nex15_util
	{
		/// <summary>
		/// Matches the log type name exactly and case-sensitively; any other string, including
		/// null, gives LOG_TYPES.UNKNOWN.
		/// </summary>
		static public LOG_TYPES logtype_from_string(string str)
		{
			switch(str)
			{
				case "INTERVAL_1":
					return LOG_TYPES.INTERVAL_1;
				case "INTERVAL_2":
					return LOG_TYPES.INTERVAL_2;
				case "INTERVAL_3":
					return LOG_TYPES.INTERVAL_3;
				case "INTERVAL_4":
					return LOG_TYPES.INTERVAL_4;
				case "INTERVAL_5":
					return LOG_TYPES.INTERVAL_5;
				case "INTERVAL_6":
					return LOG_TYPES.INTERVAL_6;
				case "INTERVAL_7":
					return LOG_TYPES.INTERVAL_7;
				case "INTERVAL_8":
					return LOG_TYPES.INTERVAL_8;
				case "EVENT_TRIGGERED":
					return LOG_TYPES.EVENT_TRIGGERED;
				case "LIMIT_LOG":
					return LOG_TYPES.LIMIT_LOG;
				case "DIGITAL_INPUT":
					return LOG_TYPES.DIGITAL_INPUT;
				case "DIGITAL_OUTPUT":
					return LOG_TYPES.DIGITAL_OUTPUT;
				case "FLICKER":
					return LOG_TYPES.FLICKER;
				case "SYSTEM_EVENT":
					return LOG_TYPES.SYSTEM_EVENT;
				case "WAVEFORM":
					return LOG_TYPES.WAVEFORM;
				case "PQ_LOG":
					return LOG_TYPES.PQ_LOG;
				case "TRANSIENT":
					return LOG_TYPES.TRANSIENT;
				case "EN50160":
					return LOG_TYPES.EN50160;
				case "EN61000":
					return LOG_TYPES.EN50160;
				default:
					return LOG_TYPES.UNKNOWN;
			}
		}
	}
}
