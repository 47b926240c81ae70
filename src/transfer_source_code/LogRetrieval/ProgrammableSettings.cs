/*
 * Parses a fixed-size binary settings block read from a FileInterface into typed nested sections,
 * each of which reads its own fields from hard-coded byte offsets in one shared buffer. import
 * reads the block, rebuilds or refills every section in turn, and keeps the raw bytes so the
 * export overloads and the byte indexer can hand them back unchanged. The log sections share
 * ps_ItemLogTemplate, which fills a 64-slot item table from an item area, then a descriptor area,
 * then reads a per-log interval record. A log's type has to be set before its offsets are looked
 * up, because each PS_OFFSET lookup returns 0 for any type it does not list.
 */
using System;
using RALDARA.LogRetrieval.Logs;
using RALDARA.LogRetrieval.Logs.RecordObjs;
using RALDARA.Utilities;
using RALDARA.Utilities.IO;

namespace RALDARA.LogRetrieval
{
	[Serializable]
	public class ProgrammableSettings
	{
		// size of programmable settings stored in file.
		private const int PS_BYTE_SIZE = 32784;
		private const string NBL_PS_TAG = "NEXUS PRGSET_BLK";

		/// <summary>
		/// Contract for sections that fill themselves from the settings buffer, starting at a given
		/// byte offset.
		/// </summary>
		public interface ps_BASECLASS
		{
			void init(byte[] arr, int offset);
		};

		/// <summary>
		/// Per-log file allocation counts read as consecutive 32-bit words; the field order matches
		/// both the order in the buffer and the order in which get_first_file stacks the
		/// allocations.
		/// </summary>
		public class ps_LogSizeConfig : ps_BASECLASS
		{
			public const int PS_OFFSET = 27440;

			public enum ConfigMode
			{
				FILE_ALLOC_1MB = 0,
				UNKNOWN = 255
			};

			public ConfigMode config_mode;
			public uint system_events;
			public uint hist_1;
			public uint hist_2;
			public uint hist_3;
			public uint hist_4;
			public uint hist_5;
			public uint hist_6;
			public uint hist_7;
			public uint hist_8;
			public uint evt_triggered;
			public uint limit_log;
			public uint di_log;
			public uint do_log;
			public uint flicker_log;
			public uint waveform_log;
			public uint pq_log;
			public uint transient_log;
			public uint en50160_log;

            /// <summary>
            /// Gives the index of a log's first file by summing the allocations of every log placed
            /// before it, in the order system events, intervals 1 to 8, event-triggered, limit,
            /// digital input, digital output, flicker, waveform, PQ. Example: system_events = 10
            /// and hist_1 = 20 put INTERVAL_1 at 10 and INTERVAL_2 at 30, while SYSTEM_EVENT starts
            /// at 0.
            /// </summary>
            public uint get_first_file(LOG_TYPES type)
            {
                // Slot k holds the total of the first k allocations in the order above, so each
                // log's start is the slot just past the logs before it.
                uint[] running_total = new uint[18];

                running_total[0] = 0;
                running_total[1] = this.system_events + running_total[0];
                running_total[2] = this.hist_1 + running_total[1];
                running_total[3] = this.hist_2 + running_total[2];
                running_total[4] = this.hist_3 + running_total[3];
                running_total[5] = this.hist_4 + running_total[4];
                running_total[6] = this.hist_5 + running_total[5];
                running_total[7] = this.hist_6 + running_total[6];
                running_total[8] = this.hist_7 + running_total[7];
                running_total[9] = this.hist_8 + running_total[8];
                running_total[10] = this.evt_triggered + running_total[9];
                running_total[11] = this.limit_log + running_total[10];
                running_total[12] = this.di_log + running_total[11];
                running_total[13] = this.do_log + running_total[12];
                running_total[14] = this.flicker_log + running_total[13];
                running_total[15] = this.waveform_log + running_total[14];
                running_total[16] = this.pq_log + running_total[15];

                switch (type)
                {
                    case LOG_TYPES.INTERVAL_1:
                        return running_total[1];
                    case LOG_TYPES.INTERVAL_2:
                        return running_total[2];
                    case LOG_TYPES.INTERVAL_3:
                        return running_total[3];
                    case LOG_TYPES.INTERVAL_4:
                        return running_total[4];
                    case LOG_TYPES.INTERVAL_5:
                        return running_total[5];
                    case LOG_TYPES.INTERVAL_6:
                        return running_total[6];
                    case LOG_TYPES.INTERVAL_7:
                        return running_total[7];
                    case LOG_TYPES.INTERVAL_8:
                        return running_total[8];
                    case LOG_TYPES.EVENT_TRIGGERED:
                        return running_total[9];
                    case LOG_TYPES.LIMIT_LOG:
                        return running_total[10];
                    case LOG_TYPES.DIGITAL_INPUT:
                        return running_total[11];
                    case LOG_TYPES.DIGITAL_OUTPUT:
                        return running_total[12];
                    case LOG_TYPES.FLICKER:
                        return running_total[13];
                    case LOG_TYPES.SYSTEM_EVENT:
                        return running_total[0];
                    case LOG_TYPES.WAVEFORM:
                        return running_total[14];
                    case LOG_TYPES.PQ_LOG:
                        return running_total[15];
                    case LOG_TYPES.TRANSIENT:
                        return running_total[16];
                    // EN50160 is not placed in the running total and, like any type not listed,
                    // reports 0.
                    case LOG_TYPES.EN50160:
                        return 0;
                }

                return 0;
            }

