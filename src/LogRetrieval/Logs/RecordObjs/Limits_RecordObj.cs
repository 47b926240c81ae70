/*
 * Reads and writes limit-log records. rd_Limit_RecordObj defines the layout: an 8-byte header,
 * then 32 bytes of timestamp and limit bit maps, then an item block sized from the programmable
 * settings. Limit_RecordObj uses that descriptor to split a raw record into a record number, a
 * timestamp, three state and three delta bit maps, and the parsed items. init must run on the
 * descriptor before any record is imported, because import takes both the read length and the item
 * list from it. Imported records can then be written out as binary layouts, or as CSV rows with a
 * matching header line.
 */
using System;
using RALDARA.Utilities;
using RALDARA.Utilities.IO;
using RALDARA.FtpLogRetrieval.Utilities;

namespace RALDARA.FtpLogRetrieval.Logs.RecordObjs
{
    /// <summary>
    /// Record descriptor for limit logs; its three size fields add up to the number of bytes one
    /// record occupies in the log file.
    /// </summary>
    public class rd_Limit_RecordObj : rd_Int_RecordObj
    {
        public long size_record_details;
        /// <summary>
        /// Header, details and item data sizes are summed, so with the 8 and 32 set in init and a
        /// 60-byte item list a record is 100 bytes.
        /// </summary>
        public override long record_size
        {
            get
            {
                return this.size_record_header + this.size_record_details + this.size_record_data;
            }
        }
        public override LOG_TYPES log_type
        {
            get
            {
                return _log_type;
            }
            set
            {
                // Only LIMIT_LOG is stored; any other value is ignored and the previous log type
                // stays, so the LOG_TYPES constructor given another value leaves the default in
                // place.
                switch (value)
                {
                    case LOG_TYPES.LIMIT_LOG:
                        _log_type = value;
                        break;
                    default:
                        break;
                }
            }
        }

        public override int init(ProgrammableSettings ps)
        {
            // The item descriptors come from the settings entry for the current log type, so
            // log_type must already be LIMIT_LOG when init runs.
            _items = (FTypeItem[]) ps.get_item_log(_log_type).query_ItemDescriptors();
            // The header is the 8-byte record number; the 32 detail bytes are the 8-byte timestamp
            // plus six 4-byte bit maps.
            size_record_header = 8;
            size_record_details = 32;
            size_record_data = FTypeItemFactory.get_ftype_list_size(_items);
            return 0;
        }

        public rd_Limit_RecordObj() : base() { }
        public rd_Limit_RecordObj(LOG_TYPES logtype) : base() { this.log_type = logtype; }
    }



    /// <summary>
    /// One limit-log record, whose byte layout follows the sizes set by rd_Limit_RecordObj.init.
    /// </summary>
    public class Limit_RecordObj : Int_RecordObj
    {
        /// <summary>
        /// Three 4-byte state maps and three 4-byte delta maps, filled by import; every export
        /// format except the state-snapshot one reads them.
        /// </summary>
        public BitFlagMap[] limit_states = null;
        public BitFlagMap[] limit_deltas = null;
        

