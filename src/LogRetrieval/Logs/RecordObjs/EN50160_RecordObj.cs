/*
 * Reads, holds and writes one 354-byte EN50160 log record. EN50160_RecordObj forwards import and
 * export calls to a Nex15_EN50160Record, which owns a Nex15_EN50160Struct of parsed fields and the
 * raw bytes from its last file read. Bytes come either from a FileInterface opened read-only or
 * straight from an array; the struct decodes them at fixed offsets, and ToArr encodes them back at
 * the same offsets. Export writes a CSV header row, one CSV row per record, or a 400-byte NBL
 * record that combines the record body with current device settings. For CSV the header call must
 * come first, because it opens the file and the row call refuses a file that is not already open
 * for writing.
 */
using System;

using RALDARA.LogRetrieval.Logs;
using RALDARA.LogRetrieval.Utilities;

using RALDARA.Utilities;
using RALDARA.Utilities.IO;

namespace RALDARA.LogRetrieval.Logs.RecordObjs
{
    /// <summary>
    /// Record type for EN50160 logs in the base_RecordObj family; all parsing and writing is
    /// delegated to the nested record held in the record field.
    /// </summary>
    [Serializable]
    public class EN50160_RecordObj : base_RecordObj
    {
        /// <summary>
        /// Set in the constructor; holds both the parsed struct and the raw bytes from the last
        /// file read.
        /// </summary>
        public Nex15_EN50160Record record;

        /// <summary>
        /// Uses is_msb true, the same flag value the file import path applies.
        /// </summary>
        public override int import(byte[] arr)
        {
            return import(arr, true);
        }

        /// <summary>
        /// Parses only: unlike the FileInterface overload, it neither updates record_arr nor runs
        /// the binary store. Returns the struct's result, which is 1 on success and -1 for a null
        /// array.
        /// </summary>
        public override int import(byte[] arr, bool is_msb)
        {
            return record.import(arr, is_msb);
        }

        /// <summary>
        /// Reads and parses one record from an open read-only file, then mirrors the nested raw
        /// bytes into the inherited record_arr. Returns 1 on success, -1 if the file is not open
        /// read-only, and -2 on a short read.
        /// </summary>
        public override int import(FileInterface arr)
        {
            int ret = record.import(arr);
            this.record_arr = record.record_arr;

            // This step runs whatever ret is, so it also runs after a failed read; record_arr then
            // holds what the nested record had before, which is null for a fresh object.
            if (Settings.auto_store_binary)
                this._export_record_arr();
            return ret;
        }

        /// <summary>
        /// See the format switch in Nex15_EN50160Record.export for what each EXPORT_FORMAT writes
        /// and returns.
        /// </summary>
        public override int export(FileInterface arr, EXPORT_FORMAT format)
        {
            return record.export(arr, format);
        }

        /// <summary>
        /// Building the nested record also allocates its struct, so import and export can be called
        /// right away.
        /// </summary>
        public EN50160_RecordObj()
        {
            record = new Nex15_EN50160Record();
        }

        /// <summary>
        /// Decoded fields of one record. Each array gets its fixed length here, and import,
        /// _export_CSV and ToArr loop to exactly those lengths, so resizing an array means changing
        /// all three and shifting the byte offsets that follow it.
        /// </summary>
        [Serializable]
        public class Nex15_EN50160Struct
        {
            /// <summary>
            /// Bytes 0-7 and 8-15 of the record; decoded by util.toDate, which is not given the
            /// is_msb flag.
            /// </summary>
            public DateTime test_Start_Time;
            public DateTime test_End_Time;
            /// <summary>
            /// This is the only count stored in 4 bytes; the other three counts use 2 bytes each.
            /// </summary>
            public uint fast_Voltage_Fluctuation_Count;
            public ushort mains_Frequency_Count;
            public ushort ten_Min_Avg_Count;
            public ushort flicker_PLT_Count;

            /// <summary>
            /// The body starts at byte 16; this array sits at body offset 10 and fills 20 bytes, up
            /// to offset 30.
            /// </summary>
            public ushort[] ten_Sec_Avg_freq_Bin = new ushort[10];

            /// <summary>
            /// Phases A, B and C lie back to back, 10 bytes each, at body offsets 30, 40 and 50.
            /// </summary>
            public ushort[] ten_min_Avg_Volt_A_Bin = new ushort[5];
            public ushort[] ten_min_Avg_Volt_B_Bin = new ushort[5];
            public ushort[] ten_min_Avg_Volt_C_Bin = new ushort[5];

            /// <summary>
            /// Four-byte bins, 24 bytes per phase, at body offsets 60, 84 and 108.
            /// </summary>
            public uint[] fast_Voltage_Volt_A_Bin = new uint[6];
            public uint[] fast_Voltage_Volt_B_Bin = new uint[6];
            public uint[] fast_Voltage_Volt_C_Bin = new uint[6];