			/// <summary>
			/// Returns the raw allocation count for one log type; types not listed give 0.
			/// </summary>
			public uint get_file_alloc(LOG_TYPES type)
			{
				switch (type)
				{
					case (LOG_TYPES.INTERVAL_1):
						{
							return hist_1;
						}
					case (LOG_TYPES.INTERVAL_2):
						{
							return hist_2;
						}
					case (LOG_TYPES.INTERVAL_3):
						{
							return hist_3;
						}
					case (LOG_TYPES.INTERVAL_4):
						{
							return hist_4;
						}
					case (LOG_TYPES.INTERVAL_5):
						{
							return hist_5;
						}
					case (LOG_TYPES.INTERVAL_6):
						{
							return hist_6;
						}
					case (LOG_TYPES.INTERVAL_7):
						{
							return hist_7;
						}
					case (LOG_TYPES.INTERVAL_8):
						{
							return hist_8;
						}
					case (LOG_TYPES.EVENT_TRIGGERED):
						{
							return evt_triggered;
						}
					case (LOG_TYPES.LIMIT_LOG):
						{
							return limit_log;
						}
					case (LOG_TYPES.DIGITAL_INPUT):
						{
							return di_log;
						}
					case (LOG_TYPES.DIGITAL_OUTPUT):
						{
							return do_log;
						}
					case (LOG_TYPES.FLICKER):
						{
							return flicker_log;
						}
					case (LOG_TYPES.SYSTEM_EVENT):
						{
							return system_events;
						}
					case (LOG_TYPES.WAVEFORM):
						{
							return waveform_log;
						}
					case (LOG_TYPES.PQ_LOG):
						{
							return pq_log;
						}
					case (LOG_TYPES.TRANSIENT):
						{
							return transient_log;
						}
					case (LOG_TYPES.EN50160):
						{
							return en50160_log;
						}
				}

				return 0;
			}

			/// <summary>
			/// Leaves every count at 0, so get_first_file and get_file_alloc give 0 for all types
			/// until init runs.
			/// </summary>
			public ps_LogSizeConfig()
            {
            }
			public ps_LogSizeConfig(byte[] arr, int offset)
			{
				init(arr, offset);
			}

			public ps_LogSizeConfig(byte[] arr)
			{
				init(arr, PS_OFFSET);
			}

			/// <summary>
			/// Reads 18 consecutive 4-byte words starting at offset, each extracted by util.subarrR
			/// and converted by BitConverter; the buffer must hold at least offset + 72 bytes.
			/// </summary>
			public void init(byte[] arr, int offset)
			{
				// Raw values other than 0 and 255 still cast without error and become unnamed
				// ConfigMode values.
				config_mode = (ConfigMode)BitConverter.ToUInt32(util.subarrR(arr, offset, 4), 0);
				system_events = BitConverter.ToUInt32(util.subarrR(arr, 4 + offset, 4), 0);
				hist_1 = BitConverter.ToUInt32(util.subarrR(arr, 8 + offset, 4), 0);
				hist_2 = BitConverter.ToUInt32(util.subarrR(arr, 12 + offset, 4), 0);
				hist_3 = BitConverter.ToUInt32(util.subarrR(arr, 16 + offset, 4), 0);
				hist_4 = BitConverter.ToUInt32(util.subarrR(arr, 20 + offset, 4), 0);
				hist_5 = BitConverter.ToUInt32(util.subarrR(arr, 24 + offset, 4), 0);
				hist_6 = BitConverter.ToUInt32(util.subarrR(arr, 28 + offset, 4), 0);
				hist_7 = BitConverter.ToUInt32(util.subarrR(arr, 32 + offset, 4), 0);
				hist_8 = BitConverter.ToUInt32(util.subarrR(arr, 36 + offset, 4), 0);
				evt_triggered = BitConverter.ToUInt32(util.subarrR(arr, 40 + offset, 4), 0);
				limit_log = BitConverter.ToUInt32(util.subarrR(arr, 44 + offset, 4), 0);
				di_log = BitConverter.ToUInt32(util.subarrR(arr, 48 + offset, 4), 0);
				do_log = BitConverter.ToUInt32(util.subarrR(arr, 52 + offset, 4), 0);
				flicker_log = BitConverter.ToUInt32(util.subarrR(arr, 56 + offset, 4), 0);
				waveform_log = BitConverter.ToUInt32(util.subarrR(arr, 60 + offset, 4), 0);
				pq_log = BitConverter.ToUInt32(util.subarrR(arr, 64 + offset, 4), 0);
				transient_log = BitConverter.ToUInt32(util.subarrR(arr, 68 + offset, 4), 0);
			}
		};

		/// <summary>
		/// Current and potential transformer ratios, each stored as a 32-bit integer in hundredths;
		/// for example a raw 50000 becomes 500.0.
		/// </summary>
		public class ps_CTPT_Ratio : ps_BASECLASS
		{
			public const int PS_OFFSET = 1720;

			public float ct_Iabc_numerator;
			public float ct_Iabc_denominator;
			public float ct_In_numerator;
			public float ct_In_denominator;
			public float pt_Vabc_numerator;
			public float pt_Vabc_denominator;
			public float pt_Vaux_numerator;
			public float pt_Vaux_denominator;

			/// <summary>
			/// The ratio methods divide floats, so a zero denominator yields infinity or NaN
			/// instead of throwing.
			/// </summary>
			public float ct_Iabc_ratio()
			{
				return ct_Iabc_numerator / ct_Iabc_denominator;
			}

			public float ct_In_ratio()
			{
				return ct_In_numerator / ct_In_denominator;
			}

			public float pt_Vabc_ratio()
			{
				return pt_Vabc_numerator / pt_Vabc_denominator;
			}

