/*
 * Writes meter log data into a binary .nbl file made of a fixed file header, a programmable
 * settings block and one or more tagged log blocks, each closed by a 16-byte end tag. NblDocument
 * has two paths that share the _output stream and the log_start_pos/log_end_pos pair.
 * export(FileInterface) writes a whole retrieved log in one pass, while open, then
 * export(base_RecordObj) once per record, then close streams records to a timestamped file and
 * copies it afterwards. Every block writer notes where its block starts and ends and patches those
 * positions into fixed slots near the front of the file header, so the file header must be written
 * before any block. The nested NBL_Waveform_Trigger and NBL_PQ_Record classes lay out trigger and
 * PQ records as serialized structures spanning 1024 and 128 bytes. Along the way they convert RMS
 * values to 16.16 fixed point and regroup limit flags into 16-bit maps.
 */
using System;
using System.IO;
using RALDARA.Utilities;
using RALDARA.Utilities.IO;
using RALDARA.Device.DataMem;
using RALDARA.FtpLogRetrieval.Logs;
using RALDARA.FtpLogRetrieval.Logs.RecordObjs;
using RALDARA.FtpLogRetrieval.Utilities;

using System.Windows.Forms;
using System.Reflection;
using RALDARA.FtpLogRetrieval.Utilities.App_Globals;

namespace RALDARA.FtpLogRetrieval
{
	/// <summary>
	/// Holds the settings, the log and the output stream together with the block positions and the
	/// record range, which header and end writers read and update in turn. Callers either set ps,
	/// log and logtype and call the batch export, or use the root-folder constructor and call open,
	/// export(record) and close in that order.
	/// </summary>
	public class NblDocument
	{
        /// <summary>
        /// Source of the settings block. The batch export returns -1 while it is null, and
        /// _export_Programmable_Settings calls its export.
        /// </summary>
        public ProgrammableSettings ps;
        /// <summary>
        /// Supplies the header rewritten into each log block, the record descriptor used for
        /// record_size and retrieved_records for the batch path. The batch export returns -2 while
        /// it is null.
        /// </summary>
        public LogInterface log;

        /// <summary>
        /// Record count written into the log header. In the streaming path, open resets it to zero
        /// and it then grows by one per record. In the batch path, _export_log_header fills it from
        /// retrieved_records.Count when it is still zero.
        /// </summary>
        public UInt32 num_records;
        /// <summary>
        /// First and last record numbers and timestamps seen by the streaming
        /// export(base_RecordObj). _export_log_header and _export_log_end copy them into the block
        /// header.
        /// </summary>
        public UInt32 old_index;
        public DateTime old_time;
        public UInt32 new_index;
        public DateTime new_time;

        /// <summary>
        /// Directory and file of the streamed output. open creates them; close copies fi and then
        /// sets it to null, which makes export(base_RecordObj) return -1 until open runs again.
        /// </summary>
        protected DirectoryInterface di;
        protected FileInterface fi;
        protected String _root_folder;

        /// <summary>
        /// Chooses the block tag, the header slot, the header record size and which block writer
        /// runs.
        /// </summary>
        public LOG_TYPES logtype;
        /// <summary>
        /// The single stream every block writer writes to and seeks in: the caller's file in the
        /// batch path, or fi in the streaming path.
        /// </summary>
        protected FileInterface _output;

        /// <summary>
        /// Position of the current block's first byte (its tag) and of the byte just after its end
        /// tag. _export_log_header sets the first and _export_log_end the second, so each block
        /// writer must call the header writer before the end writer.
        /// </summary>
        UInt32 log_start_pos;
        UInt32 log_end_pos;

        /// <summary>
        /// Sets up the streaming path. open passes root_folder to get_meter_root_folder, and open,
        /// export(base_RecordObj) and close each return -1 when it is the empty string.
        /// </summary>
        public NblDocument(String root_folder, LOG_TYPES log_type)
        {
            fi = null;
            _root_folder = root_folder;
            logtype = log_type;
        }

        /// <summary>
        /// Leaves every field at its default, so ps, log and logtype must be assigned through the
        /// public fields before the batch export is used.
        /// </summary>
        public NblDocument()
        {
        }

        /// <summary>
        /// Writes a complete file in one pass to a stream the caller has already opened: the file
        /// header first, then the settings, then the block or blocks for logtype. Returns -1
        /// without ps, -2 without log, and otherwise 1 whatever the block writer returns. Nothing
        /// here closes nbl; the caller keeps it.
        /// </summary>
        public int
            export(FileInterface nbl)
        {
            if (ps == null)
                return -1;
            if (log == null)
                return -2;

            _output = nbl;

            _export_NBL_HEADER();
            _export_Programmable_Settings();

            // A log type that matches no case gets only the file header and the settings block.
            switch (logtype)
            {
                case LOG_TYPES.INTERVAL_1:
                case LOG_TYPES.INTERVAL_2:
                case LOG_TYPES.INTERVAL_3:
                case LOG_TYPES.INTERVAL_4:
                case LOG_TYPES.INTERVAL_5:
                case LOG_TYPES.INTERVAL_6:
                case LOG_TYPES.INTERVAL_7:
                case LOG_TYPES.INTERVAL_8:
                    _export_INTERVAL();
                    break;
                case LOG_TYPES.EVENT_TRIGGERED:
                    _export_EVENT_TRIGGERED();
                    break;
                case LOG_TYPES.LIMIT_LOG:
                    _export_LIMIT_LOG();
                    break;
                case LOG_TYPES.DIGITAL_INPUT:
                    _export_DIGITAL_INPUT();
                    break;
                case LOG_TYPES.DIGITAL_OUTPUT:
                    _export_DIGITAL_OUTPUT();
                    break;
                case LOG_TYPES.FLICKER:
                    _export_FLICKER();
                    break;
                case LOG_TYPES.SYSTEM_EVENT:
                    _export_SYSTEM_EVENT();
                    break;
                case LOG_TYPES.WAVEFORM:
                    _export_WAVEFORM();
                    break;
                case LOG_TYPES.PQ_LOG:
                    _export_PQ_LOG();
                    break;
                case LOG_TYPES.TRANSIENT:
                    _export_TRANSIENT();
                    break;
                case LOG_TYPES.EN50160:
                    _export_EN50160();
                    break;
            }
            return 1;
        }
        /// <summary>
        /// Starts the streaming path. The file goes to &lt;meter root&gt;/logs/&lt;logtype&gt;/nbl
        /// under a name of the form yyyy-MM-dd_HH-mm-ss-fff.nbl built from the local time. Once the
        /// file is open it writes the file header, the settings and a first log header, whose range
        /// and count close later overwrites in place. Returns -1 for an empty root folder, -2 when
        /// the file fails to open, and 1 otherwise.
        /// </summary>
        public int
            open()
        {
            if (_root_folder == "")
                return -1;

            String root_folder = "";
            String filename = "";
            int status = 0;

            String suffix = GLOBALS.device.ps.meter_id.meter_designation + "_" + GLOBALS.device.meterid.serial_number;
            root_folder = LogRetrievalManager.get_meter_root_folder(_root_folder);
            root_folder = util.make_filename(root_folder, "logs\\" + logtype.ToString()); 
            root_folder = util.make_filename(root_folder, "nbl");
            di = new di_FileSystem();
            di.location = root_folder;
            di.mode = DI_MODE.CREATE;
            filename = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + ".nbl";

            fi = di.query_fi();
            fi.filename = filename;
            fi.mode = FI_OPEN_MODE.WRITE_ONLY;

            FtpLogRetrieval.Utilities.Log.print("Exporting " + logtype.ToString() + " to '<color=FF006600>" + util.make_filename(root_folder, filename) + "<color=FF000000>'.");
            // A result of zero or below counts as failure. The status is logged and the method
            // returns -2 before _output is pointed at the file, so no header is written.
            status = fi.open();
            if (status <= 0)
            {
                FtpLogRetrieval.Utilities.Log.append("<color=FFFF0000>Failed: " + status + ".");
                return -2;
            }

            _output = fi;
            // Each of these three results overwrites the last and none is checked. The log header
            // records log_start_pos, which close needs later.
            status = _export_NBL_HEADER();
            status = _export_Programmable_Settings();
            status = _export_log_header();    
            // Reset after the header so the streamed count starts fresh. export(base_RecordObj)
            // relies on zero here to take the first record as the oldest.
            num_records = 0;

            return 1;
        }
        /// <summary>
        /// Appends one record to the stream opened by open and tracks the first and last record
        /// seen. Returns -1 when open has not succeeded (fi null) or the root folder is empty, the
        /// record's own export result for the listed log types, and -2 for any other type.
        /// </summary>
        public int
            export(base_RecordObj rec)
        {
            if (_root_folder == "" || fi == null)
                return -1;

            // The first record after open becomes the oldest. So does any record while the stored
            // oldest time still has a year below 2000; a default DateTime has year 1. For example,
            // records 17, 18 and 19 leave old_index at 17 and new_index at 19.
            if (num_records == 0 || old_time.Year < 2000)
            {
                old_index = (uint)rec.record_num;
                old_time = rec.timestamp;
            }

            ++num_records;
            // The newest index and time follow every call, so after the last call they describe
            // the last record passed in.
            new_index = (uint)rec.record_num;
            new_time = rec.timestamp;

            switch (this.logtype)
            {
                case LOG_TYPES.INTERVAL_1:
                case LOG_TYPES.INTERVAL_2:
                case LOG_TYPES.INTERVAL_3:
                case LOG_TYPES.INTERVAL_4:
                case LOG_TYPES.INTERVAL_5:
                case LOG_TYPES.INTERVAL_6:
                case LOG_TYPES.INTERVAL_7:
                case LOG_TYPES.INTERVAL_8:
                case LOG_TYPES.EVENT_TRIGGERED:
                case LOG_TYPES.LIMIT_LOG:
                case LOG_TYPES.DIGITAL_INPUT:
                case LOG_TYPES.DIGITAL_OUTPUT:
                case LOG_TYPES.FLICKER:
                case LOG_TYPES.SYSTEM_EVENT:
                case LOG_TYPES.WAVEFORM:
                case LOG_TYPES.TRANSIENT:
                case LOG_TYPES.PQ_LOG:
                case LOG_TYPES.EN50160:
                        return rec.export(this._output, EXPORT_FORMAT.NBL_LOG_RECORD);
                default:
                    break;
            }



            return -2;
        }
        /// <summary>
        /// Finishes the streaming path. It writes the end tag and rewrites the log header in place,
        /// then closes the file and reopens it read-only. It then copies the file one folder up,
        /// into logs/&lt;logtype&gt;, under the fixed name &lt;logtype&gt;.nbl. Returns -1 for an
        /// empty root folder, the reopen status if reopening fails, and otherwise the copy result
        /// cast to int.
        /// </summary>
        public int
            close()
        {
            if (_root_folder == "")
                return -1;

            // Relies on log_start_pos, which the header written by open recorded, to patch the
            // block's slot pair and seek back to its header.
            int status = _export_log_end();

            switch (logtype)
            {
                case LOG_TYPES.INTERVAL_1:
                case LOG_TYPES.INTERVAL_2:
                case LOG_TYPES.INTERVAL_3:
                case LOG_TYPES.INTERVAL_4:
                case LOG_TYPES.INTERVAL_5:
                case LOG_TYPES.INTERVAL_6:
                case LOG_TYPES.INTERVAL_7:
                case LOG_TYPES.INTERVAL_8:
                case LOG_TYPES.EVENT_TRIGGERED:
                    break;
                case LOG_TYPES.LIMIT_LOG:
                    break;
                case LOG_TYPES.DIGITAL_INPUT:
                    break;
                case LOG_TYPES.DIGITAL_OUTPUT:
                    break;
                case LOG_TYPES.FLICKER:
                    break;
                case LOG_TYPES.SYSTEM_EVENT:
                    break;
                case LOG_TYPES.WAVEFORM:
                case LOG_TYPES.TRANSIENT:
                    break;
                case LOG_TYPES.PQ_LOG:                    
                    break;
                case LOG_TYPES.EN50160:
                    break;
            }

            // tdi starts at the nbl folder, and move_up shifts it to the parent folder, where the
            // fixed-name copy goes.
            DirectoryInterface tdi = new di_FileSystem();
            FileInterface tfi;
            tdi.location = di.location;
            tdi.open();
            tdi.move_up();
            tfi = tdi.query_fi();

            // The file is closed and reopened in read-only mode before copying, so the copy reads
            // the finished file from its start.
            fi.close();
            fi.mode = RALDARA.Utilities.IO.FI_OPEN_MODE.READ_ONLY;
            status = fi.open();
            if (status > 0)
            {
                tfi.filename = this.logtype.ToString() + ".nbl";
                status = (int)fi.copy(tfi);
                tfi.close();
                fi.close();
            }
            // Cleared even when reopening fails, so export(base_RecordObj) keeps returning -1
            // until open is called again.
            fi = null;
            return status;
        }

