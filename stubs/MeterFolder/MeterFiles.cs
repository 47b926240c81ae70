// MeterFiles: the file layouts of the Nex15 meter stand-in (a device, not rebuilt here). Each layout
// is what LogRetrieval's parsers read (big-endian integers): ProgrammableSettings.cs (NX1500.nps),
// MeterId_File.cs (METERID.BIN), BootInfo_File.cs, RunInfo_File.cs, InstalledBoardStatus_File.cs,
// LogHeader.cs (60-byte log headers), RetrieverInterfaces_-_Nex15.cs (data files and .DMY markers),
// the record classes (records) and Util.cs (date and number encodings). Names are the program's,
// with '\' written as '/'.

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RALDARA.Stubs.MeterFolder
{
	public static class meter_files
	{
		private const int MB = 1048576;
		private const int PS_SIZE = 32784;
		private const int METERID_SIZE = 16384;
		private const int WAVE_SIZE = 2048;
		private const int WAVE_TTC = 100;
		private const int TRANSIENT_CHANNELS = 1;
		private const int TRANSIENT_SIZE = 256 + TRANSIENT_CHANNELS * 6 * 528 + 6 * 64;
		private const string RUN_PAUSE_PATH = "I";

		// Places of the logs in meter_values.log_names (INTERVAL_n is n).
		private const int SYSTEM_EVENT = 0;
		private const int EVENT_TRIGGERED = 9;
		private const int LIMIT = 10;
		private const int DIGITAL_INPUT = 11;
		private const int DIGITAL_OUTPUT = 12;
		private const int FLICKER = 13;
		private const int WAVEFORM = 14;
		private const int PQ = 15;
		private const int TRANSIENT = 16;

		// Logs in the order of the PS file counts (PS 27444): each log has one 1 MB file, so its
		// first data file number is its place in this list.
		private static readonly string[] short_names =
		{
			"SYSEVENT", "INT1", "INT2", "INT3", "INT4", "INT5", "INT6", "INT7", "INT8",
			"ET", "LIMIT", "DIGIN", "DIGOUT", "FLICKER", "WAVEFORM", "PQ", "TRANS"
		};
		private static readonly string[] header_names =
		{
			"sysevent", "int1", "int2", "int3", "int4", "int5", "int6", "int7", "int8",
			"et", "limit", "digin", "digout", "flicker", "waveform", "pq", "trans"
		};

		// EN50160 record fields after the two dates: {count, size in bytes} pairs, in record order.
		private static readonly int[] en50160_fields = { 1, 4, 3, 2, 10, 2, 15, 2, 18, 4, 6, 2, 3, 2, 72, 2, 3, 2, 4, 2, 12, 2, 6, 1 };

		private static meter_values _v;
		private static List<KeyValuePair<string, byte[]>> _files = new List<KeyValuePair<string, byte[]>>();
		private static int[] _items = new int[17];	// items per log (INT1..8, ET, LIMIT), 4 bytes each

		public static int write(meter_values v, string root)
		{
			_v = v;
			_files.Clear();
			for (int log = 1; log <= EVENT_TRIGGERED; log++)
			{
				_items[log] = Math.Max(1, count_values(log, 0));
			}
			_items[1] = Math.Max(_items[1], count_values(DIGITAL_INPUT, 1));
			_items[LIMIT] = Math.Max(1, Math.Max(count_values(LIMIT, 2), count_values(DIGITAL_OUTPUT, 1)));
			if (_items[LIMIT] > 31)
			{
				throw new FormatException("LIMIT_LOG and DIGITAL_OUTPUT have at most 31 items");
			}

			put_file("C/SYSTEM/NX1500.nps", programmable_settings());
			put_file("I/METERID.BIN", meter_id());
			put_file("C/BOOTINFO.BIN", boot_info());
			put_file("modbusmap/4x/0x0008/0x40", run_info());
			put_file("modbusmap/4x/0xF690/0x63", new byte[194]);
			put_file("modbusmap/4x/0x2325/0xB1", en50160());

			int count = 0;
			for (int log = SYSTEM_EVENT; log <= TRANSIENT; log++)
			{
				List<record_values> records = v.records(meter_values.log_names[log]);
				int size = record_size(log);
				if (records.Count > MB / size)
				{
					throw new FormatException(meter_values.log_names[log] + " holds at most " + (MB / size) + " records");
				}
				byte[] data = new byte[records.Count * size];
				for (int i = 0; i < records.Count; i++)
				{
					Array.Copy(record(log, i, records[i], size), 0, data, i * size, size);
				}
				put_file("I/" + header_names[log] + ".bin", log_header(size, records));
				put_file(RUN_PAUSE_PATH + "/PAUSED/" + short_names[log] + ".DMY", new byte[0]);
				put_file(RUN_PAUSE_PATH + "/RUNNING/" + short_names[log] + ".DMY", new byte[0]);
				if (records.Count > 0)
				{
					put_file("C/LOGS/" + log.ToString("00000000") + ".bin", data);
				}
				count += records.Count;
			}
			// Written once every file is built, so that bad values leave no half-written folder.
			foreach (KeyValuePair<string, byte[]> file in _files)
			{
				string path = Path.Combine(root, file.Key.Replace('/', Path.DirectorySeparatorChar));
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllBytes(path, file.Value);
			}
			return count + Math.Min(1, v.records("EN50160").Count);
		}

		// Largest number of values after the leading ones in a log's records.
		private static int count_values(int log, int leading)
		{
			int n = 0;
			foreach (record_values r in _v.records(meter_values.log_names[log]))
			{
				n = Math.Max(n, r.values.Length - leading);
			}
			return n;
		}

		// PS record size of INT1..8 and ET: 8-byte timestamp + items, a power of 2 (INT1/2 keep a size code).
		private static int interval_size(int log)
		{
			int size = 16;
			while (size < 8 + 4 * _items[log])
			{
				size *= 2;
			}
			if (size > 256)
			{
				throw new FormatException(meter_values.log_names[log] + " has at most 62 items");
			}
			return size;
		}

		// Bytes a record takes in the data file, the header's record_size.
		private static int record_size(int log)
		{
			switch (log)
			{
				case SYSTEM_EVENT: return 24;
				case LIMIT: return 40 + 4 * _items[LIMIT];
				case DIGITAL_INPUT: return 24 + 4 * _items[1];
				case DIGITAL_OUTPUT: return 72 + 4 * _items[LIMIT];
				case FLICKER: return 16 + 4 * Math.Max(1, count_values(FLICKER, 0));
				case WAVEFORM: return WAVE_SIZE;
				case PQ: return 256;
				case TRANSIENT: return TRANSIENT_SIZE;
				default: return 8 + interval_size(log);
			}
		}

		private static byte[] record(int log, int index, record_values r, int size)
		{
			byte[] b = new byte[size];
			switch (log)
			{
				case WAVEFORM: return wave_record(index, r);
				case PQ: return pq_record(index, r);
				case TRANSIENT: return transient_record(index, r);
			}
			put_u32(b, 0, (uint)index);
			put_date8(b, 8, r.time);
			switch (log)
			{
				case SYSTEM_EVENT:
					if (r.values.Length > 8)
					{
						throw new FormatException(r.where + ": SYSTEM_EVENT takes a type and up to 7 byte values");
					}
					for (int i = 0; i < r.values.Length; i++)
					{
						b[16 + i] = to_byte(r.values[i], r.where);
					}
					break;
				case LIMIT:
					put_values(b, 16, r, 0, 1);
					put_values(b, 24, r, 1, 1);
					put_values(b, 40, r, 2, _items[LIMIT]);
					break;
				case DIGITAL_INPUT:
					if (r.values.Length > 0)
					{
						b[16] = to_byte(r.values[0], r.where);
					}
					put_values(b, 24, r, 1, _items[1]);
					break;
				case DIGITAL_OUTPUT:
					if (r.values.Length > 0)
					{
						b[16] = to_byte(r.values[0], r.where);
					}
					put_values(b, 72, r, 1, _items[LIMIT]);
					break;
				default:
					put_values(b, 16, r, 0, (size - 16) / 4);
					break;
			}
			return b;
		}

		private static void put_values(byte[] b, int offset, record_values r, int first, int count)
		{
			for (int i = 0; i < count && first + i < r.values.Length; i++)
			{
				put_u32(b, offset + 4 * i, meter_values.to_uint(r.values[first + i], r.where));
			}
		}

		// PQ_Record.cs: 256 bytes, version 0.3 (date10us time), DSP RMS block at 28.
		private static byte[] pq_record(int index, record_values r)
		{
			byte[] b = new byte[256];
			put_u32(b, 0, (uint)index);
			b[11] = 3;
			put_u32(b, 12, (uint)index);
			put_date10us(b, 16, r.time);
			put_rms(b, 28, r);
			return b;
		}

		// Transient_RecordObj.cs: the PQ-like head (version 0.5, date10us), one channel of six
		// 528-byte sample blocks (zero samples) at 256, then six 64-byte detail blocks.
		private static byte[] transient_record(int index, record_values r)
		{
			byte[] b = new byte[TRANSIENT_SIZE];
			put_u32(b, 0, (uint)index);
			b[11] = 5;
			put_u32(b, 12, (uint)(index * 6));
			put_date10us(b, 16, r.time);
			put_rms(b, 28, r);
			for (int k = 0; k < 6 * TRANSIENT_CHANNELS; k++)
			{
				put_u32(b, 256 + 528 * k, (uint)(index * 6 + k % 6));
			}
			for (int k = 0; k < 6; k++)
			{
				int detail = 256 + TRANSIENT_CHANNELS * 3168 + 64 * k;
				put_u32(b, detail, (uint)(index * 6 + k));
				put_date10us(b, detail + 4, r.time);
			}
			return b;
		}

		// Wave_RecordObj.cs: the smallest valid capture: version 7 header (1024 bytes), one channel
		// (Volts AN) with one sample block of factor 128, one RMS block, the footer; 1304 bytes used.
		private static byte[] wave_record(int index, record_values r)
		{
			byte[] b = new byte[WAVE_SIZE];
			put_u32(b, 0, (uint)index);
			put_u16(b, 4, 7);
			put_u32(b, 6, 1024);
			put_u32(b, 10, 1304);
			put_u32(b, 14, 1024);
			put_u32(b, 18, 1060);
			put_u32(b, 26, (uint)index);
			put_date8(b, 30, r.time);
			put_u16(b, 54, 128);
			put_u32(b, 56, 20);
			put_u32(b, 60, 212);
			put_u16(b, 64, 1);
			put_u16(b, 66, 1);
			// The program dates a capture one 4.1 ms block before its first RMS block; the trigger
			// cycle is that RMS block's.
			DateTime rms_time = r.time.AddTicks(41000);
			put_u32(b, 78, WAVE_TTC);
			put_date10us(b, 82, rms_time);
			put_rms(b, 94, r);
			put_q16(b, 290, 60.0);
			put_u16(b, 562, 1);
			for (int i = 1; i < 16; i++)
			{
				put_u16(b, 564 + 2 * i, 0xFFFF);
			}
			put_text(b, 1024, "**WaveSample****", 16);
			put_u32(b, 1040, WAVE_TTC);
			put_text(b, 1060, "**WaveRMS*******", 16);
			put_u32(b, 1076, WAVE_TTC);
			put_date10us(b, 1080, rms_time);
			put_rms(b, 1092, r);
			put_text(b, 1288, "**GOODWAVEFILE**", 16);
			return b;
		}

		// DSP_RMS_Block_Val: the one-cycle RMS values come first, Q16.16 each.
		private static void put_rms(byte[] b, int offset, record_values r)
		{
			if (r.values.Length > 18)
			{
				throw new FormatException(r.where + ": at most 18 RMS values");
			}
			for (int i = 0; i < r.values.Length; i++)
			{
				put_q16(b, offset + 4 * i, meter_values.to_double(r.values[i], r.where));
			}
		}

		// EN50160_RecordObj.cs: 354 bytes; zeros if the input has no EN50160 record.
		private static byte[] en50160()
		{
			byte[] b = new byte[354];
			List<record_values> records = _v.records("EN50160");
			if (records.Count == 0)
			{
				return b;
			}
			record_values r = records[0];
			if (records.Count > 1)
			{
				throw new FormatException(r.where + ": the meter keeps one EN50160 record");
			}
			put_date8(b, 0, r.time);
			put_date8(b, 8, r.end_time);
			int offset = 16;
			int value = 0;
			for (int f = 0; f < en50160_fields.Length; f += 2)
			{
				for (int k = 0; k < en50160_fields[f]; k++)
				{
					uint x = value < r.values.Length ? meter_values.to_uint(r.values[value], r.where) : 0;
					int size = en50160_fields[f + 1];
					if (size < 4 && x >= (1u << (8 * size)))
					{
						throw new FormatException(r.where + ": EN50160 value " + (value + 1) + " takes " + size + " bytes");
					}
					put_uint(b, offset, x, size);
					offset += size;
					value++;
				}
			}
			if (r.values.Length > value)
			{
				throw new FormatException(r.where + ": EN50160 takes at most " + value + " values");
			}
			return b;
		}

		// LogHeader.cs: 60 bytes.
		private static byte[] log_header(int size, List<record_values> records)
		{
			byte[] b = new byte[60];
			int n = records.Count;
			put_u32(b, 0, (uint)size);
			put_u32(b, 48, MB);
			if (n > 0)
			{
				put_date8(b, 4, records[0].time);
				put_date8(b, 24, records[n - 1].time);
				put_u32(b, 36, (uint)(n - 1));
				put_u32(b, 40, (uint)(n - 1));
				put_u32(b, 44, (uint)n);
			}
			return b;
		}

		// ProgrammableSettings.cs: 32784 bytes.
		private static byte[] programmable_settings()
		{
			byte[] b = new byte[PS_SIZE];
			// Items: {u16 line, u8 point} (8 bytes apart for LIMIT, 4 for the others), a zero line
			// ends the list; descriptors {u8 size, u8 ftype}. Interval u16 seconds, record size at +4.
			for (int i = 0; i < _items[LIMIT]; i++)
			{
				put_u16(b, 56 + 8 * i, (uint)(1 + i));
				b[20752 + 2 * i] = 4;
			}
			for (int log = 1; log <= EVENT_TRIGGERED; log++)
			{
				int items;
				int descriptors;
				if (log <= 2)
				{
					items = 312 + 256 * (log - 1);
					descriptors = 20496 + 128 * (log - 1);
					put_u16(b, 824 + 2 * (log - 1), 900);
					put_u16(b, 828 + 2 * (log - 1), size_code(interval_size(log)));
				}
				else if (log <= 8)
				{
					items = 24592 + 256 * (log - 3);
					descriptors = 26152 + 128 * (log - 3);
					int at = 26128 + 8 * ((log - 3) / 2) + 2 * ((log - 3) % 2);
					put_u16(b, at, 900);
					put_u16(b, at + 4, (uint)interval_size(log));
				}
				else
				{
					items = 26920;
					descriptors = 27176;
					b[27307] = 0x55;
					put_u16(b, 27312, (uint)interval_size(log));
				}
				for (int i = 0; i < _items[log]; i++)
				{
					put_u16(b, items + 4 * i, (uint)(1 + i));
					b[descriptors + 2 * i] = 4;
				}
			}
			for (int i = 0; i < 8; i++)
			{
				put_u32(b, 1720 + 4 * i, 100);	// CT/PT numerators and denominators, 1.00
			}
			put_text(b, 1840, _v.designation, 16);
			// Flicker pst, plt, full scale, frequency; EN50160 sync, fvf, nominal voltage.
			b[2598] = 10;
			b[2599] = 120;
			put_u16(b, 2600, 120);
			b[2602] = 60;
			b[13380] = 1;
			b[13381] = 1;
			put_u32(b, 13392, 120);
			// 1024 samples a cycle; transient on, phase-neutral, channel ids (0 = Volts AN).
			put_u16(b, 27384, 6);
			b[27398] = 0x01;
			b[27399] = 0x01;
			put_u16(b, 27400, TRANSIENT_CHANNELS);
			for (int i = 0; i < 16; i++)
			{
				put_u16(b, 27402 + 2 * i, i < TRANSIENT_CHANNELS ? (uint)i : 0xFFFF);
			}
			// Config mode 0 (1 MB files) at 27440, then one file for each log.
			for (int log = SYSTEM_EVENT; log <= TRANSIENT; log++)
			{
				put_u32(b, 27444 + 4 * log, 1);
			}
			return b;
		}

		private static uint size_code(int size)
		{
			switch (size)
			{
				case 16: return 4;
				case 32: return 0;
				case 64: return 1;
				case 128: return 2;
				default: return 3;
			}
		}

		// MeterId_File.cs: version 1.6, 16384 bytes, RunPausePath id 1 ("\I").
		private static byte[] meter_id()
		{
			byte[] b = new byte[METERID_SIZE];
			put_text(b, 0, "METER ID FILE", 16);
			b[16] = 1;
			b[17] = 6;
			b[26] = 1;
			put_text(b, 32, _v.designation, 16);
			Array.Copy(_v.serial, 0, b, 48, 8);
			put_text(b, 56, "0100", 4);
			put_u32(b, 64, 0x40000000);
			put_text(b, 68, "STANDIN", 20);
			put_text(b, 88, "FAT32", 8);
			put_text(b, 96, "0100", 4);
			put_text(b, 100, "0001", 4);
			put_text(b, 106, "0100", 4);
			put_text(b, 110, "0100", 4);
			put_text(b, 118, "0100", 4);
			put_text(b, 122, "0001", 4);
			put_u16(b, 126, 0x0101);
			put_date8(b, 128, _v.latest_time());
			put_text(b, 16380, "**ID", 4);
			return b;
		}

		// BootInfo_File.cs: 184 bytes.
		private static byte[] boot_info()
		{
			byte[] b = new byte[184];
			put_text(b, 0, "0100", 4);
			put_u32(b, 8, 0x40000000);
			put_text(b, 12, "STANDIN", 20);
			put_text(b, 32, "FAT32", 8);
			for (int i = 0; i < 8; i++)
			{
				put_text(b, 46 + 16 * i, "BOOT VARIATION " + i, 16);
			}
			return b;
		}

		// RunInfo_File.cs: 8 variation strings of 16 ASCII bytes.
		private static byte[] run_info()
		{
			byte[] b = new byte[128];
			for (int i = 0; i < 8; i++)
			{
				put_text(b, 16 * i, "RUN VARIATION " + i, 16);
			}
			return b;
		}

		private static void put_file(string name, byte[] data)
		{
			_files.Add(new KeyValuePair<string, byte[]>(name, data));
		}

		private static byte to_byte(string text, string where)
		{
			uint x = meter_values.to_uint(text, where);
			if (x > 255)
			{
				throw new FormatException(where + ": '" + text + "' is more than a byte");
			}
			return (byte)x;
		}

		private static void put_uint(byte[] b, int offset, uint x, int size)
		{
			for (int i = 0; i < size; i++)
			{
				b[offset + i] = (byte)(x >> (8 * (size - 1 - i)));
			}
		}

		private static void put_u16(byte[] b, int offset, uint x)
		{
			put_uint(b, offset, x, 2);
		}

		private static void put_u32(byte[] b, int offset, uint x)
		{
			put_uint(b, offset, x, 4);
		}

		// ASCII, padded with blanks.
		private static void put_text(byte[] b, int offset, string text, int size)
		{
			byte[] ascii = Encoding.ASCII.GetBytes(text.PadRight(size));
			Array.Copy(ascii, 0, b, offset, size);
		}

		// date8: century, year, month, day, hour, minute, second, hundredths.
		private static void put_date8(byte[] b, int offset, DateTime t)
		{
			b[offset] = (byte)(t.Year / 100);
			b[offset + 1] = (byte)(t.Year % 100);
			b[offset + 2] = (byte)t.Month;
			b[offset + 3] = (byte)t.Day;
			b[offset + 4] = (byte)t.Hour;
			b[offset + 5] = (byte)t.Minute;
			b[offset + 6] = (byte)t.Second;
			b[offset + 7] = (byte)(t.Millisecond / 10);
		}

		// date10us: date8 + u16 microseconds within the hundredth.
		private static void put_date10us(byte[] b, int offset, DateTime t)
		{
			put_date8(b, offset, t);
			put_u16(b, offset + 8, (uint)(t.Ticks % 100000 / 10));
		}

		// Q16.16 as the DSP stores it: low word first, each word big-endian.
		private static void put_q16(byte[] b, int offset, double value)
		{
			int x = (int)Math.Round(value * 65536);
			b[offset] = (byte)(x >> 8);
			b[offset + 1] = (byte)x;
			b[offset + 2] = (byte)(x >> 24);
			b[offset + 3] = (byte)(x >> 16);
		}
	}
}
