//Log print functionality things....
using System;
using System.Text.RegularExpressions;
using RALDARA.Utilities;
using RALDARA.Controls;

namespace RALDARA.FtpLogRetrieval.Utilities
{
	public class Log
	{
		public static bool log_to_output = false;

		public static RichListBox list;

		protected static string _debug_log_filename;//"c:\store_debug.txt";

		private static DateTime last_draw; //used by the update functions

		//functions
		protected static void _store_debug(string str)
		{
		}

		/// <summary>
		/// Add returns the new index, and selecting it keeps the latest line in view.
		/// </summary>
		public static void print(string str)
		{
			//prefix nifty date/time to every output...
			string prefix = "[<color=FFFF0000>" + DateTime.Now.ToString("HH:mm:ss.fff") + "<color=FF000000>]: ";

			list.SelectedIndex = list.Items.Add((prefix + str));

			MsgLog.report(prefix + str);
		}

		public static void append(string str)
		{
			string prefix = "[<color=FFFF0000>" + DateTime.Now.ToString("HH:mm:ss.fff") + "<color=FF000000>]: ";

			// The time format is fixed width, so every prefix has the same length, and cutting it
			// off leaves the old text. An empty list throws here.
			string lastline = list.Items[list.Items.Count - 1].ToString().Substring(prefix.Length);
			list.Items[list.Items.Count - 1] = prefix + lastline + str;
		}

		/// <summary>
		/// Replaces the last line with new text... performs a time check as well to do rate limiting...
		/// </summary>
		/// <param name="str"></param>
		public static void update(string str)
		{
			update(str, false);
		}

		public static void update(string str, bool force_update)
		{
			// 5000000 ticks is half a second. last_draw starts at DateTime.MinValue, so the first
			// call always draws.
			if(DateTime.Now.Ticks - last_draw.Ticks > 5000000 || force_update == true)
				last_draw = DateTime.Now;
			else
				return;

			string prefix = "[<color=FFFF0000>" + DateTime.Now.ToString("HH:mm:ss.fff") + "<color=FF000000>]: ";

			list.Items[list.Items.Count - 1] = prefix + str;
			MsgLog.report(prefix + str);
		}

		public static void init()
		{
			_debug_log_filename = util.make_filename(Settings.debug_log_location, DateTime.Now.ToString("yyyy-MM-dd") + ".log");
		}

		/// <summary>
		/// Removes every &lt;...&gt; tag, so the color markup never reaches the error log.
		/// </summary>
		public static int msglog_print(string str)
		{
			//strip out the color tags... and then print it out in append_to_file
			string parsed_str = Regex.Replace(str, @"\<[^>]*\>", "");
			return ErrorLog.append("[LOG] " + parsed_str);
		}

		public Log()
		{ }
	}
}