            /// <summary>
            /// Two bins per phase, at body offsets 132, 136 and 140.
            /// </summary>
            public ushort[] flicker_PLT_Volt_A_Bin = new ushort[2];
            public ushort[] flicker_PLT_Volt_B_Bin = new ushort[2];
            public ushort[] flicker_PLT_Volt_C_Bin = new ushort[2];

            /// <summary>
            /// Three bins at body offsets 144 through 149.
            /// </summary>
            public ushort[] fund_Sym_Comp_Bin = new ushort[3];


            /// <summary>
            /// 24 bins per phase, 48 bytes each, at body offsets 150, 198 and 246; the C array ends
            /// at offset 293.
            /// </summary>
            public ushort[] ten_min_Avg_Volt_A_Harm_Bin = new ushort[24];
            public ushort[] ten_min_Avg_Volt_B_Harm_Bin = new ushort[24];
            public ushort[] ten_min_Avg_Volt_C_Harm_Bin = new ushort[24];

            /// <summary>
            /// Single values at body offsets 294, 296 and 298.
            /// </summary>
            public ushort ten_min_Avg_Volt_A_THD_Bin;
            public ushort ten_min_Avg_Volt_B_THD_Bin;
            public ushort ten_min_Avg_Volt_C_THD_Bin;

            /// <summary>
            /// Body offsets 300 and 304, with two bins each.
            /// </summary>
            public ushort[] frequency_For_Sync_Sys_Bin = new ushort[2];
            public ushort[] frequency_For_No_Sync_Sys_Bin = new ushort[2];

            /// <summary>
            /// Each array holds one value per phase in A, B, C order, matching the chnl labels used
            /// by the CSV writers; they sit at body offsets 308, 314, 320 and 326.
            /// </summary>
            public ushort[] fvf_Vx_pm5_bin = new ushort[3];
            public ushort[] fvf_Vx_pm10_bin = new ushort[3];
            public ushort[] lsvf_Vx_pm10_bin = new ushort[3];
            public ushort[] lsvf_Vx_pm15_bin = new ushort[3];

            /// <summary>
            /// The last six bytes of the record: body offsets 332 to 337, or absolute bytes 348 to
            /// 353. They are copied raw with no byte-order handling.
            /// </summary>
            public byte[] status = new byte[6];

            public int import(byte[] arr)
            {
                return import(arr, true);
            }

