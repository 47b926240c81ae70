using System;
using System.Diagnostics;
using RALDARA.Utilities.Conversion;
using RALDARA.Utilities.IO;

namespace RALDARA.Utilities.Diagnostic
{
	public class SystemUsage
	{
		static private MemoryLogger memory_logger = null;
		static private Process this_proc = null;
		static private TimeSpan	last_proc_usage_total = TimeSpan.Zero;
		/// <summary>
		/// The baseline is taken when the type initializes, so the first CPU reading covers the
		/// time since then.
		/// </summary>
		static private DateTime	last_proc_usage_total_time	= HiResTime.Now;

		//	PUBLIC
		static public Int64 QueryProcessSystemUsage()
		{
			Int64 usage = 0;
			// The Process object caches property values after the first read, and Refresh makes
			// later reads current.
			if(this_proc == null)
				this_proc = Process.GetCurrentProcess();
			else
				this_proc.Refresh();
			
			usage = this_proc.PrivateMemorySize;

			return usage;
		}
	
		static public Int64 QueryGCSystemUsage()
		{
			// Passing false forces no collection, so the figure includes garbage not yet
			// collected.
			Int64 usage  = GC.GetTotalMemory(false);

			return usage;
		}

		//	called once per CPU to compute the total
		//	CPU usage in the last interval. Time in
		//	milliseconds
		static public Double QueryProcess_TotalCPUUsage()
		{
			//	Difference in total time the process
			//	has owned a cpu for. Is an over-estimate
			//	of usuage because some of that time is
			//	just waiting around. (Things like disk
			//	and network access) 

			if(this_proc == null)
				this_proc = Process.GetCurrentProcess();
			TimeSpan cur_usage_total = this_proc.TotalProcessorTime;
			DateTime cur_usage_total_time = HiResTime.Now;
			//	OK, this and cur_usage_total may be in different
			//	places cause there are some time delays here

			TimeSpan time_diff = cur_usage_total - last_proc_usage_total;
			TimeSpan clock_diff = cur_usage_total_time - last_proc_usage_total_time;

			// For example, 500 ms of processor time over 1000 ms of clock gives 0.5. Two calls
			// with no clock difference divide by zero and give NaN or infinity.
			double load = (((double)time_diff.Ticks) / ((double)clock_diff.Ticks));

			// Each call measures from the previous call, so callers in several places shorten each
			// other's intervals.
			last_proc_usage_total = cur_usage_total;
			last_proc_usage_total_time = cur_usage_total_time;

			//	returns real number between 0..1
			//	per CPU utilization 
			return load;
		}

		//	starts a MemoryLogger
		static public Int32 StartMemoryLogger()
		{
			// Uses 100 ms, the same as MemoryLogger.DEFAULT_INTERVAL.
			return StartMemoryLogger(100);
		}

		static public Int32 StartMemoryLogger(Double interval)
		{
			String filename = TimeConverter.ToFilenameDateTime(DateTime.Now) + ".mem-usage";

			return StartMemoryLogger(interval, filename);
		}

		static public Int32 StartMemoryLogger(Double interval, String filename)
		{
			memory_logger = new MemoryLogger();
			memory_logger.StartLogging(interval, filename);
			return 1;
		}

		static public Int32 StopMemoryLogger()
		{
			if(memory_logger != null)
			{
				// Returns 1 even when no logger was running.
				memory_logger.StopLogging();
				memory_logger = null;
			}
			return 1;
		}
	}
}
