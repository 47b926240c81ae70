/*
 * Reads and writes limit-log records. rd_Limit_RecordObj sizes a record as an 8-byte header, 32
 * bytes of details and the item data, and init(ps) must run before record_size means anything.
 * Limit_RecordObj.import reads one record: record number, timestamp, six 4-byte flag maps from the
 * details and then the items, parsed in order. export then picks a binary layout (full, flags
 * only, or timestamp plus items) or a CSV row or header by format. Every export reads the flag
 * maps, items or record_arr that import fills.
 */
using System;
using System.Xml.Serialization;
using RALDARA.LogRetrieval.Logs;
using RALDARA.LogRetrieval.Utilities;
using RALDARA.Utilities;
using RALDARA.Utilities.IO;

namespace RALDARA.LogRetrieval.Logs.RecordObjs
{
    #region REC-DESCRIPTOR_RecordObj
    // *******************
    // Limit Record Descriptor
    // *******************
    public class rd_Limit_RecordObj : rd_Int_RecordObj
    {
        /// <summary>
        /// Bytes between the 8-byte header and the item data. It is 0 until init runs.
        /// </summary>
        public long size_record_details = 0;

        public override long record_size { get { return size_record_header + size_record_details + size_record_data; } }
        public override LOG_TYPES log_type
        {
            get
            {
                return _log_type;
            }
            set
            {
                switch (value)
                { case LOG_TYPES.LIMIT_LOG: { _log_type = value; return; }
                  default: { return; }
                }
            }
        }

        public override int init(ProgrammableSettings ps)
        {
            // Item descriptors come from the settings' item log for this log type and set both the
            // item data size and the parse order.
            _items = (FTypeItem[])ps.get_item_log(_log_type).query_ItemDescriptors();
            size_record_header = 8;
            // Header plus details is 40 bytes, the offset at which import starts reading item
            // data.
            size_record_details = 32;
            size_record_data = FTypeItemFactory.get_ftype_list_size(_items);

            return 0;
        }

        public rd_Limit_RecordObj() { }
        public rd_Limit_RecordObj(LOG_TYPES logtype) { log_type = logtype; }
    }
    #endregion

    #region REC-OBJECT_RecordObj
    // *******************
    // Limit Record Object
    // *******************
    [Serializable]
    public class Limit_RecordObj : Int_RecordObj
    {
        // ***************************
        // read
        // ***************************
        public BitFlagMap[] limit_states;
        public BitFlagMap[] limit_deltas;

        public override int import(FileInterface arr)
        {
            byte[] ts = new byte[8];
            byte[] ri = new byte[8];
            byte[] details = new byte[24];

            // Reads exactly record_size bytes into record_arr. A zero or negative result is
            // reported and ends the import.
            if (arr.read(out record_arr, (int)rec_desc.record_size) <= 0)
                return ErrorLog.report(ERROR_CODES.UNABLE_TO_READ_FILE, 1, "Read limit record failed.");

            Array.Copy(record_arr, 0, ri, 0, 8);
            Array.Copy(record_arr, 8, ts, 0, 8);
            Array.Copy(record_arr, 16, details, 0, 24);

            // Only a 32-bit value is taken from the 8-byte record-index field.
            this._record_num = util.ToUInt32(ri, 0, true);
            this._timestamp = util.toDate(ts);

            limit_states = new BitFlagMap[3];
            limit_deltas = new BitFlagMap[3];
            for (int index = 0; index < 3; index++)
            {
                limit_states[index] = new BitFlagMap(4);
                limit_deltas[index] = new BitFlagMap(4);
            }
            // The details block interleaves the maps: states at offsets 0, 4 and 16, deltas at 8,
            // 12 and 20. The binary exports write them back in this same order.
            limit_states[0]._set(details, 0);    // limit state flags
            limit_states[1]._set(details, 4);
            limit_deltas[0]._set(details, 8);   // delta flags
            limit_deltas[1]._set(details, 12);
            limit_states[2]._set(details, 16);
            limit_deltas[2]._set(details, 20);

            // A descriptor with no items has zero data size, so the import stops here with -5.
            int dsize = (int)((rd_Limit_RecordObj)this._rec_desc).size_record_data;
            if (dsize <= 0)
                return -5; // invalid value

            byte[] item_data = new byte[dsize];
            Array.Copy(record_arr, 40, item_data, 0, dsize);

            items = _rec_desc.items;
            int d_pos = 0;
            // Items sit back to back. For example, two 4-byte items are parsed at offsets 0 and 4
            // of item_data.
            for (int i = 0; i < items.Length; i++)
            { items[i].Parse(item_data, d_pos, true); d_pos += (int)items[i].size; }

            // With the global auto_store_binary setting on, the raw record is also passed to
            // _export_record_arr.
            if (RALDARA.LogRetrieval.Utilities.Settings.auto_store_binary)
                _export_record_arr();

            // Success is reported as the number of items parsed.
            return items.Length;
        }