            /// <summary>
            /// Decodes a record laid out as two 8-byte times followed by a 338-byte body, 354 bytes
            /// in all. Null is the only input rejected up front. With an array shorter than 354
            /// bytes the decode cannot finish: at the latest, direct indexing of the status bytes
            /// throws IndexOutOfRangeException, and any fields decoded before that keep their new
            /// values. Returns 1 on success and -1 for null.
            /// </summary>
            public int import(byte[] arr, bool is_msb)
            {
                if (arr == null)
                    return -1;
                int offset = 0;
                test_Start_Time = util.toDate(arr, offset);
                test_End_Time = util.toDate(arr, offset + 8);

                // From here on each offset is relative to byte 16, the start of the body; for
                // example, the first THD value at offset + 294 is absolute byte 310.
                offset = 16;
                fast_Voltage_Fluctuation_Count = util.ToUInt32(arr, offset + 0, is_msb);
                mains_Frequency_Count= util.ToUInt16(arr, offset + 4, is_msb);
                ten_Min_Avg_Count= util.ToUInt16(arr, offset + 6, is_msb);
                flicker_PLT_Count = util.ToUInt16(arr, offset + 8, is_msb);

                // Entry i is at body offset 10 + 2i, so entry 9 ends at offset 30, where the
                // voltage bins begin.
                for (int i = 0; i < 10; i++)
                    ten_Sec_Avg_freq_Bin[i] = util.ToUInt16(arr, offset + 10 + i * 2, is_msb);

                for (int i = 0; i < 5; i++)
                {
                    ten_min_Avg_Volt_A_Bin[i] = util.ToUInt16(arr, offset + 30 + i * 2, is_msb);
                    ten_min_Avg_Volt_B_Bin[i] = util.ToUInt16(arr, offset + 40 + i * 2, is_msb);
                    ten_min_Avg_Volt_C_Bin[i] = util.ToUInt16(arr, offset + 50 + i * 2, is_msb);
                }

                // The stride is 4 because these are 32-bit values; A bin 5 sits at body offset 60
                // + 20 = 80 and ends at 84, where phase B starts.
                for (int i = 0; i < 6; i++)
                {
                    fast_Voltage_Volt_A_Bin[i] = util.ToUInt32(arr, offset + 60 + i * 4, is_msb); //24
                    fast_Voltage_Volt_B_Bin[i] = util.ToUInt32(arr, offset + 84 + i * 4, is_msb);
                    fast_Voltage_Volt_C_Bin[i] = util.ToUInt32(arr, offset + 108 + i * 4, is_msb);
                }

                for (int i = 0; i < 2; i++)
                {
                    flicker_PLT_Volt_A_Bin[i] = util.ToUInt16(arr, offset + 132 + i * 2, is_msb);
                    flicker_PLT_Volt_B_Bin[i] = util.ToUInt16(arr, offset + 136 + i * 2, is_msb);
                    flicker_PLT_Volt_C_Bin[i] = util.ToUInt16(arr, offset + 140 + i * 2, is_msb);
                }

                for (int i = 0; i < 3; i++)
                    fund_Sym_Comp_Bin[i] = util.ToUInt16(arr, offset + 144 + i * 2, is_msb);

                // Entry i for phases A, B and C is at 150, 198 and 246 plus 2i; the last C entry,
                // i = 23, is at 246 + 46 = 292.
                for (int i = 0; i < 24; i++)
                {
                    ten_min_Avg_Volt_A_Harm_Bin[i] = util.ToUInt16(arr, offset + 150 + i * 2, is_msb);
                    ten_min_Avg_Volt_B_Harm_Bin[i] = util.ToUInt16(arr, offset + 198 + i * 2, is_msb);
                    ten_min_Avg_Volt_C_Harm_Bin[i] = util.ToUInt16(arr, offset + 246 + i * 2, is_msb);
                }
                ten_min_Avg_Volt_A_THD_Bin = util.ToUInt16(arr, offset + 294, is_msb);
                ten_min_Avg_Volt_B_THD_Bin = util.ToUInt16(arr, offset + 296, is_msb);
                ten_min_Avg_Volt_C_THD_Bin = util.ToUInt16(arr, offset + 298, is_msb);

                for (int i = 0; i < 2; i++)
                {
                    frequency_For_Sync_Sys_Bin[i] = util.ToUInt16(arr, offset + 300 + i * 2, is_msb);
                    frequency_For_No_Sync_Sys_Bin[i] = util.ToUInt16(arr, offset + 304 + i * 2, is_msb);
                }

                // Each pass fills the i-th phase entry of four arrays that lie 6 bytes apart.
                for (int i = 0; i < 3; i++)
                {
                    fvf_Vx_pm5_bin[i]   = util.ToUInt16(arr, offset + 308 + i * 2, is_msb);
                    fvf_Vx_pm10_bin[i]  = util.ToUInt16(arr, offset + 314 + i * 2, is_msb);
                    lsvf_Vx_pm10_bin[i] = util.ToUInt16(arr, offset + 320 + i * 2, is_msb);
                    lsvf_Vx_pm15_bin[i] = util.ToUInt16(arr, offset + 326 + i * 2, is_msb);
                }

                // Copied byte by byte, so is_msb has no effect on these.
                for (int i = 0; i < 6; i++)
                    status[i] = arr[offset + 332 + i];

                return 1;
            }

            /// <summary>
            /// Uses the single-row horizontal layout, which is the form
            /// Nex15_EN50160Record._export_csv writes.
            /// </summary>
            public int _export_CSV(FileInterface _out)
            {
                return _export_CSV(_out, true);
            }