        public override int import(FileInterface arr)
        {
            byte[] ts_arr = new byte[8];
            byte[] recnum_arr = new byte[8];
            byte[] abitv_arr = new byte[24];

            // The whole record, from header to item data, is read in one call using the
            // descriptor's record_size; a non-positive read result is reported as an error.
            if (arr.read(out record_arr, (int)this.rec_desc.record_size) <= 0)
                return ErrorLog.report(ERROR_CODES.UNABLE_TO_READ_FILE, 1, "Read limit record failed.");

            // Bytes 0-7 hold the record number, of which only the first four are decoded; bytes
            // 8-15 hold the timestamp and bytes 16-39 the six bit maps.
            Array.Copy(record_arr, 0, recnum_arr, 0, 8);
            Array.Copy(record_arr, 8, ts_arr, 0, 8);
            Array.Copy(record_arr, 16, abitv_arr, 0, 24);

            _record_num = util.ToUInt32(recnum_arr, 0, true);
            _timestamp = util.toDate(ts_arr);

            limit_states = new BitFlagMap[3];
            limit_deltas = new BitFlagMap[3];

            int i = 0;
            for ( i = 0; i < 3; i++)
            {
                this.limit_states[i] = new BitFlagMap(4);
                this.limit_deltas[i] = new BitFlagMap(4);
            }
            // The maps sit interleaved as state0, state1, delta0, delta1, state2, delta2, each 4
            // bytes at offsets 0, 4, 8, 12, 16 and 20 of the 24-byte block.
            limit_states[0]._set(abitv_arr, 0);
            limit_states[1]._set(abitv_arr, 4);
            limit_deltas[0]._set(abitv_arr, 8);
            limit_deltas[1]._set(abitv_arr, 12);
            limit_states[2]._set(abitv_arr, 16);
            limit_deltas[2]._set(abitv_arr, 20);

            // Item data starts at offset 40, right after the header and details; a descriptor with
            // no item bytes makes import return -5.
            int item_list_size = (int)((rd_Limit_RecordObj)this._rec_desc).size_record_data;
            if (item_list_size <= 0)
                return -5;
            byte[] item_arr = new byte[item_list_size];
            Array.Copy(record_arr, 40, item_arr, 0, item_list_size);

            this.items = this._rec_desc.items;
            int index = 0;

            // Items are parsed back to back, each starting where the previous one ends; with sizes
            // 4 and 2, the second item begins at offset 4 of the item block.
            for (i = 0; i < items.Length; i++)
            {
                items[i].Parse(item_arr, index, true);
                index += (int)items[i].size;
            }

            if (Settings.auto_store_binary) {
                _export_record_arr();
            }

            // On success the number of parsed items is returned, not a byte count.
            return items.Length;
        }

        /// <summary>
        /// Writes the timestamp, the six bit maps in the same interleaved order import reads, and
        /// the items, then zero padding; the record number is not written, and only the timestamp
        /// write is checked.
        /// </summary>
        protected int export_NBL_LOG_RECORD(FileInterface arr)
        {
            int res = arr.write(util.toArr(this._timestamp), 8);
            if (res <= 0)
                return -10;

            res = arr.write(limit_states[0].toArr(), 4);
            res = arr.write(limit_states[1].toArr(), 4);
            res = arr.write(limit_deltas[0].toArr(), 4);
            res = arr.write(limit_deltas[1].toArr(), 4);
            res = arr.write(limit_states[2].toArr(), 4);
            res = arr.write(limit_deltas[2].toArr(), 4);
            uint wr_count = 32;
            for (int i = 0; i < items.Length; i++)
            {
                res = arr.write(items[i].ToArr(true), (int)items[i].size);
                wr_count += items[i].size;
            }

            // The count is recomputed from the descriptor as record_size minus the 8-byte header
            // (32 plus the item data size), replacing the sum from the loop; util.round_to_power
            // gives the padded length, and zero bytes make up the difference.
            wr_count = (uint)((rd_Limit_RecordObj)this._rec_desc).record_size - 8;
            int aligned_wr_count = (int)util.round_to_power(wr_count, 2);
            int buf = aligned_wr_count - (int)wr_count;

            res = arr.write(new byte[buf], buf);
            wr_count += (uint)buf;

            return (int)(wr_count);
        }
        /// <summary>
        /// Writes only the timestamp and the bit maps; the write results are OR-ed together and 32
        /// is returned when the combined value is positive.
        /// </summary>
        protected int export_NBL_LOG_RECORD_DET(FileInterface arr)
        {
            int res = arr.write(util.toArr(this._timestamp), 8);
            if (res <= 0)
                return -10;
            
            res |= arr.write(limit_states[0].toArr(), 4);
            res |= arr.write(limit_states[1].toArr(), 4);
            res |= arr.write(limit_deltas[0].toArr(), 4);
            res |= arr.write(limit_deltas[1].toArr(), 4);
            res |= arr.write(limit_states[2].toArr(), 4);
            res |= arr.write(limit_deltas[2].toArr(), 4);

            if (res > 0)
                return (32);
            return res;
        }
        /// <summary>
        /// Writes the timestamp plus the items without the bit maps, padded with zeros to the
        /// length util.round_to_power gives. Returns -10, -11 or -12 when the timestamp, an item or
        /// the padding write fails, otherwise the total bytes written.
        /// </summary>
        protected int export_NBL_LOG_RECORD_SS(FileInterface arr)
        {
            int res = arr.write(util.toArr(this._timestamp), 8);
            if (res <= 0)
                return -10;
            uint wr_count = 8;
            for (int i = 0; i < items.Length; i++)
            {
                res = arr.write(items[i].ToArr(true), (int)items[i].size);
                wr_count += items[i].size;
                if (res <= 0)
                    return -11;                
            }
            int unaligned_bc = (int)wr_count;
            int aligned_bc = (int)util.round_to_power(unaligned_bc, 2);
            if (aligned_bc > unaligned_bc)
            {
                aligned_bc -= unaligned_bc;
                byte[] buf = new byte[aligned_bc];
                res = arr.write(buf, aligned_bc);
                if (res <= 0)
                    return -12;
                return unaligned_bc + aligned_bc;
            }
            return unaligned_bc;
        }
        /// <summary>
        /// Formats not listed here return -1.
        /// </summary>
        public override int export(FileInterface arr, EXPORT_FORMAT format)
        {
            switch (format)
            {
                case EXPORT_FORMAT.NBL_LOG_RECORD:
                    return this.export_NBL_LOG_RECORD(arr);
                case EXPORT_FORMAT.NBL_LOG_RECORD_DET:
                    return this.export_NBL_LOG_RECORD_DET(arr);
                case EXPORT_FORMAT.NBL_LOG_RECORD_SS:
                    return this.export_NBL_LOG_RECORD_SS(arr);
                case EXPORT_FORMAT.TEXT_FILE_CSV:
                    return this._export_CSV(arr);
                case EXPORT_FORMAT.TEXT_FILE_CSV_HEADER:
                    return this._export_CSV_HEADER(arr);
                default:
                    return -1;
            }
        }
        /// <summary>
        /// Opens the output write-only if it is not already open that way. Then writes one CSV row:
        /// hex record number, timestamp, all states joined, all deltas joined, then each item.
        /// </summary>
        protected int _export_CSV(FileInterface _out)
        {
            if (_out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY)
            {
                _out.mode = FI_OPEN_MODE.WRITE_ONLY;
                if (_out.open() <= 0)
                    return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE);
            }
            // record_arr is filled by import, so a record that was never imported is rejected
            // here.
            if (this.record_arr == null || this.record_arr.Length < 24)
                return ErrorLog.report(ERROR_CODES.INVALID_SIZE);

