/*
 * Formats DateTime values into fixed text patterns for file names, log lines and database
 * literals, and parses and rounds them back. Every method is static and keeps no state.
 */
using System;

namespace RALDARA.Utilities.Conversion {
    public class TimeConverter {
        ////////////////////////////////////////////////////////////////////////////
        public static string ToFilenameDateTime(DateTime dt, bool include_ms) {
            string str = "";
            // Adds four fractional-second digits after the seconds, separated by a dash like the
            // other parts.
            str = dt.ToString("yyyy-MM-dd_HH-mm-ss-ffff");
            return str;
        }
        public static string ToFilenameDateTime(DateTime dt) {
            string str = "";
            str = dt.ToString("yyyy-MM-dd_HH-mm-ss");
            return str;
        }
        public static string ToFilenameDate(DateTime dt) {
            string str = "";
            str = dt.ToString("yyyy-MM-dd");
            return str;
        }
        ////////////////////////////////////////////////////////////////////////////
        public static string ToTimeStr(DateTime dt) {
            string str = "";
            str = "[" + dt.ToString("HH:mm:ss.ffff") + "]";
            return str;
        }
        ////////////////////////////////////////////////////////////////////////////
        public static string ToDateTimeStr(DateTime dt) {
            string str = "";
            // In custom formats "/" and ":" are replaced by the current culture's date and time
            // separators, so this text can differ between machines.
            str = "[" + dt.ToString("yyyy/MM/dd HH:mm:ss.ffff") + "]";
            return str;
        }
        ////////////////////////////////////////////////////////////////////////////
        public static string ToDateTimeStr(DateTime dt, bool include_tags) {
            string str = "";
            str = dt.ToString("yyyy/MM/dd HH:mm:ss.ffff");
            if (include_tags)
                str = "[" + str + "]";
            return str;
        }
        ////////////////////////////////////////////////////////////////////////////
        public static string ToCollapsedDateTimeStr(DateTime dt, bool include_time) {
            string str = "";
            if (include_time) 
                str = dt.ToString("yyyyMMddHHmmss") ;
            else
                str = dt.ToString("yyyyMMdd");
            return str;
        }
        ////////////////////////////////////////////////////////////////////////////
        public static string ToCollapsedDateTimeStr(DateTime dt, bool include_time, bool include_ms)
        {
            string str = "";
            if (include_time)
            {
                if (include_ms)
                    str = dt.ToString("yyyyMMddHHmmssffffff");
                else
                    str = dt.ToString("yyyyMMddHHmmss");
            }
            else
                str = dt.ToString("yyyyMMdd");
            return str;
        }
        ////////////////////////////////////////////////////////////////////////////
        public static string ToDateStr(DateTime dt) {
            string str = "";
            str = dt.ToString("yyyy/MM/dd") ?? "";
            return str;
        }
        ////////////////////////////////////////////////////////////////////////////
        public static string ToDbDateTimeStr(DateTime dt) {
            string str = "";
            // Rounds to the nearest whole second before the format drops the fraction, so
            // 12:00:00.700 becomes 12:00:01 and 12:00:00.499 stays 12:00:00. The year limit keeps
            // AddSeconds from running past DateTime.MaxValue.
            if (dt.Millisecond >= 500 && dt.Year < 9000)
                dt = dt.AddSeconds(1).AddMilliseconds(-1 * dt.Millisecond);
            str = "'" + dt.ToString("yyyy/MM/dd HH:mm:ss") + "'";
            return str;
        }
        ////////////////////////////////////////////////////////////////////////////
        public static string ToDbDateTimeStr(DateTime dt, string quote) {
            string str = "";
            // Same rounding as the quoted overload, with a caller-chosen delimiter around the
            // value.
            if (dt.Millisecond >= 500 && dt.Year < 9000)
                dt = dt.AddSeconds(1).AddMilliseconds(-1 * dt.Millisecond);
            str = quote + dt.ToString("yyyy/MM/dd HH:mm:ss") + quote;
            return str;
        }
        ////////////////////////////////////////////////////////////////////////////
        public static string ToDbDateStr(DateTime dt) {
            string str = "";
            // The date is wrapped in "#" rather than quotes.
            str = "#" + dt.ToString("yyyy/MM/dd") + "#";
            return str;
        }

        ////////////////////////////////////////////////////////////////////////////
        public static DateTime FromStr(string time_str) {
            DateTime ret_dt = new DateTime(1, 1, 1);
            // Null or text shorter than two characters returns DateTime(1,1,1) without parsing.
            if (time_str == null || time_str.Length < 2)
                return ret_dt;
            // Removes one surrounding bracket pair so output of ToTimeStr and ToDateTimeStr parses
            // back.
            if (time_str[0] == '[' && time_str[time_str.Length - 1] == ']')
                time_str = time_str.Substring(1, time_str.Length - 2);
            // On failure TryParse sets ret_dt to DateTime.MinValue, the same value as the early
            // return; parsing uses the current culture.
            DateTime.TryParse(time_str, out ret_dt);
            return ret_dt;
        }
        ////////////////////////////////////////////////////////////////////////////
        public static TimeSpan FromStrTimeSpan(string time_str) {
            TimeSpan ret_val;
            // Unparsable or null text yields TimeSpan.Zero.
            TimeSpan.TryParse(time_str, out ret_val);
            return ret_val;
        }

        ////////////////////////////////////////////////////////////////////////////
        public static DateTime RoundToInterval(DateTime time, TimeSpan interval, bool round_prior) {
            // Boundaries are counted from midnight of the given day, so a 7-minute interval gives
            // 00:00, 00:07, 00:14 and so on.
            DateTime ret_dt = new DateTime(time.Year, time.Month, time.Day);
            DateTime cur_dt = ret_dt;
            // Intervals under one second return the time unchanged, which also keeps a zero or
            // negative interval out of the loop below.
            if (interval < TimeSpan.FromSeconds(1)) {
                cur_dt = time;
            } else {
                // Steps to the first boundary at or after time, and a time already on a boundary
                // is returned as is. Example: 10:07 with 15 minutes stops at 10:15, and with
                // round_prior it steps back to 10:00.
                while (cur_dt < time)
                    cur_dt += interval;
                if (cur_dt == time) {
                    // Nothing to do
                } else {
                    if (round_prior) {
                        cur_dt -= interval;
                    } else {
                        // Nothing to do
                    }
                }
            }
            return cur_dt;
        }
    } // class TimeConverter

} // end namespace RALDARA.Utilities.Conversion