            /// <summary>
            /// Writes the record either as one comma-separated row whose columns line up with
            /// _export_csv_header, or, when horizontal is false, as a block of label/value lines.
            /// Both layouts write the record number as the constant 1. Returns 1; it neither opens
            /// nor checks _out, so the caller must already have it open for writing.
            /// </summary>
            public int _export_CSV(FileInterface _out, bool horizontal)
            {
                // Phase labels for the per-phase percentage loops, indexed the same way as the
                // three-element arrays.
                string[] chnl = new string[] { "A", "B", "C" };

                if (!horizontal)
                {
                    _out.write("--------------------------------------------\r\n");
                    _out.write(string.Format("EN50160 Record, , {0:d}\r\n", 1));
                    // In a .NET custom format the slashes stand for the culture's date separator,
                    // so the output can vary by culture; HH gives a 24-hour clock.
                    string dateString = test_Start_Time.ToString("yyyy/MM/dd HH:mm:ss");
                    _out.write(string.Format(" , Start Time, {0}\r\n", dateString));
                    dateString = test_End_Time.ToString("yyyy/MM/dd HH:mm:ss");
                    _out.write(string.Format(" , End Time, {0}\r\n", dateString));

                    _out.write(string.Format(" , FVF Count, {0:d}\r\n", fast_Voltage_Fluctuation_Count));
                    _out.write(string.Format(" , Mains Frequemcy Count, {0:d}\r\n", mains_Frequency_Count));
                    _out.write(string.Format(" , 10 Min Average Count, {0:d}\r\n", ten_Min_Avg_Count));
                    _out.write(string.Format(" , Flicker PLT Count, {0:d}\r\n", flicker_PLT_Count));
                    // The vertical layout labels each bin by its index from 0; the percentage rows
                    // further down use the A, B, C labels instead.
                    for (int i = 0; i < 10; i++)
                        _out.write(string.Format(" , 10 Second Average Freq Bin {0:d}:, {1:d}\r\n", i, ten_Sec_Avg_freq_Bin[i]));
                    for (int i = 0; i < 5; i++)
                        _out.write(string.Format(" , 10 Min Average Volt A Bin {0:d}:, {1:d}\r\n", i, ten_min_Avg_Volt_A_Bin[i]));
                    for (int i = 0; i < 5; i++)
                        _out.write(string.Format(" , 10 Min Average Volt B Bin {0:d}:, {1:d}\r\n", i, ten_min_Avg_Volt_B_Bin[i]));
                    for (int i = 0; i < 5; i++)
                        _out.write(string.Format(" , 10 Min Average Volt C Bin {0:d}:, {1:d}\r\n", i, ten_min_Avg_Volt_C_Bin[i]));

                    for (int i = 0; i < 6; i++)
                        _out.write(string.Format(" , Fast Voltage Volt A Bin {0:d}:, {1:d}\r\n", i, fast_Voltage_Volt_A_Bin[i]));
                    for (int i = 0; i < 6; i++)
                        _out.write(string.Format(" , Fast Voltage Volt B Bin {0:d}:, {1:d}\r\n", i, fast_Voltage_Volt_B_Bin[i]));
                    for (int i = 0; i < 6; i++)
                        _out.write(string.Format(" , Fast Voltage Volt C Bin {0:d}:, {1:d}\r\n", i, fast_Voltage_Volt_C_Bin[i]));

                    for (int i = 0; i < 2; i++)
                        _out.write(string.Format(" , Flicker PLT Volt A Bin {0:d}:, {1:d}\r\n", i, flicker_PLT_Volt_A_Bin[i]));
                    for (int i = 0; i < 2; i++)
                        _out.write(string.Format(" , Flicker PLT Volt B Bin {0:d}:, {1:d}\r\n", i, flicker_PLT_Volt_B_Bin[i]));
                    for (int i = 0; i < 2; i++)
                        _out.write(string.Format(" , Flicker PLT Volt C Bin {0:d}:, {1:d}\r\n", i, flicker_PLT_Volt_C_Bin[i]));

                    for (int i = 0; i < 3; i++)
                        _out.write(string.Format(" , Fund. Sym. Comp. Bin {0:d}:, {1:d}\r\n", i, fund_Sym_Comp_Bin[i]));

                    for (int i = 0; i < 24; i++)
                        _out.write(string.Format(" , 10 Minute Average Volt A Harmonic Bin {0:d}:, {1:d}\r\n", i, ten_min_Avg_Volt_A_Harm_Bin[i]));
                    for (int i = 0; i < 24; i++)
                        _out.write(string.Format(" , 10 Minute Average Volt B Harmonic Bin {0:d}:, {1:d}\r\n", i, ten_min_Avg_Volt_B_Harm_Bin[i]));
                    for (int i = 0; i < 24; i++)
                        _out.write(string.Format(" , 10 Minute Average Volt C Harmonic Bin {0:d}:, {1:d}\r\n", i, ten_min_Avg_Volt_C_Harm_Bin[i]));

                    _out.write(string.Format(" , 10 Minute Average Volt A THD Bin , {0:d}\r\n", ten_min_Avg_Volt_A_THD_Bin));
                    _out.write(string.Format(" , 10 Minute Average Volt B THD Bin , {0:d}\r\n", ten_min_Avg_Volt_B_THD_Bin));
                    _out.write(string.Format(" , 10 Minute Average Volt C THD Bin , {0:d}\r\n", ten_min_Avg_Volt_C_THD_Bin));

                    // The f specifier on these integer values prints fixed-point with the
                    // culture's default number of decimal digits; for example, 12 becomes 12.00
                    // where that default is two.
                    for (int i = 0; i < 2; i++)
                        _out.write(string.Format(" , Frequency % for Sync System Bin {0:d}:, {1:f}\r\n", i, frequency_For_Sync_Sys_Bin[i]));
                    for (int i = 0; i < 2; i++)
                        _out.write(string.Format(" , Frequency % for Non Sync System Bin {0:d}:, {1:f}\r\n", i, frequency_For_No_Sync_Sys_Bin[i]));

                    for (int i = 0; i < 3; i++)
                        _out.write(string.Format(" , FVF % for ±5%  Volt {0}, {1:f}\r\n", chnl[i], fvf_Vx_pm5_bin[i]));
                    for (int i = 0; i < 3; i++)
                        _out.write(string.Format(" , FVF % for ±10%  Volt {0}, {1:f}\r\n", chnl[i], fvf_Vx_pm10_bin[i]));
                    for (int i = 0; i < 3; i++)
                        _out.write(string.Format(" , LSVF % for ±10%  Volt {0}, {1:f}\r\n", chnl[i], lsvf_Vx_pm10_bin[i]));
                    for (int i = 0; i < 3; i++)
                        _out.write(string.Format(" , LSVF % for ±15%  Volt {0}, {1:f}\r\n", chnl[i], lsvf_Vx_pm15_bin[i]));

                    for (int i = 0; i < 6; i++)
                        _out.write(string.Format(" , Status[{0}], {1:f}\r\n", i, status[i]));
                }
                else
                {
                    // The leading empty field sits under the header's title column and the 1 under
                    // Record#, so each value lands below its label. Every field ends with ', ',
                    // including the last one before the line break.
                    _out.write(string.Format(" , {0:d}, ", 1));
                    string dateString = test_Start_Time.ToString("yyyy/MM/dd HH:mm:ss");
                    _out.write(string.Format("{0}, ", dateString));
                    dateString = test_End_Time.ToString("yyyy/MM/dd HH:mm:ss");
                    _out.write(string.Format("{0}, ", dateString));

                    _out.write(string.Format("{0:d}, ", fast_Voltage_Fluctuation_Count));
                    _out.write(string.Format("{0:d}, ", mains_Frequency_Count));
                    _out.write(string.Format("{0:d}, ", ten_Min_Avg_Count));
                    _out.write(string.Format("{0:d}, ", flicker_PLT_Count));
                    for (int i = 0; i < 10; i++)
                        _out.write(string.Format("{0:d}, ", ten_Sec_Avg_freq_Bin[i]));
                    for (int i = 0; i < 5; i++)
                        _out.write(string.Format("{0:d}, ", ten_min_Avg_Volt_A_Bin[i]));
                    for (int i = 0; i < 5; i++)
                        _out.write(string.Format("{0:d}, ", ten_min_Avg_Volt_B_Bin[i]));
                    for (int i = 0; i < 5; i++)
                        _out.write(string.Format("{0:d}, ", ten_min_Avg_Volt_C_Bin[i]));

                    for (int i = 0; i < 6; i++)
                        _out.write(string.Format("{0:d}, ", fast_Voltage_Volt_A_Bin[i]));
                    for (int i = 0; i < 6; i++)
                        _out.write(string.Format("{0:d}, ", fast_Voltage_Volt_B_Bin[i]));
                    for (int i = 0; i < 6; i++)
                        _out.write(string.Format("{0:d}, ", fast_Voltage_Volt_C_Bin[i]));

                    for (int i = 0; i < 2; i++)
                        _out.write(string.Format("{0:d}, ", flicker_PLT_Volt_A_Bin[i]));
                    for (int i = 0; i < 2; i++)
                        _out.write(string.Format("{0:d}, ", flicker_PLT_Volt_B_Bin[i]));
                    for (int i = 0; i < 2; i++)
                        _out.write(string.Format("{0:d}, ", flicker_PLT_Volt_C_Bin[i]));

                    for (int i = 0; i < 3; i++)
                        _out.write(string.Format("{0:d}, ", fund_Sym_Comp_Bin[i]));

                    for (int i = 0; i < 24; i++)
                        _out.write(string.Format("{0:d}, ", ten_min_Avg_Volt_A_Harm_Bin[i]));
                    for (int i = 0; i < 24; i++)
                        _out.write(string.Format("{0:d}, ", ten_min_Avg_Volt_B_Harm_Bin[i]));
                    for (int i = 0; i < 24; i++)
                        _out.write(string.Format("{0:d}, ", ten_min_Avg_Volt_C_Harm_Bin[i]));

                    _out.write(string.Format("{0:d}, ", ten_min_Avg_Volt_A_THD_Bin));
                    _out.write(string.Format("{0:d}, ", ten_min_Avg_Volt_B_THD_Bin));
                    _out.write(string.Format(" {0:d}, ", ten_min_Avg_Volt_C_THD_Bin));

                    // Same f formatting as the vertical layout, so these values and the status
                    // bytes show decimals while the counts above do not.
                    for (int i = 0; i < 2; i++)
                        _out.write(string.Format("{0:f}, ", frequency_For_Sync_Sys_Bin[i]));
                    for (int i = 0; i < 2; i++)
                        _out.write(string.Format("{0:f}, ", frequency_For_No_Sync_Sys_Bin[i]));

                    for (int i = 0; i < 3; i++)
                        _out.write(string.Format("{0:f}, ", fvf_Vx_pm5_bin[i]));
                    for (int i = 0; i < 3; i++)
                        _out.write(string.Format("{0:f}, ", fvf_Vx_pm10_bin[i]));
                    for (int i = 0; i < 3; i++)
                        _out.write(string.Format("{0:f}, ", lsvf_Vx_pm10_bin[i]));
                    for (int i = 0; i < 3; i++)
                        _out.write(string.Format("{0:f}, ", lsvf_Vx_pm15_bin[i]));

                    for (int i = 0; i < 6; i++)
                        _out.write(string.Format("{0:f}, ", status[i]));
                    // Ends the row; one such row follows the single header line for each exported
                    // record.
                    _out.write("\r\n");
                }
                return 1;
            }