			public float pt_Vaux_ratio()
			{
				return pt_Vaux_numerator / pt_Vaux_denominator;
			}

			public ps_CTPT_Ratio(byte[] arr, int offset)
			{
				init(arr, offset);
			}

			public void init(byte[] arr, int offset)
			{
				// The value is cast to float before dividing by 100, so the two decimal places
				// survive instead of being cut off by integer division.
				ct_Iabc_numerator = ((float)BitConverter.ToUInt32(util.subarrR(arr, offset, 4), 0)) / 100;
				ct_Iabc_denominator = ((float)BitConverter.ToUInt32(util.subarrR(arr, 4 + offset, 4), 0)) / 100;
				ct_In_numerator = ((float)BitConverter.ToUInt32(util.subarrR(arr, 8 + offset, 4), 0)) / 100;
				ct_In_denominator = ((float)BitConverter.ToUInt32(util.subarrR(arr, 12 + offset, 4), 0)) / 100;
				pt_Vabc_numerator = ((float)BitConverter.ToUInt32(util.subarrR(arr, 16 + offset, 4), 0)) / 100;
				pt_Vabc_denominator = ((float)BitConverter.ToUInt32(util.subarrR(arr, 20 + offset, 4), 0)) / 100;
				pt_Vaux_numerator = ((float)BitConverter.ToUInt32(util.subarrR(arr, 24 + offset, 4), 0)) / 100;
				pt_Vaux_denominator = ((float)BitConverter.ToUInt32(util.subarrR(arr, 28 + offset, 4), 0)) / 100;
			}
		};

		/// <summary>
		/// Base for logs whose records are described by a 64-slot item table; derived classes
		/// supply the offsets and the parsing of their interval record.
		/// </summary>
		public abstract class ps_ItemLogTemplate
		{
			/// <summary>
			/// One configured item: line and point come from the item area, size and ftype from the
			/// descriptor area.
			/// </summary>
			public class LogItem
			{
				public uint line;
				public uint point;
				public uint size;
				public FTypeItem.FTYPE ftype;

				/// <summary>
				/// Asks FTypeItemFactory for an object matching ftype and copies this item's line,
				/// point and size onto the object it returns.
				/// </summary>
				public FTypeItem get_itemdesc()
				{
					FTypeItem retval = FTypeItemFactory.query_ftype_obj(ftype);
					retval.line = line;
					retval.point = point;
					retval.size = size;
					return retval;
				}
				
				/// <summary>
				/// An item starts with zeros and FTYPE.NOT_SET until init_item and init_desc
				/// overwrite it.
				/// </summary>
				public LogItem()
				{
					line = 0;
					point = 0;
					size = 0;
					ftype = FTypeItem.FTYPE.NOT_SET;
				}
			};

			protected LOG_TYPES _log_type;
			public LogItem[] items;
			/// <summary>
			/// Bytes per record, set by the derived init_intrec; ps_Limits leaves it at 0.
			/// </summary>
			public long record_size;
			/// <summary>
			/// Count of leading used slots, set by init_item and used by query_ItemDescriptors.
			/// </summary>
			protected int _num_items;

			public abstract void init(byte[] arr);

            /// <summary>
            /// The base setter discards the value; derived classes override it to accept only their
            /// own log types and ignore anything else.
            /// </summary>
            public virtual LOG_TYPES log_type
            {
                get { return _log_type; }
                set { }
            }

			public int num_items
			{
				get { return _num_items; }
			}

			/// <summary>
			/// Fills items from the item area, then the descriptor area, then reads the interval
			/// record; an offset of 0 from an unknown type reads from the start of the buffer
			/// rather than failing.
			/// </summary>
			public virtual void init(byte[] arr, int offset_item, int offset_desc, int offset_intrec)
			{
				init_item(arr, offset_item);
				init_desc(arr, offset_desc);
				init_intrec(arr, offset_intrec);
			}

			public virtual void init_item(byte[] arr, int offset)
			{
				_num_items = 0;
				bool no_items_yet = true;
				for (int i = 0; i < 64; ++i)
				{
					items[i].line = util.ToUInt16(arr, offset + (i * 4), true);
					items[i].point = (uint)arr[offset + ((i * 4) + 2)];
					if (items[i].line == 0 || items[i].line == 65535)
					{
						no_items_yet = false;
					}
					else if (no_items_yet)
						_num_items++;
				}
			}

			public abstract void init_intrec(byte[] arr, int offset);

			/// <summary>
			/// Each descriptor is 2 bytes, size then ftype, and all 64 slots are read whether used
			/// or not.
			/// </summary>
			public virtual void init_desc(byte[] arr, int offset)
			{
				for (int i = 0; i < 64; ++i)
				{
					items[i].size = (uint)arr[offset + (i * 2)];
					items[i].ftype = (FTypeItem.FTYPE)arr[offset + ((i * 2) + 1)];
				}
			}

			/// <summary>
			/// Returns descriptors for the first num_items slots only; the array is created as
			/// FTypeItem[] and seen as ItemDescriptor[] through array covariance, so only FTypeItem
			/// instances can be stored in it.
			/// </summary>
			public ItemDescriptor[] query_ItemDescriptors()
			{
				int num = this.num_items;
				ItemDescriptor[] items = new FTypeItem[num];
				for (int i = 0; i < num; ++i)
					items[i] = this.items[i].get_itemdesc();
				return items;
			}

			/// <summary>
			/// All 64 LogItem objects are allocated up front because init_item and init_desc write
			/// into existing entries.
			/// </summary>
			public ps_ItemLogTemplate()
			{
				items = new LogItem[64];
				for (int i = 0; i < 64; ++i)
					items[i] = new LogItem();
			}

		};