        /// <summary>
        /// Appends a block of fixed content: a tag, two fixed bytes, 38 zero bytes, an 8-character
        /// filler, the log header's oldest and newest times and two fixed bytes. Then come two
        /// rounds of six zero 32-bit values followed by six copies of the current time, a
        /// 14-character filler and the end tag. Its start and end go to the slot pair at offset 152
        /// (12 + 140), in the 80 zero bytes that follow the file header's 14 slot pairs.
        /// </summary>
        protected int
            _export_MMFLKR_Block_dummy()
        {
            // Seeking to the length appends the block at the end whatever the current position is.
            _output.seek(_output.length);
            
            log_start_pos = (uint)_output.cur_pos;
            _output.write("MMFLKR LOG BLOCK");
            _output.write(new byte[2]{0x00, 0x01}, 2);
            _output.write(new byte[38], 38);
            _output.write("AAAAAAAA");
            _output.write(util.toArr(log.header.oldest_time), 8);
            _output.write(util.toArr(log.header.newest_time), 8);
            _output.write(new byte[2]{0x01, 0x00}, 2);
            for(int i = 0; i < 6; ++i)
                _output.write(util.toArr((uint)0), 4);
            for(int i = 0; i < 6; ++i)
                _output.write(util.toArr(DateTime.Now), 8);
            for(int i = 0; i < 6; ++i)
                _output.write(util.toArr((uint)0), 4);
            for(int i = 0; i < 6; ++i)
                _output.write(util.toArr(DateTime.Now), 8);
            _output.write("ABCDEFGHIJKLMN");
            _output.write("***GOOD LOG*****");

            log_end_pos = (uint)_output.cur_pos;

            int offset = 12 + 140;
            // The start is stored plus one and the end as it is: a block running from 5000 up to
            // 5240 is patched as 5001 and 5240.
            _output.write(util.toArr(log_start_pos+1), 4, offset);
            _output.write(util.toArr(log_end_pos+1-1), 4, offset+4);

            return RALDARA.Utilities.ErrorLog.report(RALDARA.Utilities.ERROR_CODES.SUCCESS);
        }

        ///////////////////////////////////////
        ///_export_INTERVAL()
        ///////////////////////////////////////
        protected int
            _export_INTERVAL()
        {
            // One block: the tag and header, every retrieved record in the plain record format,
            // then the end tag and the patched slots. With an empty list the block holds only the
            // tag, the header and the end tag.
            _export_log_header();
            for (int i = 0; i < this.log.retrieved_records.Count; ++i)
            {
                this.log.retrieved_records[i].export(this._output, EXPORT_FORMAT.NBL_LOG_RECORD);
            }
            _export_log_end();

            return 1;
        }

        ///////////////////////////////////////
        ///_export_EVENT_TRIGGERED()
        ///////////////////////////////////////
        protected int
            _export_EVENT_TRIGGERED()
        {
            // Same block layout as the interval writer. _export_log_end puts its positions in the
            // slot pair at 40/44, which INTERVAL_1 and INTERVAL_3 to INTERVAL_8 also use.
            _export_log_header();
            for (int i = 0; i < this.log.retrieved_records.Count; ++i)
            {
                this.log.retrieved_records[i].export(this._output, EXPORT_FORMAT.NBL_LOG_RECORD);
            }
            _export_log_end();

            return 1;
        }

        ///////////////////////////////////////
        ///_export_LIMIT_LOG()
        ///////////////////////////////////////
        protected int
            __export_LIMIT_LOG_DET()
        {
            // First of the two limit log blocks. It holds records in the detail format, and its
            // positions are patched into the slots at 56 and 60.
            _export_log_header();
            for (int i = 0; i < this.log.retrieved_records.Count; ++i)
            {
                this.log.retrieved_records[i].export(this._output, EXPORT_FORMAT.NBL_LOG_RECORD_DET);
            }
            _export_log_end();

            return 1;
        }
        protected int
            __export_LIMIT_LOG_SS()
        {
            // The header writer moves log_start_pos to this new block, so the tag overwritten
            // below belongs to the second block, not the detail block.
            _export_log_header();
            long tmp_pos = _output.cur_pos;
            // Goes back to the block start and replaces the 16-byte tag with the SS tag, then
            // returns to the end of the header so records follow it. The header rewrite in
            // _export_log_end seeks 16 bytes past the start, which leaves this tag intact.
            _output.seek(log_start_pos);
            _output.write(util.toArr("SEQ EVT SS BLOCK", 1, 16), 16);
            _output.seek(tmp_pos);
            for (int i = 0; i < this.log.retrieved_records.Count; ++i)
            {
                this.log.retrieved_records[i].export(this._output, EXPORT_FORMAT.NBL_LOG_RECORD_SS);
            }
            // Passing 8 moves the patch to 64 and 68, the pair right after the detail block's 56
            // and 60.
            _export_log_end(0x08);
      
            return 1;
        }
        protected int
            _export_LIMIT_LOG()
        {
            // Detail first, then SS. Each call sets log_start_pos and log_end_pos afresh, so each
            // block gets its own positions in the file header.
            __export_LIMIT_LOG_DET();
            __export_LIMIT_LOG_SS();

            return 1;
        }