            /// <summary>
            /// Encodes the struct back into the 354-byte layout that import reads, using the same
            /// offsets, and together those offsets fill every byte of the array. util.toArr takes
            /// no byte-order flag, so the byte order here is whatever that helper produces rather
            /// than the is_msb value used on import.
            /// </summary>
            public virtual byte[] ToArr()
            {
                int arrLen = 354;
                byte[] arr = new byte[arrLen];

                int offset = 0;
                Array.Copy(util.toArr(test_Start_Time), 0, arr, offset, 8);
                Array.Copy(util.toArr(test_End_Time), 0, arr, offset + 8, 8);

                offset = 16;
                Array.Copy(util.toArr(fast_Voltage_Fluctuation_Count), 0, arr, offset + 0, 4);
                Array.Copy(util.toArr(mains_Frequency_Count), 0, arr, offset + 4, 2);
                Array.Copy(util.toArr(ten_Min_Avg_Count), 0, arr, offset + 6, 2);
                Array.Copy(util.toArr(flicker_PLT_Count), 0, arr, offset + 8, 2);

                for (int i = 0; i < 10; i++)
                    Array.Copy(util.toArr(ten_Sec_Avg_freq_Bin[i]), 0, arr, offset + 10 + i * 2, 2);

                for (int i = 0; i < 5; i++)
                {
                    Array.Copy(util.toArr(ten_min_Avg_Volt_A_Bin[i]), 0, arr, offset + 30 + i * 2, 2);
                    Array.Copy(util.toArr(ten_min_Avg_Volt_B_Bin[i]), 0, arr, offset + 40 + i * 2, 2);
                    Array.Copy(util.toArr(ten_min_Avg_Volt_C_Bin[i]), 0, arr, offset + 50 + i * 2, 2);
                }

                for (int i = 0; i < 6; i++)
                {
                    Array.Copy(util.toArr(fast_Voltage_Volt_A_Bin[i]), 0, arr, offset + 60 + i * 4, 4);
                    Array.Copy(util.toArr(fast_Voltage_Volt_B_Bin[i]), 0, arr, offset + 84 + i * 4, 4);
                    Array.Copy(util.toArr(fast_Voltage_Volt_C_Bin[i]), 0, arr, offset + 108 + i * 4, 4);
                }

                for (int i = 0; i < 2; i++)
                {
                    Array.Copy(util.toArr(flicker_PLT_Volt_A_Bin[i]), 0, arr, offset + 132 + i * 2, 2);
                    Array.Copy(util.toArr(flicker_PLT_Volt_B_Bin[i]), 0, arr, offset + 136 + i * 2, 2);
                    Array.Copy(util.toArr(flicker_PLT_Volt_C_Bin[i]), 0, arr, offset + 140 + i * 2, 2);
                }

                for (int i = 0; i < 3; i++)
                    Array.Copy(util.toArr(fund_Sym_Comp_Bin[i]), 0, arr, offset + 144 + i * 2, 2);

                for (int i = 0; i < 24; i++)
                {
                    Array.Copy(util.toArr(ten_min_Avg_Volt_A_Harm_Bin[i]), 0, arr, offset + 150 + i * 2, 2);
                    Array.Copy(util.toArr(ten_min_Avg_Volt_B_Harm_Bin[i]), 0, arr, offset + 198 + i * 2, 2);
                    Array.Copy(util.toArr(ten_min_Avg_Volt_C_Harm_Bin[i]), 0, arr, offset + 246 + i * 2, 2);
                }

                Array.Copy(util.toArr(ten_min_Avg_Volt_A_THD_Bin), 0, arr, offset + 294, 2);
                Array.Copy(util.toArr(ten_min_Avg_Volt_B_THD_Bin), 0, arr, offset + 296, 2);
                Array.Copy(util.toArr(ten_min_Avg_Volt_C_THD_Bin), 0, arr, offset + 298, 2);

                for (int i = 0; i < 2; i++)
                {
                    Array.Copy(util.toArr(frequency_For_Sync_Sys_Bin[i]), 0, arr, offset + 300 + i * 2, 2);
                    Array.Copy(util.toArr(frequency_For_No_Sync_Sys_Bin[i]), 0, arr, offset + 304 + i * 2, 2);
                }

                for (int i = 0; i < 3; i++)
                {
                    Array.Copy(util.toArr(fvf_Vx_pm5_bin[i])  , 0, arr, offset + 308 + i * 2, 2);
                    Array.Copy(util.toArr(fvf_Vx_pm10_bin[i]) , 0, arr, offset + 314 + i * 2, 2);
                    Array.Copy(util.toArr(lsvf_Vx_pm10_bin[i]), 0, arr, offset + 320 + i * 2, 2);
                    Array.Copy(util.toArr(lsvf_Vx_pm15_bin[i]), 0, arr, offset + 326 + i * 2, 2);
                }

                // The last six bytes, 348 to 353, fill the array exactly.
                Array.Copy(status, 0, arr, offset + 332, 6);
                
                return arr;
            }
        }

