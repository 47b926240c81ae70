/*
 * Describes and decodes digital output log records. rd_DO_RecordObj is the per-log descriptor:
 * init reads the item list from ProgrammableSettings and sizes a record as an 8-byte header, 64
 * bytes of details and the summed item sizes. init must run before any record is imported, because
 * DO_RecordObj.import takes both its read size and its items from the descriptor. Import splits
 * out the record number, timestamp, relay lockout words and command fields, then parses each item
 * from byte 72. Export writes raw NBL bytes, a rebuilt details block, a timestamp-plus-items
 * snapshot, or a CSV row whose columns follow _export_CSV_HEADER.
 */
using System;
using RALDARA.Utilities;
using RALDARA.Utilities.IO;
using RALDARA.LogRetrieval;

namespace RALDARA.LogRetrieval.Logs.RecordObjs
{
    public class rd_DO_RecordObj : rd_Int_RecordObj
    {
        #region properties
        /// <summary>
        /// Bytes between the 8-byte header and the item data; init sets this to 64.
        /// </summary>
        public long size_record_details;
        #endregion properties

        #region overrides

        /// <summary>
        /// Example: items of 4, 4 and 2 bytes give 8 + 64 + 10 = 82 bytes per record, the count
        /// that DO import reads.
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
            get { return this._log_type; }
            // Any value other than DIGITAL_OUTPUT is ignored without error and the previous log
            // type is kept, so the LOG_TYPES constructor only takes effect for that one type.
            set
            {   // value can only be the following
                LOG_TYPES[] check_arr = { LOG_TYPES.DIGITAL_OUTPUT };
                for (int i = 0; i < check_arr.Length; i++)
                    if (check_arr[i] == value)
                    {   //check it's within range
                        this._log_type = value;
                        break;
                    }
            }
        }
        #endregion overrides

        /// <summary>
        /// Queries item descriptors for the current log type, so log_type must be set first;
        /// returns 0 on success.
        /// </summary>
        public override int init(ProgrammableSettings ps)
        {
            this._items = (FTypeItem[])ps.get_item_log(this._log_type).query_ItemDescriptors();
            this.size_record_header = 8;
            this.size_record_details = 64;
            this.size_record_data = FTypeItemFactory.get_ftype_list_size(this._items);

            return 0;// task completed successfuly
        }