		/// <summary>
		/// Interval logs 3 to 8, adding the sampling interval taken from the interval record.
		/// </summary>
		public class ps_HistoricalLog : ps_ItemLogTemplate
		{
			public TimeSpan interval;

			/// <summary>
			/// Only INTERVAL_3 to INTERVAL_8 are accepted; any other value leaves the type
			/// unchanged.
			/// </summary>
			public override LOG_TYPES log_type
			{
				set
				{
					switch (value)
					{
						case LOG_TYPES.INTERVAL_3:
						case LOG_TYPES.INTERVAL_4:
						case LOG_TYPES.INTERVAL_5:
						case LOG_TYPES.INTERVAL_6:
						case LOG_TYPES.INTERVAL_7:
						case LOG_TYPES.INTERVAL_8:
							_log_type = value;
							break;
					}
				}

			}

			/// <summary>
			/// Item areas are 256 bytes apart (64 entries of 4 bytes) and descriptor areas 128
			/// bytes apart (64 entries of 2 bytes); unknown types map to 0.
			/// </summary>
			public class PS_OFFSET
			{
				public const int LOG_ITEMS_3 = 24592;
				public const int LOG_INTSIZE_3 = 26128;
				public const int LOG_DESC_3 = 26152;
				public const int LOG_ITEMS_4 = 24848;
				public const int LOG_INTSIZE_4 = 26130;
				public const int LOG_DESC_4 = 26280;
				public const int LOG_ITEMS_5 = 25104;
				public const int LOG_INTSIZE_5 = 26136;
				public const int LOG_DESC_5 = 26408;
				public const int LOG_ITEMS_6 = 25360;
				public const int LOG_INTSIZE_6 = 26138;
				public const int LOG_DESC_6 = 26536;
				public const int LOG_ITEMS_7 = 25616;
				public const int LOG_INTSIZE_7 = 26144;
				public const int LOG_DESC_7 = 26664;
				public const int LOG_ITEMS_8 = 25872;
				public const int LOG_INTSIZE_8 = 26146;
				public const int LOG_DESC_8 = 26792;

				public static int query_items(LOG_TYPES type)
				{
					switch (type)
					{
						case LOG_TYPES.INTERVAL_3:
							return LOG_ITEMS_3;
						case LOG_TYPES.INTERVAL_4:
							return LOG_ITEMS_4;
						case LOG_TYPES.INTERVAL_5:
							return LOG_ITEMS_5;
						case LOG_TYPES.INTERVAL_6:
							return LOG_ITEMS_6;
						case LOG_TYPES.INTERVAL_7:
							return LOG_ITEMS_7;
						case LOG_TYPES.INTERVAL_8:
							return LOG_ITEMS_8;
					};
					return 0;
				}

				public static int query_intsize(LOG_TYPES type)
				{
					switch (type)
					{
						case LOG_TYPES.INTERVAL_3:
							return LOG_INTSIZE_3;
						case LOG_TYPES.INTERVAL_4:
							return LOG_INTSIZE_4;
						case LOG_TYPES.INTERVAL_5:
							return LOG_INTSIZE_5;
						case LOG_TYPES.INTERVAL_6:
							return LOG_INTSIZE_6;
						case LOG_TYPES.INTERVAL_7:
							return LOG_INTSIZE_7;
						case LOG_TYPES.INTERVAL_8:
							return LOG_INTSIZE_8;
					};
					return 0;
				}

				public static int query_desc(LOG_TYPES type)
				{
					switch (type)
					{
						case LOG_TYPES.INTERVAL_3:
							return LOG_DESC_3;
						case LOG_TYPES.INTERVAL_4:
							return LOG_DESC_4;
						case LOG_TYPES.INTERVAL_5:
							return LOG_DESC_5;
						case LOG_TYPES.INTERVAL_6:
							return LOG_DESC_6;
						case LOG_TYPES.INTERVAL_7:
							return LOG_DESC_7;
						case LOG_TYPES.INTERVAL_8:
							return LOG_DESC_8;
					};
					return 0;
				}
			};

			/// <summary>
			/// Depends on log_type being set first; with an unaccepted type every lookup gives 0.
			/// </summary>
			public override void init(byte[] arr)
			{
				init(arr, PS_OFFSET.query_items(log_type), PS_OFFSET.query_desc(log_type),
					PS_OFFSET.query_intsize(log_type));
			}

			/// <summary>
			/// The 16-bit interval is multiplied by 10,000,000 ticks, so it is taken as whole
			/// seconds: a raw 900 gives 15 minutes. The record size is the 16-bit value 4 bytes
			/// after the interval.
			/// </summary>
			public override void init_intrec(byte[] arr, int offset)
			{
				long interv_100nano_secs = util.ToUInt16(arr, offset, true);
				record_size = util.ToUInt16(arr, offset + 4, true);
				interval = new TimeSpan(interv_100nano_secs * 10000000);
			}

			public ps_HistoricalLog() 
			{ }

			/// <summary>
			/// Does not set log_type, so only the offsets passed in decide where data is read.
			/// </summary>
			public ps_HistoricalLog(byte[] arr, int offset_item, int offset_desc, int offset_intrec)
			{
				items = new LogItem[64];
				for (int i = 0; i < 64; ++i)
					items[i] = new LogItem();
				init_item(arr, offset_item);
				init_desc(arr, offset_desc);
				init_intrec(arr, offset_intrec);
			}
		};