        /// <summary>
        /// Pairs the decoded struct with the raw bytes of the last file read, and does the
        /// file-level work: opening files for export, choosing the export format, and reading
        /// exactly one record.
        /// </summary>
        [Serializable]
        public class Nex15_EN50160Record
        {
            public Nex15_EN50160Struct record_data;
            /// <summary>
            /// Set only by the FileInterface import, and only after a full 354-byte read, before
            /// parsing; byte-array imports leave it unchanged.
            /// </summary>
            public byte[] record_arr;

            /// <summary>
            /// Writes the single header line for the horizontal CSV layout: a title column,
            /// Record#, then one label per value in the order _export_CSV writes them, 157 columns
            /// in all. If _out is not open write-only, it switches the mode and opens the file,
            /// which is why it must run before _export_csv. Returns the ErrorLog.report result for
            /// UNABLE_TO_OPEN_FILE when open returns zero or less, and otherwise the result for
            /// SUCCESS.
            /// </summary>
            public int _export_csv_header(FileInterface _out)
            {
                string[] chnl = new string[] { "A", "B", "C" };

                if (_out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY)
                {
                    _out.mode = FI_OPEN_MODE.WRITE_ONLY;
                    int oret = _out.open();
                    if (oret <= 0)
                        return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE);
                }
                _out.write("EN50160 Previous Week Log, ");

