/*
 * Parses a fixed 32784-byte settings block, read through a FileInterface, into typed sub-objects
 * that each take their fields from fixed byte positions in that one array. import opens the file
 * read-only when needed and reads the whole block. It then builds the log-size table, the CTPT
 * ratios, eight interval-log item tables, the event-triggered and limit logs, the meter
 * designation, and the waveform, flicker and EN50160 settings, and keeps the raw bytes. The
 * item-based logs share ps_ItemLogTemplate, which decodes 64 item handles and 64 two-byte
 * descriptors per log and counts the leading valid handles; each subclass has its own offset table
 * keyed by log type. get_item_log, the export methods and the byte indexer all work on what import
 * produced, so import has to succeed before they are used.
 */
using System;
using System.Windows.Forms;
using RALDARA.Utilities;


namespace RALDARA.FtpLogRetrieval
{
    public partial class ProgrammableSettings
    {
        /// <summary>
        /// Exact byte count import demands from one read. Every fixed offset read by the nested
        /// parsers falls inside it, the highest being the log-size table at 27440 to 27511.
        /// </summary>
        const int PS_BYTE_SIZE = 32784;

        const String NBL_PS_TAG = "NEXUS PRGSET_BLK";

        /// <summary>
        /// These sub-objects stay null until import succeeds. import replaces them all together
        /// from the same array.
        /// </summary>
        public ps_LogSizeConfig log_size_config;
        public ps_CTPT_Ratio ctpt_ratio;

        /// <summary>
        /// Slot i holds the log for INTERVAL_(i+1). Unlike the other sub-objects, these exist from
        /// construction, and import re-decodes them in place.
        /// </summary>
        public ps_HistoricalLog[] historical_logs;
        public ps_EventTriggered_log   event_trig_log;
        public ps_Limits limits_settings;

        public ps_Waveform waveform_settings;
        public ps_Flicker flicker_settings;
        public ps_EN50160 en50160_settings;

        public ps_Identification meter_id;        

        /// <summary>
        /// Raw block from the last successful import. The export methods and the byte indexer read
        /// it. It is null before any import, so those members throw on byte_array.Length until
        /// then.
        /// </summary>
        byte[] byte_array;


        /// <summary>
        /// Slots 0 and 1 get ps_HistoricalLog_old and slots 2 to 7 get ps_HistoricalLog because
        /// each class's log_type setter accepts only its own interval types; INTERVAL_1 assigned to
        /// a ps_HistoricalLog would be silently dropped. This slot order must match get_item_log
        /// and the two offset loops in import.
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
            historical_logs[0].log_type = Logs.LOG_TYPES.INTERVAL_1;
            historical_logs[1].log_type = Logs.LOG_TYPES.INTERVAL_2;
            historical_logs[2].log_type = Logs.LOG_TYPES.INTERVAL_3;
            historical_logs[3].log_type = Logs.LOG_TYPES.INTERVAL_4;
            historical_logs[4].log_type = Logs.LOG_TYPES.INTERVAL_5;
            historical_logs[5].log_type = Logs.LOG_TYPES.INTERVAL_6;
            historical_logs[6].log_type = Logs.LOG_TYPES.INTERVAL_7;
            historical_logs[7].log_type = Logs.LOG_TYPES.INTERVAL_8;
        }

        #region Subclasses

        #region Log Alloc w. CTPT Rates

