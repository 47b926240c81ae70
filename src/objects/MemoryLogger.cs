/*
 * Samples process private memory and GC heap size on a background thread and writes one
 * comma-separated line of time, private bytes and GC bytes per interval milliseconds. StopLogging
 * must follow StartLogging; it aborts the thread, which catches the abort and closes its file.
 */
using System;
using System.Threading;
using System.IO;
using RALDARA.Utilities.Conversion;
using RALDARA.Utilities.IO;

namespace RALDARA.Utilities.Diagnostic
{
	public class MemoryLogger
	{
		public const Double DEFAULT_INTERVAL = 100;

		private Thread _thrd_logging = null;
		private String filename = "";
		private Double interval;

		// public methods
		public void StartLogging(Double interval, String filename)
		{
			this.interval = interval;
			this.filename = filename;

			_thrd_logging = new Thread(
				new ThreadStart(this._run_logging));
			_thrd_logging.Start();
			// Yields so the new thread gets a chance to start.
			Thread.Sleep(0);
		}

		public void StopLogging()
		{
			_thrd_logging.Abort();
		}


		// private methods
		private void _run_logging()
		{
			FileStream fs = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.Write);
			StreamWriter writer = new StreamWriter(fs);

			DateTime start_time = HiResTime.Now;

			try
			{
				while (true)
				{
					//	if time has passed enough since the last log entry (or no entries yet)
					//	then create a new log entry
					if ((HiResTime.Now - start_time).TotalMilliseconds > interval)
					{
						start_time = HiResTime.Now;

						Int64 process_usage = SystemUsage.QueryProcessSystemUsage();
						Int64 gc_usage = SystemUsage.QueryGCSystemUsage();
                        writer.WriteLine(TimeConverter.ToTimeStr(start_time) + "," + process_usage + "," + gc_usage);
					}

					//	for a more accurrate sleep
					int diff = (int)(interval - (HiResTime.Now - start_time).TotalMilliseconds);
					if (diff > 0)
						Thread.Sleep(diff);
					else
						Thread.Sleep(1);
				}
			}
			catch (ThreadAbortException)
			{
				// Cancels the abort so that execution continues to the close calls below.
				Thread.ResetAbort();
			}
            writer.Close();
            fs.Close();
		}


		// destructor
		~MemoryLogger()
		{
			if (_thrd_logging != null)
			{
				_thrd_logging.Abort();
				_thrd_logging = null;
			}
		}
	}
}