		/// <summary>
		/// Interval logs 1 and 2, which use their own offset table and store the record size as a
		/// size code.
		/// </summary>
		public class ps_HistoricalLog_old : ps_HistoricalLog
		{
			/// <summary>
			/// Item areas are 256 bytes apart, interval records 2 bytes apart and descriptor areas
			/// 128 bytes apart. The inherited single-argument init still consults
			/// ps_HistoricalLog.PS_OFFSET, which gives 0 for INTERVAL_1 and INTERVAL_2, so import
			/// passes these offsets explicitly.
			/// </summary>
			public class PS_OFFSET
			{
				public const int LOG_ITEMS_1 = 312;
				public const int LOG_INTSIZE_1 = 824;
				public const int LOG_DESC_1 = 20496;
				public const int LOG_ITEMS_2 = 568;
				public const int LOG_INTSIZE_2 = 826;
				public const int LOG_DESC_2 = 20624;

				public static int query_items(LOG_TYPES type)
				{
					switch (type)
					{
						case LOG_TYPES.INTERVAL_1:
							return LOG_ITEMS_1;
						case LOG_TYPES.INTERVAL_2:
							return LOG_ITEMS_2;
					};
					return 0;
				}

				public static int query_intsize(LOG_TYPES type)
				{
					switch (type)
					{
						case LOG_TYPES.INTERVAL_1:
							return LOG_INTSIZE_1;
						case LOG_TYPES.INTERVAL_2:
							return LOG_INTSIZE_2;
					};
					return 0;
				}

				public static int query_desc(LOG_TYPES type)
				{
					switch (type)
					{
						case LOG_TYPES.INTERVAL_1:
							return LOG_DESC_1;
						case LOG_TYPES.INTERVAL_2:
							return LOG_DESC_2;
					};
					return 0;
				}
			};

			/// <summary>
			/// Only INTERVAL_1 and INTERVAL_2 are accepted; other values leave the type unchanged.
			/// </summary>
			public override LOG_TYPES log_type
			{
				set
				{
					switch (value)
					{
						case LOG_TYPES.INTERVAL_1:
						case LOG_TYPES.INTERVAL_2:
							_log_type = value;
							break;
					}
				}
			}

			/// <summary>
			/// Same interval decoding as the base, but the stored size is a code: 0 to 4 map to 32,
			/// 64, 128, 256 and 16 bytes, and any other value sets record_size to 0. Example: a raw
			/// 2 gives 128.
			/// </summary>
			public override void init_intrec(byte[] arr, int offset)
			{
				long interv_100nano_secs = util.ToUInt16(arr, offset, true);
				record_size = util.ToUInt16(arr, offset + 4, true);
				interval = new TimeSpan(interv_100nano_secs * 10000000);
				long entry = record_size;
				// The if guards only the switch; out-of-range codes skip it and fall through to
				// the 0 below.
				if (entry <= 4 && entry >= 0)
				switch ((int)entry)
				{
					case 0: record_size = 32; return;
					case 1: record_size = 64; return;
					case 2: record_size = 128; return;
					case 3: record_size = 256; return;
					case 4: record_size = 16; return;
				};
				record_size = 0;
				return;
			}

			public ps_HistoricalLog_old()
            { }

			/// <summary>
			/// The implicit base constructor has already allocated the items table before these
			/// reads.
			/// </summary>
			public ps_HistoricalLog_old(byte[] arr, int offset_item, int offset_desc, int offset_intrec)
			{
				init_item(arr, offset_item);
				init_desc(arr, offset_desc);
				init_intrec(arr, offset_intrec);
			}
		};

		/// <summary>
		/// Event-triggered log settings; besides the item table, its interval record holds the
		/// trigger input, the enable flag, recording timing and the record size.
		/// </summary>
		public class ps_EventTriggered_log : ps_ItemLogTemplate
		{
			public int input_id;
			public bool enabled;
			public int recording_speed;
			public int recording_duration;
			public int multiple_sequence;

			public override LOG_TYPES log_type
			{
				set
				{
					switch (value)
					{
						case LOG_TYPES.EVENT_TRIGGERED:
							{
								_log_type = value;
								break;
							}
					}
				}
			}

			public class PS_OFFSET
			{
				/// <summary>
				/// The interval record sits 128 bytes after the descriptor area, which sits 256
				/// bytes after the item area.
				/// </summary>
				public const int LOG_ITEMS = 26920;
				public const int LOG_INTSIZE = 27304;
				public const int LOG_DESC = 27176;

				public static int query_items(LOG_TYPES type)
				{
					switch (type)
					{
						case LOG_TYPES.EVENT_TRIGGERED:
							{
								return LOG_ITEMS;
							}
					}
					return 0;
				}

				public static int query_intsize(LOG_TYPES type)
				{
					switch (type)
					{
						case LOG_TYPES.EVENT_TRIGGERED:
							{
								return LOG_INTSIZE;
							}
					}
					return 0;
				}

				public static int query_desc(LOG_TYPES type)
				{
					switch (type)
					{
						case LOG_TYPES.EVENT_TRIGGERED:
							{
								return LOG_DESC;
							}
					}
					return 0;
				}
			};

			public override void init(byte[] arr)
			{
				init(arr, PS_OFFSET.query_items(log_type),
					PS_OFFSET.query_desc(log_type),
					PS_OFFSET.query_intsize(log_type));
			}

			/// <summary>
			/// Layout from offset: input id byte at +0, enable flag byte at +3, then 16-bit speed,
			/// duration, record size and multiple-sequence values at +4, +6, +8 and +10.
			/// </summary>
			public override void init_intrec(byte[] arr, int offset)
			{
				input_id = util.ToInt8(arr, offset, true);
				int flag = util.ToInt8(arr, offset + 3, true);
				// Only the exact byte 0x55 enables the log; any other value, including 1, reads as
				// disabled.
				if (flag == 0x55) enabled = true;
				else enabled = false;
				recording_speed = util.ToInt16(arr, offset + 4, true);
				recording_duration = util.ToInt16(arr, offset + 6, true);
				record_size = util.ToInt16(arr, offset + 8, true);
				multiple_sequence = util.ToInt16(arr, offset + 10, true);
			}