        /// <summary>
        /// Per-log file allocation counts, one UInt32 per log kind. get_first_file turns them into
        /// start positions by summing the counts of every kind stored before the requested one.
        /// </summary>
        public class ps_LogSizeConfig:
            ps_BASECLASS
        {
            /// <summary>
            /// Same value import passes explicitly when it builds this table.
            /// </summary>
            public const int PS_OFFSET = 27440;

            /// <summary>
            /// The cast in init keeps any other stored value as an unnamed ConfigMode value rather
            /// than failing.
            /// </summary>
            public enum ConfigMode
            { 
                FILE_ALLOC_1MB = 0,
                UNKNOWN = 255
            }

            public ConfigMode config_mode;
            
            public UInt32 system_events;
            public UInt32 hist_1;
            public UInt32 hist_2;
            public UInt32 hist_3;
            public UInt32 hist_4;
            public UInt32 hist_5;
            public UInt32 hist_6;
            public UInt32 hist_7;
            public UInt32 hist_8;
            public UInt32 evt_triggered;
            public UInt32 limit_log;
            public UInt32 di_log;
            public UInt32 do_log;
            public UInt32 flicker_log;
            public UInt32 waveform_log;
            public UInt32 pq_log;
            public UInt32 transient_log;
            public UInt32 en50160_log;

            /// <summary>
            /// first_file[k] is the running total of the allocations ahead of position k, in the
            /// order system events, intervals 1 to 8, event-triggered, limit, DI, DO, flicker,
            /// waveform, PQ, transient. Example: system_events 4, hist_1 10 and hist_2 6 give
            /// INTERVAL_1 → 4, INTERVAL_2 → 14 and INTERVAL_3 → 20. SYSTEM_EVENT starts at 0.
            /// </summary>
            public UInt32 get_first_file(Logs.LOG_TYPES type)
            {
                UInt32[] first_file = new UInt32[18];
                first_file[0] = 0;
                first_file[1] = first_file[0] + system_events;
                first_file[2] = first_file[1] + hist_1;
                first_file[3] = first_file[2] + hist_2;
                first_file[4] = first_file[3] + hist_3;
                first_file[5] = first_file[4] + hist_4;
                first_file[6] = first_file[5] + hist_5;
                first_file[7] = first_file[6] + hist_6;
                first_file[8] = first_file[7] + hist_7;
                first_file[9] = first_file[8] + hist_8;
                first_file[10] = first_file[9] + evt_triggered;
                first_file[11] = first_file[10] + limit_log;
                first_file[12] = first_file[11] + di_log;
                first_file[13] = first_file[12] + do_log;
                first_file[14] = first_file[13] + flicker_log;
                first_file[15] = first_file[14] + waveform_log;
                first_file[16] = first_file[15] + pq_log;

                // Each type returns the total that stops just before its own count; TRANSIENT, for
                // instance, gets first_file[16], which includes pq_log but not transient_log.
                // EN50160 and any unlisted type return 0.
                switch (type)
                {
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_1:
                        return first_file[1];
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_2:
                        return first_file[2];
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_3:
                        return first_file[3];
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_4:
                        return first_file[4];
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_5:
                        return first_file[5];
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_6:
                        return first_file[6];
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_7:
                        return first_file[7];
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_8:
                        return first_file[8];
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.EVENT_TRIGGERED:
                        return first_file[9];
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.LIMIT_LOG:
                        return first_file[10];
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.DIGITAL_INPUT:
                        return first_file[11];
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.DIGITAL_OUTPUT:
                        return first_file[12];
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.FLICKER:
                        return first_file[13];
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.SYSTEM_EVENT:
                        return first_file[0];
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.WAVEFORM:
                        return first_file[14];
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.PQ_LOG:
                        return first_file[15];
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.TRANSIENT:
                        return first_file[16];
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.EN50160:
                        return 0;
                    default:
                        return 0;
                }
            }
            /// <summary>
            /// Returns the stored count unchanged, with 0 for unlisted types. It pairs with
            /// get_first_file: for INTERVAL_2 in the example above, that gives 14 and this gives 6,
            /// and 14 + 6 = 20 is where INTERVAL_3 begins.
            /// </summary>
            public UInt32 get_file_alloc(Logs.LOG_TYPES type)
            {
                switch (type)
                { 
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_1:
                        return hist_1;
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_2:
                        return hist_2;
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_3:
                        return hist_3;
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_4:
                        return hist_4;
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_5:
                        return hist_5;
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_6:
                        return hist_6;
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_7:
                        return hist_7;
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_8:
                        return hist_8;
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.EVENT_TRIGGERED:
                        return evt_triggered;
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.LIMIT_LOG:
                        return limit_log;
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.DIGITAL_INPUT:
                        return di_log;
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.DIGITAL_OUTPUT:
                        return do_log;
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.FLICKER:
                        return flicker_log;
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.SYSTEM_EVENT:
                        return system_events;
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.WAVEFORM:
                        return waveform_log;
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.PQ_LOG:
                        return pq_log;
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.TRANSIENT:
                        return transient_log;
                    case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.EN50160:
                        return en50160_log;
                    default:
                        return 0;
                }
            }

            /// <summary>
            /// Leaves every count at 0, so get_first_file returns 0 for every type until init runs.
            /// </summary>
            public ps_LogSizeConfig() { }
            public ps_LogSizeConfig( byte[] arr, int offset) 
            {
                init(arr, offset);                
            }
            /// <summary>
            /// Uses the table's fixed position in the settings block.
            /// </summary>
            public ps_LogSizeConfig(byte[] arr )
            {
                init(arr, PS_OFFSET);
            }

            /// <summary>
            /// Reads consecutive 4-byte words from offset: config_mode at +0, system_events at +4,
            /// and each later field 4 bytes further on, ending with transient_log at +68. Each word
            /// is cut out with util.subarrR and decoded with BitConverter.ToUInt32. arr therefore
            /// needs at least offset + 72 bytes.
            /// </summary>
            public void init(byte[] arr, int offset)
            {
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
        }
        /// <summary>
        /// Four numerator and denominator pairs for current and voltage scaling, each held in the
        /// block as an unsigned integer in hundredths. It has no parameterless constructor, so an
        /// instance always comes from a byte block.
        /// </summary>
        public class ps_CTPT_Ratio :
            ps_BASECLASS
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
            /// Each ratio is a float division, so a zero denominator yields infinity or NaN rather
            /// than an exception. For example, 100.00 / 5.00 gives 20.
            /// </summary>
            public float ct_Iabc_ratio() { return ct_Iabc_numerator / ct_Iabc_denominator; }
            public float ct_In_ratio() { return ct_In_numerator / ct_In_denominator; }
            public float pt_Vabc_ratio() { return pt_Vabc_numerator / pt_Vabc_denominator;}
            public float pt_Vaux_ratio() { return pt_Vaux_numerator / pt_Vaux_denominator; }

            public ps_CTPT_Ratio(byte[] arr, int offset) 
            {
                init(arr, offset); 
            }
            /// <summary>
            /// Eight consecutive 4-byte words from offset to offset + 31, in field declaration
            /// order. Each is divided by 100 as a float, so a raw 50000 becomes 500.0.
            /// </summary>
            public void init(byte[] arr, int offset)
            {
                ct_Iabc_numerator = (float)BitConverter.ToUInt32(util.subarrR(arr, offset, 4), 0) / 100;
                ct_Iabc_denominator = (float)BitConverter.ToUInt32(util.subarrR(arr, 4 + offset, 4), 0) / 100;
                ct_In_numerator = (float)BitConverter.ToUInt32(util.subarrR(arr, 8 + offset, 4), 0) / 100;
                ct_In_denominator = (float)BitConverter.ToUInt32(util.subarrR(arr, 12 + offset, 4), 0) / 100;
                pt_Vabc_numerator = (float)BitConverter.ToUInt32(util.subarrR(arr, 16 + offset, 4), 0) / 100;
                pt_Vabc_denominator = (float)BitConverter.ToUInt32(util.subarrR(arr, 20 + offset, 4), 0) / 100;
                pt_Vaux_numerator = (float)BitConverter.ToUInt32(util.subarrR(arr, 24 + offset, 4), 0) / 100;
                pt_Vaux_denominator = (float)BitConverter.ToUInt32(util.subarrR(arr, 28 + offset, 4), 0) / 100;                
            }
        }