        ///////////////////////////////////////
        ///_export_DIGITAL_INPUT()
        ///////////////////////////////////////
        protected int
            __export_DIGITAL_INPUT_DET()
        {
            // Detail block for digital inputs, with positions patched at 72 and 76.
            _export_log_header();
            for (int i = 0; i < this.log.retrieved_records.Count; ++i)
            {
                this.log.retrieved_records[i].export(this._output, EXPORT_FORMAT.NBL_LOG_RECORD_DET);
            }
            _export_log_end();

            return 1;
        }

        protected int
            __export_DIGITAL_INPUT_SS()
        {
            // SS block for digital inputs, with the same tag swap as the limit log. The offset of
            // 8 puts its positions at 80 and 84.
            _export_log_header();
            long tmp_pos = _output.cur_pos;
            _output.seek(log_start_pos);
            _output.write(util.toArr("DIG IN  SS BLOCK", 1, 16), 16);
            _output.seek(tmp_pos);
            for (int i = 0; i < this.log.retrieved_records.Count; ++i)
            {
                this.log.retrieved_records[i].export(this._output, EXPORT_FORMAT.NBL_LOG_RECORD_SS);
            }
            _export_log_end(0x08);

            return 1;
        }
        protected int
            _export_DIGITAL_INPUT()
        {
            __export_DIGITAL_INPUT_DET();
            __export_DIGITAL_INPUT_SS();

            return 1;
        }

        ///////////////////////////////////////
        ///_export_DIGITAL_OUTPUT()
        ///////////////////////////////////////
        protected int
            __export_DIGITAL_OUTPUT_DET()
        {
            // Detail block for digital outputs, with positions patched at 88 and 92.
            _export_log_header();
            for (int i = 0; i < this.log.retrieved_records.Count; ++i)
            {
                this.log.retrieved_records[i].export(this._output, EXPORT_FORMAT.NBL_LOG_RECORD_DET);
            }
            _export_log_end();

            return 1;
        }
        protected int
            __export_DIGITAL_OUTPUT_SS()
        {
            // SS block for digital outputs. The offset of 8 puts its positions at 96 and 100.
            _export_log_header();
            long tmp_pos = _output.cur_pos;
            _output.seek(log_start_pos);
            _output.write(util.toArr("DIG OUT SS BLOCK", 1, 16), 16);
            _output.seek(tmp_pos);
            for (int i = 0; i < this.log.retrieved_records.Count; ++i)
            {
                this.log.retrieved_records[i].export(this._output, EXPORT_FORMAT.NBL_LOG_RECORD_SS);
            }
            _export_log_end(0x08);

            return 1;
        }
        protected int
            _export_DIGITAL_OUTPUT()
        {
            __export_DIGITAL_OUTPUT_DET();
            __export_DIGITAL_OUTPUT_SS();

            return 1;
        }

        protected int
            _export_FLICKER()
        {
            // Plain block whose positions go to 104 and 108. The header keeps the log's own
            // record_size, because both size switches leave FLICKER unchanged.
            _export_log_header();
            for (int i = 0; i < this.log.retrieved_records.Count; ++i)
            {
                this.log.retrieved_records[i].export(this._output, EXPORT_FORMAT.NBL_LOG_RECORD);
            }
            _export_log_end();

            return 1;
        }

        protected int
            _export_SYSTEM_EVENT()
        {
            // Plain block whose positions go to 120 and 124. Like FLICKER, it keeps the log's own
            // record_size in the header.
            _export_log_header();
            for (int i = 0; i < this.log.retrieved_records.Count; ++i)
            {
                this.log.retrieved_records[i].export(this._output, EXPORT_FORMAT.NBL_LOG_RECORD);
            }
            _export_log_end();

            return 1;
        }

        protected int
            _export_WAVEFORM()
        {
            return 0;
        }

        protected int
            _export_PQ_LOG()
        {
            return 0;
        }

        protected int
            _export_TRANSIENT()
        {
            return 0;
        }

        /////////////////////////////////////////
        ///_export_EN50160()
        /////////////////////////////////////////
        protected int
            _export_EN50160()
        {
            // Holds the tag and the records only. Both header writers skip the header export for
            // EN50160, so records follow the 16-byte tag directly. Positions go to 160 and 164.
            _export_log_header();
            for (int i = 0; i < this.log.retrieved_records.Count; ++i)
            {
                this.log.retrieved_records[i].export(this._output, EXPORT_FORMAT.NBL_LOG_RECORD);
            }
            _export_log_end();

            return 1;
        }
        
        

        /////////////////////////////////////////
        ///_export_Programmable_Settings()
        /////////////////////////////////////////
        protected int
            _export_Programmable_Settings()
        {
            // Writes the settings block right after the file header and patches its start+1 and
            // end into the slots at 32 and 36, which the file header leaves zero. With every field
            // written at its stated length the header is 624 bytes, so in a fresh file the start
            // slot reads 625.
            UInt32 ps_start_pos = (UInt32)_output.cur_pos;
            ps.export(this._output, EXPORT_FORMAT.NBL_LOG);
            UInt32 ps_end_pos = (UInt32)_output.cur_pos;
            _output.write(util.toArr(ps_start_pos+1), 4, 32);
            _output.write(util.toArr(ps_end_pos+1-1), 4, 36);
            // Seeks back to the settings end so the next block is written after the settings, not
            // after the patched slot.
            _output.seek(ps_end_pos);

            return 1;
        }

        /////////////////////////////////////////
        ///_export_NBL_HEADER()
        /////////////////////////////////////////
        protected int
            _export_NBL_HEADER()
        {
            // Fixed layout. The 16-byte signature and two 16-bit values end at byte 20, and flag,
            // padding and version bytes bring it to 32. The 4-byte pair at 32/36 and 14 pairs from
            // 40 to 151 start as zero and are later patched with block positions; 80 more zero
            // bytes run from 152 to 231.
            _output.write(util.toArr("NEXUS DOWNLOADXX", 1, 16), 16);
            _output.write(util.toArr((short)1, true), 2);
            _output.write(util.toArr((short)4, true), 2);
            _output.write(util.toArr((byte)0x00), 1); //security flags
            _output.write(new byte[7], 7);
            _output.write(util.toArr((byte)2), 1); //min_fpga_ver
            _output.write(util.toArr((byte)0x00), 1);
            _output.write(util.toArr((byte)2), 1); //curr_fpga_ver
            _output.write(util.toArr((byte)0x00), 1);
            _output.write(new byte[4], 4);
            _output.write(new byte[4], 4);
            // These 14 pairs give the slot offsets 40, 48, …, 144; _export_log_end picks among
            // them by log type.
            for(int i = 0; i < 14; ++i)
            {
                _output.write(new byte[4], 4);
                _output.write(new byte[4], 4);
            }
            _output.write(new byte[80], 80);
            _output.write(new byte[4], 4);
            _output.write(util.toArr((uint)0, true), 4);

            // Meter identity and firmware strings, each written at a fixed width of 16 or 4 bytes.
            _output.write(util.toArr(GLOBALS.device.meterid.meter_id, 1, 16), 16);
            _output.write(util.toArr(GLOBALS.device.bootinfo.comm_boot_variation_0, 1, 16), 16);
            _output.write(util.toArr(GLOBALS.device.bootinfo.comm_boot_variation_1, 1, 16), 16);
            _output.write(util.toArr(GLOBALS.device.bootinfo.comm_boot_variation_2, 1, 16), 16);
            _output.write(util.toArr(GLOBALS.device.bootinfo.comm_boot_variation_3, 1, 16), 16);
            _output.write(util.toArr(GLOBALS.device.bootinfo.comm_boot_variation_4, 1, 16), 16);
            _output.write(util.toArr(GLOBALS.device.bootinfo.comm_boot_variation_5, 1, 16), 16);
            _output.write(util.toArr(GLOBALS.device.bootinfo.comm_boot_variation_6, 1, 16), 16);
            _output.write(util.toArr(GLOBALS.device.bootinfo.comm_boot_variation_7, 1, 16), 16);
            _output.write(util.toArr(GLOBALS.device.meterid.comm_boot_ver, 1, 4), 4);
            _output.write(util.toArr(GLOBALS.device.meterid.comm_run_ver, 1, 4), 4);
            _output.write(util.toArr(GLOBALS.device.meterid.dsp1_boot_ver, 1, 4), 4);
            _output.write(util.toArr(GLOBALS.device.meterid.dsp1_run_ver, 1, 4), 4);
            // The serial number is read as hex text: characters 8–15 are written first, then 0–7,
            // each as 4 bytes. A serial number shorter than 16 characters makes Substring throw
            // ArgumentOutOfRangeException.
            _output.write(util.FromHex(GLOBALS.device.meterid.serial_number.Substring(8,8)), 4);
            _output.write(util.FromHex(GLOBALS.device.meterid.serial_number.Substring(0,8)), 4);
            _output.write(new byte[8], 8);

            // Version of the running assembly, written as Major, Minor and Build 16-bit values
            // after the two-letter tag. The Revision part is not stored.
            Assembly A = Assembly.GetExecutingAssembly();
            Version V = A.GetName().Version;

            _output.write(util.toArr("FR", 1, 2), 2);
            _output.write(util.toArr((short)V.Major), 2);
            _output.write(util.toArr((short)V.Minor), 2);
            _output.write(util.toArr((short)V.Build), 2);

            // Last-write time of the running executable, in the same 8-byte form as the other
            // timestamps.
            _output.write(util.toArr(System.IO.File.GetLastWriteTime(Application.ExecutablePath)), 8);
            _output.write(new byte[16], 16);

            _output.write(util.toArr(GLOBALS.device.meterid.comm_run_build_ver, 1, 4), 4);
            _output.write(GLOBALS.device.meterid.dsp2_run_type, 2);
            _output.write(util.toArr(GLOBALS.device.meterid.dsp2_run_ver, 1, 4), 4);
            _output.write(util.toArr(GLOBALS.device.meterid.dsp2_id, 1, 4), 4);
            _output.write(util.toArr(GLOBALS.device.meterid.fpga_ver, 1, 2), 2);

            // Closes the header at 624 bytes, where the settings block begins.
            _output.write(new byte[160], 160); //reserved

            return 1;
        }