                _out.write("Record#, ");
                _out.write("Start Time, ");
                _out.write("End Time, ");

                _out.write("FVF Count, ");
                _out.write("Mains Frequemcy Count, ");
                _out.write("10 Min Average Count, ");
                _out.write("Flicker PLT Count, ");
                for (int i = 0; i < 10; i++)
                    _out.write(string.Format("10 Sec Avg Freq Bin {0:d}, ", i));
                for (int i = 0; i < 5; i++)
                    _out.write(string.Format("10 Min Avg Volt A Bin {0:d}, ", i));
                for (int i = 0; i < 5; i++)
                    _out.write(string.Format("10 Min Avg Volt B Bin {0:d}, ", i));
                for (int i = 0; i < 5; i++)
                    _out.write(string.Format("10 Min Avg Volt C Bin {0:d}, ", i));

                for (int i = 0; i < 6; i++)
                    _out.write(string.Format("FV Volt A Bin {0:d}, ", i));
                for (int i = 0; i < 6; i++)
                    _out.write(string.Format("FV Volt B Bin {0:d}, ", i));
                for (int i = 0; i < 6; i++)
                    _out.write(string.Format("FV Volt C Bin {0:d}, ", i));

                for (int i = 0; i < 2; i++)
                    _out.write(string.Format("Flicker PLT Volt A Bin {0:d}, ", i));
                for (int i = 0; i < 2; i++)
                    _out.write(string.Format("Flicker PLT Volt B Bin {0:d}, ", i));
                for (int i = 0; i < 2; i++)
                    _out.write(string.Format("Flicker PLT Volt C Bin {0:d}, ", i));

                for (int i = 0; i < 3; i++)
                    _out.write(string.Format("Fund. Sym. Comp. Bin {0:d}, ", i));

                for (int i = 0; i < 24; i++)
                    _out.write(string.Format("10 Min Avg Volt A Harm Bin {0:d}, ", i));
                for (int i = 0; i < 24; i++)
                    _out.write(string.Format("10 Min Avg Volt B Harm Bin {0:d}, ", i));
                for (int i = 0; i < 24; i++)
                    _out.write(string.Format("10 Min Avg Volt C Harm Bin {0:d}, ", i));

                _out.write("10 Min Avg Volt A THD Bin , ");
                _out.write("10 Min Avg Volt B THD Bin , ");
                _out.write("10 Min Avg Volt C THD Bin , ");

                for (int i = 0; i < 2; i++)
                    _out.write(string.Format("Freq % for Sync Sys Bin {0:d}, ", i));
                for (int i = 0; i < 2; i++)
                    _out.write(string.Format("Freq % for Non Sync Sys Bin {0:d}, ", i));

                for (int i = 0; i < 3; i++)
                    _out.write(string.Format("FVF % for ±5%  Volt {0}, ", chnl[i]));
                for (int i = 0; i < 3; i++)
                    _out.write(string.Format("FVF % for ±10%  Volt {0}, ", chnl[i]));
                for (int i = 0; i < 3; i++)
                    _out.write(string.Format("LSVF % for ±10%  Volt {0}, ", chnl[i]));
                for (int i = 0; i < 3; i++)
                    _out.write(string.Format("LSVF % for ±15%  Volt {0}, ", chnl[i]));

                for (int i = 0; i < 6; i++)
                    _out.write(string.Format("Status[{0}], ", i));

                _out.write("\r\n");
                return ErrorLog.report(ERROR_CODES.SUCCESS);
            }