        #endregion

        #region Logs
        //Common base for Log Configs
        public abstract class ps_ItemLogTemplate
        {
            /// <summary>
            /// One item slot. It combines the handle fields (line, point) from the item table with
            /// the size and ftype bytes read from the descriptor table at the same index.
            /// </summary>
            public class LogItem
            {
                public UInt32 line;
                public UInt32 point;
                public UInt32 size;
                public Logs.FTypeItem.FTYPE ftype;

                /// <summary>
                /// Asks Logs.FTypeItemFactory for the object matching ftype, then copies line,
                /// point and size onto it. The result carries both the type-specific descriptor and
                /// this slot's values.
                /// </summary>
                public Logs.FTypeItem get_itemdesc() 
                {
                    Logs.FTypeItem f = Logs.FTypeItemFactory.query_ftype_obj(ftype);
                    f.line = line;
                    f.point = point;
                    f.size = size;
                    return f;
                }
                public LogItem()
                {
                    line = 0;
                    point = 0;
                    size = 0;
                    ftype = Logs.FTypeItem.FTYPE.NOT_SET;
                }
            }
            
            protected Logs.LOG_TYPES _log_type;
            /// <summary>
            /// Always 64 entries, allocated by the constructor. Only the first num_items count as
            /// configured.
            /// </summary>
            public LogItem[] items;
            /// <summary>
            /// ps_EventTriggered_log.init_intrec sets this from its interval record.
            /// </summary>
            public Int64 record_size;

            /// <summary>
            /// Written only by init_item; query_ItemDescriptors uses it as the number of entries to
            /// return.
            /// </summary>
            protected int _num_items;
            public int num_items { get { return _num_items; } }

            /// <summary>
            /// The base setter discards every value. Each subclass override accepts only its own
            /// log types and leaves the current value unchanged for any other. The getter drives
            /// the offset lookups in the init(arr) overrides.
            /// </summary>
            public virtual Logs.LOG_TYPES log_type { 
                get{
                    return _log_type;
                } 
                set {
                
                }
            }

            public abstract void init(byte[] arr);
            public abstract void init_intrec(byte[] arr, int offset); 

            /// <summary>
            /// Decodes the item table, then the descriptors, then the interval record, each from an
            /// absolute offset into arr. init_desc does not depend on num_items, so descriptors are
            /// read for all 64 slots.
            /// </summary>
            public virtual void init(byte[] arr, int offset_item, int offset_desc, int offset_intrec)
            {
                init_item(arr, offset_item);
                init_desc(arr, offset_desc);
                init_intrec(arr, offset_intrec);
            }
            
            public virtual void init_item( byte[] arr, int offset )
            {
                _num_items = 0;
                bool is_zero = true; //each log has 64 itemhandle slots, where each itemhandle takes up 4 bytes, of which the last 2 bytes can be 0x00
                for (int i = 0; i < 64; i++)
                {                
                    items[i].line = util.ToUInt16(arr, offset + i * 4, true);
                    items[i].point = arr[offset + (i * 4 + 2)];
                    if( items[i].line == 0 || items[i].line == 0xFFFF)
                    {
                        is_zero = false;
                    }
                    else if(is_zero) _num_items++; //once an itemhandle is empty, all following are assumed empty.                        
                }             
            }
            /// <summary>
            /// Two bytes per slot, size then ftype. Any byte value is cast to FTYPE, including
            /// values the enum does not name.
            /// </summary>
            public virtual void init_desc(byte[] arr, int offset)
            {
                for (int i = 0; i < 64; i++)
                {
                    items[i].size = arr[offset + i * 2];
                    items[i].ftype = (Logs.FTypeItem.FTYPE)arr[offset + (i * 2 + 1)];                    
                }
            }

