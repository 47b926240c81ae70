/*
 * Decodes one digital-input log record from a binary source and writes it back out as binary
 * layouts or as CSV text. import must run first: it fills record_arr, the record number, the
 * timestamp, the continuous flag, the input bit maps and the parsed items, and every export method
 * reads those members. export picks a writer from the requested format. The binary writers start
 * at the timestamp and leave out the record number, and two of them pad with zeros up to
 * round_to_power of their size. The CSV writers emit one row, or a matching header row labelled
 * from the device's item log template.
 */
namespace RALDARA.FtpLogRetrieval.Logs.RecordObjs
{

    using System;
    using RALDARA.FtpLogRetrieval.Utilities;
    using RALDARA.Utilities.IO;
    using RALDARA.Utilities;

    using LOG_REC = ProgrammableSettings.ps_ItemLogTemplate.LogItem;

    /// <summary>
    /// Record layout read by import: bytes 0-7 record number, 8-15 timestamp, 16-23 flag bytes,
    /// then size_record_data bytes of item values starting at offset 24.
    /// </summary>
    public class DI_RecordObj : Int_RecordObj
    {

        /// <summary>
        /// Taken from the top bit of the last timestamp byte; toDate still receives all eight
        /// timestamp bytes with that bit in place.
        /// </summary>
        public bool continuous;
        public BitFlagMap int_input_states;
        /// <summary>
        /// Four one-byte maps, one per external module, filled from flag bytes 1 to 4 in module
        /// order.
        /// </summary>
        public BitFlagMap[] ext_input_states;
        public BitFlagMap ext_valid;
        /// <summary>
        /// Flag bytes 6 and 7, kept so the binary exports can write them back unchanged.
        /// </summary>
        public byte[] reserved;

        /// <summary>
        /// Reads exactly rec_desc.record_size bytes, so the descriptor must be initialised first;
        /// returns the number of items parsed, or the ErrorLog.report result when the read returns
        /// zero or less.
        /// </summary>
        public override int import(FileInterface arr)
        {
            byte[] utilTimestamp = new byte[8];
            byte[] recordNum = new byte[8];
            byte[] flags = new byte[8];

            if (arr.read(out this.record_arr, (int)this.rec_desc.record_size) <= 0)
            {
                return ErrorLog.report(ERROR_CODES.UNABLE_TO_READ_FILE, 1, "Read limit record failed.");
            }

            System.Array.Copy(this.record_arr, 0, recordNum, 0, 8);
            System.Array.Copy(this.record_arr, 8, utilTimestamp, 0, 8);
            System.Array.Copy(this.record_arr, 16, flags, 0, 8);

            //record info
            this._record_num = util.ToUInt32(recordNum, 0, true);
            this._timestamp = util.toDate(utilTimestamp);
            // E.g. a timestamp whose byte 7 is 0x80 or higher marks the record as continuous.
            this.continuous = ((utilTimestamp[7] >> 7) & 0x1) == 1;

            //record objects
            this.int_input_states = new BitFlagMap(1);

            this.ext_input_states = new BitFlagMap[4];
            for (var mod = 0; mod < 4; mod++)
            {
                this.ext_input_states[mod] = new BitFlagMap(1);
            }
            this.ext_valid = new BitFlagMap(1);
            this.reserved = new byte[2];

            // Flag byte 0 is the internal inputs, bytes 1 to 4 the external modules, byte 5 the
            // validity map.
            this.int_input_states._set(flags, 0);
            for (var mod = 0; mod < 4; mod++)
            {
                this.ext_input_states[mod]._set(flags, 1 + mod);
            }
            this.ext_valid._set(flags, 5);

            System.Array.Copy(flags, 6, this.reserved, 0, 2);

            //item records
            int sizeOfRecords = (int)((rd_DI_RecordObj)_rec_desc).size_record_data;
            byte[] temp = new byte[sizeOfRecords];
            System.Array.Copy(this.record_arr, 24, temp, 0, sizeOfRecords);

            this.items = this._rec_desc.items;
            int cur_size = 0;
            // Items are packed back to back: each Parse starts where the previous sizes end, so
            // sizes 4 and 2 parse at offsets 0 and 4.
            for (int i = 0; i < this.items.Length; i++)
            {
                this.items[i].Parse(temp, cur_size, true);
                cur_size += (int)this.items[i].size;
            }

            // When enabled, the raw record is also stored through _export_record_arr after
            // parsing.
            if (Settings.auto_store_binary)
            {
                _export_record_arr();
            }

            return this.items.Length;
        }

        #region export

        /// <summary>
        /// Writes the timestamp, the eight flag bytes and every item, then zero padding; returns
        /// the padded size, or -10 if the timestamp write fails, since only that first write
        /// decides the return value.
        /// </summary>
        protected int export_NBL_LOG_RECORD(FileInterface arr)
        {
            int ret = arr.write(util.toArr(this._timestamp), 8);
            if (ret <= 0)
                return -10;

            arr.write(this.int_input_states.toArr(), 1);
            for (var mod = 0; mod < 4; mod++)
            {
                arr.write(this.ext_input_states[mod].toArr(), 1);
            }
            arr.write(this.ext_valid.toArr(), 1);
            arr.write(this.reserved, 2);

            // 16 counts the 8 timestamp bytes and the 8 flag bytes just written.
            uint sizeOfRecord = 16;
            for (var i = 0; i < this.items.Length; i++)
            {
                ret = arr.write(this.items[i].ToArr(true), (int)this.items[i].size);
                sizeOfRecord += this.items[i].size;
            }

            // E.g. items of 4 and 6 bytes give 16 + 10 = 26; the gap between 26 and
            // round_to_power(26, 2) is written as zeros and added to the result.
            int maxSpace = (int)util.round_to_power(sizeOfRecord, 2);
            int toFill = (int)(maxSpace - sizeOfRecord);
            ret = arr.write(new byte[toFill], toFill);
            sizeOfRecord += (uint)toFill;

            return (int)sizeOfRecord;
        }

