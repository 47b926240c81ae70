using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;

namespace RALDARA.Utilities.Diagnostic
{
    /// <summary>
    /// Times intervals with the Windows performance counter and reports them in milliseconds.
    /// </summary>
    public class StopWatch
    {
        [DllImport("kernel32.dll")]
        private static extern short QueryPerformanceCounter(ref long ticks);
        [DllImport("kernel32.dll")]
        private static extern short QueryPerformanceFrequency(ref long count);

        protected long _start_time;
        protected long _end_time;
        protected long _call_time_adj;
        protected static long _clock_freq;

        static StopWatch()
        {
            // The counter frequency in counts per second is read once per process and shared by
            // every instance.
            StopWatch.QueryPerformanceFrequency(ref StopWatch._clock_freq);
        }

        /**
         * Returns an instantaneous time (ms)
         * 
         * @return A value correlated to the 'current' time, specifically in MS
         */
        public static double Now()
        {
            long now = 0;
            StopWatch.QueryPerformanceCounter(ref now);

            // Example: a count of 30,000,000 at 10,000,000 counts/s gives 3000 ms.
            double time_ms = (double)now / StopWatch._clock_freq * 1000.0;
            return time_ms;
        }

        #region Instance Methods

        public StopWatch()
        {
            Reset();
            // Calibrate adds into _call_time_adj, so it relies on that field starting at 0 in a
            // new instance.
            Calibrate();
        }

        // Determines time loss produced by query call
        public void Calibrate()
        {
            // Averages 1000 back-to-back Start/Stop pairs in counter ticks. For example, a total
            // of 2500 gives an adjustment of 2 because integer division drops the remainder.
            for (int i = 0; i < 1000; i++)
            {
                Start();
                Stop();
                _call_time_adj += (_end_time - _start_time);
            }

            _call_time_adj /= 1000;
        }

        // Clears the start/end times
        public void Reset()
        {
            _start_time = 0;
            _end_time = 0;
        }

        /// <summary>
        /// Returns the start time converted to ms
        /// </summary>
        /// <returns>
        /// Start time in ms (always available)
        /// </returns>
        public double Current()
        {
            // This converts the start count, not an interval. For example, a start of 50,000,000
            // at 10 MHz gives 5000 ms, and the value is 0 before Start.
            double elapsed = _start_time * 1000;
            elapsed /= _clock_freq;
            return elapsed;
        }

        // Begins timing
        public void Start()
        {
            StopWatch.QueryPerformanceCounter(ref _start_time);
        }

        // Ends timing
        public void Stop()
        {
            StopWatch.QueryPerformanceCounter(ref _end_time);
        }

        // Computes and Returns the elapsed time in (ms)
        public double Elapsed()
        {
            // Reads the counter on every call without stopping the timer, so it can be polled
            // repeatedly; each call overwrites _end_time.
            StopWatch.QueryPerformanceCounter(ref _end_time);
            long elapsed;
            elapsed = _end_time - _start_time;
            // Removing the calibrated overhead can make very short intervals come out negative.
            elapsed -= _call_time_adj;
            // Example: (25,000 - 2) ticks * 1000 / 10,000,000 = 2.4998 ms.
            double dbl_time = elapsed * 1000;
            dbl_time /= _clock_freq;
            return dbl_time;
        }

        #endregion
    }

    /// <summary>
    /// Anchors wall-clock time at a moment the system clock ticked over, then adds
    /// performance-counter time for finer resolution than DateTime.Now gives.
    /// </summary>
    public class HiResTime
    {
        protected const long TICKS_PER_MS = 10000L;

        protected static StopWatch _time; // hi-resolution timer
        protected static DateTime _start; // hi-resolution time
        protected static long _ticks_per_increment; // PC ticks between elapsed start/end
        protected static double _ms_per_increment; // MS elpased between start/end

        static HiResTime()
        {
            init();
        }

        /**
         * Returns an instantaneous time (hi-resolution)
         * 
         * @return A value correlated to the 'current' time,
         *          specifically in 100ns increments (PC specific)
         */
        public static DateTime Now
        {
            get
            {
                double ms = _time.Elapsed();
                // A DateTime tick is 100 ns, so 1.5 ms becomes 15,000 ticks.
                long ticks = (long)(ms * TICKS_PER_MS); // 100ns increments
                TimeSpan elapsed = new TimeSpan(ticks);
                DateTime ret_val = _start;
                ret_val += elapsed;
                return ret_val;
            }
        }

        // computes the speed at which the clock increments
        public static void Calibrate()
        {
            // start timer
            HiResTime._time.Start();

            // capture time now
            DateTime t = DateTime.Now;
            // Busy-waits until DateTime.Now changes, restarting the timer on each pass so that
            // _start and the timer describe the same instant.
            HiResTime._start = t;

            // wait for next clock increment
            while (HiResTime._start == t)
            {
                HiResTime._start = DateTime.Now;
                HiResTime._time.Start();
            }

            // Example: a clock stepping from tick 100,000 to 256,250 gives 156,250 ticks, or
            // 15.625 ms per increment.
            HiResTime._ticks_per_increment = _start.Ticks - t.Ticks;
            HiResTime._ms_per_increment = HiResTime._ticks_per_increment / (double)TICKS_PER_MS;
        }

        public static void init()
        {
            // The static constructor runs this once; calling it again re-anchors Now and blocks
            // for up to one clock increment.
            HiResTime._time = new StopWatch();
            HiResTime.Calibrate();
        }
    }