            /// <summary>
            /// Returns descriptors for the counted slots only, so slots after the first empty
            /// handle are left out, and num_items 0 gives an empty array. The array is created as
            /// FTypeItem[] and exposed as ItemDescriptor[]. Storing into it works because
            /// get_itemdesc returns FTypeItem.
            /// </summary>
            public Logs.ItemDescriptor[] query_ItemDescriptors()
            {
                int num = num_items;
                Logs.ItemDescriptor[] items_desc = new Logs.FTypeItem[num];
                for (int i = 0; i < num; i++)
                {
                    items_desc[i] = items[i].get_itemdesc();
                }                
                return items_desc;
            }
            
            /// <summary>
            /// Gives every log 64 non-null LogItem objects before any decoding, so init_item and
            /// init_desc can write fields directly.
            /// </summary>
            public ps_ItemLogTemplate()
            {
                items = new LogItem[64];
                for (int i = 0; i < 64; i++) { items[i] = new LogItem(); }
            }
        }
        
        //Handles Log 3-8
        public partial class ps_HistoricalLog : 
            ps_ItemLogTemplate
        {
            public TimeSpan interval;

            /// <summary>
            /// Only INTERVAL_3 to INTERVAL_8 are stored; any other value leaves _log_type as it
            /// was.
            /// </summary>
            public override Logs.LOG_TYPES log_type {
                get {
                    return _log_type;
                } 
                set {
                    switch (value)
                    {
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_3:
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_4:
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_5:
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_6:
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_7:
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_8:
                            _log_type = value;
                            break;                       
                    }
                    
                } 
            }
            /// <summary>
            /// PS_OFFSET here binds at compile time to ps_HistoricalLog.PS_OFFSET, even on a
            /// ps_HistoricalLog_old instance, and that table returns 0 for INTERVAL_1 and 2. For
            /// that reason import passes offsets for slots 0 and 1 itself.
            /// </summary>
            public override void init(byte[] arr)
            {
                init(arr, PS_OFFSET.query_items(this.log_type), PS_OFFSET.query_desc(this.log_type), PS_OFFSET.query_intsize(this.log_type));
            }

            

            /// <summary>
            /// Item tables for logs 3 to 8 sit 256 bytes apart from 24592 (64 handles × 4 bytes),
            /// and descriptor tables sit 128 bytes apart from 26152 (64 × 2 bytes). The
            /// interval-record offsets are listed per log.
            /// </summary>
            public class PS_OFFSET
            {
            #region Offsets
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
            #endregion
                
                /// <summary>
                /// A type outside INTERVAL_3 to 8 maps to 0, so decoding would start at the
                /// beginning of the block. The two queries below follow the same rule.
                /// </summary>
                public static int query_items(RALDARA.FtpLogRetrieval.Logs.LOG_TYPES type)
                {
                    switch (type)
                    {
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_3:
                            return LOG_ITEMS_3;
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_4:
                            return LOG_ITEMS_4;
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_5:
                            return LOG_ITEMS_5;
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_6:
                            return LOG_ITEMS_6;
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_7:
                            return LOG_ITEMS_7;
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_8:
                            return LOG_ITEMS_8;
                        default:
                            return 0;
                    }                    
                }
                public static int query_intsize(RALDARA.FtpLogRetrieval.Logs.LOG_TYPES type)
                {
                    switch (type)
                    {
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_3:
                            return LOG_INTSIZE_3;
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_4:
                            return LOG_INTSIZE_4;
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_5:
                            return LOG_INTSIZE_5;
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_6:
                            return LOG_INTSIZE_6;
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_7:
                            return LOG_INTSIZE_7;
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_8:
                            return LOG_INTSIZE_8;
                        default:
                            return 0;
                    }                    
                }
                public static int query_desc(RALDARA.FtpLogRetrieval.Logs.LOG_TYPES type)
                {
                    switch (type)
                    {
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_3:
                            return LOG_DESC_3;
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_4:
                            return LOG_DESC_4;
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_5:
                            return LOG_DESC_5;
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_6:
                            return LOG_DESC_6;
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_7:
                            return LOG_DESC_7;
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_8:
                            return LOG_DESC_8;
                        default:
                            return 0;
                    }                    
                }

            }
              
            /// <summary>
            /// Items come from the base constructor. The caller must assign log_type before calling
            /// init(arr).
            /// </summary>
            public ps_HistoricalLog() { }
            /// <summary>
            /// Starts from a fresh set of 64 items and decodes the three tables from the given
            /// offsets. log_type is not set here.
            /// </summary>
            public ps_HistoricalLog(byte[] arr, int offset_item, int offset_desc, int offset_intrec)
            {
                items = new LogItem[64];
                for (int i = 0; i < 64; i++) { items[i] = new LogItem(); }
                init_item(arr, offset_item);
                init_desc(arr, offset_desc);
                init_intrec(arr, offset_intrec);
            }
        }
        
