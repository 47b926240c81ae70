/*
 * Decodes one digital-output log record from a binary source and writes it back out as binary
 * layouts or as CSV text. import fills record_arr and every field from a 72-byte prefix (8-byte
 * record number, 8-byte timestamp, 56 info bytes) followed by the item data; all export paths read
 * those fields, so import must run first. export chooses the writer from the format. The full
 * binary layout copies record_arr after its first 8 bytes and pads it, the detail layout rebuilds
 * the 64 detail bytes from the fields, and the CSV writers produce a row and its header.
 */
namespace RALDARA.FtpLogRetrieval.Logs.RecordObjs
{

    using System;
    using RALDARA.FtpLogRetrieval.Utilities;
    using RALDARA.Utilities.IO;
    using RALDARA.Utilities;

    using LOG_REC = ProgrammableSettings.ps_ItemLogTemplate.LogItem;

    /// <summary>
    /// Every bit map here is two bytes wide with LITTLE_ENDIAN bit order, and records are sized by
    /// an rd_DO_RecordObj descriptor.
    /// </summary>
    public class DO_RecordObj : Int_RecordObj
    {
        /// <summary>
        /// Cast straight from info byte 0; a byte outside 1 to 3 becomes an unnamed value whose
        /// ToString is just the number.
        /// </summary>
        public enum STAGE : int
        {
            S1_TRIGGER = 1,
            S2_CMD = 2,
            S3_CONFIRM = 3
        }

        /// <summary>
        /// Members count up from 0 (MOD1_R1) to 15 (MOD4_R4), four per module; info byte 39 is cast
        /// to this, so 0xff reads as NONE and other unlisted bytes stay unnamed numbers.
        /// </summary>
        public enum CMD_TARGET : int
        {
            MOD1_R1, MOD1_R2, MOD1_R3, MOD1_R4,
            MOD2_R1, MOD2_R2, MOD2_R3, MOD2_R4,
            MOD3_R1, MOD3_R2, MOD3_R3, MOD3_R4,
            MOD4_R1, MOD4_R2, MOD4_R3, MOD4_R4,
            NONE = 0xff
        }

        public bool continuous;
        public STAGE reason;
        public BitFlagMap valid_bits;
        public BitFlagMap[] relay_logic_inputs;
        public BitFlagMap[] relay_logic_outputs;
        public BitFlagMap cur_state;
        public BitFlagMap prev_state;
        public BitFlagMap desired_state;
        public CMD_TARGET cmd_target;
        /// <summary>
        /// Raw info byte 40, written as hex in CSV.
        /// </summary>
        public byte cmd_state;
        public BitFlagMap state_change_success;
        /// <summary>
        /// Info bytes 43 to 55, written back unchanged by the detail export.
        /// </summary>
        public byte[] reserved;

