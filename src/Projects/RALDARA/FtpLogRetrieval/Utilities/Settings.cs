/*
 * Holds the application's settings as static fields, loaded once from the registry when the class
 * is first touched and partly written back by uninit. The static constructor runs init, which
 * configures ErrorLog, detects byte order, calls load_registry, copies each default into its
 * current counterpart and creates the ReturnStatus log. Defaults come from registry values under
 * the application's root, each read as a string with a fallback, and load_registry also pushes
 * values into ErrorLog, Log, TypeSerializer and fi_Modbus. save_registry depends on reg_settings,
 * which only load_registry assigns.
 */
using System;
using System.Windows.Forms;

using RALDARA.Utilities;

namespace RALDARA.FtpLogRetrieval.Utilities
{
	public class Settings
	{
		public enum TITLE_BAR_TYPE { FTP_LOG_RETRIEVAL = 0, REGISTRY_SETTING = 10, DEVICE_NAME = 20 };
		public enum VERBOSITY { NONE = 0, LOW_TAGS = 10, MED_DESC = 20, HIGH_DET = 30 };
		public enum INTERFACE_LEVEL { NONE = 0, MINIMAL = 10, MINIMAL_GRAPHICAL = 11, FULL = 20 };


		//internal setting variables////////////////////////////////////////
		//these are set via RegistryLocation (same as nex_settings.cs)
		public static string ERROR_LOG_NAME;

		//connection path
		public static string default_conn_path;

		//local path, i.e. "c:\path\to\pqm"
		public static string default_local_path;

		//current variable... this has corresponding defaults for each of the above...
		public static string cur_local_path;

		//level of interface
		public static INTERFACE_LEVEL default_interface_level;
		/// <summary>
		/// Current value; init copies the default into it, and later changes here leave the stored
		/// default untouched. The same pairing holds for close_on_completion, close_wait_time,
		/// validate_paths and auto_export.
		/// </summary>
		public static INTERFACE_LEVEL interface_level;

		//should we close this app upon completion?
		public static bool default_close_on_completion;
		public static bool close_on_completion;

		//time in ms to wait before closing
		public static int default_close_wait_time;
		public static int close_wait_time;

		//Window display width & height
		public static int default_window_width;
		public static int default_window_height;

		//time in ms to wait before aborting if a process does not close in time
		public static int abort_timeout;

		//Connection settings
		public static TITLE_BAR_TYPE title_bar_type;
		public static string app_title_bar;

		public static bool default_show_details;
		public static bool default_validate_paths;
		public static bool validate_paths;

		//Resource Directory...
		public static string resource_directory;

		//////////////////////////////////////////////////////////////////////
		public static RALDARA.FtpLogRetrieval.Logs.RecordObjs.EXPORT_FORMAT default_auto_export;
		public static RALDARA.FtpLogRetrieval.Logs.RecordObjs.EXPORT_FORMAT auto_export;

		//Max number of records to store before we cannot record anymore
		public static int max_records_stored;

		public static bool auto_export_nbl;
		public static bool auto_export_csv;
		public static bool auto_store_binary;

		//location where to store debug log
		public static string debug_log_location;
		public static bool auto_store_debug_log;
		public static string comm_logging_dir;

		/// <summary>
		/// Only a subset of settings is written back; see save_registry.
		/// </summary>
		public static void uninit()
		{
			//write out registry settings...
			save_registry();
		}

		/// <summary>
		/// Empty, but calling it forces the static constructor to run if no static member has been
		/// touched yet, so loading happens at a known point.
		/// </summary>
		public static void Init()
		{
		}

