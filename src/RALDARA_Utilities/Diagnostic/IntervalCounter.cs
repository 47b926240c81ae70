namespace RALDARA.Utilities.Diagnostic
{
	/// <summary>
	/// Creates a counter that can tell you the average equivalent count per interval
	/// assuming that the thing requesting count does repeats at generally the same interval
	/// </summary>
	public class IntervalCounter
	{
		protected ulong _count = 0;

		/// <summary>
		/// Time in milliseconds of what you want to know the count per
		/// </summary>
		protected double _interval;
		/// <summary>
		/// Time of the time point for the last time this thing was entered
		/// </summary>
		protected double _time_last;
		/// <summary>
		/// length in milliseconds of the last interval
		/// </summary>
		protected double _delta_last;
		/// <summary>
		/// Average delta in milliseconds
		/// </summary>
		protected double _delta_avg = 1;

		public double Interval
		{
			get
			{
				return _interval;
			}
		}

		public double CountsPerInterval
		{
			get
			{
				// Before the first Store, _delta_last is 0, so this yields positive infinity.
				double result = _interval / _delta_last;
				return result;
			}
		}

		public double CountsPerIntervalAvg
		{
			get
			{
				// For example, an interval of 1000 with an average delta of 16 gives 62.5.
				double result = _interval / _delta_avg;
				return result;
			}
		}

		public void Store()
		{
			double time_now = StopWatch.Now( );
			_delta_last = time_now - _time_last;
			// This moving average gives the newest delta a weight of one tenth and starts from 1
			// ms. An average of 1 and a delta of 11 gives 2.
			_delta_avg = (_delta_avg*9+_delta_last)/10;
			_time_last = time_now;
			_count++;
		}


		public IntervalCounter( double interval_ms )
		{
			_interval = interval_ms;
			// The first Store measures from construction.
			_time_last = StopWatch.Now( );
		}

	}
}