        /////////////////////////////////////////
        ///_export_log_header()
        /////////////////////////////////////////
        protected int
            _export_log_header()
        {
            // Starts a log block at the current position. It records log_start_pos, writes the
            // 16-byte tag for logtype and then, for every type except EN50160, the log header. The
            // fields are filled in place on log.header; record_size is overridden for this export
            // only and restored at the end, so the log keeps its own size.
            this.log_start_pos = (uint)_output.cur_pos;
            _output.write(util.toArr(LogHeader.query_nbl_logtag(this.logtype), 1, 16), 16);

            // When no records have been streamed, the count comes from the retrieved list. In
            // open, num_records is reset to zero right after this call.
            if (this.num_records == 0 && this.log.retrieved_records != null)
                this.num_records = (uint)this.log.retrieved_records.Count;
            this.log.header.record_count = this.num_records;

            uint old_size = this.log.header.record_size;
            switch (this.logtype)
            {
                case LOG_TYPES.INTERVAL_1:
                case LOG_TYPES.INTERVAL_2:
                case LOG_TYPES.INTERVAL_3:
                case LOG_TYPES.INTERVAL_4:
                case LOG_TYPES.INTERVAL_5:
                case LOG_TYPES.INTERVAL_6:
                case LOG_TYPES.INTERVAL_7:
                case LOG_TYPES.INTERVAL_8:
                case LOG_TYPES.EVENT_TRIGGERED:
                case LOG_TYPES.LIMIT_LOG:
                case LOG_TYPES.DIGITAL_INPUT:
                case LOG_TYPES.DIGITAL_OUTPUT:
                    // For these types the header record size comes from the descriptor size minus
                    // 8, passed through round_to_power with argument 2. For example, a descriptor
                    // size of 72 passes 64.
                    this.log.header.record_size = (uint)util.round_to_power((uint)this.log.rec_desc.record_size - 8u, 2);
                    break;
                case LOG_TYPES.FLICKER:
                    break;
                case LOG_TYPES.SYSTEM_EVENT:
                    break;
                case LOG_TYPES.WAVEFORM:
                case LOG_TYPES.TRANSIENT:
                    // 1024 is also the span of NBL_Waveform_Trigger's fields, from order 0 to
                    // 1023.
                    this.log.header.record_size = 1024; //forced to file block size
                    break;
                case LOG_TYPES.PQ_LOG:
                    // 128 is also the span of NBL_PQ_Record's fields, from order 0 to 127.
                    this.log.header.record_size = 128; //forced to file block size
                    break;
                case LOG_TYPES.EN50160:
                    this.log.header.record_size = 354;
                    break;
            }

            // The range fields change only when the count is above zero. Streamed values are used
            // if the first and last indices differ or there is no retrieved list. Otherwise the
            // first and last retrieved records supply them; with a count of 3 that is records [0]
            // and [2]. External indices come from ReturnStatus for this log type in both branches.
            if (this.num_records > 0)
            {
                if (old_index != new_index || this.log.retrieved_records == null)
                {
                    this.log.header.oldest_time = old_time;
                    this.log.header.oldest_external_index = (uint)ReturnStatus.log[this.logtype].fields.StartRecord;
                    this.log.header.oldest_internal_index = (uint)old_index;
                    this.log.header.newest_time = new_time;
                    this.log.header.newest_external_index = (uint)ReturnStatus.log[this.logtype].fields.EndRecord;
                    this.log.header.newest_internal_index = (uint)new_index;
                }
                else if (this.log.retrieved_records != null && this.log.retrieved_records.Count > 0)
                {
                    // Precondition: num_records must not exceed retrieved_records.Count, because
                    // it picks the last record.
                    int last_record_index = (int)(this.num_records - 1);

                    this.log.header.oldest_time = this.log.retrieved_records[0].timestamp;
                    this.log.header.oldest_internal_index = (uint)this.log.retrieved_records[0].record_num;
                    this.log.header.oldest_external_index = (uint)ReturnStatus.log[this.logtype].fields.StartRecord;
                    this.log.header.newest_time = this.log.retrieved_records[last_record_index].timestamp;
                    this.log.header.newest_internal_index = (uint)this.log.retrieved_records[last_record_index].record_num;
                    this.log.header.newest_external_index = (uint)ReturnStatus.log[this.logtype].fields.EndRecord;
                }
            }

            switch (logtype)
            {
                case LOG_TYPES.EN50160:
                    break;
                default:
                    this.log.header.export(this._output, EXPORT_FORMAT.NBL_LOG_HEADER);
                    break;
            }

            // Restores the size saved before the override, so later uses of log.header see the
            // log's own record_size.
            log.header.record_size = old_size;

            return 1;
        }

        /////////////////////////////////////////
        ///_export_log_end()
        /////////////////////////////////////////
        protected int
            _export_log_end()
        {
            return _export_log_end(0);
        }