		protected static RegistryLocation reg_settings;
		/// <summary>
		/// Boolean settings count as true only when the stored text is exactly "true", so any other
		/// text, including "True", reads as false. Numeric settings go through int.Parse, which
		/// throws on non-numeric stored text, and enum settings are cast from the parsed int with
		/// no range check.
		/// </summary>
		protected static void load_registry()
		{
			reg_settings = new RegistryLocation();
			reg_settings.app_root = "ei_software\\FtpLogRetrieval";

			default_conn_path = reg_settings.GetValue("Settings", "default_conn_path", "ftp://172.20.167.15");
			default_local_path = reg_settings.GetValue("Settings", "default_local_path", Application.StartupPath);

			// Overrides the MSGBOX-only mode that init sets just before; the fallback combines
			// file and message box output as a flag value.
			ErrorLog.output_mode = (ErrorLog.MESSAGE_OUTPUT) int.Parse(reg_settings.GetValue("Settings\\ErrorLog", "output_mode", ((int)(ErrorLog.MESSAGE_OUTPUT.ERRORLOG_FILE | ErrorLog.MESSAGE_OUTPUT.MSGBOX)).ToString()));
			ErrorLog.output_location = reg_settings.GetValue("Settings\\ErrorLog", "output_location", Application.StartupPath);

			default_validate_paths = reg_settings.GetValue("Settings", "default_validate_paths", "false") == "true";

			default_interface_level = (INTERFACE_LEVEL) int.Parse(reg_settings.GetValue("Settings", "default_interface_level", ((int)INTERFACE_LEVEL.FULL).ToString()));
			default_close_on_completion = reg_settings.GetValue("Settings", "default_close_on_completion", "false") == "true";

			default_close_wait_time = int.Parse(reg_settings.GetValue("Settings", "default_close_wait_time", "1000"));
			default_window_width = int.Parse(reg_settings.GetValue("Settings", "default_window_width", "320"));
			default_window_height = int.Parse(reg_settings.GetValue("Settings", "default_window_height", "240"));

			abort_timeout = int.Parse(reg_settings.GetValue("Settings", "abort_timeout", "5000"));

			default_auto_export = (RALDARA.FtpLogRetrieval.Logs.RecordObjs.EXPORT_FORMAT) int.Parse(reg_settings.GetValue("Settings", "default_auto_export", ((int)RALDARA.FtpLogRetrieval.Logs.RecordObjs.EXPORT_FORMAT.NBL).ToString()));

			max_records_stored = int.Parse(reg_settings.GetValue("Settings", "max_records_stored", "10000"));

			auto_export_nbl = reg_settings.GetValue("Settings", "auto_export_nbl", "true") == "true";
			auto_export_csv = reg_settings.GetValue("Settings", "auto_export_csv", "false") == "true";
			
			auto_store_binary = reg_settings.GetValue("Settings", "auto_store_binary", "false") == "true";

			TypeSerializer.SAVE_DYNAMIC_CODE_ASSEMBLY_ON_ERROR = reg_settings.GetValue("Settings", "SAVE_DYNAMIC_CODE_ASSEMBLY_ON_ERROR", "false") == "true";

			title_bar_type = (TITLE_BAR_TYPE) int.Parse(reg_settings.GetValue("Settings", "title_bar_type", ((int)TITLE_BAR_TYPE.FTP_LOG_RETRIEVAL).ToString ()));
			app_title_bar = reg_settings.GetValue("Settings", "app_title_bar", "FtpLogRetrieval");

			default_show_details = reg_settings.GetValue("Settings", "default_show_details", "false") == "true";

			resource_directory = reg_settings.GetValue("Settings", "resource_directory", Application.StartupPath + "\\SysImage");
			debug_log_location = reg_settings.GetValue("Settings", "debug_log_location", Application.StartupPath + "\\Script Logs");
			auto_store_debug_log = reg_settings.GetValue("Settings", "auto_store_debug_log", "false") == "true";

			// Read here so init can decide afterwards whether to hook Log.msglog_print into
			// MsgLog.
			Log.log_to_output = reg_settings.GetValue("Settings\\ErrorLog", "log_to_output", "false") == "true";


			comm_logging_dir = reg_settings.GetValue("Settings", "comm_logging_dir", "");


			RALDARA.Utilities.IO.fi_Modbus.local_temp_dir        = reg_settings.GetValue("Settings", "local_temp_dir", "");
			RALDARA.Utilities.IO.fi_Modbus.delete_temp_files     = reg_settings.GetValue("Settings", "delete_temp_files", "false") == "true";
			RALDARA.Utilities.IO.fi_Modbus.use_random_temp_filenames = reg_settings.GetValue("Settings", "use_random_temp_filenames", "false") == "true";
		}
		/// <summary>
		/// Writes back only the error-log output mode and the defaults listed here; current values
		/// such as interface_level are not saved, nor are paths, timeouts or the per-format export
		/// flags.
		/// </summary>
		protected static void save_registry()
		{
			//Settings/ErrorLog
			reg_settings.SetValue("Settings\\ErrorLog", "output_mode", ((int)ErrorLog.output_mode).ToString());

			//Settings
			reg_settings.SetValue("Settings", "default_validate_paths", default_validate_paths ? "true" : "false");
			reg_settings.SetValue("Settings", "default_interface_level", ((int)default_interface_level).ToString());
			reg_settings.SetValue("Settings", "default_close_on_completion", default_close_on_completion ? "true" : "false");
			reg_settings.SetValue("Settings", "default_window_width", default_window_width.ToString());
			reg_settings.SetValue("Settings", "default_window_height", default_window_height.ToString());
			reg_settings.SetValue("Settings", "default_auto_export", ((int)default_auto_export).ToString());
		}

		/// <summary>
		/// Runs once, before the first access to any static member of Settings.
		/// </summary>
		static Settings()
		{
			//RALDARA_Settings Initialization
			init();
		}

		/// <summary>
		/// Order matters: load_registry replaces the ErrorLog values set at the top, the current
		/// values can only be copied after the defaults are loaded, and the return-file path uses
		/// ErrorLog.output_location, which load_registry supplies.
		/// </summary>
		protected static void init()
		{
			//Set the Error Log settings
			ErrorLog.ERROR_LOG_NAME = "FtpLogRetrieval_error_log";
			ErrorLog.LOG_ERRORS = true;
			ErrorLog.output_mode = ErrorLog.MESSAGE_OUTPUT.MSGBOX;

			/////////////////////////////////////
			//Determine LSB.. this is really just for data copy from shared memory... 
			int onelong = 1;
			// BitConverter uses machine byte order, so 1 as an int gives bytes 01 00 00 00 on a
			// little-endian machine and 00 00 00 01 otherwise; checking the first byte sets the
			// flag.
			byte[] onebytes = BitConverter.GetBytes(onelong);

			if(onebytes[0] == 1)
				util.IS_SYSTEM_LSB = true;
			else
				util.IS_SYSTEM_LSB = false;


			load_registry();

			cur_local_path = default_local_path;

			validate_paths = default_validate_paths;


			interface_level = default_interface_level;
			close_on_completion = default_close_on_completion;
			close_wait_time = default_close_wait_time;
			auto_export = default_auto_export;

			//output RALDARA stuff as well
			if(Log.log_to_output)
				MsgLog.add("LOG_ALL_OUTPUT", new MsgLog.MsgListenerFn(Log.msglog_print));

			string processid = System.Diagnostics.Process.GetCurrentProcess().Id.ToString("d4");
			// Creates a fresh return log, then replaces the constructor's default file name with
			// one built against ErrorLog.output_location, using the same process id and time
			// naming.
			ReturnStatus.init();
			ReturnStatus.log.filename = util.make_filename(ErrorLog.output_location, processid + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm") + ".ret");
		}
	}
}