        //Handles Log 1-2
        public class ps_HistoricalLog_old :
            ps_HistoricalLog
        {
            /// <summary>
            /// Only INTERVAL_1 and INTERVAL_2 are stored; any other value is ignored.
            /// </summary>
            public override Logs.LOG_TYPES log_type
            {
                get
                {
                    return _log_type;
                }
                set
                {
                    switch (value)
                    {
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_1:
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_2:
                            _log_type = value;
                            break;
                    }
                }
            }
            

            /// <summary>
            /// Items at 312 and 568 are 256 bytes apart, and descriptors at 20496 and 20624 are 128
            /// bytes apart. These are the same per-log sizes as logs 3 to 8, but at other positions
            /// in the block.
            /// </summary>
            public class PS_OFFSET
            {
                public const int LOG_ITEMS_1 = 312;
                public const int LOG_INTSIZE_1 = 824;
                public const int LOG_DESC_1 = 20496;
                public const int LOG_ITEMS_2 = 568;
                public const int LOG_INTSIZE_2 = 826;
                public const int LOG_DESC_2 = 20624;
                public static int query_items(RALDARA.FtpLogRetrieval.Logs.LOG_TYPES type)
                {
                    switch (type)
                    {
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_1:
                            return LOG_ITEMS_1;
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_2:
                            return LOG_ITEMS_2;
                        default:
                            return 0;
                    }
                }
                public static int query_intsize(RALDARA.FtpLogRetrieval.Logs.LOG_TYPES type)
                {
                    switch (type)
                    {
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_1:
                            return LOG_INTSIZE_1;
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_2:
                            return LOG_INTSIZE_2;
                        default:
                            return 0;
                    }
                }
                public static int query_desc(RALDARA.FtpLogRetrieval.Logs.LOG_TYPES type)
                {
                    switch (type)
                    {
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_1:
                            return LOG_DESC_1;
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.INTERVAL_2:
                            return LOG_DESC_2;
                        default:
                            return 0;
                    }
                }
            }
            public ps_HistoricalLog_old() { }
            /// <summary>
            /// The implicit base constructor chain supplies the 64 items. log_type is left unset.
            /// </summary>
            public ps_HistoricalLog_old(byte[] arr, int offset_item, int offset_desc, int offset_intrec)
            {                
                init_item(arr, offset_item);
                init_desc(arr, offset_desc);
                init_intrec(arr, offset_intrec);
            }            
        }        

        
        /// <summary>
        /// Event-triggered log: the shared item and descriptor tables plus an interval record
        /// holding the trigger input, enable state, recording timing and record size.
        /// </summary>
        public class ps_EventTriggered_log :
            ps_ItemLogTemplate
        {
            public int input_id;
            public bool enabled;
            public int recording_speed;
            public int recording_duration;
            public int multiple_sequence;

            public override Logs.LOG_TYPES log_type
            {
                get
                {
                    return _log_type;
                }
                set
                {
                    switch (value)
                    {
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.EVENT_TRIGGERED:
                            _log_type = value;
                            break;
                    }
                }
            }
            /// <summary>
            /// Offsets come from log_type. Both constructors set it to EVENT_TRIGGERED first;
            /// otherwise every query would return 0.
            /// </summary>
            public override void init(byte[] arr)
            {
                init(arr, PS_OFFSET.query_items(log_type), PS_OFFSET.query_desc(log_type), PS_OFFSET.query_intsize(log_type));
            }
            /// <summary>
            /// Interval record layout from offset: input_id at +0; an enable marker at +3, which
            /// counts as on only when it is exactly 0x55 (0x01 gives false); then recording_speed
            /// at +4, recording_duration at +6, record_size at +8 and multiple_sequence at +10,
            /// each read as 16 bits.
            /// </summary>
            public override void init_intrec(byte[] arr, int offset)
            {
                input_id = util.ToInt8(arr, offset, true);
                int temp = util.ToInt8(arr, offset + 3, true);
                if (temp == 0x55)
                    enabled = true;
                else
                    enabled = false;
                recording_speed = util.ToInt16(arr, offset + 4, true);
                recording_duration = util.ToInt16(arr, offset + 6, true);

                record_size = util.ToInt16(arr, offset + 8, true);
                multiple_sequence = util.ToInt16(arr, offset + 10, true);
            }

            /// <summary>
            /// Item table at 26920, descriptor table 256 bytes later at 27176, and interval record
            /// 128 bytes after that at 27304. These are the same 4-byte handle and 2-byte
            /// descriptor sizes as the interval logs.
            /// </summary>
            public class PS_OFFSET
            {
                public const int LOG_ITEMS = 26920;
                public const int LOG_INTSIZE = 27304;
                public const int LOG_DESC = 27176;
                public static int query_items(RALDARA.FtpLogRetrieval.Logs.LOG_TYPES type)
                {
                    switch (type)
                    {
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.EVENT_TRIGGERED:
                            return LOG_ITEMS;
                        default:
                            return 0;
                    }
                }
                public static int query_intsize(RALDARA.FtpLogRetrieval.Logs.LOG_TYPES type)
                {
                    switch (type)
                    {
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.EVENT_TRIGGERED:
                            return LOG_INTSIZE;
                        default:
                            return 0;
                    }
                }
                public static int query_desc(RALDARA.FtpLogRetrieval.Logs.LOG_TYPES type)
                {
                    switch (type)
                    {
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.EVENT_TRIGGERED:
                            return LOG_DESC;
                        default:
                            return 0;
                    }
                }

            }
            public ps_EventTriggered_log() {                
                _log_type = RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.EVENT_TRIGGERED;
            }
            /// <summary>
            /// _log_type must be set before init(arr), because init picks its offsets from it.
            /// </summary>
            public ps_EventTriggered_log(byte[] arr)
            {
                _log_type = RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.EVENT_TRIGGERED;
                init(arr);
            }
        }

