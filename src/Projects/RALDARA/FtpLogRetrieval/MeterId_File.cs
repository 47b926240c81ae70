/*
 * Reads the meter identity file and writes it back out as CSV text. import opens the FileInterface
 * read-only if needed, checks the 16-byte tag and the two version bytes, then hands the stream to
 * import_v1_1. That method consumes the remaining fields strictly in layout order, the same
 * offsets recorded in the serialization attributes. export supports only CSV: it opens the target
 * write-only and prints one "label, value" line per field, so import must run first for those
 * lines to carry values. CommRunVersion combines the two run-version strings into one number.
 */
namespace RALDARA.FtpLogRetrieval
{
    using System;
    using RALDARA.Utilities;
    using RALDARA.Utilities.IO;
    using RALDARA.FtpLogRetrieval.Logs;
    using RALDARA.FtpLogRetrieval.Logs.RecordObjs;
    using RALDARA.FtpLogRetrieval.Utilities;

    public class MeterId_File : RALDARA.Utilities.TypeSerializer
    {
        public const String METERID_FILE_NAME = "\\I\\METERID.BIN";

        /// <summary>
        /// Padded to 16 characters, the width of the tag field it is compared with in import.
        /// </summary>
        public const String METERID_FILE_TAG = "METER ID FILE   ";

        public const String METERID_FILE_FOOTER = "**ID";

        /* Offset 0 */
        [SerializeAttribute(array_size = 0x10, order = 0x0)]
        public String file_tag;

        [SerializeAttribute(order = 0x10)]
        public byte file_ver_major;

        [SerializeAttribute(order = 0x11)]
        public byte file_ver_minor;

        /// <summary>
        /// Fills offsets 0x12 to 0x1f, so meter_id starts at 0x20: 16 tag bytes + 2 version bytes +
        /// 14 = 32.
        /// </summary>
        [SerializeAttribute(array_size = 0x0e, order = 0x12)]
        public byte[] resv_a;

        /* Offset 32 */
        [SerializeAttribute(array_size = 16, order = 0x20)]
        public String meter_id;

        /// <summary>
        /// Eight raw bytes become hex text rather than characters; import_v1_1 uses util.toHex for
        /// this.
        /// </summary>
        [SerializeAttribute(array_size = 8, order = 0x30, read_func = "BCDString", write_func="BCDString")]
        public String serial_number;

        [SerializeAttribute(array_size = 4, order = 0x38)]
        public String comm_boot_ver;

        [SerializeAttribute(order = 0x3c)]
        public UInt64 compact_flash_size;

        [SerializeAttribute(array_size = 20, order = 0x44)]
        public String compact_flash_serial;

        [SerializeAttribute(array_size = 8, order = 0x58)]
        public String compact_flash_FAT_type;

        [SerializeAttribute(array_size = 4, order = 0x60)]
        public String comm_run_ver;

        [SerializeAttribute(array_size = 4, order = 0x64)]
        public String comm_run_build_ver;

        [SerializeAttribute(array_size = 2, order = 0x68)]
        public BitFlagMap comm_state;

        [SerializeAttribute(array_size=4, order = 0x6a)]
        public String dsp1_boot_ver;

        [SerializeAttribute(array_size = 4, order = 0x6e)]
        public String dsp1_run_ver;

        [SerializeAttribute(array_size = 2, order = 0x72)]
        public BitFlagMap dsp1_state;

        [SerializeAttribute(array_size = 2, order = 0x74)]
        public byte[] dsp2_run_type;

        [SerializeAttribute(array_size = 4, order = 0x76)]
        public String dsp2_run_ver;
        
        [SerializeAttribute(array_size = 4, order = 0x7a)]
        public String dsp2_id;

        [SerializeAttribute(array_size = 2, order = 0x7e, read_func="BCDString", write_func="BCDString")]
        public String fpga_ver;

        /// <summary>
        /// Eight bytes at 0x80, decoded by util.toDate in import_v1_1.
        /// </summary>
        [SerializeAttribute(order=0x80)]
        public DateTime current_time;

        [SerializeAttribute(array_size = 4, order = 0x88)]
        public BitFlagMap logs_resetting = new BitFlagMap(4);

        [SerializeAttribute(array_size = 4, order = 0x8c)]
        public String footer;

        public float CommRunVersion
        {
            get
            {
                // A parse failure is swallowed, and the property returns whatever v held at that
                // point. That is 0 if comm_run_ver fails, or the major part alone if only the
                // build string fails. Example: "12" and "345" give 12 + 345/1000, about 12.345.
                float v = 0;
                try
                {
                    v = float.Parse(comm_run_ver);
                    v = v + (float.Parse(comm_run_build_ver) / 1000.0f);
                }
                catch (Exception)
                {
                }
                return v;
            }
        }