        /// <summary>
        /// Writes the full record without the record number: timestamp, the six flag maps, every
        /// item, then zero padding. Returns the padded length.
        /// </summary>
        protected int export_NBL_LOG_RECORD(FileInterface arr)
        {
            int bytesWritten = arr.write(util.toArr(_timestamp), 8);
            if (bytesWritten <= 0)
                return -10;
            bytesWritten = arr.write(limit_states[0].toArr(), 4);
            bytesWritten = arr.write(limit_states[1].toArr(), 4);
            bytesWritten = arr.write(limit_deltas[0].toArr() , 4);
            bytesWritten = arr.write(limit_deltas[1].toArr(), 4);
            bytesWritten = arr.write(limit_states[2].toArr(), 4);
            bytesWritten = arr.write(limit_deltas[2].toArr() , 4);
            // 32 covers the 8-byte timestamp plus 24 bytes of flag maps.
            UInt32 bytes_total = 32;
            for (int index = 0; index < items.Length; index++)
            {
                bytesWritten = arr.write(items[index].ToArr(true), (int)items[index].size);
                bytes_total += items[index].size;
            }

            // round up if necessary
            bytes_total = (uint)_rec_desc.record_size - 8;
            // bytes_total was just replaced by record_size minus the 8 record-number bytes. The
            // padding therefore follows the descriptor's size, not the running sum from the loop.
            int rounded_size = (int)util.round_to_power(bytes_total, 2);
            int pad_length = rounded_size - (int)bytes_total;
            // pad_length is the gap between the rounded and unrounded sizes. It is 0 when the size
            // is already rounded.
            bytesWritten = arr.write(new byte[pad_length], pad_length);
            bytes_total += (uint)pad_length;

            return (int)bytes_total;
        }

        /// <summary>
        /// Writes only the timestamp and the six flag maps. Any later positive write keeps the OR
        /// positive, so the method returns a fixed 32.
        /// </summary>
        protected int export_NBL_LOG_RECORD_DET(FileInterface arr)
        {
            int bytesWritten = arr.write(util.toArr(_timestamp), 8);
            if (bytesWritten <= 0)
                return -10;
            bytesWritten |= arr.write(limit_states[0].toArr(), 4);
            bytesWritten |= arr.write(limit_states[1].toArr(), 4);
            bytesWritten |= arr.write(limit_deltas[0].toArr(), 4);
            bytesWritten |= arr.write(limit_deltas[1].toArr(), 4);
            bytesWritten |= arr.write(limit_states[2].toArr(), 4);
            bytesWritten |= arr.write(limit_deltas[2].toArr(), 4);

            if (bytesWritten > 0)
                return 32;
            return bytesWritten;
        }

        /// <summary>
        /// Writes the timestamp followed by the item data, without flags or record number. Each
        /// write is checked and a failure gives its own code (-10, -11, -12).
        /// </summary>
        protected int export_NBL_LOG_RECORD_SS(FileInterface arr)
        {
            int bytesWritten = arr.write(util.toArr(_timestamp), 8);
            if (bytesWritten <= 0)
                return -10;
            uint bytes_total = 8;
            for (int index = 0; index < items.Length; index++)
            {
                bytesWritten = arr.write(items[index].ToArr(true), (int)items[index].size);
                bytes_total += items[index].size;
                if (bytesWritten <= 0)
                    return -11;
            }
            int szbits = (int)bytes_total;
            int aligned_szbits = (int)util.round_to_power(szbits, 2);
            // Padding is written only when rounding grows the size. Otherwise the exact length is
            // returned.
            if (aligned_szbits > szbits)
            {
                aligned_szbits -= szbits;
                byte[] tmp = new byte[aligned_szbits];
                bytesWritten = arr.write(tmp, aligned_szbits);
                if (bytesWritten <= 0)
                    return -12;
                return (szbits + aligned_szbits);
            }

            return szbits;
        }