    /// <summary>
    /// A ring buffer of the last Count intervals, where a 0 marks an empty slot.
    /// </summary>
    public class TimerList
    {//'Last n' timers
        // Holds the last N computed average 'ticks' (in ms)
        // if no tick has been recorded for a particular element
        // it has a value of '0'

        private const int DEFAULT_MAX_TTU = 300;

        #region Object Members
        float _last_time;

        float[] _timelist;
        int _list_size;
        int _cur_index = 0;

        StopWatch _timer;

        float _average_time;
        float _max_time;
        float _min_time;
        #endregion

        #region Accessors
        public float last_time
        {
            get
            {
                return _last_time;
            }
        }
        public float average
        {
            get
            {
                return _average_time;
            }
        }
        public float Max
        {
            get
            {
                return _max_time;
            }
        }
        public float Min
        {
            get
            {
                return _min_time;
            }
        }
        public int Count
        {
            get
            {
                return _list_size;
            }
        }
        #endregion

        #region Constructors
        public TimerList()
        {
            init(DEFAULT_MAX_TTU);
        }

        public TimerList(int list_size)
        {
            init(list_size);
        }
        #endregion

        #region Methods
        public void Start()
        {
            _timer.Start();
        }

        // returns the elapsed time (ms)
        public float Store()
        {
            // Stop timer, store elapsed
            float elapsed = (float)_timer.Elapsed();

            _StoreTime(elapsed);

            // Restarting immediately makes successive Store calls measure back-to-back intervals.
            _timer.Start();

            return elapsed;
        }

        // Stores 'externally' computed timer
        //      * in case of race condition 'fix'
        // 'fix' = provide timer values that have
        // computed from smaller cpu sections
        protected void _StoreTime(float elapsed)
        {
            // store time
            _last_time = elapsed;
            // _cur_index is always the oldest slot, or the next empty one, so this overwrites it.
            _timelist[_cur_index] = _last_time;

            // compute max/min
            if (_last_time > _max_time) _max_time = _last_time;
            if (_last_time < _min_time) _min_time = _last_time;

            // compute average
            _average_time = _average_time * (_list_size - 1) + _last_time;
            _average_time /= _list_size;

            // move to next position
            _cur_index = (_cur_index + 1) % (_list_size);
        }

        // computes the average of non-zero elements
        public float RecomputeAverage()
        {
            _average_time = 0f;
            int nz_count = 0;
            _max_time = 0f;
            // Min starts high so the first non-zero entry replaces it.
            _min_time = 1000.0E+10f;
            for (int i = 0; i < _list_size; i++)
            {
                // Zero means an unused slot, so a genuine 0 ms reading is also left out.
                if (_timelist[i] > 0)
                {
                    _average_time += _timelist[i];
                    nz_count++;

                    if (_timelist[i] > _max_time) _max_time = _timelist[i];
                    if (_timelist[i] < _min_time) _min_time = _timelist[i];
                }
            }
            // With no non-zero entries this is float 0/0, which yields NaN rather than throwing.
            _average_time /= nz_count;

            return _average_time;
        }

        public void Seed(float value)
        {
            for (int i = 0; i < _timelist.Length; i++)
            {
                _timelist[i] = value;
            }

            RecomputeAverage();
        }

        // gets a copy of the internal time array *use sparingly, but freely;
        public float[] ToArray()
        {
            List<float> temp = new List<float>();

            int j = 0;
            for (int i = 0; i < _list_size; i++)
            {
                // Zero slots are left out, so the result can be shorter than Count.
                int index = (_cur_index + i + 1) % _list_size;
                if (_timelist[index] > 0)
                {
                    temp.Insert(0, _timelist[index]);
                    j++;
                }
            }

            return temp.ToArray();
        }

        // gets a copy of the internal time array *use sparingly, but freely;
        ///<<retval>reference to array of PointF that can be passed to Graphics.DrawLines</retval>
        public PointF[] ToPointArray()
        {
            return ToPointArray(1.0f, 25.0f, 0.0f, 0.0f, true);
        }

        public PointF[] ToPointArray(float y_scale, float x_offset, float y_offset, bool reverse_y)
        {
            return ToPointArray(1.0f, y_scale, x_offset, y_offset, reverse_y);
        }

        public PointF[] ToPointArray(float x_scale, float y_scale, float x_offset, float y_offset, bool reverse_y)
        {
            PointF[] pf_arr = new PointF[_list_size];

            for (int i = 0; i < _list_size; i++)
            {
                // Starts at _cur_index, so once the buffer is full the points run oldest to
                // newest; zero slots are included.
                float tmp_y = _timelist[(i + _cur_index) % _list_size];
                tmp_y *= y_scale;

                // reverse y-axis
                if (reverse_y) tmp_y = -(y_offset - tmp_y);
                else tmp_y = (y_offset - tmp_y);

                // With the defaults (x_scale 1, y_scale 25, offsets 0, reverse_y true), a 2 ms
                // value in position 3 becomes (3, 50).
                pf_arr[i] = new PointF(i * x_scale + x_offset, tmp_y);
            }

            return pf_arr;
        }

        public void init(int list_size)
        {
            _timer = new StopWatch();

            _timelist = new float[list_size];
            _list_size = list_size;
            _cur_index = 0;
            _max_time = 0f;
            // list_size must be at least 1, since the modulo in _StoreTime divides by it.
            _min_time = 1.0E+17f;
        }
        #endregion
    }
}