        /// <summary>
        /// Must be called right after the tag and version bytes are read. Every read takes the next
        /// bytes in sequence, and the offsets in the comments assume the stream sits at 0x12.
        /// </summary>
        private int import_v1_1(FileInterface arr)
        {
            // Read results are ORed together. Once any read returns a negative value, r stays
            // negative and every later guarded assignment is skipped, while a zero return does not
            // clear an earlier positive r. The caller treats r > 0 as success.
            int r = 0;
            r |= arr.read(out resv_a, 0x0e);
            byte[] temparr;
            //Offset 32, Length 16 (0x10)
            r |= arr.read(out temparr, 0x10);
            if (r > 0)
            {
                meter_id = util.ToString(temparr, 0, 0x10);
            }
            //Offset 48, Length 8
            r |= arr.read(out temparr, 8);
            if (r > 0)
            {
                serial_number = util.toHex(temparr);
            }
            //Offset 56, Length 4
            r |= arr.read(out temparr, 4);
            if (r > 0)
            {
                comm_boot_ver = util.ToString(temparr, 0, 4);
            }
          

            //Offset 60, Length 8
            r |= arr.read(out temparr, 8);
            if (r > 0)
            {
                compact_flash_size = util.ToUInt64(temparr, 0, true);
            }
           

            //Offset 68, Length 20
            r |= arr.read(out temparr, 20);
            if (r > 0)
            {
                compact_flash_serial = util.ToString(temparr, 0, 20);
            }
            
            //Offset 88, Length 8
            r |= arr.read(out temparr, 8);
            if (r > 0)
            {
                compact_flash_FAT_type= util.ToString(temparr, 0, 8);
            }

            //Offset 96, Length 4
            r |= arr.read(out temparr, 4);
            if (r > 0)
            {
                comm_run_ver = util.ToString(temparr, 0, 4);
            }
            //Offset 100, Length 4
            r |= arr.read(out temparr, 4);
            if (r > 0)
            {
                comm_run_build_ver = util.ToString(temparr, 0, 4);
            }

            //Offset 104, Length 2
            r |= arr.read(out temparr, 2);
            if (r > 0)
            {
                // A fresh two-byte map is built on each import, whereas logs_resetting below is
                // set in the map created with the field.
                comm_state = new BitFlagMap(2);
                comm_state._set(temparr);
            }
            //Offset 106, Length 4
            r |= arr.read(out temparr, 4);
            if (r > 0)
            {
                dsp1_boot_ver = util.ToString(temparr, 0, 4);
            }
            //Offset 110, Length 4
            r |= arr.read(out temparr, 4);
            if (r > 0)
            {
                dsp1_run_ver = util.ToString(temparr, 0, 4);
            }
            
            //Offset 114, Length 2
            r |= arr.read(out temparr, 2);
            if (r > 0)
            {
                dsp1_state = new BitFlagMap(2);
                dsp1_state._set(temparr);
            }
            //Offset 116, Length 2
            r |= arr.read(out dsp2_run_type, 2);
            //Offset 118, Length 4
            r |= arr.read(out temparr, 4);
            if (r > 0)
            {
                dsp2_run_ver = util.ToString(temparr, 0, 4);
            }

            //Offset 122, Length 4
            r |= arr.read(out temparr, 4);
            if (r > 0)
            {
                dsp2_id = util.ToString(temparr, 0, 4);
            }
            //Offset 126, Length 2
            r |= arr.read(out temparr, 2);
            if (r > 0)
            {
                // The two FPGA bytes become hex text, as serial_number does.
                fpga_ver = util.toHex(temparr);
            }

            /* Offset 128, Length 12 */
            //Offset 128, Length 8
            r |= arr.read(out temparr, 8);
            if (r > 0)
            {
                current_time = util.toDate(temparr);
            }
            //Offset 136, Length 4
            r |= arr.read(out temparr, 4);
            if (r > 0)
            {
                logs_resetting._set(temparr);
            }
            // Reading stops at offset 140, and the caller only looks at the sign of r.
            return r;
        }