        /// <summary>
        /// Returns the number of parsed items, or the ErrorLog.report result when reading
        /// rec_desc.record_size bytes returns zero or less.
        /// </summary>
        public override int import(FileInterface arr)
        {
            byte[] utilTimestamp = new byte[8];
            byte[] recordNum = new byte[8];
            byte[] info_flags = new byte[56];

            if (arr.read(out this.record_arr, (int)this.rec_desc.record_size) <= 0)
            {
                return ErrorLog.report(ERROR_CODES.UNABLE_TO_READ_FILE, 1, "Read limit record failed.");
            }

            System.Array.Copy(this.record_arr, 0, recordNum, 0, 8);
            System.Array.Copy(this.record_arr, 8, utilTimestamp, 0, 8);
            System.Array.Copy(this.record_arr, 16, info_flags, 0, 56);

            //record info
            this._record_num = util.ToUInt32(recordNum, 0, true);

            this._timestamp = util.toDate(utilTimestamp);
            // The continuous flag is the top bit of timestamp byte 7; toDate still receives all
            // eight bytes.
            this.continuous = ((utilTimestamp[7] >> 7) & 0x1) == 1;

            //record objects
            this.valid_bits = new BitFlagMap(2); this.valid_bits.bit_order = BitFlagMap.BITFLAGMAP_ORDER.LITTLE_ENDIAN;

            // Each map gets its LITTLE_ENDIAN order right after creation, before _set fills it
            // below.
            this.relay_logic_inputs = new BitFlagMap[8];
            for (var mod = 0; mod < 8; mod++)
            {
                this.relay_logic_inputs[mod] = new BitFlagMap(2);
                this.relay_logic_inputs[mod].bit_order = BitFlagMap.BITFLAGMAP_ORDER.LITTLE_ENDIAN;
            }

            // Seven output maps against eight input maps; the info offsets used below depend on
            // these counts.
            this.relay_logic_outputs = new BitFlagMap[7];
            for (var mod = 0; mod < 7; mod++)
            {
                this.relay_logic_outputs[mod] = new BitFlagMap(2);
                this.relay_logic_outputs[mod].bit_order = BitFlagMap.BITFLAGMAP_ORDER.LITTLE_ENDIAN;
            }

            this.cur_state = new BitFlagMap(2); this.cur_state.bit_order = BitFlagMap.BITFLAGMAP_ORDER.LITTLE_ENDIAN;
            this.prev_state = new BitFlagMap(2); this.prev_state.bit_order = BitFlagMap.BITFLAGMAP_ORDER.LITTLE_ENDIAN;
            this.desired_state = new BitFlagMap(2); this.desired_state.bit_order = BitFlagMap.BITFLAGMAP_ORDER.LITTLE_ENDIAN;
            this.state_change_success = new BitFlagMap(2); this.state_change_success.bit_order = BitFlagMap.BITFLAGMAP_ORDER.LITTLE_ENDIAN;

            this.reserved = new byte[13];

            // Info byte layout: 0 reason, 1-2 valid_bits, 3-18 inputs, 19-32 outputs, 33-38
            // current, previous and desired state, 39 target, 40 cmd_state, 41-42 success, 43-55
            // reserved, 56 bytes in all.
            this.reason = (STAGE)info_flags[0];

            this.valid_bits._set(info_flags, 1);

            for (var m = 0; m < 8; m++)
            {
                // Input m starts at 3 + 2m, so the eighth map (m = 7) takes bytes 17 and 18.
                this.relay_logic_inputs[m]._set(info_flags, 3 + (m * 2));
            }
            for (var m = 0; m < 7; m++)
            {
                // Output m starts at 19 + 2m, so the last one (m = 6) ends at byte 32.
                this.relay_logic_outputs[m]._set(info_flags, 19 + (m * 2));
            }

            this.cur_state._set(info_flags, 33);
            this.prev_state._set(info_flags, 35);
            this.desired_state._set(info_flags, 37);

            this.cmd_target = (CMD_TARGET)info_flags[39];
            this.cmd_state = info_flags[40];

            this.state_change_success._set(info_flags, 41);

            System.Array.Copy(info_flags, 43, this.reserved, 0, 13);

            //item records
            int sizeOfRecords = (int)((rd_DO_RecordObj)_rec_desc).size_record_data;
            byte[] temp = new byte[sizeOfRecords];
            // Item data starts at 72, the 16 header bytes plus the 56 info bytes, matching the
            // descriptor's 8-byte header and 64-byte details.
            System.Array.Copy(this.record_arr, 64 + 8, temp, 0, sizeOfRecords);

            this.items = this._rec_desc.items;
            int cur_size = 0;
            // Items are parsed back to back, each at the running total of the sizes before it.
            for (int i = 0; i < this.items.Length; i++)
            {
                this.items[i].Parse(temp, cur_size, true);
                cur_size += (int)this.items[i].size;
            }

            if (Settings.auto_store_binary)
            {
                _export_record_arr();
            }

            return this.items.Length;
        }

        #region export

        /// <summary>
        /// Writes util.subarr(record_arr, 8) with a length of record_arr.Length - 8, leaving out
        /// the record-number bytes, then zero padding; write results are not checked and the padded
        /// size is returned.
        /// </summary>
        protected int export_NBL_LOG_RECORD(FileInterface arr)
        {
            uint sizeOfRecord = (uint)(this.record_arr.Length - 8);
            arr.write(util.subarr(this.record_arr, 8), (int)sizeOfRecord);
            
            // E.g. a 92-byte record_arr gives 84 bytes, and zeros fill the gap up to
            // round_to_power(84, 2).
            int maxSpace = (int)util.round_to_power(sizeOfRecord, 2);
            int toFill = (int)(maxSpace - sizeOfRecord);
            arr.write(new byte[toFill], toFill);
            sizeOfRecord += (uint)toFill;

            return (int)sizeOfRecord;
        }