        /// <summary>
        /// Closes the current block. It writes the end tag, records log_end_pos just after it, and
        /// patches start+1 and end into the slot chosen by log type; offset, 8 for the SS blocks,
        /// applies only to limit and digital logs. With records present it then rewrites the log
        /// header 16 bytes past the block start with the final range and count. Finally it seeks to
        /// log_end_pos so output continues after the block.
        /// </summary>
        protected int
            _export_log_end(int offset)
        {
            _output.write(util.toArr("***GOOD LOG*****", 1, 16), 16);
            
            log_end_pos = (uint)_output.cur_pos;
            // Types not listed below keep slot 40.
            int log_header_start_pos = 40;
            switch (this.logtype)
            {
                case LOG_TYPES.INTERVAL_1:
                case LOG_TYPES.INTERVAL_3:
                case LOG_TYPES.INTERVAL_4:
                case LOG_TYPES.INTERVAL_5:
                case LOG_TYPES.INTERVAL_6:
                case LOG_TYPES.INTERVAL_7:
                case LOG_TYPES.INTERVAL_8:
                case LOG_TYPES.EVENT_TRIGGERED:
                    log_header_start_pos = 40;
                    break;
                case LOG_TYPES.INTERVAL_2:
                    log_header_start_pos = 48;
                    break;
                case LOG_TYPES.LIMIT_LOG:
                    log_header_start_pos = 56 + offset;
                    break;
                case LOG_TYPES.DIGITAL_INPUT:
                    log_header_start_pos = 72 + offset;
                    break;
                case LOG_TYPES.DIGITAL_OUTPUT:
                    log_header_start_pos = 88 + offset;
                    break;
                case LOG_TYPES.FLICKER:
                    log_header_start_pos = 104;
                    break;
                case LOG_TYPES.SYSTEM_EVENT:
                    log_header_start_pos = 120;
                    break;
                case LOG_TYPES.WAVEFORM:
                case LOG_TYPES.TRANSIENT:
                    log_header_start_pos = 112;
                    break;
                case LOG_TYPES.PQ_LOG:
                    log_header_start_pos = 136;
                    break;
                case LOG_TYPES.EN50160:
                    log_header_start_pos = 160;
                    break;

            }
            // A block starting at 700 whose end tag ends at 1200 is stored as 701 and 1200.
            _output.write(util.toArr(log_start_pos+1), 4, log_header_start_pos);
            _output.write(util.toArr(log_end_pos+1-1), 4, log_header_start_pos+4);
            if (this.num_records > 0)
            {
                // The rewrite lands exactly over the header written by _export_log_header, so it
                // must use the same record_size override to come out the same size.
                _output.seek(log_start_pos + 0x10); //skip past Log Tag text

                // A streamed time with a year below 2000, including a DateTime never set, keeps
                // the value the header already holds.
                this.log.header.oldest_time = old_time.Year < 2000 ? this.log.header.oldest_time : old_time;
                this.log.header.oldest_external_index = (uint)ReturnStatus.log[this.logtype].fields.StartRecord;
                this.log.header.oldest_internal_index = (uint)old_index;
                this.log.header.newest_time = new_time.Year < 2000 ? this.log.header.newest_time : new_time;
                this.log.header.newest_external_index = (uint)ReturnStatus.log[this.logtype].fields.EndRecord;
                this.log.header.newest_internal_index = (uint)new_index;
                this.log.header.record_count = (uint)this.num_records;


                uint old_size = log.header.record_size;
                switch (this.logtype)
                {
                    case LOG_TYPES.INTERVAL_1:
                    case LOG_TYPES.INTERVAL_2:
                    case LOG_TYPES.INTERVAL_3:
                    case LOG_TYPES.INTERVAL_4:
                    case LOG_TYPES.INTERVAL_5:
                    case LOG_TYPES.INTERVAL_6:
                    case LOG_TYPES.INTERVAL_7:
                    case LOG_TYPES.INTERVAL_8:
                    case LOG_TYPES.EVENT_TRIGGERED:
                    case LOG_TYPES.LIMIT_LOG:
                    case LOG_TYPES.DIGITAL_INPUT:
                    case LOG_TYPES.DIGITAL_OUTPUT:
                        this.log.header.record_size = (uint)util.round_to_power((uint)this.log.rec_desc.record_size - 8u, 2);
                        break;
                    case LOG_TYPES.FLICKER:
                        break;
                    case LOG_TYPES.SYSTEM_EVENT:
                        break;
                    case LOG_TYPES.WAVEFORM:    
                    case LOG_TYPES.TRANSIENT:
                        this.log.header.record_size = 1024; //forced to file block size
                        break;
                    case LOG_TYPES.PQ_LOG:
                        this.log.header.record_size = 128; //forced to file block size
                        break;
                    case LOG_TYPES.EN50160:
                        this.log.header.record_size = 354;
                        break;
                }

                switch (logtype)
                {
                    case LOG_TYPES.EN50160:
                        break;
                    default:
                        this.log.header.export(this._output, EXPORT_FORMAT.NBL_LOG_HEADER);
                        break;
                }

                log.header.record_size = old_size;
            }
            // Rewriting the header left the position inside the block; this returns it to the end
            // so the next block or record is appended.
            _output.seek(log_end_pos);

            return 1;
        }