			/// <summary>
			/// Sets the type directly so that init can find its offsets right after construction.
			/// </summary>
			public ps_EventTriggered_log()
				: base()
			{
				_log_type = LOG_TYPES.EVENT_TRIGGERED;
			}

			/// <summary>
			/// Chaining to this() is what sets the log type before init runs; without it every
			/// offset lookup would return 0.
			/// </summary>
			public ps_EventTriggered_log(byte[] arr)
				: this()
			{
				init(arr);
			}
		};

		/// <summary>
		/// Limit log settings: an item table with 8-byte entries and a descriptor area, but no
		/// interval record, so record_size stays 0.
		/// </summary>
		public class ps_Limits : ps_ItemLogTemplate
		{
			public class PS_OFFSET
			{
				public const int LOG_ITEMS = 56;
				public const int LOG_DESC = 20752;

				public static int query_items(LOG_TYPES type)
				{
					switch (type)
					{
						case LOG_TYPES.LIMIT_LOG:
							{
								return LOG_ITEMS;
							}
					}
					return 0;
				}

				public static int query_desc(LOG_TYPES type)
				{
					switch (type)
					{
						case LOG_TYPES.LIMIT_LOG:
							{
								return LOG_DESC;
							}
					}
					return 0;
				}
			};

			public override LOG_TYPES log_type
			{
				set
				{
					switch (value)
					{
						case LOG_TYPES.LIMIT_LOG:
							{
								_log_type = value;
								break;
							}
					}
				}
			}

			public override void init(byte[] arr)
			{
				// Passes 0 as the interval offset, which has no effect because init_intrec reads
				// nothing.
				init(arr, PS_OFFSET.query_items(log_type), PS_OFFSET.query_desc(log_type), 0);
			}

			public override void init_intrec(byte[] arr, int offset)
			{
			}

			/// <summary>
			/// Same counting rule as the base init_item, but entries are 8 bytes apart and only
			/// their first 3 bytes are read.
			/// </summary>
			public override void init_item(byte[] arr, int offset)
			{
				_num_items = 0;
				bool no_items_yet = true;
				for (int i = 0; i < 64; ++i)
				{
					items[i].line = util.ToUInt16(arr, offset + (i * 8), true);
					items[i].point = (uint)arr[offset + ((i * 8) + 2)];
					if (items[i].line == 0 || items[i].line == 65535)
					{
						no_items_yet = false;
					}
					else if (no_items_yet)
						_num_items++;
				}
			}

			public ps_Limits()
			{
				_log_type = LOG_TYPES.LIMIT_LOG;
			}

			public ps_Limits(byte[] arr)
			{
				_log_type = LOG_TYPES.LIMIT_LOG;
				init(arr);
			}
		};

		public class ps_Identification
		{
			public class PS_OFFSET
			{
				public const int METER_LABELS = 1840;
				public const int SOFTWARE_SETTINGS = 15856;
			};

			public string meter_designation;

			public void init(byte[] arr)
			{
				// Reads a 16-byte text field from the meter-label area; Trim then removes leading
				// and trailing whitespace.
				meter_designation = util.ToString(arr, PS_OFFSET.METER_LABELS, 16);
				meter_designation = meter_designation.Trim();
			}

			public ps_Identification(byte[] arr)
			{
				init(arr);
			}
		};

		public class ps_Waveform
		{
			public class PS_OFFSET
			{
				public const int WAVESHAPE_THRESHOLD = 27320;
				public const int CCOR_THRESHOLD = 27368;
				public const int CAPTURE_RULES = 27384;
				public const int TRANSIENT = 27392;
				public const int TRANSFER_SETTINGS = 27400;
			};

			public class WaveformChannels
			{
				public int channel_num;

				/// <summary>
				/// Looked up through Wave_RecordObj.DSP_RMS_Block_Transfer on every read rather
				/// than stored.
				/// </summary>
				public string channel_name
				{
					get
					{
						return Wave_RecordObj.DSP_RMS_Block_Transfer.get_channel_name(channel_num);
					}
				}
				
				public WaveformChannels(int channum)
				{
					channel_num = channum;
				}
			};

			public enum TRANSIENT_MODE
			{
				PHASE_TO_NEUTRAL = 0,
				PHASE_TO_PHASE = 1
			};

			public int sample_rate;
			public BitFlagMap transient_channels_enable = new BitFlagMap(1);
			public bool transient_enabled;
			public TRANSIENT_MODE transient_mode;
			public int num_channels;
			public WaveformChannels[] channels = new WaveformChannels[16];

			public void init(byte[] arr)
			{
				// The stored value is an exponent: rate = 2^(raw + 4), so raw 0 gives 16 and raw 3
				// gives 128.
				sample_rate = util.ToUInt16(arr, PS_OFFSET.CAPTURE_RULES, true);
				sample_rate = (int)Math.Pow(2, sample_rate + 4);
				// 27398 and 27399 lie 6 and 7 bytes past the TRANSIENT offset; bit 0 of byte 27399
				// enables transients and bit 1 picks the mode.
				transient_channels_enable._set(arr, 27398);
				transient_enabled = ((arr[27399] & 1) == 1);
				int temp = (arr[27399] >> 1) & 1;
				// temp is a single bit, so one of the two cases always sets transient_mode.
				switch (temp)
				{
					case 0:
						transient_mode = TRANSIENT_MODE.PHASE_TO_NEUTRAL;
						break;
					case 1:
						transient_mode = TRANSIENT_MODE.PHASE_TO_PHASE;
						break;
				}
				// num_channels does not bound the loop below, which always builds all 16 entries
				// from the 16-bit words that start 2 bytes later, at 27402.
				num_channels = util.ToUInt16(arr, PS_OFFSET.TRANSFER_SETTINGS, true);
				for (int i = 0; i < channels.Length; ++i)
				{
					int channel = util.ToUInt16(arr, 27402 + (i * 2), true);
					channels[i] = new WaveformChannels(channel);
				}
			}