        /// <summary>
        /// Rebuilds the detail block from the fields: 8 + 1 + 2 + 16 + 14 + 6 + 1 + 1 + 2 + 13 = 64
        /// bytes, the constant returned once the timestamp write succeeded; later write results are
        /// ignored.
        /// </summary>
        protected int export_NBL_LOG_RECORD_DET(FileInterface arr)
        {
            int ret = arr.write(util.toArr(this._timestamp), 8);
            if (ret <= 0)
                return -10;

            // reason and cmd_target go out as single bytes, so their numeric values are kept even
            // when they match no enum member.
            arr.write(util.toArr((byte)(int)this.reason), 1);

            arr.write(this.valid_bits.toArr(), 2);

            for (var m = 0; m < 8; m++)
            {
                arr.write(this.relay_logic_inputs[m].toArr(), 2);
            }
            for (var m = 0; m < 7; m++)
            {
                arr.write(this.relay_logic_outputs[m].toArr(), 2);
            }
            arr.write(this.cur_state.toArr(), 2);
            arr.write(this.prev_state.toArr(), 2);
            arr.write(this.desired_state.toArr(), 2);

            arr.write(util.toArr((byte)(int)this.cmd_target), 1);
            arr.write(util.toArr(this.cmd_state), 1);

            arr.write(this.state_change_success.toArr(), 2);
            arr.write(this.reserved, 13);

            if (ret > 0)
                return 64;

            return ret;
        }

        /// <summary>
        /// Timestamp and items only, without the info bytes; -10, -11 and -12 report a failed
        /// timestamp, item or padding write.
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

            int initialRecordSize = (int)sizeOfRecord;
            // Padding is added only when round_to_power exceeds the current size.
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
        /// Unlisted formats return -1 without writing anything.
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
        /// Writes one CSV row in the column order of _export_CSV_HEADER, reopening the output
        /// write-only if needed and rejecting a record_arr shorter than 24 bytes with INVALID_SIZE.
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

            ret = _out.write("'" + util.toHex(this.record_num) + ", ");
            ret |= _out.write(util.ToString(this.timestamp) + ", ");

            ret |= (_out.write(this.continuous.ToString() + ", "));
            // reason and cmd_target are written by enum name, or as a number when the byte matched
            // no member.
            ret |= (_out.write(this.reason.ToString() + ", "));
            ret |= (_out.write("'" + this.valid_bits.ToString() + ", "));
            ret |= (_out.write("'"));

            // All input maps share one quoted column, each followed by a space; the outputs below
            // are written the same way.
            for (var j = 0; j < this.relay_logic_inputs.Length; j++)
            {
                ret |= _out.write(this.relay_logic_inputs[j].ToString() + " ");
            }

            ret |= (_out.write(", "));
            ret |= (_out.write("'"));

            for (var j = 0; j < this.relay_logic_outputs.Length; j++)
            {
                ret |= _out.write(this.relay_logic_outputs[j].ToString() + " ");
            }

            ret |= (_out.write(", "));
            ret |= (_out.write("'" + this.cur_state.ToString() + ", "));
            ret |= (_out.write("'" + this.prev_state.ToString() + ", "));
            ret |= (_out.write("'" + this.desired_state.ToString() + ", "));

            ret |= (_out.write(this.cmd_target.ToString() + ", "));
            ret |= (_out.write("'" + util.toHex(this.cmd_state) + ", "));

            ret |= (_out.write("'" + this.state_change_success.ToString()));

            // Item write results are not ORed into ret.
            for (var i = 0; i < this.items.Length; i++)
            {
                _out.write(", ");
                _out.write(this.items[i].ToString());
            }

            ret |= _out.write("\r\n");

            return ret;
        }

        /// <summary>
        /// Header with thirteen fixed columns, then one label per item taken by index from the
        /// device's item log template for this log type, so the template needs at least as many
        /// items as this record. Returns only the first write's result.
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

            ret = _out.write("int_index, timestamp, continuous, reason, valid_bits, logic_inputs, logic_outputs, " +
                        "cur_lock_state, prev_lock_state, desired_state, cmd_target, cmd_state, state_change");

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