        /// <summary>
        /// Trigger record for a waveform capture or a transient, laid out by TypeSerializer from
        /// the SerializeAttribute fields. The order values step by each field's width: 8 + 12×4 =
        /// 56, 142 + 0x72 = 256, 518 + 0xFA = 768. The last field ends at 768 + 256 = 1024, the
        /// header record size used for these logs.
        /// </summary>
        public class NBL_Waveform_Trigger : TypeSerializer
        {
            /// <summary>
            /// Built from a waveform capture. sample_reduction_factor divides 1024 to give the
            /// samples per record, and a value of zero or below counts as 1. With 4 the count is
            /// 256, so a reference index of 512 scales to 512 × 256/1024 = 128. With 8 sample
            /// blocks per channel, num_samples is 256/4 × 8 = 512.
            /// </summary>
            public NBL_Waveform_Trigger(Wave_RecordObj.Nex15_WaveCapStruct obj)
            {
                r2 = new byte[114];
                r3 = new byte[250];
                r4 = new byte[256];
                int nbl_sample_record_size = 1024;
                int num_samples_in_waveform_record = obj.header.sample_reduction_factor>0?obj.header.sample_reduction_factor:1;
                int nbl_num_samples_in_waveform_record = nbl_sample_record_size / num_samples_in_waveform_record;
                trigger_timestamp = obj.header.trigger_cycle_end_time;
                // The twelve slots take one_cycle_rms entries in the order 0, 1, 2, 6, 14, 15, 16,
                // then a zero slot, then 17, 3, 4, 5. Each is stored as 16.16 fixed point by
                // F_To_I.
                rms_sqrd_secondary = new int[12];
                rms_sqrd_secondary[0] = F_To_I((float)obj.header.dsp_trigger_cycle_rms.one_cycle_rms[0].ToDouble(), 16);
                rms_sqrd_secondary[1] = F_To_I((float)obj.header.dsp_trigger_cycle_rms.one_cycle_rms[1].ToDouble(), 16);
                rms_sqrd_secondary[2] = F_To_I((float)obj.header.dsp_trigger_cycle_rms.one_cycle_rms[2].ToDouble(), 16);
                rms_sqrd_secondary[3] = F_To_I((float)obj.header.dsp_trigger_cycle_rms.one_cycle_rms[6].ToDouble(), 16);
                rms_sqrd_secondary[4] = F_To_I((float)obj.header.dsp_trigger_cycle_rms.one_cycle_rms[14].ToDouble(), 16);
                rms_sqrd_secondary[5] = F_To_I((float)obj.header.dsp_trigger_cycle_rms.one_cycle_rms[15].ToDouble(), 16);
                rms_sqrd_secondary[6] = F_To_I((float)obj.header.dsp_trigger_cycle_rms.one_cycle_rms[16].ToDouble(), 16);
                rms_sqrd_secondary[7] = F_To_I(0, 16);
                rms_sqrd_secondary[8] = F_To_I((float)obj.header.dsp_trigger_cycle_rms.one_cycle_rms[17].ToDouble(), 16);
                rms_sqrd_secondary[9] = F_To_I((float)obj.header.dsp_trigger_cycle_rms.one_cycle_rms[3].ToDouble(), 16);
                rms_sqrd_secondary[10] = F_To_I((float)obj.header.dsp_trigger_cycle_rms.one_cycle_rms[4].ToDouble(), 16);
                rms_sqrd_secondary[11] = F_To_I((float)obj.header.dsp_trigger_cycle_rms.one_cycle_rms[5].ToDouble(), 16);
                hsi_delta = new BitFlagMap(1);
                hsi_delta._set(obj.header.dsp_trigger_cycle_rms.hsi_transitions.toArr(), 1);
                hsi_states = new BitFlagMap(1);
                hsi_states._set(obj.header.dsp_trigger_cycle_rms.hsi_states.toArr(), 1);
                // Keeps only the last decimal digit of the milliseconds; 437 ms gives 7.
                trigger_timestamp_ms = (byte)(obj.header.trigger_cycle_end_time.Millisecond % 10);
                capture_index = 0;
                // The product is truncated to a whole index by the cast. With no reduction (count
                // 1024) the index passes through unchanged.
                trigger_cycle_sample_index = (short)(obj.header.dsp_trigger_cycle_rms.ref_sample_index * (nbl_num_samples_in_waveform_record / 1024.0)); //0 - 1023
                trigger_cycle_sample_count = (short)nbl_num_samples_in_waveform_record;
                first_sample_index = (short)((obj.rms_blocks.Length > 0 ? obj.rms_blocks[0].rms.ref_sample_index : 0) * (nbl_num_samples_in_waveform_record / 1024.0));
                // Limit maps are 16 bits. Bits 15–12 take voltage flags 0, 1, 2 and 6, bits 11–9
                // take current flags 0, 1 and 2, bits 8–7 are cleared and bits 6–4 take voltage
                // flags 3, 4 and 5. The same mapping fills states and transitions, above and
                // below, here and in NBL_PQ_Record.
                limit_states_above = new BitFlagMap(2);
                limit_states_above[15] = obj.header.dsp_trigger_cycle_rms.voltage_rms_surge_flags[0];
                limit_states_above[14] = obj.header.dsp_trigger_cycle_rms.voltage_rms_surge_flags[1];
                limit_states_above[13] = obj.header.dsp_trigger_cycle_rms.voltage_rms_surge_flags[2];
                limit_states_above[12] = obj.header.dsp_trigger_cycle_rms.voltage_rms_surge_flags[6];
                limit_states_above[11] = obj.header.dsp_trigger_cycle_rms.current_rms_surge_flags[0];
                limit_states_above[10] = obj.header.dsp_trigger_cycle_rms.current_rms_surge_flags[1];
                limit_states_above[9] = obj.header.dsp_trigger_cycle_rms.current_rms_surge_flags[2];
                limit_states_above[8] = false;
                limit_states_above[7] = false;
                limit_states_above[6] = obj.header.dsp_trigger_cycle_rms.voltage_rms_surge_flags[3];
                limit_states_above[5] = obj.header.dsp_trigger_cycle_rms.voltage_rms_surge_flags[4];
                limit_states_above[4] = obj.header.dsp_trigger_cycle_rms.voltage_rms_surge_flags[5];
                limit_states_below = new BitFlagMap(2);
                limit_states_below[15] = obj.header.dsp_trigger_cycle_rms.voltage_rms_sag_flags[0];
                limit_states_below[14] = obj.header.dsp_trigger_cycle_rms.voltage_rms_sag_flags[1];
                limit_states_below[13] = obj.header.dsp_trigger_cycle_rms.voltage_rms_sag_flags[2];
                limit_states_below[12] = obj.header.dsp_trigger_cycle_rms.voltage_rms_sag_flags[6];
                limit_states_below[11] = obj.header.dsp_trigger_cycle_rms.current_rms_sag_flags[0];
                limit_states_below[10] = obj.header.dsp_trigger_cycle_rms.current_rms_sag_flags[1];
                limit_states_below[9] = obj.header.dsp_trigger_cycle_rms.current_rms_sag_flags[2];
                limit_states_below[8] = false;
                limit_states_below[7] = false;
                limit_states_below[6] = obj.header.dsp_trigger_cycle_rms.voltage_rms_sag_flags[3];
                limit_states_below[5] = obj.header.dsp_trigger_cycle_rms.voltage_rms_sag_flags[4];
                limit_states_below[4] = obj.header.dsp_trigger_cycle_rms.voltage_rms_sag_flags[5];
                limit_delta_above = new BitFlagMap(2);
                limit_delta_above[15] = obj.header.dsp_trigger_cycle_rms.voltage_rms_surge_transition[0];
                limit_delta_above[14] = obj.header.dsp_trigger_cycle_rms.voltage_rms_surge_transition[1];
                limit_delta_above[13] = obj.header.dsp_trigger_cycle_rms.voltage_rms_surge_transition[2];
                limit_delta_above[12] = obj.header.dsp_trigger_cycle_rms.voltage_rms_surge_transition[6];
                limit_delta_above[11] = obj.header.dsp_trigger_cycle_rms.current_rms_surge_transition[0];
                limit_delta_above[10] = obj.header.dsp_trigger_cycle_rms.current_rms_surge_transition[1];
                limit_delta_above[9] = obj.header.dsp_trigger_cycle_rms.current_rms_surge_transition[2];
                limit_delta_above[8] = false;
                limit_delta_above[7] = false;
                limit_delta_above[6] = obj.header.dsp_trigger_cycle_rms.voltage_rms_surge_transition[3];
                limit_delta_above[5] = obj.header.dsp_trigger_cycle_rms.voltage_rms_surge_transition[4];
                limit_delta_above[4] = obj.header.dsp_trigger_cycle_rms.voltage_rms_surge_transition[5];
                limit_delta_below = new BitFlagMap(2);
                limit_delta_below[15] = obj.header.dsp_trigger_cycle_rms.voltage_rms_sag_transition[0];
                limit_delta_below[14] = obj.header.dsp_trigger_cycle_rms.voltage_rms_sag_transition[1];
                limit_delta_below[13] = obj.header.dsp_trigger_cycle_rms.voltage_rms_sag_transition[2];
                limit_delta_below[12] = obj.header.dsp_trigger_cycle_rms.voltage_rms_sag_transition[6];
                limit_delta_below[11] = obj.header.dsp_trigger_cycle_rms.current_rms_sag_transition[0];
                limit_delta_below[10] = obj.header.dsp_trigger_cycle_rms.current_rms_sag_transition[1];
                limit_delta_below[9] = obj.header.dsp_trigger_cycle_rms.current_rms_sag_transition[2];
                limit_delta_below[8] = false;
                limit_delta_below[7] = false;
                limit_delta_below[6] = obj.header.dsp_trigger_cycle_rms.voltage_rms_sag_transition[3];
                limit_delta_below[5] = obj.header.dsp_trigger_cycle_rms.voltage_rms_sag_transition[4];
                limit_delta_below[4] = obj.header.dsp_trigger_cycle_rms.voltage_rms_sag_transition[5];
                contiguous = obj.header.contiguous;
                consecutive_index = 0;
                // Without RMS blocks the timing point falls back to the trigger cycle end time,
                // and first_sample_index is then 0.
                timing_point_timestamp = obj.rms_blocks.Length > 0 ? obj.rms_blocks[0].timestamp : obj.header.trigger_cycle_end_time;
                timing_point_index = first_sample_index;
                sample_gain_factors = new uint[8];
                rms_gain_factors = new short[11];
                // Names the sample CSV under the logs folder, with the record number in hex and
                // the timing point time. PadRight fills with NUL characters up to the
                // 256-character field, and leaves a longer name at its full length.
                samples_filename = ".\\logs\\" + LOG_TYPES.WAVEFORM.ToString() + "\\csv\\" + LOG_TYPES.WAVEFORM.ToString() + "_" + util.toHex((int)obj.header.record_number) + "_" +
                    timing_point_timestamp.ToString("yyyy-MM-dd_HH-mm-ss-fff") + ".csv";
                samples_filename = samples_filename.PadRight(256, '\0');
                int num_sample_points_per_channel = nbl_num_samples_in_waveform_record / 4 * obj.header.num_sample_blocks_per_channel;
                num_samples = num_sample_points_per_channel;
                trigger_cause = new BitFlagMap(2);
                // trigger_cause is only ever given the manual bit (bit 0), and a capture with
                // manual_trigger of zero leaves the map clear.
                if (obj.header.manual_trigger > 0)
                    trigger_cause[(int)WAVEFORM_TRIGGER_CAUSE.MANUAL_CAPTURE] = true;

                return;
            }