			public ps_Waveform(byte[] arr)
			{
				init(arr);
			}
		};

		public class ps_EN50160
		{
			public class PS_OFFSET
			{
				public const int SYNC = 13380;
				public const int FVF = 13381;
				public const int NOMINAL_VOLTAGE = 13392;
			};

			public byte sync;
			public byte fvf;
			public uint nominal_voltage;

			public void init(byte[] arr)
			{
				sync = arr[PS_OFFSET.SYNC];
				fvf = arr[PS_OFFSET.FVF];
				// The nominal voltage is a 32-bit value, while sync and fvf are single bytes read
				// from adjacent offsets.
				nominal_voltage = util.ToUInt32(arr, PS_OFFSET.NOMINAL_VOLTAGE, true);
			}

			public ps_EN50160(byte[] arr)
			{
				init(arr);
			}
		};

		public class ps_Flicker
		{
			public class PS_OFFSET
			{
				public const int PST_TIME = 2598;
				public const int PLT_TIME = 2599;
				public const int FULL_SCALE_VOLTS = 2600;
				public const int OPERATIONAL_FREQUENCY = 2602;
			};

			public byte pst_time;
			public byte plt_time;
			public ushort full_scale_volts;
			public ushort operational_frequency;

			public void init(byte[] arr)
			{
				// The two flicker times are single bytes; the full-scale voltage is a 16-bit
				// value.
				pst_time = arr[PS_OFFSET.PST_TIME];
				plt_time = arr[PS_OFFSET.PLT_TIME];
				full_scale_volts = util.ToUInt16(arr, PS_OFFSET.FULL_SCALE_VOLTS, true);
				operational_frequency = arr[PS_OFFSET.OPERATIONAL_FREQUENCY];
			}

			public ps_Flicker(byte[] arr)
			{
				init(arr);
			}
		};

		/// <summary>
		/// Raw block kept from the last successful import; it stays null until then, so the exports
		/// and the byte indexer need a successful import first.
		/// </summary>
		byte[] byte_array;

		public ps_LogSizeConfig log_size_config;
		public ps_CTPT_Ratio ctpt_ratio;
		/// <summary>
		/// Slot i holds the log for INTERVAL_(i+1), as set up by the constructor.
		/// </summary>
		public ps_HistoricalLog[] historical_logs;
		public ps_EventTriggered_log event_trig_log;
		public ps_Limits limits_settings;
		public ps_Waveform waveform_settings;
		public ps_Flicker flicker_settings;
		public ps_EN50160 en50160_settings;
		public ps_Identification meter_id;

        /// <summary>
        /// Slots 0 and 1 use the old layout and 2 to 7 the newer one; each assigned type has to be
        /// one its class accepts, since the setters silently drop the rest.
        /// </summary>
        public ProgrammableSettings()
        {
            historical_logs = new ps_HistoricalLog[8];
            historical_logs[0] = new ps_HistoricalLog_old();
            historical_logs[1] = new ps_HistoricalLog_old();
            historical_logs[2] = new ps_HistoricalLog();
            historical_logs[3] = new ps_HistoricalLog();
            historical_logs[4] = new ps_HistoricalLog();
            historical_logs[5] = new ps_HistoricalLog();
            historical_logs[6] = new ps_HistoricalLog();
            historical_logs[7] = new ps_HistoricalLog();
            historical_logs[0].log_type = RALDARA.LogRetrieval.Logs.LOG_TYPES.INTERVAL_1;
            historical_logs[1].log_type = RALDARA.LogRetrieval.Logs.LOG_TYPES.INTERVAL_2;
            historical_logs[2].log_type = RALDARA.LogRetrieval.Logs.LOG_TYPES.INTERVAL_3;
            historical_logs[3].log_type = RALDARA.LogRetrieval.Logs.LOG_TYPES.INTERVAL_4;
            historical_logs[4].log_type = RALDARA.LogRetrieval.Logs.LOG_TYPES.INTERVAL_5;
            historical_logs[5].log_type = RALDARA.LogRetrieval.Logs.LOG_TYPES.INTERVAL_6;
            historical_logs[6].log_type = RALDARA.LogRetrieval.Logs.LOG_TYPES.INTERVAL_7;
            historical_logs[7].log_type = RALDARA.LogRetrieval.Logs.LOG_TYPES.INTERVAL_8;
        }