        /// <summary>
        /// Same timestamp and flag bytes as the full layout but no items and no padding; ret still
        /// holds the timestamp write's result at the check, so once past the -10 return it yields
        /// the constant 32.
        /// </summary>
        protected int export_NBL_LOG_RECORD_DET(FileInterface arr)
        {
            int ret = arr.write(util.toArr(this._timestamp), 8);
            if (ret <= 0)
                return -10;

            arr.write(this.int_input_states.toArr(), 1);
            for (var mod = 0; mod < 4; mod++)
            {
                arr.write(this.ext_input_states[mod].toArr(), 1);
            }
            arr.write(this.ext_valid.toArr(), 1);
            arr.write(this.reserved, 2);

            if (ret > 0)
                return 32;

            return ret;
        }

        /// <summary>
        /// Timestamp followed by the items only, without flag bytes; returns -10, -11 or -12 when
        /// the timestamp, an item or the padding write fails.
        /// </summary>
        protected int export_NBL_LOG_RECORD_SS(FileInterface arr)
        {
            int ret = arr.write(util.toArr(this._timestamp), 8);
            if (ret <= 0)
                return -10;

            uint sizeOfRecord = 8;
            for (var i = 0; i < this.items.Length; i++)
            {
                ret = arr.write(this.items[i].ToArr(true), (int)this.items[i].size);
                sizeOfRecord += this.items[i].size;

                if (ret <= 0)
                    return -11;
            }

            // Padding is written only when round_to_power gives more than the current size;
            // otherwise the unpadded size is returned.
            int initialRecordSize = (int)sizeOfRecord;
            int toWrite = (int)(util.round_to_power(initialRecordSize, 2));
            if (toWrite > initialRecordSize)
            {
                toWrite -= initialRecordSize;
                byte[] empty = new byte[toWrite];
                ret = arr.write(empty, toWrite);
                if (ret <= 0)
                {
                    return -12;
                }
                else
                {
                    return (int)(initialRecordSize + toWrite);
                }
            }

            return initialRecordSize;
        }

        /// <summary>
        /// Any format not listed returns -1 without writing anything.
        /// </summary>
        public override int export(FileInterface arr, EXPORT_FORMAT format)
        {
            switch (format)
            {
                case EXPORT_FORMAT.NBL_LOG_RECORD:
                    return export_NBL_LOG_RECORD(arr);
                case EXPORT_FORMAT.NBL_LOG_RECORD_DET:
                    return export_NBL_LOG_RECORD_DET(arr);
                case EXPORT_FORMAT.NBL_LOG_RECORD_SS:
                    return export_NBL_LOG_RECORD_SS(arr);
                case EXPORT_FORMAT.TEXT_FILE_CSV:
                    return this._export_CSV(arr);
                case EXPORT_FORMAT.TEXT_FILE_CSV_HEADER:
                    return this._export_CSV_HEADER(arr);
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Writes one CSV row whose columns follow _export_CSV_HEADER; the output is reopened in
        /// write-only mode unless already open that way, and a record_arr shorter than 24 bytes is
        /// rejected with INVALID_SIZE.
        /// </summary>
        protected int _export_CSV(FileInterface _out)
        {
            int ret;
            if (_out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY)
            {
                _out.mode = FI_OPEN_MODE.WRITE_ONLY;
                ret = _out.open();
                if (ret <= 0)
                {
                    return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE);
                }
            }

            if (this.record_arr == null || this.record_arr.Length < 24)
            {
                return ErrorLog.report(ERROR_CODES.INVALID_SIZE);
            }

            //csv, flags are binary
            ret = _out.write("'" + util.toHex(this.record_num) + ", ");
            // Write results are ORed into ret; the item writes further down are not included.
            ret |= _out.write(util.ToString(this.timestamp) + ", ");
            ret |= (_out.write("'" + this.int_input_states.ToString() + ", "));
            ret |= (_out.write("'"));

            // The four external module maps share one quoted column, written back to back with no
            // separator.
            for (var j = 0; j < this.ext_input_states.Length; j++)
            {
                ret |= _out.write(this.ext_input_states[j].ToString());
            }
            ret |= _out.write(", ");

            ret |= _out.write("'" + this.ext_valid.ToString());

            //item records
            for (var i = 0; i < this.items.Length; i++)
            {
                _out.write(", ");
                _out.write(this.items[i].ToString());
            }

            ret |= _out.write("\r\n");

            return ret;
        }

        /// <summary>
        /// Header row: five fixed columns, then one label per item in the form line:point
        /// [ftype/sizebyte], fetched by item index from the device's item log template for this log
        /// type, so the template needs at least as many items as this record. Returns the result of
        /// the first write only.
        /// </summary>
        protected int _export_CSV_HEADER(FileInterface _out)
        {
            int ret;
            if (_out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY)
            {
                _out.mode = FI_OPEN_MODE.WRITE_ONLY;
                ret = _out.open();
                if (ret <= 0)
                {
                    return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE);
                }
            }

            ret = _out.write("int_index, timestamp, int_input, ext_inputs, ext_valid");

            //item records
            for (var i = 0; i < this.items.Length; i++)
            {
                _out.write(", ");
                LOG_REC REC = GLOBALS.device.ps.get_item_log(this._rec_desc.log_type).items[i];
                string temp = REC.line + ":" + REC.point + " [" + REC.ftype + "/" + REC.size + "byte]";
                _out.write(temp);
            }

            _out.write("\r\n");

            return ret;
        }

        #endregion export

    }

}