        /// <summary>
        /// Limit log: the shared item and descriptor tables with a wider handle stride and no
        /// interval record.
        /// </summary>
        public class ps_Limits :
            ps_ItemLogTemplate
        {
            public override Logs.LOG_TYPES log_type
            {
                get
                {
                    return _log_type;
                }
                set
                {
                    switch (value)
                    {
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.LIMIT_LOG:
                            _log_type = value;
                            break;
                    }
                }
            }
            public override void init(byte[] arr)
            {
                // The interval-record offset is 0 because init_intrec does nothing for this log.
                init(arr, PS_OFFSET.query_items(log_type), PS_OFFSET.query_desc(log_type), 0);
            }
            public override void init_intrec(byte[] arr, int offset)
            {
            }
            /// <summary>
            /// Same counting rule as the base version, but handles are 8 bytes apart. Only the line
            /// at +0 and the point at +2 of each are read.
            /// </summary>
            public override void init_item(byte[] arr, int offset)
            {
                _num_items = 0;
                bool is_zero = true;
                for (int i = 0; i < 64; i++)
                {
                    items[i].line = util.ToUInt16(arr, offset + i * 8, true);
                    items[i].point = arr[offset + (i * 8 + 2)];
                    if (items[i].line == 0 || items[i].line == 0xFFFF)
                    {
                        is_zero = false;
                    }
                    else if (is_zero) _num_items++; //once an itemhandle is empty, all following are assumed empty.                        
                }
            }

            public class PS_OFFSET
            {
                public const int LOG_ITEMS = 56;
                public const int LOG_DESC = 20752;
                public static int query_items(RALDARA.FtpLogRetrieval.Logs.LOG_TYPES type)
                {
                    switch (type)
                    {
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.LIMIT_LOG:
                            return LOG_ITEMS;
                        default:
                            return 0;
                    }
                }
                public static int query_desc(RALDARA.FtpLogRetrieval.Logs.LOG_TYPES type)
                {
                    switch (type)
                    {
                        case RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.LIMIT_LOG:
                            return LOG_DESC;
                        default:
                            return 0;
                    }
                }

            }
            /// <summary>
            /// Fixes the type directly so the PS_OFFSET lookups in init resolve to this log's
            /// tables.
            /// </summary>
            public ps_Limits() {
                _log_type = RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.LIMIT_LOG;
            }
            public ps_Limits( byte[] arr )
            {
                _log_type = RALDARA.FtpLogRetrieval.Logs.LOG_TYPES.LIMIT_LOG;
                init(arr);
            }
        } //Set of Values
        /// <summary>
        /// Holds the meter designation text read from the settings block.
        /// </summary>
        public class ps_Identification
        {
            public class PS_OFFSET
            {
                public const int METER_LABELS = 1840;
                public const int SOFTWARE_SETTINGS = 15856;
            }
            public string meter_designation;

            /// <summary>
            /// Reads from the literal offset 1840, the same value as METER_LABELS, with a length
            /// argument of 16. Trim then strips leading and trailing whitespace.
            /// </summary>
            public void init(byte[] arr)
            {
                meter_designation = util.ToString(arr, 1840, 16);
                meter_designation = meter_designation.Trim();
            }

            public ps_Identification(byte[] arr) { init(arr); }
        }

        /// <summary>
        /// Waveform capture settings: sample rate, transient enable and mode, and the list of
        /// transferred channels.
        /// </summary>
        public class ps_Waveform
        {
            public class PS_OFFSET
            {
                public const int WAVESHAPE_THRESHOLD = 27320; // Fixed 16 values
                public const int CCOR_THRESHOLD = 27368; //Fixed 8 values
                public const int CAPTURE_RULES = 27384; //Fixed enum 6 values
                public const int TRANSIENT = 27392;
                public const int TRANSFER_SETTINGS = 27400;
            }
            /// <summary>
            /// After init this is the decoded rate 2^(code + 4), not the stored code.
            /// </summary>
            public int sample_rate;            
            public BitFlagMap transient_channels_enable = new BitFlagMap( 1 );
            public bool transient_enabled = false;
            public enum TRANSIENT_MODE : int
            {
                PHASE_TO_NEUTRAL = 0,
                PHASE_TO_PHASE = 1
            }
            public TRANSIENT_MODE transient_mode = TRANSIENT_MODE.PHASE_TO_NEUTRAL;
            /// <summary>
            /// Sixteen slots, all null until init replaces them.
            /// </summary>
            public WaveformChannels[] channels = new WaveformChannels[16];
            public class WaveformChannels
            {
                public int channel_num;
                /// <summary>
                /// Resolved from channel_num on every read rather than stored.
                /// </summary>
                public string channel_name 
                {
                    get { return Logs.RecordObjs.Wave_RecordObj.DSP_RMS_Block_Transfer.get_channel_name(channel_num); }
                }

