/*
 * Maps a log type's text name onto the matching LOG_TYPES value, for callers that hold log names
 * as strings.
 */
using System.Windows.Forms;

using RALDARA.Utilities;
using RALDARA.FtpLogRetrieval.Logs;

namespace RALDARA.FtpLogRetrieval.Utilities
{
	public class nex15_util
	{
		/// <summary>
		/// Returns the type of log based on the text of the log
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static LOG_TYPES logtype_from_string(string str)
		{
			// Matching is exact and case-sensitive, so "interval_1" or a name with surrounding
			// spaces matches no case; a null str also matches none.
			switch(str)
			{
				case "INTERVAL_1": return (LOG_TYPES.INTERVAL_1);
				case "INTERVAL_2": return (LOG_TYPES.INTERVAL_2);
				case "INTERVAL_3": return (LOG_TYPES.INTERVAL_3);
				case "INTERVAL_4": return (LOG_TYPES.INTERVAL_4);
				case "INTERVAL_5": return (LOG_TYPES.INTERVAL_5);
				case "INTERVAL_6": return (LOG_TYPES.INTERVAL_6);
				case "INTERVAL_7": return (LOG_TYPES.INTERVAL_7);
				case "INTERVAL_8": return (LOG_TYPES.INTERVAL_8);

				case "EVENT_TRIGGERED":   return (LOG_TYPES.EVENT_TRIGGERED);
				case "LIMIT_LOG":         return (LOG_TYPES.LIMIT_LOG);

				case "DIGITAL_INPUT":   return (LOG_TYPES.DIGITAL_INPUT);
				case "DIGITAL_OUTPUT":  return (LOG_TYPES.DIGITAL_OUTPUT);

				case "FLICKER":   return (LOG_TYPES.FLICKER);
				case "SYSTEM_EVENT":   return (LOG_TYPES.SYSTEM_EVENT);

				case "WAVEFORM":   return (LOG_TYPES.WAVEFORM);

				case "PQ_LOG":   return (LOG_TYPES.PQ_LOG);
				case "TRANSIENT":   return (LOG_TYPES.TRANSIENT);
				case "EN50160":   return (LOG_TYPES.EN50160);
			}
			// Any name not listed above, null included, comes back as UNKNOWN instead of throwing.
			return (LOG_TYPES.UNKNOWN);
		}
	}
}