        /// <summary>
        /// The result is the specific writer's return value, or -1 for any format this record does
        /// not handle.
        /// </summary>
        public override int export(FileInterface arr, EXPORT_FORMAT format)
        {
            switch (format)
            {
                case EXPORT_FORMAT.NBL_LOG_RECORD: { return export_NBL_LOG_RECORD(arr); }
                case EXPORT_FORMAT.NBL_LOG_RECORD_DET: { return export_NBL_LOG_RECORD_DET(arr); }
                case EXPORT_FORMAT.NBL_LOG_RECORD_SS: { return export_NBL_LOG_RECORD_SS(arr); }
                case EXPORT_FORMAT.TEXT_FILE_CSV: { return _export_CSV(arr); }
                case EXPORT_FORMAT.TEXT_FILE_CSV_HEADER: { return _export_CSV_HEADER(arr); }
                default: { return -1; }
            }

        }

        /// <summary>
        /// Writes one CSV row in the column order of _export_CSV_HEADER. It opens the output
        /// write-only first unless it is already open that way.
        /// </summary>
        protected int _export_CSV(FileInterface _out)
        {
            int bytesWritten;

            if (_out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY)
            {
                _out.mode = FI_OPEN_MODE.WRITE_ONLY;
                bytesWritten = _out.open();
                if (bytesWritten <= 0)
                    return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE);
            }
            // A missing or short record_arr means import has not filled this record, so no row is
            // written.
            if (record_arr == null || record_arr.Length < 24)
                return ErrorLog.report(ERROR_CODES.INVALID_SIZE);
            // Write timestamp & Record Num
            bytesWritten = _out.write("'" + util.toHex(this.record_num) + ", ");
            bytesWritten |= _out.write(util.ToString(timestamp) + ", ");
            // time & dt limits
            bytesWritten |= _out.write("'");
            // The three maps are joined with no separator into one field that starts with an
            // apostrophe, and the deltas get the same treatment.
            for (int jj = 0; jj < limit_states.Length; jj++)
                bytesWritten |= _out.write(limit_states[jj].ToString());
            bytesWritten |= _out.write(", ");
            bytesWritten |= _out.write("'");
            for (int jj = 0; jj < limit_deltas.Length; jj++)
                bytesWritten |= _out.write(limit_deltas[jj].ToString());
            // write data
            for (int i = 0; i < items.Length; i++)
            {
                // These item writes are not folded into bytesWritten, so only the earlier writes
                // and the line ending decide the return value.
                _out.write(", ");
                _out.write(items[i].ToString());
            }
            // done...
            bytesWritten |= _out.write("\r\n");

            return bytesWritten;
        }

        /// <summary>
        /// Writes the CSV column names. Each item is labelled line:point followed by its ftype and
        /// size in brackets.
        /// </summary>
        protected int _export_CSV_HEADER(FileInterface _out)
        {
            int bytesWritten;

            if (_out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY)
            {
                _out.mode = FI_OPEN_MODE.WRITE_ONLY;
                bytesWritten = _out.open();
                if (bytesWritten <= 0)
                    return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE);
            }

            bytesWritten = _out.write("int_index, timestamp, limit_states, limit_deltas");
            for (int i = 0; i < items.Length; i++)
            {
                _out.write(", ");
                // Labels come from the device's global settings by index i. They line up with the
                // row only if that item log lists the items in the same order and count as items.
                ProgrammableSettings.ps_ItemLogTemplate.LogItem item = GLOBALS.device.ps.get_item_log(_rec_desc.log_type).items[i];
                string header = item.line + ":" + item.point + " [" + item.ftype + "/" + item.size + "byte]";
                _out.write(header);
            }
            _out.write("\r\n");

            return bytesWritten;
        }
    }
    #endregion
}