                public WaveformChannels( int channum)
                {
                    channel_num = channum;
                }
            }
            public int num_channels;
            public void init(byte[] arr)
            {
                // The 16-bit code at the CAPTURE_RULES position becomes 2 raised to (code + 4):
                // code 0 gives 16, code 3 gives 128.
                sample_rate = util.ToUInt16(arr, 27384, true);
                sample_rate = (int)Math.Pow(2, sample_rate + 4);
                transient_channels_enable._set(arr, 27398);
                // Byte 27399 packs two flags: bit 0 is the transient enable and bit 1 the mode.
                // For example, 0x03 gives enabled and PHASE_TO_PHASE, and 0x02 gives disabled and
                // PHASE_TO_PHASE.
                transient_enabled = (arr[27399] & 0x1) == 0x1;
                int t = (arr[27399] >> 1) & 0x1;
                switch (t)
                {
                    case 0:
                        transient_mode = TRANSIENT_MODE.PHASE_TO_NEUTRAL;
                        break;
                    case 1:
                        transient_mode = TRANSIENT_MODE.PHASE_TO_PHASE;
                        break;
                }
                // num_channels is read from the TRANSFER_SETTINGS position. The loop below still
                // fills all 16 slots from 27402 to 27433, including any past num_channels.
                num_channels = util.ToUInt16(arr, 27400, true);
                for (int i = 0; i < channels.Length; i++)
                {
                    int channel_num = util.ToUInt16(arr,  27402 + i*2, true);
                    channels[i] = new WaveformChannels( channel_num );
                }

            }           
            public ps_Waveform(byte[] arr) { init(arr); }
        }
        /// <summary>
        /// Three EN50160 values read from the positions listed in PS_OFFSET.
        /// </summary>
        public class ps_EN50160
        {
            public class PS_OFFSET
            {
                public const int SYNC = 13380;
                public const int FVF = 13381;
                public const int NOMINAL_VOLTAGE = 13392;
            }
            public byte sync;
            public byte fvf;
            public uint nominal_voltage;

            public void init(byte[] arr)
            {
                sync = arr[13380];
                fvf = arr[13381];
                // The bytes between fvf and nominal_voltage are not read.
                nominal_voltage = util.ToUInt32(arr, 13392, true);             
            }

            public ps_EN50160(byte[] arr) { init(arr); }
        }
        /// <summary>
        /// Flicker timing and scale values read from the positions listed in PS_OFFSET.
        /// </summary>
        public class ps_Flicker
        {
            public class PS_OFFSET
            {
                public const int PST_TIME = 2598; //byte
                public const int PLT_TIME = 2599; //byte
                public const int FULL_SCALE_VOLTS = 2600;
                public const int OPERATIONAL_FREQUENCY = 2602; //byte
            }
            public byte pst_time;
            public byte plt_time;
            public UInt16 full_scale_volts;
            public UInt16 operational_frequency;

            public void init(byte[] arr)
            {
                pst_time = arr[2598];
                plt_time = arr[2599];
                full_scale_volts = util.ToUInt16(arr, 2600, true);
                // A single byte, as the OPERATIONAL_FREQUENCY note says, widened into the UInt16
                // field.
                operational_frequency = arr[2602];
            }

            public ps_Flicker(byte[] arr) { init(arr); }
        }        
        
        #endregion

        #endregion

        #region Inits

        /// <summary>
        /// Implemented by ps_LogSizeConfig and ps_CTPT_Ratio. Their offset argument is an absolute
        /// position in the settings block.
        /// </summary>
        public interface ps_BASECLASS
        {
            void init(byte[] arr, int offset);
        }

        /// <summary>
        /// Returns 1 on success, -2 if opening fails, -3 if the file is already open in a mode
        /// other than read-only, and -4 if fewer or more than PS_BYTE_SIZE bytes come back. On -4
        /// the earlier sub-objects and byte_array are left as they were.
        /// </summary>
        public int import( RALDARA.Utilities.IO.FileInterface file )
        {
            int result;
            // A closed file is opened here in READ_ONLY mode. open results of 0 or below count as
            // failure.
            if (file.state != RALDARA.Utilities.IO.FI_STATE.OPEN)
            {
                file.mode = RALDARA.Utilities.IO.FI_OPEN_MODE.READ_ONLY;
                result = file.open();
                if (result <= 0) return -2;
            }
            else if(file.state != RALDARA.Utilities.IO.FI_STATE.OPEN
                ||(file.mode != RALDARA.Utilities.IO.FI_OPEN_MODE.READ_ONLY))
                return -3;

            byte[] arr;
            // Requires one read of exactly PS_BYTE_SIZE bytes. Reaching this line means the file
            // is open read-only, since the branch above returned -3 for any other mode.
            result = file.read(out arr, PS_BYTE_SIZE);
            if (result == PS_BYTE_SIZE)
            {
                // These offsets equal the PS_OFFSET constants of the two classes.
                log_size_config = new ps_LogSizeConfig(arr, 27440);
                ctpt_ratio = new ps_CTPT_Ratio(arr, 1720);                
                //TEMP fix to handle both old and new programmable settings
                for (int i = 0; i < 2; i++) 
                { historical_logs[i].init(arr, ps_HistoricalLog_old.PS_OFFSET.query_items(historical_logs[i].log_type), ps_HistoricalLog_old.PS_OFFSET.query_desc(historical_logs[i].log_type), ps_HistoricalLog_old.PS_OFFSET.query_intsize(historical_logs[i].log_type)); }
                // Slots 2 to 7 use ps_HistoricalLog.PS_OFFSET, and slots 0 and 1 above use
                // ps_HistoricalLog_old.PS_OFFSET, keyed by the log_type set in the constructor.
                // Each call runs init_item, init_desc and init_intrec.
                for (int i = 2; i < 8; i++) 
                { historical_logs[i].init(arr, ps_HistoricalLog.PS_OFFSET.query_items(historical_logs[i].log_type), ps_HistoricalLog.PS_OFFSET.query_desc(historical_logs[i].log_type), ps_HistoricalLog.PS_OFFSET.query_intsize(historical_logs[i].log_type)); }

                // Each remaining parser reads its own fixed offsets from the same arr, so their
                // construction order does not matter.
                event_trig_log = new ps_EventTriggered_log(arr);
                limits_settings = new ps_Limits(arr);
                meter_id = new ps_Identification(arr);
                waveform_settings = new ps_Waveform(arr);
                flicker_settings = new ps_Flicker(arr);
                en50160_settings = new ps_EN50160(arr);
            }
            else return -4;
            // Reached only on a full read. It keeps the array returned by read for export and the
            // indexer.
            byte_array = arr;
            return 1;
        }
        #endregion