		/// <summary>
		/// Returns 1 on success, -2 if the file cannot be opened, -3 if it is already open in a
		/// mode other than read-only, and -4 on a short read; on any failure nothing parsed or
		/// stored before is changed.
		/// </summary>
		public int import(FileInterface arr)
		{
			// A file that is not open is switched to read-only and opened here; the else branch
			// runs only for an open file, so its test comes down to the mode not being read-only.
			if (arr.state != FI_STATE.OPEN)
			{
				arr.mode = FI_OPEN_MODE.READ_ONLY;
				if (arr.open() <= 0)
					return -2;
			}
			else if (arr.state != FI_STATE.OPEN || arr.mode != FI_OPEN_MODE.READ_ONLY)
				return -3;

			byte[] buf;
			// Reads one block of PS_BYTE_SIZE bytes; every section then parses from this buffer at
			// fixed offsets.
			int num_byte = arr.read(out buf, PS_BYTE_SIZE);
			if (num_byte == PS_BYTE_SIZE)
			{
				// log_size_config and ctpt_ratio are replaced by new objects, while the historical
				// logs below are refilled in place so their preset types remain.
				log_size_config = new ps_LogSizeConfig(buf, ps_LogSizeConfig.PS_OFFSET);
				ctpt_ratio = new ps_CTPT_Ratio(buf, ps_CTPT_Ratio.PS_OFFSET);

				// The first two slots take offsets from the old table explicitly, because their
				// inherited init(arr) would consult the newer table.
				for (int i = 0; i < 2; ++i)
					historical_logs[i].init(buf, ps_HistoricalLog_old.PS_OFFSET.query_items(historical_logs[i].log_type),
						ps_HistoricalLog_old.PS_OFFSET.query_desc(historical_logs[i].log_type),
						ps_HistoricalLog_old.PS_OFFSET.query_intsize(historical_logs[i].log_type));
				for (int i = 2; i < 8; ++i)
					historical_logs[i].init(buf, ps_HistoricalLog.PS_OFFSET.query_items(historical_logs[i].log_type),
						ps_HistoricalLog.PS_OFFSET.query_desc(historical_logs[i].log_type),
						ps_HistoricalLog.PS_OFFSET.query_intsize(historical_logs[i].log_type));
				// The remaining sections are rebuilt from the buffer through constructors that
				// call their init.
				event_trig_log = new ps_EventTriggered_log(buf);
				limits_settings = new ps_Limits(buf);
				meter_id = new ps_Identification(buf);
				waveform_settings = new ps_Waveform(buf);
				flicker_settings = new ps_Flicker(buf);
				en50160_settings = new ps_EN50160(buf);
			}
			else
				return -4;
			// The buffer is kept only after a full read, for export and indexing.
			byte_array = buf;
			return 1;
		}

		/// <summary>
		/// Writes the stored block and reports 1 whatever write returns.
		/// </summary>
		private int export_NBL_LOG(FileInterface arr)
		{
			arr.write(byte_array, byte_array.Length);
			return 1;
		}

		/// <summary>
		/// Writes the same bytes as the other format, but a write result of 0 or less is reported
		/// as -1.
		/// </summary>
		private int export_FLAT_FILE(FileInterface arr)
		{
			int size = arr.write(byte_array, byte_array.Length);
			if (size <= 0) return -1;
			else return 1;
		}

		/// <summary>
		/// Formats other than NBL_LOG and FLAT_FILE return -1 without writing.
		/// </summary>
		public int export(FileInterface arr, EXPORT_FORMAT format)
		{
			switch (format)
			{
				case EXPORT_FORMAT.NBL_LOG:
					{
						return export_NBL_LOG(arr);
					}
				case EXPORT_FORMAT.FLAT_FILE:
					{
						return export_FLAT_FILE(arr);
					}
			}

			return -1;
		}

		/// <summary>
		/// Gives the caller its own copy, so changes to it do not reach the stored block.
		/// </summary>
		public int export(out byte[] arr)
		{
			arr = new byte[byte_array.Length];
			Array.Copy(byte_array, arr, byte_array.Length);
			return 1;
		}

		/// <summary>
		/// Does no work and always returns 0.
		/// </summary>
		public int export(string str)
		{
			return 0;
		}

		/// <summary>
		/// Indexes out of range return 0 instead of throwing; assignments are ignored.
		/// </summary>
		public byte this[int index]
        {
            get
            {
                if ((index < 0) || (index >= byte_array.Length))
                    return 0;
                return byte_array[index];
            }
            set { }
        }

        /// <summary>
        /// Every key yields the same fixed text, and assignments are ignored.
        /// </summary>
        public string this[string index]
        {
            get
            {
                return "not supported.";
            }
            set {
            }
        }

		/// <summary>
		/// Maps a log type to its parsed section; DIGITAL_INPUT and any unlisted type return the
		/// INTERVAL_1 log, and DIGITAL_OUTPUT returns the limit settings.
		/// </summary>
		public ps_ItemLogTemplate get_item_log(LOG_TYPES type)
		{
			switch (type)
			{
				case LOG_TYPES.INTERVAL_1:
					{
						return historical_logs[0];
					}
				case LOG_TYPES.INTERVAL_2:
					{
						return historical_logs[1];
					}
				case LOG_TYPES.INTERVAL_3:
					{
						return historical_logs[2];
					}
				case LOG_TYPES.INTERVAL_4:
					{
						return historical_logs[3];
					}
				case LOG_TYPES.INTERVAL_5:
					{
						return historical_logs[4];
					}
				case LOG_TYPES.INTERVAL_6:
					{
						return historical_logs[5];
					}
				case LOG_TYPES.INTERVAL_7:
					{
						return historical_logs[6];
					}
				case LOG_TYPES.INTERVAL_8:
					{
						return historical_logs[7];
					}
				case LOG_TYPES.EVENT_TRIGGERED:
					{
						return event_trig_log;
					}
				case LOG_TYPES.DIGITAL_INPUT:
					{
						return historical_logs[0];
					}
				case LOG_TYPES.DIGITAL_OUTPUT:
					{
						return limits_settings;
					}
				case LOG_TYPES.LIMIT_LOG:
					{
						return limits_settings;
					}
				default:
					return historical_logs[0];
			}
		}
	}
}