            /// <summary>
            /// Writes one horizontal CSV row for this record. It does not open the file: unless the
            /// file is already open write-only, it returns the ErrorLog.report result for
            /// INVALID_PROCESSING_STATE, so the header export normally runs first.
            /// </summary>
            public int _export_csv(FileInterface arr)
            {
                if (arr.mode != FI_OPEN_MODE.WRITE_ONLY || arr.state != FI_STATE.OPEN)
                    return ErrorLog.report(ERROR_CODES.INVALID_PROCESSING_STATE);

                return record_data._export_CSV(arr);
            }

            /// <summary>
            /// Writes one 400-byte NBL record: a 48-byte header, the 338-byte body from ToArr, and
            /// 14 zero bytes. The header holds the two record times, then frequency, sync, fvf and
            /// nominal voltage read from GLOBALS.device at export time rather than from the record,
            /// then 8 zero bytes and a 16-character marker. Opens the file write-only if needed and
            /// returns -1 if that fails, otherwise 1.
            /// </summary>
            public int _export_nbl(FileInterface _out)
            {
                if (_out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY)
                {
                    _out.mode = FI_OPEN_MODE.WRITE_ONLY;
                    int oret = _out.open();
                    if (oret <= 0)
                        return -1;
                }
                
                // recarr is the full 354-byte encoding. Its first 16 bytes are the two times,
                // which are written separately below, so only the part from byte 16 onward is
                // reused.
                byte[] recarr = record_data.ToArr();

                _out.write(util.toArr(record_data.test_Start_Time), 8);
                _out.write(util.toArr(record_data.test_End_Time)  , 8);

                // These header fields take 2, 1, 1 and 4 bytes; with the two 8-byte times, the 8
                // padding bytes and the 16-byte marker, the header totals 8+8+2+1+1+4+8+16 = 48
                // bytes.
                _out.write(util.toArr(GLOBALS.device.ps.flicker_settings.operational_frequency), 2);
                _out.write(util.toArr(GLOBALS.device.ps.en50160_settings.sync), 1);
                _out.write(util.toArr(GLOBALS.device.ps.en50160_settings.fvf), 1);
                _out.write(util.toArr(GLOBALS.device.ps.en50160_settings.nominal_voltage), 4);

                byte[] tarr = new byte[8];
                _out.write(tarr, 8);

                // The marker is exactly 16 characters long, matching the count passed to write.
                _out.write(util.toArr(" THE HEADER END "), 16);
                // 338 = 354 - 16: the body from the fast voltage fluctuation count through the
                // status bytes.
                _out.write(util.subarr(recarr, 16), 338);

                // Trailing zero padding brings the record to 48 + 338 + 14 = 400 bytes.
                byte[] rarr = new byte[14];
                _out.write(rarr, 14);

                return 1;
            }

            /// <summary>
            /// Uses the same is_msb value of true as the outer class.
            /// </summary>
            public int import(byte[] arr)
            {
                return import(arr, true);
            }

            public int import(byte[] arr, bool is_msb)
            {
                return record_data.import(arr, is_msb);
            }

            /// <summary>
            /// Reads exactly one 354-byte record from a file that is already open read-only; it
            /// does not open the file itself. Returns -1 for the wrong mode or state, -2 when the
            /// read returns any count other than 354, and otherwise the struct's import result.
            /// </summary>
            public int import(FileInterface file)
            {
                if (file.mode != FI_OPEN_MODE.READ_ONLY || file.state != FI_STATE.OPEN)
                    return -1;

                byte[] arr;
                int len = 354;
                int act_len = file.read(out arr, len);
                if (act_len != len)
                    return -2;
                // The raw bytes are stored before parsing, and the parse uses is_msb true.
                record_arr = arr;
                return record_data.import(arr);
            }

            /// <summary>
            /// Dispatches on format to the header CSV, row CSV or NBL binary writer; any other
            /// format returns -1 without touching the file.
            /// </summary>
            public int export(FileInterface filename, EXPORT_FORMAT format)
            {
                switch (format)
                {
                    case EXPORT_FORMAT.TEXT_FILE_CSV_HEADER:
                        return _export_csv_header(filename);
                    case EXPORT_FORMAT.TEXT_FILE_CSV:
                        return _export_csv(filename);
                    case EXPORT_FORMAT.NBL_LOG_RECORD:
                        return _export_nbl(filename);
                    default:
                        return -1;
                }
            }

            public virtual byte[] ToArr()
            {
                return record_data.ToArr();
            }

            /// <summary>
            /// Allocates record_data, as the other constructor also does, so the struct is set
            /// before any import or export.
            /// </summary>
            public Nex15_EN50160Record()
            {
                this.record_data = new Nex15_EN50160Struct();
            }

            /// <summary>
            /// Creates the struct and reads one record from arr, which must already be open
            /// read-only. The import result is discarded, so after a failed read the struct keeps
            /// its default values and record_arr stays null.
            /// </summary>
            public Nex15_EN50160Record(FileInterface arr)
            {
                record_data = new Nex15_EN50160Struct();
                import(arr);
            }
        }
    }
}