        #region Export

        /// <summary>
        /// Writes the raw block unchanged and reports 1 whatever write returns.
        /// </summary>
        int export_NBL_LOG( Utilities.IO.FileInterface arr )
        {
            arr.write(byte_array, byte_array.Length);
            return 1;
        }
        /// <summary>
        /// Writes the same raw bytes, but returns -1 when write reports 0 or less.
        /// </summary>
        int export_FLAT_FILE( Utilities.IO.FileInterface arr )
        {
            int result = arr.write(byte_array, byte_array.Length);
            if (result > 0) return 1;
            else return -1;
        }
        
        /// <summary>
        /// Both known formats write the identical raw block. Any other format returns -1 without
        /// writing.
        /// </summary>
        public int export( Utilities.IO.FileInterface arr, Logs.RecordObjs.EXPORT_FORMAT format)
        {
            switch ( format )
            {
                case RALDARA.FtpLogRetrieval.Logs.RecordObjs.EXPORT_FORMAT.NBL_LOG:
                    return export_NBL_LOG(arr);
                case RALDARA.FtpLogRetrieval.Logs.RecordObjs.EXPORT_FORMAT.FLAT_FILE:
                    return export_FLAT_FILE(arr);
                default:
                    return -1;
            }
        }
        /// <summary>
        /// Hands back a copy, so changes made by the caller do not reach the stored block.
        /// </summary>
        public int export(out byte[] arr)
        {
            arr = new byte[byte_array.Length];
            Array.Copy(byte_array, arr, byte_array.Length);
            return 1;
        }
        public int export(String str )
        { return 0; }
        #endregion 

        /// <summary>
        /// Interval types map to slots 0 to 7. EVENT_TRIGGERED and LIMIT_LOG return their own logs.
        /// DIGITAL_INPUT and any unlisted type return slot 0, and DIGITAL_OUTPUT returns the limit
        /// log. The event and limit logs are null until import succeeds.
        /// </summary>
        public ps_ItemLogTemplate get_item_log( Logs.LOG_TYPES type )
        {
            switch (type)
            { 
                case Logs.LOG_TYPES.INTERVAL_1:
                    return this.historical_logs[0];
                case Logs.LOG_TYPES.INTERVAL_2:
                    return this.historical_logs[1];
                case Logs.LOG_TYPES.INTERVAL_3:
                    return this.historical_logs[2];
                case Logs.LOG_TYPES.INTERVAL_4:
                    return this.historical_logs[3];
                case Logs.LOG_TYPES.INTERVAL_5:
                    return this.historical_logs[4];
                case Logs.LOG_TYPES.INTERVAL_6:
                    return this.historical_logs[5];
                case Logs.LOG_TYPES.INTERVAL_7:
                    return this.historical_logs[6];
                case Logs.LOG_TYPES.INTERVAL_8:
                    return this.historical_logs[7];
                case Logs.LOG_TYPES.EVENT_TRIGGERED:
                    return this.event_trig_log;
                case Logs.LOG_TYPES.DIGITAL_INPUT:
                    return this.historical_logs[0];
                case Logs.LOG_TYPES.DIGITAL_OUTPUT:
                    return this.limits_settings;
                //This is a super limit condition log, it supports any itemhandle
                case Logs.LOG_TYPES.LIMIT_LOG:
                    return this.limits_settings;
                default:
                    { return this.historical_logs[0]; }
            }
        }
        
        #region Indexers
        //Read-Only for now
        public byte this[int index]
        {
            // An index outside the block returns 0 instead of throwing. The setter ignores writes.
            get
            {
                if (index >= 0 && index < byte_array.Length)
                    return byte_array[index];
                else return 0;
            }
            set
            {               
            }
        }

        //Read-Only for now
        public String this[String index]
        {
            get {
                return "not supported.";
            }
            set { 
            }
        }
        #endregion

    }
}