            /// <summary>
            /// Built from a transient record: a 1024-sample trigger cycle starting at index 0, no
            /// contiguity and num_samples of 1024/4 × 6 = 1536. It uses the same one_cycle_rms slot
            /// order and fixed-point conversion as the waveform constructor.
            /// </summary>
            public NBL_Waveform_Trigger(Transient_RecordObj.Nex15_TransientRecord obj)
            {
                r2 = new byte[114];
                r3 = new byte[250];
                r4 = new byte[256];
                trigger_timestamp = obj.fs.timestamp;
                rms_sqrd_secondary = new int[12];
                rms_sqrd_secondary[0] = F_To_I((float)obj.fs.data.one_cycle_rms[0].ToDouble(), 16);
                rms_sqrd_secondary[1] = F_To_I((float)obj.fs.data.one_cycle_rms[1].ToDouble(), 16);
                rms_sqrd_secondary[2] = F_To_I((float)obj.fs.data.one_cycle_rms[2].ToDouble(), 16);
                rms_sqrd_secondary[3] = F_To_I((float)obj.fs.data.one_cycle_rms[6].ToDouble(), 16);
                rms_sqrd_secondary[4] = F_To_I((float)obj.fs.data.one_cycle_rms[14].ToDouble(), 16);
                rms_sqrd_secondary[5] = F_To_I((float)obj.fs.data.one_cycle_rms[15].ToDouble(), 16);
                rms_sqrd_secondary[6] = F_To_I((float)obj.fs.data.one_cycle_rms[16].ToDouble(), 16);
                rms_sqrd_secondary[7] = F_To_I(0, 16);
                rms_sqrd_secondary[8] = F_To_I((float)obj.fs.data.one_cycle_rms[17].ToDouble(), 16);
                rms_sqrd_secondary[9] = F_To_I((float)obj.fs.data.one_cycle_rms[3].ToDouble(), 16);
                rms_sqrd_secondary[10] = F_To_I((float)obj.fs.data.one_cycle_rms[4].ToDouble(), 16);
                rms_sqrd_secondary[11] = F_To_I((float)obj.fs.data.one_cycle_rms[5].ToDouble(), 16);
                hsi_delta = new BitFlagMap(1);
                hsi_delta._set(obj.fs.data.hsi_transitions.toArr(), 1);
                hsi_states = new BitFlagMap(1);
                hsi_states._set(obj.fs.data.hsi_states.toArr(), 1);
                trigger_timestamp_ms = (byte)(obj.fs.timestamp.Millisecond % 10);
                capture_index = 0;
                trigger_cycle_sample_index = (short)obj.fs.data.ref_sample_index; //0 - 1023
                trigger_cycle_sample_count = 1024;
                first_sample_index = 0;
                limit_states_above = new BitFlagMap(2);
                // The transient mode in the device settings decides where the three overrange
                // flags land: bits 15–13 for phase-to-neutral, bits 6–4 for phase-to-phase. Any
                // other mode leaves the maps clear. Positive flags fill both "above" maps and
                // negative flags both "below" maps, so states and deltas match.
                if (GLOBALS.device.ps.waveform_settings.transient_mode == ProgrammableSettings.ps_Waveform.TRANSIENT_MODE.PHASE_TO_NEUTRAL)
                {
                    limit_states_above[15] = obj.fs.data.transient_pos_overrange_flags[0];
                    limit_states_above[14] = obj.fs.data.transient_pos_overrange_flags[1];
                    limit_states_above[13] = obj.fs.data.transient_pos_overrange_flags[2];
                }
                else if (GLOBALS.device.ps.waveform_settings.transient_mode == ProgrammableSettings.ps_Waveform.TRANSIENT_MODE.PHASE_TO_PHASE)
                {
                    limit_states_above[6] = obj.fs.data.transient_pos_overrange_flags[0];
                    limit_states_above[5] = obj.fs.data.transient_pos_overrange_flags[1];
                    limit_states_above[4] = obj.fs.data.transient_pos_overrange_flags[2];
                }
                limit_states_below = new BitFlagMap(2);
                if (GLOBALS.device.ps.waveform_settings.transient_mode == ProgrammableSettings.ps_Waveform.TRANSIENT_MODE.PHASE_TO_NEUTRAL)
                {
                    limit_states_below[15] = obj.fs.data.transient_neg_overrange_flags[0];
                    limit_states_below[14] = obj.fs.data.transient_neg_overrange_flags[1];
                    limit_states_below[13] = obj.fs.data.transient_neg_overrange_flags[2];
                }
                else if (GLOBALS.device.ps.waveform_settings.transient_mode == ProgrammableSettings.ps_Waveform.TRANSIENT_MODE.PHASE_TO_PHASE)
                {
                    limit_states_below[6] = obj.fs.data.transient_neg_overrange_flags[0];
                    limit_states_below[5] = obj.fs.data.transient_neg_overrange_flags[1];
                    limit_states_below[4] = obj.fs.data.transient_neg_overrange_flags[2];
                }
                limit_delta_above = new BitFlagMap(2);
                if (GLOBALS.device.ps.waveform_settings.transient_mode == ProgrammableSettings.ps_Waveform.TRANSIENT_MODE.PHASE_TO_NEUTRAL)
                {
                    limit_delta_above[15] = obj.fs.data.transient_pos_overrange_flags[0];
                    limit_delta_above[14] = obj.fs.data.transient_pos_overrange_flags[1];
                    limit_delta_above[13] = obj.fs.data.transient_pos_overrange_flags[2];
                }
                else if (GLOBALS.device.ps.waveform_settings.transient_mode == ProgrammableSettings.ps_Waveform.TRANSIENT_MODE.PHASE_TO_PHASE)
                {
                    limit_delta_above[6] = obj.fs.data.transient_pos_overrange_flags[0];
                    limit_delta_above[5] = obj.fs.data.transient_pos_overrange_flags[1];
                    limit_delta_above[4] = obj.fs.data.transient_pos_overrange_flags[2];
                }
                limit_delta_below = new BitFlagMap(2);
                if (GLOBALS.device.ps.waveform_settings.transient_mode == ProgrammableSettings.ps_Waveform.TRANSIENT_MODE.PHASE_TO_NEUTRAL)
                {
                    limit_delta_below[15] = obj.fs.data.transient_neg_overrange_flags[0];
                    limit_delta_below[14] = obj.fs.data.transient_neg_overrange_flags[1];
                    limit_delta_below[13] = obj.fs.data.transient_neg_overrange_flags[2];
                }
                else if (GLOBALS.device.ps.waveform_settings.transient_mode == ProgrammableSettings.ps_Waveform.TRANSIENT_MODE.PHASE_TO_PHASE)
                {
                    limit_delta_below[6] = obj.fs.data.transient_neg_overrange_flags[0];
                    limit_delta_below[5] = obj.fs.data.transient_neg_overrange_flags[1];
                    limit_delta_below[4] = obj.fs.data.transient_neg_overrange_flags[2];
                }
                contiguous = 0x00; //0x01 contiguous | 0x00 non-contiguous
                consecutive_index = 0;
                timing_point_timestamp = obj.fs.timestamp;
                timing_point_index = first_sample_index;
                sample_gain_factors = new uint[8];
                rms_gain_factors = new short[11];
                samples_filename = ".\\logs\\" + LOG_TYPES.TRANSIENT.ToString() + "\\csv\\" + LOG_TYPES.TRANSIENT.ToString() + "_" + util.toHex((int)obj.fs.record_number) + "_" +
                    obj.fs.timestamp.ToString("yyyy-MM-dd_HH-mm-ss-fff") + ".csv";
                samples_filename = samples_filename.PadRight(256, '\0');
                int nex_tran_sample_record_size = 1024;
                int num_sample_points_per_channel = nex_tran_sample_record_size / 4 * 6;
                num_samples = num_sample_points_per_channel;
                trigger_cause = new BitFlagMap(2);
                return;
            }

            /// <summary>
            /// Values are bit positions within trigger_cause.
            /// </summary>
            public enum WAVEFORM_TRIGGER_CAUSE
            {
                MANUAL_CAPTURE = 0x00,
            }

            [SerializeAttribute(order = 0, array_size = 8)]
            public DateTime trigger_timestamp;
            [SerializeAttribute(order = 8, array_size = 12)]
            public Int32[] rms_sqrd_secondary;
            [SerializeAttribute(order = 56, array_size = 1)]
            public BitFlagMap hsi_delta;
            [SerializeAttribute(order = 57, array_size = 1)]
            public BitFlagMap hsi_states;
            [SerializeAttribute(order = 58)]
            public byte trigger_timestamp_ms;
            [SerializeAttribute(order = 59)]
            public byte capture_index;
            [SerializeAttribute(order = 60)]
            public Int16 trigger_cycle_sample_index;
            [SerializeAttribute(order = 62)]
            public Int16 trigger_cycle_sample_count;
            [SerializeAttribute(order = 64)]
            public Int16 first_sample_index;
            [SerializeAttribute(order = 66, array_size = 2)]
            public BitFlagMap limit_states_above;
            [SerializeAttribute(order = 68, array_size = 2)]
            public BitFlagMap limit_states_below;
            [SerializeAttribute(order = 70, array_size = 2)]
            public BitFlagMap limit_delta_above;
            [SerializeAttribute(order = 72, array_size = 2)]
            public BitFlagMap limit_delta_below;
            [SerializeAttribute(order = 74)]
            public byte contiguous;
            [SerializeAttribute(order = 75)]
            public byte consecutive_index;
            /// <summary>
            /// Written through the DateTimeMS write function in 10 bytes, unlike the 8 bytes of the
            /// plain DateTime fields.
            /// </summary>
            [SerializeAttribute(order = 76, array_size = 10, write_func="DateTimeMS")]
            public DateTime timing_point_timestamp;
            [SerializeAttribute(order = 86)]
            public Int16 timing_point_index;
            [SerializeAttribute(order = 88, array_size = 8)]
            public UInt32[] sample_gain_factors;
            [SerializeAttribute(order = 120, array_size = 11)]
            public Int16[] rms_gain_factors;
            [SerializeAttribute(order = 142, array_size = 0x72)]
            public byte[] r2;
            [SerializeAttribute(order = 256, array_size = 256)]
            public String samples_filename;
            [SerializeAttribute(order = 512)]
            public Int32 num_samples;
            [SerializeAttribute(order = 516, array_size = 2)]
            public BitFlagMap trigger_cause;
            [SerializeAttribute(order = 518, array_size = 0xFA)]
            public byte[] r3;
            [SerializeAttribute(order = 768, array_size = 0x100)]
            public byte[] r4;

            /// <summary>
            /// Squares the value, then converts it with 16 fractional bits: 2.0 becomes 4.0, giving
            /// 4 &lt;&lt; 16 = 262144.
            /// </summary>
            public static int SecF_To_SqrdSecI(float val)
            {
                int bits_fraction = 16;
                int rst = 0;
                float dbl = (float)Math.Pow(val, 2);
                rst = F_To_I(dbl, bits_fraction);
                return rst;
            }

            /// <summary>
            /// Splits the value into whole and fractional parts, scales the fraction by
            /// 2^bits_fraction and masks it to that many bits, then places the whole part above it.
            /// With 16 bits, 1.5 gives 1 &lt;&lt; 16 | 32768 = 98304 (0x18000). The whole part is
            /// shifted within a 32-bit int, so with 16 fractional bits only 16 bits remain for it.
            /// </summary>
            public static int F_To_I(float val, int bits_fraction)
            {
                int rst = 0;
                int int_val = (int)val;
                float frac = val - int_val;
                int frac_val = (int)(frac * (float)Math.Pow(2, bits_fraction));
                frac_val &= ((int)Math.Pow(2, bits_fraction) - 1);
                rst = int_val << bits_fraction | frac_val;
                return rst;
            }
        }

