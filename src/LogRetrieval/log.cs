/*
 * Writes timestamped progress lines to a shared RichListBox and forwards them to MsgLog. Every
 * list change goes through Control.Invoke, so callers on worker threads update the control on its
 * UI thread. list must be assigned before print, append or update runs.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using RALDARA.Utilities;
using RALDARA.Utilities.IO;
using RALDARA.Controls;
using RALDARA.LogRetrieval.Logs.RecordObjs;

namespace RALDARA.LogRetrieval.Utilities
{
	public class Log //static Class
	{
		public static bool						log_to_output;
		public static RichListBox				list;

		protected static string					_debug_log_filename;

		#region RichListBox Event Dispatching and Handling
		private static DateTime last_draw;

		protected delegate void		AddStringToListFunc(RichListBox list, string timestr, string str);
		protected static AddStringToListFunc _funcAddStringToList;
		protected static void _AddStringToList(RichListBox list, string timestr, string str)
		{
			list.SelectedIndex = list.Items.Add(timestr+str);
		}
		/// <summary>
		/// The delegate is built once and cached; Invoke blocks until the UI thread has added the
		/// line and selected it.
		/// </summary>
		protected static void _invokeAddStringToList(RichListBox list, string timestr, string str)
		{
			if(_funcAddStringToList == null)
				_funcAddStringToList = new AddStringToListFunc(_AddStringToList);
			list.Invoke(_funcAddStringToList, new object[]{list, timestr, str});
		}

		protected static AddStringToListFunc _funcAppendStringToList;
		/// <summary>
		/// Replaces the last item's timestamp with the new one and appends str. Stripping by
		/// timestr.Length works because the HH:mm:ss.fff format has a fixed length. On an empty
		/// list, Items[Count-1] throws.
		/// </summary>
		protected static void _AppendStringToList(RichListBox list, string timestr, string str)
		{
			string oldstr = list.Items[list.Items.Count-1].ToString();
			oldstr = oldstr.Substring(timestr.Length);	//remove timestr from the old string.
			list.Items[list.Items.Count-1] = timestr+oldstr+str;
		}
		protected static void _invokeAppendStringToList(RichListBox list, string timestr, string str)
		{
			if(_funcAppendStringToList == null)
					_funcAppendStringToList = new AddStringToListFunc(_AppendStringToList);
			list.Invoke(_funcAppendStringToList, new object[]{list, timestr, str});
		}
		#endregion


		protected static void _store_debug(string str)
		{
		}

		public static void print(string str)
		{

			string timestr = "["+@"<color=FFFF0000>"+DateTime.Now.ToString("HH:mm:ss.fff")+@"<color=FF000000>"+"]: ";

			_invokeAddStringToList(Log.list, timestr, str);
			MsgLog.report(timestr+str);
		}
		public static void append(string str)
		{
			string timestr = "["+@"<color=FFFF0000>"+DateTime.Now.ToString("HH:mm:ss.fff")+@"<color=FF000000>"+"]: ";

			_invokeAppendStringToList(Log.list, timestr, str);
		}

		public static void update(string str)	{ update(str,false); }
		public static void update(string str,bool force_update)
		{
			// Throttles to one line per half second unless forced: 5,000,000 ticks of 100 ns each
			// is 0.5 s. last_draw starts at DateTime's zero value, so the first call always draws;
			// suppressed calls are dropped, not queued.
			if	(((DateTime.Now.Ticks-last_draw.Ticks)>5*1000*1000) ||
				 force_update
				)
				last_draw = DateTime.Now;
			else
				return;

			string timestr = "["+@"<color=FFFF0000>"+DateTime.Now.ToString("HH:mm:ss.fff")+@"<color=FF000000>"+"]: ";

			_invokeAddStringToList(Log.list,timestr, str);
			MsgLog.report(timestr+str);

		}

		public static void init()
		{
			// Reads Settings.debug_log_location, so the registry is loaded first if Settings has
			// not been touched yet.
			_debug_log_filename = util.make_filename(Settings.debug_log_location,DateTime.Now.ToString("yyyy-MM-dd")+".log");
		}

		public static int msglog_print(string str)
		{
			//strip out any color tags
			string unlog = Regex.Replace(str,@"\<[^>]*\>","");
			return ErrorLog.append("[LOG] "+unlog);
		}

		public static string filename()
		{
			return _debug_log_filename;
		}


		static Log()
		{
			log_to_output = false;
		}
	}
}