            int res = _out.write("'" + util.toHex(this.record_num) + ", ");
            res |= _out.write(util.ToString(this.timestamp) + ", ");

            res |= _out.write("'");
            for (int i = 0; i < limit_states.Length; i++ )
                res |= _out.write(limit_states[i].ToString());
            res |= _out.write(", ");

            res |= _out.write("'");
            for (int j = 0; j < limit_deltas.Length; j++)
                res |= _out.write(limit_deltas[j].ToString());

            // Item writes are not OR-ed into res, so the return value covers only the fixed
            // columns and the line end.
            for (int j = 0; j < this.items.Length; j++)
            {
                _out.write(", ");
                _out.write(items[j].ToString());
            }
            res |= _out.write("\r\n");
            return res;
        }
        /// <summary>
        /// Writes the header row whose columns match those written by _export_CSV.
        /// </summary>
        protected int _export_CSV_HEADER(FileInterface _out)
        {
            if (_out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY)
            {
                _out.mode = FI_OPEN_MODE.WRITE_ONLY;
                if (_out.open() <= 0)
                    return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE);
            }
            
            int res =  _out.write("int_index, timestamp, limit_states, limit_deltas");
            
            for (int j = 0; j < this.items.Length; j++)
            {
                _out.write(", ");

                // Each item label is taken from the settings template of the descriptor's log type
                // at the same index j, as line:point [ftype/size byte], so the template order must
                // match this record's item order.
                ProgrammableSettings.ps_ItemLogTemplate.LogItem item_desc = GLOBALS.device.ps.get_item_log(this._rec_desc.log_type).items[j];
                string item_header =
                    item_desc.line + ":" + item_desc.point + " " +
                     "[" + item_desc.ftype + "/" + item_desc.size + "byte]";
                _out.write(item_header);
            }
            
            _out.write("\r\n");
            return res;
        }

        #region constructor

        public Limit_RecordObj() : base() { }

        #endregion
    }
}