        /// <summary>
        /// Record of 128 bytes (the last field ends at 93 + 35 = 128) built from a PQ record. It
        /// uses the same limit-bit and RMS slot mapping and last-digit millisecond byte as the
        /// waveform trigger. Capture number, sample index, the continuity byte and the gain factors
        /// are zero.
        /// </summary>
        public class NBL_PQ_Record : TypeSerializer
        {
            public NBL_PQ_Record(PQ_RecordObj.Nex15_PQRecord obj)
            {
                timestamp = obj.fs.timestamp;
                timestamp_ms = (byte)(obj.fs.timestamp.Millisecond % 10);
                limit_states_above = new BitFlagMap(2);
                limit_states_above[15] = obj.fs.data.voltage_rms_surge_flags[0];
                limit_states_above[14] = obj.fs.data.voltage_rms_surge_flags[1];
                limit_states_above[13] = obj.fs.data.voltage_rms_surge_flags[2];
                limit_states_above[12] = obj.fs.data.voltage_rms_surge_flags[6];
                limit_states_above[11] = obj.fs.data.current_rms_surge_flags[0];
                limit_states_above[10] = obj.fs.data.current_rms_surge_flags[1];
                limit_states_above[9] = obj.fs.data.current_rms_surge_flags[2];
                limit_states_above[8] = false;
                limit_states_above[7] = false;
                limit_states_above[6] = obj.fs.data.voltage_rms_surge_flags[3];
                limit_states_above[5] = obj.fs.data.voltage_rms_surge_flags[4];
                limit_states_above[4] = obj.fs.data.voltage_rms_surge_flags[5];
                limit_states_below = new BitFlagMap(2);
                limit_states_below[15] = obj.fs.data.voltage_rms_sag_flags[0];
                limit_states_below[14] = obj.fs.data.voltage_rms_sag_flags[1];
                limit_states_below[13] = obj.fs.data.voltage_rms_sag_flags[2];
                limit_states_below[12] = obj.fs.data.voltage_rms_sag_flags[6];
                limit_states_below[11] = obj.fs.data.current_rms_sag_flags[0];
                limit_states_below[10] = obj.fs.data.current_rms_sag_flags[1];
                limit_states_below[9] = obj.fs.data.current_rms_sag_flags[2];
                limit_states_below[8] = false;
                limit_states_below[7] = false;
                limit_states_below[6] = obj.fs.data.voltage_rms_sag_flags[3];
                limit_states_below[5] = obj.fs.data.voltage_rms_sag_flags[4];
                limit_states_below[4] = obj.fs.data.voltage_rms_sag_flags[5];
                this.limit_delta_above = new BitFlagMap(2);
                this.limit_delta_above[15] = obj.fs.data.voltage_rms_surge_transition[0];
                this.limit_delta_above[14] = obj.fs.data.voltage_rms_surge_transition[1];
                this.limit_delta_above[13] = obj.fs.data.voltage_rms_surge_transition[2];
                this.limit_delta_above[12] = obj.fs.data.voltage_rms_surge_transition[6];
                this.limit_delta_above[11] = obj.fs.data.current_rms_surge_transition[0];
                this.limit_delta_above[10] = obj.fs.data.current_rms_surge_transition[1];
                this.limit_delta_above[9] = obj.fs.data.current_rms_surge_transition[2];
                this.limit_delta_above[8] = false;
                this.limit_delta_above[7] = false;
                this.limit_delta_above[6] = obj.fs.data.voltage_rms_surge_transition[3];
                this.limit_delta_above[5] = obj.fs.data.voltage_rms_surge_transition[4];
                this.limit_delta_above[4] = obj.fs.data.voltage_rms_surge_transition[5];
                this.limit_delta_below = new BitFlagMap(2);
                this.limit_delta_below[15] = obj.fs.data.voltage_rms_sag_transition[0];
                this.limit_delta_below[14] = obj.fs.data.voltage_rms_sag_transition[1];
                this.limit_delta_below[13] = obj.fs.data.voltage_rms_sag_transition[2];
                this.limit_delta_below[12] = obj.fs.data.voltage_rms_sag_transition[6];
                this.limit_delta_below[11] = obj.fs.data.current_rms_sag_transition[0];
                this.limit_delta_below[10] = obj.fs.data.current_rms_sag_transition[1];
                this.limit_delta_below[9] = obj.fs.data.current_rms_sag_transition[2];
                this.limit_delta_below[8] = false;
                this.limit_delta_below[7] = false;
                this.limit_delta_below[6] = obj.fs.data.voltage_rms_sag_transition[3];
                this.limit_delta_below[5] = obj.fs.data.voltage_rms_sag_transition[4];
                this.limit_delta_below[4] = obj.fs.data.voltage_rms_sag_transition[5];
                capture_num = 0;
                sample_index = 0;
                rms_sqrd_secondary = new int[12];
                rms_sqrd_secondary[ 0] = NBL_Waveform_Trigger.F_To_I((float)obj.fs.data.one_cycle_rms[0].ToDouble(), 16);
                rms_sqrd_secondary[1] = NBL_Waveform_Trigger.F_To_I((float)obj.fs.data.one_cycle_rms[1].ToDouble(), 16);
                rms_sqrd_secondary[2] = NBL_Waveform_Trigger.F_To_I((float)obj.fs.data.one_cycle_rms[2].ToDouble(), 16);
                rms_sqrd_secondary[3] = NBL_Waveform_Trigger.F_To_I((float)obj.fs.data.one_cycle_rms[6].ToDouble(), 16);
                rms_sqrd_secondary[4] = NBL_Waveform_Trigger.F_To_I((float)obj.fs.data.one_cycle_rms[14].ToDouble(), 16);
                rms_sqrd_secondary[5] = NBL_Waveform_Trigger.F_To_I((float)obj.fs.data.one_cycle_rms[15].ToDouble(), 16);
                rms_sqrd_secondary[6] = NBL_Waveform_Trigger.F_To_I((float)obj.fs.data.one_cycle_rms[16].ToDouble(), 16);
                rms_sqrd_secondary[7] = NBL_Waveform_Trigger.F_To_I(0, 16);
                rms_sqrd_secondary[8] = NBL_Waveform_Trigger.F_To_I((float)obj.fs.data.one_cycle_rms[17].ToDouble(), 16);
                rms_sqrd_secondary[9] = NBL_Waveform_Trigger.F_To_I((float)obj.fs.data.one_cycle_rms[3].ToDouble(), 16);
                rms_sqrd_secondary[10] = NBL_Waveform_Trigger.F_To_I((float)obj.fs.data.one_cycle_rms[4].ToDouble(), 16);
                rms_sqrd_secondary[11] = NBL_Waveform_Trigger.F_To_I((float)obj.fs.data.one_cycle_rms[5].ToDouble(), 16);
                hsi_delta = new BitFlagMap(1);
                hsi_delta._set(obj.fs.data.hsi_transitions.toArr(), 1);
                hsi_states = new BitFlagMap(1);
                hsi_states._set(obj.fs.data.hsi_states.toArr(), 1);
                non_continuous = 0x00;
                rms_gain_factors = new short[11];
            }

            [SerializeAttribute(order = 0, array_size = 8)]
            public DateTime timestamp;
            [SerializeAttribute(order = 8)]
            public byte timestamp_ms;
            [SerializeAttribute(order = 9, array_size = 2)]
            public BitFlagMap limit_states_above;
            [SerializeAttribute(order = 11, array_size = 2)]
            public BitFlagMap limit_states_below;
            [SerializeAttribute(order = 13, array_size = 2)]
            public BitFlagMap limit_delta_above;
            [SerializeAttribute(order = 15, array_size = 2)]
            public BitFlagMap limit_delta_below;
            [SerializeAttribute(order = 17)]
            public byte capture_num;
            [SerializeAttribute(order = 18)]
            public Int16 sample_index;
            [SerializeAttribute(order = 20, array_size = 12)]
            public Int32[] rms_sqrd_secondary;
            [SerializeAttribute(order = 68, array_size = 1)]
            public BitFlagMap hsi_delta;
            [SerializeAttribute(order = 69, array_size = 1)]
            public BitFlagMap hsi_states;
            [SerializeAttribute(order = 70)]
            public byte non_continuous;
            [SerializeAttribute(order = 71, array_size = 11)]
            public Int16[] rms_gain_factors;
            /// <summary>
            /// Zero padding that fills the record out to its 128-byte span.
            /// </summary>
            [SerializeAttribute(order = 93, array_size = 35)]
            public byte[] r1 = new byte[35];
        }
	}
}