        public int import(FileInterface arr)
        {
            int r;
            /***********************************************************************
             * Open until open succeeded OR fail.
             ***********************************************************************/
            if (arr.state != FI_STATE.OPEN)
            {
                arr.mode = FI_OPEN_MODE.READ_ONLY;
                r = arr.open();
                if (r <= 0)
                {
                    // Return codes: -1 means the tag read failed; -2 means open failed or the tag
                    // did not match; -3 means the stream was open for writing, the version read
                    // failed, or the body parse was not positive; 1 means success.
                    return -2;
                }
            }
            /***********************************************************************
             * If file is already open, but not READ mode, then return -3.
             ***********************************************************************/
            else if (arr.state == FI_STATE.OPEN && arr.mode != FI_OPEN_MODE.READ_ONLY)
            {
                /* Return -3 to indicate that file was already partially opened. */
                return -3;
            }
            /***********************************************************************
             * Read tag, if failed, return -1.
             ***********************************************************************/
            byte[] tag;
            if (0 >= arr.read(out tag, 0x10))
            {
                return -1;
            }
            file_tag = util.ToString(tag, 0, 16);

            // An exact string comparison against the padded constant; any difference returns -2
            // before the version bytes are read.
            if ((file_tag) != METERID_FILE_TAG)
            {
                return -2;
            }

            byte[] version;
            if (0 >= arr.read(out version, 2))
            {
                return -3;
            }
            file_ver_major = version[0];
            file_ver_minor = version[1];
            r = 0;
            // Both parts must be at least 1, so versions 1.1 and 2.3 are parsed. Versions 1.0 or
            // 2.0 skip import_v1_1, leave r at 0 and return -3.
            if (file_ver_major >= 1 && file_ver_minor >= 1)
            {
                r |= import_v1_1(arr);
            }
            if (r > 0)
            {
                return 1;
            }
            return -3;
        }

        public int export(EXPORT_FORMAT format, FileInterface arr)
        {
            // Any format other than TEXT_FILE_CSV returns -1 without touching arr.
            switch (format)
            {
                case (EXPORT_FORMAT.TEXT_FILE_CSV):
                {
                    return this._export_CSV(arr);
                }
            }
            return -1;
        }

        protected int _export_CSV(FileInterface arr)
        {
            int i = 1;
            // The mode is set before the state check, so a closed stream is opened for writing. i
            // stays 1 when the stream was already open.
            if (arr.mode != FI_OPEN_MODE.WRITE_ONLY)
            {
                arr.mode = FI_OPEN_MODE.WRITE_ONLY;
            }
            if (arr.state != FI_STATE.OPEN)
            {
                i = arr.open();
            }
            if (arr.state != FI_STATE.OPEN || i <= 0)
            {
                return -1;
            }
            // Each line is "label, value\n". Values are concatenated as they are, so a null field
            // prints as empty, and BitFlagMap, UInt64 and DateTime fields print through their
            // ToString.
            arr.write("File Tag, " + this.file_tag + "\n");
            arr.write("File Version, " + this.file_ver_major + "." + this.file_ver_minor + "\n"); 
            arr.write("Meter ID, " + this.meter_id + "\n");
            arr.write("Serial #, " + this.serial_number + "\n");
            arr.write("Comm Boot Ver, " + this.comm_boot_ver + "\n");
            // Prints the two version strings joined by a dot, not the CommRunVersion number.
            arr.write("Comm Run Ver, " + this.comm_run_ver + "." + this.comm_run_build_ver + "\n");
            arr.write("Comm State, " + this.comm_state + "\n");
            arr.write("DSP1 Boot Ver, " + this.dsp1_boot_ver + "\n");
            arr.write("DSP1 Run Ver, " + this.dsp1_run_ver + "\n");
            arr.write("DSP1 State, " + this.dsp1_state + "\n");
            // dsp2_run_type is a byte array, so it is converted to hex explicitly and printed
            // empty when import never assigned it.
            arr.write("DSP2 Run Type, " + (this.dsp2_run_type != null ? util.toHex(this.dsp2_run_type) : "") + "\n");
            arr.write("DSP2 Run Ver, " + this.dsp2_run_ver + "\n");
            arr.write("DSP2 ID, " + this.dsp2_id + "\n");
            arr.write("FPGA Ver, " + this.fpga_ver + "\n");
            arr.write("Compact Flash Size, " + this.compact_flash_size + "\n");
            arr.write("Compact Flash Serial #, " + this.compact_flash_serial + "\n");
            arr.write("Compact Flash FAT Type, " + this.compact_flash_FAT_type + "\n");
            arr.write("File Update Time, " + this.current_time + "\n");
            arr.write("Log Reset Flags, " + this.logs_resetting + "\n");
            // The stream is left open for the caller to close.
            return 1;
        }
    }
}