        public rd_DO_RecordObj() { }
        public rd_DO_RecordObj(LOG_TYPES logtype)
        {
            this.log_type = logtype;
        }
    }

    /// <summary>
    /// One decoded digital output record; it relies on rec_desc being an initialized
    /// rd_DO_RecordObj for its read size and its items.
    /// </summary>
    [Serializable]
    public class DO_RecordObj : Int_RecordObj
    {
        #region properties
        public bool continuous;
        public STAGE reason;
        public BitFlagMap valid_bits;
        public BitFlagMap[] relay_logic_inputs;
        public BitFlagMap[] relay_logic_outputs;
        public BitFlagMap cur_state;
        public BitFlagMap prev_state;
        public BitFlagMap desired_state;
        public CMD_TARGET cmd_target;
        public byte cmd_state;
        public BitFlagMap state_change_success;
        public byte[] reserved;
        #endregion properties

        #region overrides
        /// <summary>
        /// Record layout: bytes 0-7 hold the record number (first four bytes, MSB), 8-15 the
        /// timestamp, 16-71 the 56 details bytes copied to rec_det, and 72 onward the items. Within
        /// rec_det: reason at 0, valid bits 1-2, eight input words 3-18, seven output words 19-32,
        /// current, previous and desired states 33-38, target 39, state 40, success word 41-42 and
        /// reserved bytes 43-55, filling all 56 bytes. Returns the item count or the read error.
        /// </summary>
        public override int import(FileInterface arr)
        {
            byte[] t_arr = new byte[8];
            byte[] n_arr = new byte[8];
            byte[] rec_det = new byte[8 * 7];

            if (arr.read(out record_arr, (int)this.rec_desc.record_size) <= 0)
                return ErrorLog.report(ERROR_CODES.UNABLE_TO_READ_FILE, 1, "Read limit record failed.");

            Array.Copy(this.record_arr, 0, n_arr, 0, 8);
            Array.Copy(this.record_arr, 8, t_arr, 0, 8);
            Array.Copy(this.record_arr, 16, rec_det, 0, 8 * 7);
            this._record_num = RALDARA.Utilities.util.ToUInt32(n_arr, 0, true);
            // The timestamp bytes are decoded whole, and the top bit of their last byte (record
            // byte 15) is also read as the continuous flag just below.
            this._timestamp = RALDARA.Utilities.util.toDate(t_arr);

            //details
            continuous = ((t_arr[7] >> 7) & 1) == 1;
            // Each two-byte word is held as a little-endian BitFlagMap. All of them are recreated
            // on every import, so values from an earlier record never carry over.
            valid_bits = new BitFlagMap(2);
            valid_bits.bit_order = BitFlagMap.BITFLAGMAP_ORDER.LITTLE_ENDIAN;
            relay_logic_inputs = new BitFlagMap[8];
            for (int i = 0; i < 8; i++) { relay_logic_inputs[i] = new BitFlagMap(2); relay_logic_inputs[i].bit_order = BitFlagMap.BITFLAGMAP_ORDER.LITTLE_ENDIAN; }
            relay_logic_outputs = new BitFlagMap[7];
            for (int i = 0; i < 7; i++) { relay_logic_outputs[i] = new BitFlagMap(2); relay_logic_outputs[i].bit_order = BitFlagMap.BITFLAGMAP_ORDER.LITTLE_ENDIAN; }
            cur_state = new BitFlagMap(2);
            cur_state.bit_order = BitFlagMap.BITFLAGMAP_ORDER.LITTLE_ENDIAN;
            prev_state = new BitFlagMap(2);
            prev_state.bit_order = BitFlagMap.BITFLAGMAP_ORDER.LITTLE_ENDIAN;
            desired_state = new BitFlagMap(2);
            desired_state.bit_order = BitFlagMap.BITFLAGMAP_ORDER.LITTLE_ENDIAN;
            state_change_success = new BitFlagMap(2);
            state_change_success.bit_order = BitFlagMap.BITFLAGMAP_ORDER.LITTLE_ENDIAN;
            reserved = new byte[13];

            reason = (STAGE)rec_det[0];
            valid_bits._set(rec_det, 1);
            // Input words start at details offset 3 and step by 2; the output words start after
            // the 16 input bytes.
            for (int i = 0; i < 8; i++)
                relay_logic_inputs[i]._set(rec_det, 3 + i * 2);
            for (int i = 0; i < 7; i++)
                relay_logic_outputs[i]._set(rec_det, 3 + 16 + i * 2);
            cur_state._set(rec_det, 3 + 16 + 14);
            prev_state._set(rec_det, 3 + 16 + 16);
            desired_state._set(rec_det, 3 + 16 + 18);
            cmd_target = (CMD_TARGET)rec_det[3 + 16 + 20];
            cmd_state = rec_det[3 + 16 + 21];
            state_change_success._set(rec_det, 3 + 16 + 22);
            Array.Copy(rec_det, 3 + 16 + 24, reserved, 0, 13);

            rd_DO_RecordObj temp_rec_desc = (rd_DO_RecordObj)(this._rec_desc);
            int size_arr = (int)temp_rec_desc.size_record_data;
            byte[] arr_items = new byte[size_arr];
            // Items begin after the 8-byte header and the 32 + 32 = 64 details bytes. Each Parse
            // gets reverse set to true, and the offset advances by the item's size, so the item
            // order must match the descriptor's.
            Array.Copy(this.record_arr, 8 + 32 + 32, arr_items, 0, size_arr);
            this.items = this._rec_desc.items;
            int arr_idx = 0;
            for (int i = 0; i < this.items.Length; i++)
            {
                items[i].Parse(arr_items, arr_idx, true);
                arr_idx += (int)(items[i].size);
            }
            if (RALDARA.LogRetrieval.Utilities.Settings.auto_store_binary) this._export_record_arr();

            return this.items.Length;
        }


        protected int export_NBL_LOG_RECORD(FileInterface arr)
        {
            // Writes the record minus its 8-byte record-number header, then zero padding up to
            // util.round_to_power(data_size, 2), and returns the padded length.
            uint data_size = (uint)(record_arr.Length - 8);
            arr.write(util.subarr(record_arr, 8), (int)(data_size));
            int rnd_to_2 = (int)util.round_to_power(data_size, 2);
            int pad_length = (rnd_to_2 - (int)data_size);
            arr.write(new byte[pad_length], pad_length);
            data_size += (uint)(pad_length);
            return (int)data_size;
        }
        /// <summary>
        /// Writes the details block field by field in the order of the struct sketch below: 8
        /// timestamp bytes plus 56 detail bytes, 64 bytes in all. Only the timestamp write affects
        /// the return value: -10 on failure, 32 otherwise.
        /// </summary>
        protected int export_NBL_LOG_RECORD_DET(FileInterface arr)
        {
            int b;
            /*
            typedef struct {
                RALDARA_InternalLogHeader log_header; 	// This is common to all record types.
                RALDARA_DigitalOutputDetails details;	// see below
                RALDARA_ItemRecord item[7]; 	// item-type RC_ITEM_Based_Rec
            } RALDARA_DigitalOutputRecord;

            typedef struct {
                RALDARA_DATETIME timestamp ; // bytes 0 - 8
                RALDARA_DIRECTORY reason; // byte 9, RALDARA_DO_REASON value
                RALDARA_WORD output_valid_bits; // byte 10 - 11 see below (ValidOutputBits)
                RALDARA_WORD input_lockout_logic[8]; // byte 12 - 27 see below (InpLockLogic)
                RALDARA_WORD output_lockout_logic[7];// byte 28 - 41 see below(OutLockLogic)
                RALDARA_WORD current_lockout_state;  // byte 42 - 43 see below (LockOutState)
                RALDARA_WORD previous_lockout_state; // byte 44 - 45 see below (LockOutState)
                RALDARA_WORD desired_lockout_state;  // byte 46 - 47 see below (LockOutState)
                byte command_target; // byte 48 RALDARA_DigitalOut_Target
                byte command_state; // byte 49 RALDARA_DigitalOut_Target State, 1 = open, 2 = close
                RALDARA_WORD state_change_success; // byte 50 - 51, set if commands are successful
                byte reserved[13]; // 52 - 64
            } RALDARA_DigitalOutputDetails ;
            */
            b = arr.write(RALDARA.Utilities.util.toArr(this._timestamp), 8);
            if (b <= 0) return -10;
            arr.write(RALDARA.Utilities.util.toArr((byte)(int)(this.reason)), 1);
            arr.write(this.valid_bits.toArr(), 2);
            for (int i = 0; i < 8; i++)
                arr.write(this.relay_logic_inputs[i].toArr(), 2);
            for (int i = 0; i < 7; i++)
                arr.write(this.relay_logic_outputs[i].toArr(), 2);
            arr.write(this.cur_state.toArr(), 2);
            arr.write(this.prev_state.toArr(), 2);
            arr.write(this.desired_state.toArr(), 2);
            arr.write(RALDARA.Utilities.util.toArr((byte)(int)(this.cmd_target)), 1);
            arr.write(RALDARA.Utilities.util.toArr(this.cmd_state), 1);
            arr.write(this.state_change_success.toArr(), 2);
            arr.write(this.reserved, 13);
            if (b > 0)
                return 32;
            else
                return b;
        }

        /// <summary>
        /// Snapshot form: the timestamp, then each item MSB-first, padded with zeros to the rounded
        /// size. Errors are -10 for the timestamp, -11 for an item and -12 for the padding;
        /// otherwise the returned byte count includes the padding.
        /// </summary>
        protected int export_NBL_LOG_RECORD_SS(FileInterface arr)
        {
            int b;
            b = arr.write(RALDARA.Utilities.util.toArr(this._timestamp), 8);
            if (b <= 0) return -10;
            uint current_record_size = 8;
            for (int i = 0; i < this.items.Length; i++)
            {
                b = arr.write(this.items[i].ToArr(true), (int)(this.items[i].size));
                current_record_size += (this.items[i].size);
                if (b <= 0) return -11;
            }
            int rec_sz = (int)(current_record_size);
            int rnd_to_2 = (int)util.round_to_power(rec_sz, 2);
            // Padding is written only when rounding raised the size; a size that is already
            // rounded is returned unchanged.
            if (rnd_to_2 > rec_sz)
            {
                rnd_to_2 -= rec_sz;
                byte[] pad = new byte[rnd_to_2];
                b = arr.write(pad, rnd_to_2);
                if (b <= 0) return -12;
                return rec_sz + rnd_to_2;
            }
            return rec_sz;
        }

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
        /// Opens the file for writing when needed and requires a record_arr of at least 24 bytes,
        /// so import must have run. Each write result is OR-ed into result, except the item cells.
        /// </summary>
        protected int _export_CSV(FileInterface _out)
        { // if csv, assume that is a text file
            int result;
            if (_out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY)
            {
                _out.mode = FI_OPEN_MODE.WRITE_ONLY;
                result = _out.open();
                if (result <= 0)
                    return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE);
            }
            if (record_arr == null || record_arr.Length < 24) return ErrorLog.report(ERROR_CODES.INVALID_SIZE);

            // A leading apostrophe on the hex and bit-string cells makes spreadsheet programs keep
            // them as text.
            result = _out.write("'" + util.toHex(record_num) + ", ");
            result |= _out.write(util.ToString(this.timestamp) + ", ");
            result |= _out.write(this.continuous + ", ");
            result |= _out.write(this.reason + ", ");
            result |= _out.write("'" + this.valid_bits.ToString() + ", ");
            result |= _out.write("'");
            // All input words share one cell, separated by spaces; the output words below are
            // written the same way.
            for (int i = 0; i < this.relay_logic_inputs.Length; i++)
                result |= _out.write(this.relay_logic_inputs[i].ToString() + " ");
            result |= _out.write(", ");
            result |= _out.write("'");
            for (int i = 0; i < this.relay_logic_outputs.Length; i++)
                result |= _out.write(this.relay_logic_outputs[i].ToString() + " ");
            result |= _out.write(", ");
            result |= _out.write("'" + this.cur_state.ToString() + ", ");
            result |= _out.write("'" + this.prev_state.ToString() + ", ");
            result |= _out.write("'" + this.desired_state.ToString() + ", ");
            result |= _out.write(this.cmd_target + ", ");
            result |= _out.write("'" + RALDARA.Utilities.util.toHex(cmd_state) + ", ");
            result |= _out.write("'" + this.state_change_success.ToString());


            for (int i = 0; i < items.Length; i++)
            {
                _out.write(", ");
                _out.write(this.items[i].ToString());
            }
            result |= _out.write("\r\n");

            return result;
        }

        /// <summary>
        /// Thirteen fixed column names follow the order of _export_CSV's thirteen fields, then
        /// comes one name per item in the form line:point [ftype/size byte].
        /// </summary>
        protected int _export_CSV_HEADER(FileInterface _out)
        {
            int result;
            if (_out.state != FI_STATE.OPEN || _out.mode != FI_OPEN_MODE.WRITE_ONLY)
            {
                _out.mode = FI_OPEN_MODE.WRITE_ONLY;
                result = _out.open();
                if (result <= 0)
                    return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE);
            }
            result = _out.write("int_index, timestamp, continuous, reason, valid_bits, logic_inputs, logic_outputs, cur_lock_state, prev_lock_state, desired_state, cmd_target, cmd_state, state_change");

            for (int i = 0; i < items.Length; i++)
            {
                _out.write(", ");
                // Names are taken by index from the device's settings template for this log type,
                // so that template must list at least as many items as this record holds.
                ProgrammableSettings.ps_ItemLogTemplate.LogItem item = GLOBALS.device.ps.get_item_log(this._rec_desc.log_type).items[i];
                string disp_str = item.line + ":" + item.point + " [" + item.ftype + "/" + item.size + "byte]";
                _out.write(disp_str);
            }
            _out.write("\r\n");
            
            return result;
        }
        #endregion overrides
        

        public DO_RecordObj() { }



        /// <summary>
        /// Decoded from the reason byte at details offset 0.
        /// </summary>
        public enum STAGE
        {
            S1_TRIGGER = 1,
            S2_CMD = 2,
            S3_CONFIRM = 3
        }
        /// <summary>
        /// Values 0x00-0x0F cover four relays per module: value = (module - 1) * 4 + (relay - 1),
        /// so MOD3_R2 is 2 * 4 + 1 = 0x09. NONE is 0xFF. Decoded from details byte 39.
        /// </summary>
        public enum CMD_TARGET
        {
            MOD1_R1 = 0x00,
            MOD1_R2 = 0x01,
            MOD1_R3 = 0x02,
            MOD1_R4 = 0x03,
            MOD2_R1 = 0x04,
            MOD2_R2 = 0x05,
            MOD2_R3 = 0x06,
            MOD2_R4 = 0x07,
            MOD3_R1 = 0x08,
            MOD3_R2 = 0x09,
            MOD3_R3 = 0x0A,
            MOD3_R4 = 0x0B,
            MOD4_R1 = 0x0C,
            MOD4_R2 = 0x0D,
            MOD4_R3 = 0x0E,
            MOD4_R4 = 0x0F,
            NONE = 0xFF
        }
    }
}
