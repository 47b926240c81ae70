// MeterFolder: a stand-in for a Nex15 meter (a device, not rebuilt here). It writes the files that a
// Nex15 meter holds, the way LogRetrieval reads them from a folder ("-c <folder>"), from values given
// in a small text file. The layouts come from what the program's parsers read (see MeterFiles.cs);
// this program does not use the program's classes.
//
// Usage:  MeterFolder.exe <values.txt> <out_dir>
//
// Values file: one statement a line, fields separated by blanks, '#' starts a comment.
//   DESIGNATION <name>          meter designation, 1-16 ASCII characters (default NEX1500)
//   SERIAL <hex>                serial number, up to 16 hex digits (default 0000000000000001)
//   <LOG> <time> <values...>    one record of that log; a log's records keep the order of their lines
//     <time> is yyyy-MM-ddTHH:mm:ss or yyyy-MM-ddTHH:mm:ss.fffffff (meter time);
//     integers are decimal or 0x-hex; values left out are 0.
//   <LOG> and its values:
//     INTERVAL_1 .. INTERVAL_8, EVENT_TRIGGERED
//                     item values, 4 bytes each (at most 62 items)
//     LIMIT_LOG       <limit states> <limit deltas> item values, 4 bytes each (at most 31 items;
//                     the limit items are DIGITAL_OUTPUT's items too)
//     DIGITAL_INPUT   <internal input states 0-255> item values (INTERVAL_1's items)
//     DIGITAL_OUTPUT  <reason: 1 trigger, 2 command, 3 confirm> item values (LIMIT_LOG's items)
//     SYSTEM_EVENT    <event type 0-12> up to 7 byte values
//     FLICKER         values, 4 bytes each
//     PQ_LOG, WAVEFORM, TRANSIENT
//                     up to 18 one-cycle RMS values (decimal, e.g. 120.5)
//     EN50160         <end time> then the record's counts and bins in record order (one record at most)
//   A log's item count is the largest number of item values any of its records gives (at least 1).
//   Example: example.txt beside this file.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace RALDARA.Stubs.MeterFolder
{
	public class record_values
	{
		public DateTime time;
		public DateTime end_time;
		public string[] values;
		public string where;
	}

	public class meter_values
	{
		public static readonly string[] log_names =
		{
			"SYSTEM_EVENT", "INTERVAL_1", "INTERVAL_2", "INTERVAL_3", "INTERVAL_4", "INTERVAL_5",
			"INTERVAL_6", "INTERVAL_7", "INTERVAL_8", "EVENT_TRIGGERED", "LIMIT_LOG", "DIGITAL_INPUT",
			"DIGITAL_OUTPUT", "FLICKER", "WAVEFORM", "PQ_LOG", "TRANSIENT", "EN50160"
		};

		public string designation = "NEX1500";
		public byte[] serial = new byte[] { 0, 0, 0, 0, 0, 0, 0, 1 };
		private Dictionary<string, List<record_values>> _records = new Dictionary<string, List<record_values>>();

		public List<record_values> records(string log)
		{
			List<record_values> list;
			if (!_records.TryGetValue(log, out list))
			{
				list = new List<record_values>();
				_records[log] = list;
			}
			return list;
		}

		public DateTime latest_time()
		{
			DateTime latest = new DateTime(2000, 1, 1);
			foreach (List<record_values> list in _records.Values)
			{
				foreach (record_values r in list)
				{
					if (r.time > latest)
					{
						latest = r.time;
					}
				}
			}
			return latest;
		}

		public void read_line(string text, string where)
		{
			int hash = text.IndexOf('#');
			if (hash >= 0)
			{
				text = text.Substring(0, hash);
			}
			string[] fields = text.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (fields.Length == 0)
			{
				return;
			}
			string key = fields[0].ToUpperInvariant();
			if (key == "DESIGNATION" || key == "SERIAL")
			{
				if (fields.Length != 2)
				{
					throw new FormatException(where + ": " + key + " takes one value");
				}
				if (key == "DESIGNATION")
				{
					designation = read_designation(fields[1], where);
				}
				else
				{
					serial = read_serial(fields[1], where);
				}
				return;
			}
			if (Array.IndexOf(log_names, key) < 0)
			{
				throw new FormatException(where + ": unknown statement '" + fields[0] + "'");
			}
			int first_value = key == "EN50160" ? 3 : 2;
			if (fields.Length < first_value)
			{
				throw new FormatException(where + ": " + key + " needs a time" + (first_value == 3 ? " and an end time" : ""));
			}
			record_values r = new record_values();
			r.where = where;
			r.time = to_time(fields[1], where);
			r.end_time = first_value == 3 ? to_time(fields[2], where) : r.time;
			r.values = new string[fields.Length - first_value];
			Array.Copy(fields, first_value, r.values, 0, r.values.Length);
			records(key).Add(r);
		}

		private static string read_designation(string name, string where)
		{
			if (name.Length > 16)
			{
				throw new FormatException(where + ": a designation has at most 16 characters");
			}
			foreach (char c in name)
			{
				if (c < 0x21 || c > 0x7E)
				{
					throw new FormatException(where + ": a designation is printable ASCII");
				}
			}
			return name;
		}

		private static byte[] read_serial(string hex, string where)
		{
			if (hex.Length == 0 || hex.Length > 16)
			{
				throw new FormatException(where + ": a serial number has 1 to 16 hex digits");
			}
			ulong value;
			if (!ulong.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
			{
				throw new FormatException(where + ": '" + hex + "' is not hexadecimal");
			}
			byte[] serial = new byte[8];
			for (int i = 0; i < 8; i++)
			{
				serial[i] = (byte)(value >> (56 - 8 * i));
			}
			return serial;
		}

		public static DateTime to_time(string text, string where)
		{
			DateTime t;
			string[] formats = { "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF" };
			if (!DateTime.TryParseExact(text, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out t))
			{
				throw new FormatException(where + ": '" + text + "' is not a time yyyy-MM-ddTHH:mm:ss[.fffffff]");
			}
			return t;
		}

		public static uint to_uint(string text, string where)
		{
			uint value;
			bool ok;
			if (text.StartsWith("0x") || text.StartsWith("0X"))
			{
				ok = uint.TryParse(text.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
			}
			else
			{
				ok = uint.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value);
			}
			if (!ok)
			{
				throw new FormatException(where + ": '" + text + "' is not an unsigned 32-bit integer");
			}
			return value;
		}

		public static double to_double(string text, string where)
		{
			double value;
			if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) || Math.Abs(value) >= 32768)
			{
				throw new FormatException(where + ": '" + text + "' is not a number between -32768 and 32768");
			}
			return value;
		}
	}

	public class program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: MeterFolder.exe <values.txt> <out_dir>");
				return 2;
			}
			try
			{
				meter_values values = new meter_values();
				string[] lines = File.ReadAllLines(args[0]);
				for (int i = 0; i < lines.Length; i++)
				{
					values.read_line(lines[i], args[0] + ":" + (i + 1));
				}
				int count = meter_files.write(values, args[1]);
				Console.WriteLine("MeterFolder: " + count + " records written to " + args[1]);
				return 0;
			}
			catch (FormatException e)
			{
				Console.Error.WriteLine("MeterFolder: " + e.Message);
				return 1;
			}
			catch (IOException e)
			{
				Console.Error.WriteLine("MeterFolder: " + e.Message);
				return 1;
			}
			catch (UnauthorizedAccessException e)
			{
				Console.Error.WriteLine("MeterFolder: " + e.Message);
				return 1;
			}
		}
	}
}
