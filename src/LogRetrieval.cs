/*
 * Builds NBL binary files from a meter's retrieved logs: a fixed 624-byte file header, then the
 * programmable-settings block, then one or two log blocks. Each log block is a 16-byte tag, a log
 * header, the records and a "***GOOD LOG*****" trailer. Block start and end positions are known
 * only after each block is written, so they are patched afterwards into slots in the file header.
 * NblDocument.export(FileInterface) writes a whole file in one pass from log.retrieved_records.
 * The other path is open(), then export(base_RecordObj) once per record, then close(), which
 * rewrites the log header and copies the file up one folder. The nested NBL_Waveform_Trigger and
 * NBL_PQ_Record types lay out 1024- and 128-byte record images from meter capture structures.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using RALDARA.Utilities.IO;
using RALDARA.LogRetrieval.Utilities;
using RALDARA.Utilities;
using RALDARA.LogRetrieval.Logs;
using RALDARA.LogRetrieval.Logs.RecordObjs;
using System.Windows.Forms;
using System.Reflection;
namespace RALDARA.LogRetrieval
{
    /// <summary>
    /// Holds the state of one NBL export: the settings and log to write, the output stream, the
    /// record range seen so far, and the positions of the log block being written. An instance
    /// serves either the one-pass export(FileInterface) or the open, export(record), close
    /// sequence; the root folder set by the two-argument constructor is needed only by the second.
    /// </summary>
    public class NblDocument
    {
        /// <summary>
        /// Settings written as the block after the file header; export(FileInterface) returns -1
        /// while this is null, and open() uses it without a check.
        /// </summary>
        public ProgrammableSettings ps;
        /// <summary>
        /// Source of the log header, the record descriptor and, for the one-pass export,
        /// retrieved_records; every block writer dereferences it.
        /// </summary>
        public LogInterface log;
        /// <summary>
        /// Record count of the current block. export(record) increments it, open() resets it to 0
        /// after the first header is written, and while it is 0 _export_log_header takes the count
        /// of retrieved_records instead.
        /// </summary>
        public uint num_records;
        /// <summary>
        /// Record number and timestamp of the oldest record seen. They are set by the first record,
        /// and again by any later record while the stored year is below 2000, so a DateTime left at
        /// its default (year 1) counts as unset.
        /// </summary>
        public uint old_index;
        public DateTime old_time;
        /// <summary>
        /// Record number and timestamp of the latest record passed to export(record); replaced on
        /// every call.
        /// </summary>
        public uint new_index;
        public DateTime new_time;
        /// <summary>
        /// A convenience property for getting the full path and filename.
        /// <remarks>This property is read only.</remarks>
        /// </summary>
        public string filename
        {
            get
            {
                // di and fi are created by open(), and close() sets fi back to null, so this
                // property throws outside that window.
                return di.location + "\\" + fi.filename;
            }
        }

        /// <summary>
        /// Folder and file of the streamed .nbl file, created in open(); a non-null fi is what
        /// export(record) treats as "open".
        /// </summary>
        protected DirectoryInterface di;
        protected FileInterface fi;
        /// <summary>
        /// Base folder passed to LogRetrievalManager.get_meter_root_folder; open(), close() and
        /// export(record) refuse to run while it is the empty string.
        /// </summary>
        protected string _root_folder;

        /// <summary>
        /// Selects the block tag, the NBL record size, the header slot for the block's position
        /// pair, and whether a detail block plus a status-summary block is written.
        /// </summary>
        public LOG_TYPES logtype;
        /// <summary>
        /// Stream that every block writer writes to; set by export(FileInterface) or by open().
        /// </summary>
        protected FileInterface _output;
        /// <summary>
        /// Byte position of the current block's 16-byte tag, and the position just after its
        /// trailer; both are patched into the file header, and the start is used to seek back for
        /// the header rewrite.
        /// </summary>
        private uint log_start_pos;
        private uint log_end_pos;

        /// <summary>
        /// Leaves fi null, so export(record) returns -1 until open() succeeds.
        /// </summary>
        public NblDocument(string root_folder, LOG_TYPES log_type)
        {
            fi = null;
            _root_folder = root_folder;
            logtype = log_type;
        }

        /// <summary>
        /// Leaves the root folder null; suited only to the one-pass export(FileInterface), with ps,
        /// log and logtype assigned by the caller.
        /// </summary>
        public NblDocument()
        {
        }

        /// <summary>
        /// Writes a complete NBL document into a stream the caller has already opened: the file
        /// header, the settings block, then the log blocks chosen by logtype, filled from
        /// log.retrieved_records. The slot patches use fixed positions that match the header layout
        /// only when the header starts the stream. Returns -1 without ps, -2 without log, and
        /// otherwise 1 whatever the block writers report. The stream is neither opened nor closed
        /// here.
        /// </summary>
        public int export(FileInterface nbl)
        {
            if (ps == null)
                return -1;
            if (log == null)
                return -2;

            // Every block writer writes to _output, so it is set before any of them runs.
            _output = nbl;

            // The header comes first because its slots at fixed positions receive the settings and
            // log block positions written next.
            _export_NBL_HEADER();
            _export_Programmable_Settings();

            // Limit, digital-input and digital-output logs write two blocks (detail, then status
            // summary); the other listed types write one. A type outside the switch gets only the
            // header and settings.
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
        /// Starts a streamed export. It points a DI_MODE.CREATE directory at the meter's
        /// logs\&lt;logtype&gt;\nbl folder, opens a write-only file named after the current local
        /// time, and writes the file header, the settings block and the first log header. That
        /// header is provisional: close() rewrites it once the record range is known. Returns the
        /// ErrorLog.report result for a blank root, a failed open, or success.
        /// </summary>
        public int open()
        {
            if (_root_folder == "")
            {
                return ErrorLog.report(ERROR_CODES.INVALID_VALUE, 1, "Invalid root folder for NBL Document (blank).");
            }
            string logs_folder = "";
            string fn = "";
            string sn;

            sn = GLOBALS.device.ps.meter_id.meter_designation;
            sn = GLOBALS.device.meterid.serial_number;

            // The folder becomes <meter root>\logs\<logtype>\nbl; close() later copies the file
            // one level up, into logs\<logtype>.
            logs_folder = LogRetrievalManager.get_meter_root_folder(_root_folder);
            logs_folder = util.make_filename(logs_folder, "logs\\" + logtype.ToString());
            logs_folder = util.make_filename(logs_folder, "nbl");
            di = new di_FileSystem();
            di.location = logs_folder;
            di.mode = DI_MODE.CREATE;
            // The name format uses hyphens and an underscore instead of colons, which Windows file
            // names do not allow.
            fn = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + ".nbl";
            fi = di.query_fi();
            fi.filename = fn;
            fi.mode = FI_OPEN_MODE.WRITE_ONLY;
            Log.print("Exporting " + logtype.ToString() + " to '<color=FF006600>" + util.make_filename(logs_folder,fn) + "<color=FF000000>'.");

            // A status of 0 or less means failure: it is shown in the log pane and reported, and
            // nothing is written.
            int lstatus = fi.open();
            if (lstatus <= 0) 
            {
                Log.append("<color=FFFF0000>Failed: " + lstatus + ".");
                return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE, 2, "Unable to open NBL file [" + lstatus + "] '" + fi.filename + "'.");
            }
            // The block writers read _output, so it must point at the new file before the header
            // calls.
            _output = fi;
            lstatus = _export_NBL_HEADER();
            lstatus = _export_Programmable_Settings();
            // Writes the tag and header of the single log block; its start position stays in
            // log_start_pos for close().
            lstatus = _export_log_header();
            // Cleared after the header because _export_log_header may have copied
            // retrieved_records.Count into it; from here on it counts only the records passed to
            // export(record).
            num_records = 0;
            return ErrorLog.report(ERROR_CODES.SUCCESS);
        }

        /// <summary>
        /// Streams one record into the block opened by open(). Returns -1 when not open (blank root
        /// folder or fi null, as after close()), -2 for a log type outside the switch, and
        /// otherwise whatever the record's own NBL_LOG_RECORD export returns. The counters are
        /// updated before the type check, so they change even when -2 is returned.
        /// </summary>
        public int export(base_RecordObj rec)
        {
            if (_root_folder == "" || fi == null)
                return -1;
            // Fixes the oldest record on the first call. Example: if the first record has a year-1
            // timestamp and the second a real one, the second also enters here and becomes the
            // oldest, because the year test treats pre-2000 times as unset.
            if (num_records == 0 || old_time.Year < 2000)
            {
                old_index = (uint)rec.record_num;
                old_time = rec.timestamp;
            }
            num_records++;
            new_index = (uint)rec.record_num;
            new_time = rec.timestamp;
            
            // Every listed type uses the plain NBL_LOG_RECORD format here; the detail and
            // status-summary formats are used only by the one-pass export.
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
                case LOG_TYPES.LIMIT_LOG:
                case LOG_TYPES.DIGITAL_INPUT:
                case LOG_TYPES.DIGITAL_OUTPUT:
                case LOG_TYPES.FLICKER:
                case LOG_TYPES.SYSTEM_EVENT:
                case LOG_TYPES.WAVEFORM:
                case LOG_TYPES.PQ_LOG:
                case LOG_TYPES.TRANSIENT:
                case LOG_TYPES.EN50160: return rec.export(_output, EXPORT_FORMAT.NBL_LOG_RECORD);
            }
            // Reached only for log type values that the switch does not list.
            return -2;
        }

        /// <summary>
        /// Finishes a streamed export. It writes the trailer and the rewritten header, reopens the
        /// file read-only, and copies it to &lt;logtype&gt;.nbl in the parent of the nbl folder.
        /// Returns the copy result cast to int, or the status of a failed read-only open. Past the
        /// root check fi is cleared in every case, so later export(record) calls return -1.
        /// </summary>
        public int close()
        {
            if (_root_folder == "")
            {
                return ErrorLog.report(ERROR_CODES.INVALID_VALUE, 1, "Invalid root folder for NBL Document (blank).");
            }
            // Must run while the file is still open for writing, because it appends the trailer
            // and seeks back to rewrite the header.
            int lstatus = _export_log_end();

            // A second directory object at the same location is moved up one level to supply the
            // destination, so di keeps pointing at the nbl folder.
            DirectoryInterface parent_di = new di_FileSystem();
            parent_di.location = this.di.location;
            parent_di.open();
            parent_di.move_up();
            FileInterface fi_out = parent_di.query_fi();
            // The write handle is closed and the file reopened read-only to serve as the copy
            // source.
            fi.close();
            fi.mode = FI_OPEN_MODE.READ_ONLY;
            lstatus = fi.open();
            if (lstatus > 0)
            {
                // Every close for a given log type uses this same destination name, while the
                // timestamped file stays in the nbl folder.
                fi_out.filename = logtype.ToString() + ".nbl";
                lstatus = (int)fi.copy(fi_out);
                fi_out.close();
                fi.close();
            }
            fi = null;

            return lstatus;
        }

        /// <summary>
        /// Writes the log block: its header, the retrieved records in the given format, its end.
        /// </summary>
        protected int _export_records(EXPORT_FORMAT format)
        {
            // Order is required: _export_log_header sets log_start_pos, which _export_log_end
            // needs to patch the header slot and to seek back. Always returns 1.
            _export_log_header();
            _write_records(format);
            _export_log_end();

            return 1;
        }
        /// <summary>
        /// Writes the status-summary block of a log: the records in NBL_LOG_RECORD_SS format under the tag given.
        /// </summary>
        protected int _export_records_SS(string tag)
        {
            // Starts like a normal block, then overwrites the 16-byte type tag at log_start_pos
            // with the given status-summary tag; each tag string passed in is exactly 16
            // characters.
            _export_log_header();
            // The cursor after the header is saved so the records continue from there once the tag
            // has been rewritten.
            long tmp_pos = _output.cur_pos;
            _output.seek(log_start_pos);
            _output.write(util.toArr(tag, 1, 16), 16);
            _output.seek(tmp_pos);
            _write_records(EXPORT_FORMAT.NBL_LOG_RECORD_SS);
            // Offset 8 moves the position pair to the slot after the detail block's pair, e.g.
            // limit logs use 0x38 for the detail block and 0x40 for the summary.
            _export_log_end(0x08);

            return 1;
        }
        /// <summary>
        /// Writes every retrieved record in the given format; an empty list gives a block with only
        /// the tag, header and trailer.
        /// </summary>
        protected void _write_records(EXPORT_FORMAT format)
        {
            for (int i = 0; i < this.log.retrieved_records.Count; ++i)
            {
                base_RecordObj rec = this.log.retrieved_records[i];
                rec.rec_desc = this.log.rec_desc;   // the descriptor is not kept with the record
                rec.export(this._output, format);
            }
        }

        /// <summary>
        /// The interval, event-triggered, flicker, system-event, waveform, PQ, transient and
        /// EN50160 exporters each write one standard-format block; logtype alone changes the tag,
        /// record size and slot used inside it.
        /// </summary>
        protected int _export_INTERVAL()
        {
            return _export_records(EXPORT_FORMAT.NBL_LOG_RECORD);
        }
        protected int _export_EVENT_TRIGGERED()
        {
            return _export_records(EXPORT_FORMAT.NBL_LOG_RECORD);
        }
        protected int __export_LIMIT_LOG_DET()
        {
            return _export_records(EXPORT_FORMAT.NBL_LOG_RECORD_DET);
        }
        protected int __export_LIMIT_LOG_SS()
        {
            return _export_records_SS("SEQ EVT SS BLOCK");
        }
        /// <summary>
        /// Writes the detail block, then the status-summary block, both from the same
        /// retrieved_records; the first block's trailer leaves the cursor where the second block's
        /// tag begins.
        /// </summary>
        protected int _export_LIMIT_LOG()
        {
            __export_LIMIT_LOG_DET();
            __export_LIMIT_LOG_SS();

            return 1;
        }
        protected int __export_DIGITAL_INPUT_DET()
        {
            return _export_records(EXPORT_FORMAT.NBL_LOG_RECORD_DET);
        }
        protected int __export_DIGITAL_INPUT_SS()
        {
            return _export_records_SS("DIG IN  SS BLOCK");
        }
        /// <summary>
        /// The same two-block pattern as limit logs; its position pairs go to 0x48 and 0x50.
        /// </summary>
        protected int _export_DIGITAL_INPUT()
        {
            __export_DIGITAL_INPUT_DET();
            __export_DIGITAL_INPUT_SS();

            return 1;
        }
        protected int __export_DIGITAL_OUTPUT_DET()
        {
            return _export_records(EXPORT_FORMAT.NBL_LOG_RECORD_DET);
        }
        protected int __export_DIGITAL_OUTPUT_SS()
        {
            return _export_records_SS("DIG OUT SS BLOCK");
        }
        /// <summary>
        /// The same two-block pattern; its position pairs go to 0x58 and 0x60.
        /// </summary>
        protected int _export_DIGITAL_OUTPUT()
        {
            __export_DIGITAL_OUTPUT_DET();
            __export_DIGITAL_OUTPUT_SS();

            return 1;
        }
        protected int _export_FLICKER()
        {
            return _export_records(EXPORT_FORMAT.NBL_LOG_RECORD);
        }
        protected int _export_SYSTEM_EVENT()
        {
            return _export_records(EXPORT_FORMAT.NBL_LOG_RECORD);
        }
        protected int _export_WAVEFORM()
        {
            return _export_records(EXPORT_FORMAT.NBL_LOG_RECORD);
        }
        protected int _export_PQ_LOG()
        {
            return _export_records(EXPORT_FORMAT.NBL_LOG_RECORD);
        }
        protected int _export_TRANSIENT()
        {
            return _export_records(EXPORT_FORMAT.NBL_LOG_RECORD);
        }
        protected int _export_EN50160()
        {
            return _export_records(EXPORT_FORMAT.NBL_LOG_RECORD);
        }
        /// <summary>
        /// Writes the settings through ps.export, then records the block's extent in the header:
        /// the start position plus one at 0x20 (0x008 + 0x014 + 0x004) and the end position itself
        /// at 0x24. Example: a block spanning bytes 624 to 5000 stores 625 and 5000.
        /// </summary>
        protected int _export_Programmable_Settings()
        {
            uint pos_start, pos_end;
            pos_start = (uint)_output.cur_pos;
            ps.export(_output, EXPORT_FORMAT.NBL_LOG);
            pos_end = (uint)_output.cur_pos;
            _output.write(util.toArr(pos_start + 1), 4, (0x008 + 0x014 + 0x004));
            _output.write(util.toArr((pos_end + 1) - 1), 4, (0x008 + 0x014 + 0x008));
            // Puts the cursor back at the end of the settings block before the next writer runs.
            _output.seek(pos_end);
            return ErrorLog.report(ERROR_CODES.SUCCESS);
        }
        /// <summary>
        /// Writes the 624-byte file header at the current position, mostly from GLOBALS.device. Its
        /// zero-filled regions are placeholders: 0x20 to 0x27 receive the settings block extent,
        /// and the pairs from 0x28 onward receive the log block extents, filled later by
        /// _export_Programmable_Settings and _export_log_end.
        /// </summary>
        protected int _export_NBL_HEADER()
        {
            _output.write(util.toArr("NEXUS DOWNLOADXX", 1, 0x010), 0x010);
            _output.write(util.toArr((short)1, true), 2);//version
            _output.write(util.toArr((short)4, true), 2);//Num PS containers
            _output.write(util.toArr((byte)0), 1);//PS Encryption
            // Bytes 0x15 to 0x1B are zero, followed by the single-byte values 2, 0, 2, 0 at 0x1C
            // to 0x1F.
            _output.write(new byte[7], 7);
            _output.write(util.toArr((byte)2), 1);
            _output.write(util.toArr((byte)0), 1);
            _output.write(util.toArr((byte)2), 1);
            _output.write(util.toArr((byte)0), 1);
            // Slots at 0x20 and 0x24: start and end of the settings block, patched by
            // _export_Programmable_Settings.
            _output.write(new byte[4], 4);
            _output.write(new byte[4], 4);
            // Fourteen start/end pairs from 0x28 to 0x97. _export_log_end patches the pair for the
            // block's log type, and EN50160 uses 0xA0, which lies in the 80 zero bytes that
            // follow.
            for (int x = 0; x < 14; x++)
            {
                _output.write(new byte[4], 4);
                _output.write(new byte[4], 4);
            }
            _output.write(new byte[80], 80);
            _output.write(new byte[4], 4);
            _output.write(util.toArr(0u, true), 4);
            // Each identity string takes a fixed 16-byte field, and each firmware version below
            // takes a 4-byte field.
            _output.write(util.toArr(GLOBALS.device.meterid.meter_id, 1, 0x10), 0x10);
            _output.write(util.toArr(GLOBALS.device.runinfo.comm_run_variation_0, 1, 0x10), 0x10);
            _output.write(util.toArr(GLOBALS.device.runinfo.comm_run_variation_1, 1, 0x10), 0x10);
            _output.write(util.toArr(GLOBALS.device.runinfo.comm_run_variation_2, 1, 0x10), 0x10);
            _output.write(util.toArr(GLOBALS.device.runinfo.comm_run_variation_3, 1, 0x10), 0x10);
            _output.write(util.toArr(GLOBALS.device.runinfo.comm_run_variation_4, 1, 0x10), 0x10);
            _output.write(util.toArr(GLOBALS.device.runinfo.comm_run_variation_5, 1, 0x10), 0x10);
            _output.write(util.toArr(GLOBALS.device.runinfo.comm_run_variation_6, 1, 0x10), 0x10);
            _output.write(util.toArr(GLOBALS.device.runinfo.comm_run_variation_7, 1, 0x10), 0x10);
            _output.write(util.toArr(GLOBALS.device.meterid.comm_boot_ver, 1, 4), 4);
            _output.write(util.toArr(GLOBALS.device.meterid.comm_run_ver, 1, 4), 4);
            _output.write(util.toArr(GLOBALS.device.meterid.dsp1_boot_ver, 1, 4), 4);
            _output.write(util.toArr(GLOBALS.device.meterid.dsp1_run_ver, 1, 4), 4);
            // The 16-character hex serial number is stored as two 4-byte halves, characters 8 to
            // 15 first, then 0 to 7; a shorter string makes Substring throw
            // ArgumentOutOfRangeException.
            _output.write(util.FromHex(GLOBALS.device.meterid.serial_number.Substring(8, 8)), 4);
            _output.write(util.FromHex(GLOBALS.device.meterid.serial_number.Substring(0, 8)), 4);

            _output.write(new byte[8], 8);

            // Identifies the exporting program: a two-character marker, then the major, minor and
            // build numbers of the running assembly as 2-byte values, then the executable's last
            // write time.
            Assembly asm = Assembly.GetExecutingAssembly();
            Version version = asm.GetName().Version;
            _output.write(util.toArr("FR", 1, 2), 2);
            _output.write(util.toArr((short)version.Major), 2);
            _output.write(util.toArr((short)version.Minor), 2);
            _output.write(util.toArr((short)version.Build), 2);
            _output.write(util.toArr(System.IO.File.GetLastWriteTime(Application.ExecutablePath)), 8);

            // Copies the first 16 hardware option bytes when the meter reports them, else writes
            // 16 zeros, so the field keeps its fixed width either way.
            if (GLOBALS.device.meterid.HardwareOptionsAvailable())
            {
                byte[] hoptset = new byte[16];
                for (int x = 0; x < 16; x++)
                    hoptset[x] = GLOBALS.device.meterid.hardware_options[x];
                _output.write(hoptset, 16);
            }
            else
                _output.write(new byte[16], 16);
            _output.write(util.toArr(GLOBALS.device.meterid.comm_run_build_ver, 1, 4), 4);
            _output.write((GLOBALS.device.meterid.dsp2_run_type), 2);
            _output.write(util.toArr(GLOBALS.device.meterid.dsp2_run_ver, 1, 4), 4);
            _output.write(util.toArr(GLOBALS.device.meterid.dsp2_id, 1, 4), 4);
            _output.write(util.toArr(GLOBALS.device.meterid.fpga_ver, 1, 2), 2);
            // Hardware ids of entries 3 to 6 of the installed board list, 4 bytes each.
            for (int x = 0; x < 4; x++)
                _output.write(util.toArr(GLOBALS.device.installed_board_status.board_info[x+3].hardware_id), 4);
            // Pads the header to its total of 624 bytes (0x270), where the settings block begins.
            _output.write(new byte[144], 144);
            return ErrorLog.report(ERROR_CODES.SUCCESS);
        }
        /// <summary>
        /// Writes the block's 16-byte tag and the log header, filling the header's count, record
        /// size and oldest/newest indices and times first. EN50160 blocks get the tag only.
        /// </summary>
        protected int _export_log_header()
        {
            // Remembered for the slot patch and the header rewrite in _export_log_end, which seeks
            // to this position plus 0x10, just past the tag.
            log_start_pos = (uint)_output.cur_pos;
            _output.write(util.toArr(LogHeader.query_nbl_logtag(logtype), 1, 0x10),0x10);
            // With no records counted yet, the size of the retrieved list is used, as in the
            // one-pass export.
            if (num_records == 0 && log.retrieved_records != null)
                num_records = (uint)log.retrieved_records.Count;
            log.header.record_count = num_records;
            // The header's own record size is restored after the export, so the NBL size written
            // to the file never replaces the value the header object holds.
            uint old_rec_size = log.header.record_size;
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
                case LOG_TYPES.LIMIT_LOG:
                case LOG_TYPES.DIGITAL_INPUT:
                case LOG_TYPES.DIGITAL_OUTPUT:
                case LOG_TYPES.FLICKER:
                case LOG_TYPES.SYSTEM_EVENT:
                    // NBL record size: the descriptor's size less 8, passed through
                    // util.round_to_power with argument 2.
                    log.header.record_size = (uint)util.round_to_power((uint)log.rec_desc.record_size - 8, 2);
                    break;
                case LOG_TYPES.WAVEFORM:
                    // Waveform and transient use 1024 and PQ uses 128, the sizes of the
                    // NBL_Waveform_Trigger and NBL_PQ_Record images below.
                    log.header.record_size = 1024;
                    break;
                case LOG_TYPES.TRANSIENT:
                    log.header.record_size = 1024;
                    break;
                case LOG_TYPES.PQ_LOG:
                    log.header.record_size = 128;
                    break;
                case LOG_TYPES.EN50160:
                    log.header.record_size = 354;
                    break;
            }

            if ( (num_records > 0) )
            {
                // In the one-pass export nothing feeds export(record), so old_index and new_index
                // both stay 0 and the list branch runs; a stream of records with different numbers
                // takes this branch. External indices always come from ReturnStatus for the log
                // type.
                if (old_index != new_index || log.retrieved_records == null)
                {
                    log.header.oldest_time = old_time;
                    log.header.oldest_external_index = ReturnStatus.log[logtype].fields.StartRecord;
                    log.header.oldest_internal_index = old_index;
                    log.header.newest_time = new_time;
                    log.header.newest_external_index = ReturnStatus.log[logtype].fields.EndRecord;
                    log.header.newest_internal_index = new_index;
                }
                else if (log.retrieved_records.Count > 0)
                {

                    // num_records - 1 indexes the last entry when the count came from the list;
                    // e.g. 50 records gives index 49.
                    uint size = num_records - 1;
                    log.header.oldest_time = log.retrieved_records[0].timestamp;
                    log.header.oldest_internal_index = (uint)log.retrieved_records[0].record_num;
                    log.header.oldest_external_index = ReturnStatus.log[logtype].fields.StartRecord;

                    log.header.newest_time = log.retrieved_records[(int)size].timestamp;
                    log.header.newest_internal_index = (uint)log.retrieved_records[(int)size].record_num;
                    log.header.newest_external_index = ReturnStatus.log[logtype].fields.EndRecord;
                }
            }

            // EN50160 blocks carry no header, only the tag written above.
            switch (logtype)
            {
                case LOG_TYPES.EN50160: break;
                default: log.header.export(_output, EXPORT_FORMAT.NBL_LOG_HEADER); break;
            }
            log.header.record_size = old_rec_size;
            return ErrorLog.report(ERROR_CODES.SUCCESS);
        }
        protected int _export_log_end()
        {
            return _export_log_end(0); 
        }
        /// <summary>
        /// Closes a block. It writes the trailer, stores the block's start position plus one and
        /// its end position into the log type's header slot, and, when records were counted, seeks
        /// back to rewrite the log header with the final range. offset shifts the slot for
        /// status-summary blocks; only the limit, digital-input and digital-output types add it.
        /// Always returns 1.
        /// </summary>
        protected int _export_log_end(int offset)
        {
            _output.write(util.toArr("***GOOD LOG*****", 1, 0x10),0x10);
            // The end position is taken after the trailer, so the stored extent includes it.
            log_end_pos = (uint)_output.cur_pos;
            // Default slot 0x28, which also applies to any log type value that the switch does not
            // list.
            int log_end_pos_offset = 0x28;
            switch (logtype)
            {
                case LOG_TYPES.INTERVAL_1:
                case LOG_TYPES.INTERVAL_3:
                case LOG_TYPES.INTERVAL_4:
                case LOG_TYPES.INTERVAL_5:
                case LOG_TYPES.INTERVAL_6:
                case LOG_TYPES.INTERVAL_7:
                case LOG_TYPES.INTERVAL_8:
                case LOG_TYPES.EVENT_TRIGGERED:
                    log_end_pos_offset = 0x28;
                    break;
                case LOG_TYPES.INTERVAL_2:
                    log_end_pos_offset = 0x030;
                    break;
                case LOG_TYPES.LIMIT_LOG:
                    log_end_pos_offset = 0x038 + offset;
                    break;
                case LOG_TYPES.DIGITAL_INPUT:
                    log_end_pos_offset = 0x048 + offset;
                    break;
                case LOG_TYPES.DIGITAL_OUTPUT:
                    log_end_pos_offset = 0x058 + offset;
                    break;
                case LOG_TYPES.FLICKER:
                    log_end_pos_offset = 0x068;
                    break;
                case LOG_TYPES.SYSTEM_EVENT:
                    log_end_pos_offset = 0x078;
                    break;
                case LOG_TYPES.WAVEFORM:
                    log_end_pos_offset = 0x070;
                    break;
                case LOG_TYPES.TRANSIENT:
                    log_end_pos_offset = 0x070;
                    break;
                case LOG_TYPES.PQ_LOG:
                    log_end_pos_offset = 0x088;
                    break;
                case LOG_TYPES.EN50160:
                    log_end_pos_offset = 0x0A0;
                    break;
            }
            // Example: a limit-log detail block starting at byte 5000 and ending at 9000 stores
            // 5001 at 0x38 and 9000 at 0x3C; its summary block uses 0x40 and 0x44.
            _output.write(util.toArr(log_start_pos + 1), 4, log_end_pos_offset);
            _output.write(util.toArr((log_end_pos + 1) - 1), 4, log_end_pos_offset + 4);
            // Only blocks with records are rewritten; an empty block keeps the header written when
            // it began.
            if (num_records > 0)
            {
                // go back to beginning of log.
                _output.seek(log_start_pos + 0x010);

                // write log header minus end position.
                log.header.oldest_time = (old_time.Year < 2000)  ? log.header.oldest_time : old_time;
                // The time tests on this and the neighbouring lines keep the values
                // _export_log_header set whenever the tracked times are still at their year-1
                // default, as in the one-pass export; streamed exports replace them with the
                // tracked oldest and newest records.
                log.header.oldest_external_index = ReturnStatus.log[logtype].fields.StartRecord;
                log.header.oldest_internal_index = (old_time.Year < 2000) ? log.header.oldest_internal_index : old_index;
                log.header.newest_time = (new_time.Year < 2000) ? log.header.newest_time : new_time;
                log.header.newest_external_index = ReturnStatus.log[logtype].fields.EndRecord;
                log.header.newest_internal_index = (new_time.Year < 2000) ? log.header.newest_internal_index : new_index;
                log.header.record_count = num_records;
                // The record size is recomputed exactly as in _export_log_header and the header's
                // own value restored afterwards, so the two switches have to stay identical.
                uint old_rec_size = log.header.record_size;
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
                    case LOG_TYPES.LIMIT_LOG:
                    case LOG_TYPES.DIGITAL_INPUT:
                    case LOG_TYPES.DIGITAL_OUTPUT:
                    case LOG_TYPES.FLICKER:
                    case LOG_TYPES.SYSTEM_EVENT:

                        log.header.record_size = (uint)util.round_to_power((uint)log.rec_desc.record_size - 8, 2);
                        break;
                    case LOG_TYPES.WAVEFORM:
                        log.header.record_size = 1024;
                        break;
                    case LOG_TYPES.TRANSIENT:
                        log.header.record_size = 1024;
                        break;
                    case LOG_TYPES.PQ_LOG:
                        log.header.record_size = 128;
                        break;
                    case LOG_TYPES.EN50160:
                        log.header.record_size = 354;
                        break;
                }

                switch (logtype)
                {
                    case LOG_TYPES.EN50160:
                        break;
                    default:
                        log.header.export(_output, EXPORT_FORMAT.NBL_LOG_HEADER);
                        break;
                }
                log.header.record_size = old_rec_size;
            }
            // Leaves the cursor after the trailer, where the next block or the end of the file
            // goes.
            _output.seek(log_end_pos);
            return 1;
        }

        /// <summary>
        /// 1024-byte (0x400) NBL image of one waveform or transient capture. Each field's order
        /// value is its byte offset, and the reserved arrays r2, r3 and r4 fill the gaps up to
        /// 0x400, the record size _export_log_header gives those log types.
        /// </summary>
        public class NBL_Waveform_Trigger : TypeSerializer
        {
            /// <summary>
            /// An 8-byte timestamp at 0x000, followed by twelve 4-byte fixed-point RMS values at
            /// 0x008 to 0x037.
            /// </summary>
            [TypeSerializer.Serialize(array_size = 8, order = 0x000)]
            public DateTime trigger_timestamp;
            [TypeSerializer.Serialize(array_size = 12, order = 0x008)]
            public int[] rms_sqrd_secondary;
            [TypeSerializer.Serialize(array_size = 1, order = 0x038)]
            public BitFlagMap hsi_delta;
            [TypeSerializer.Serialize(array_size = 1, order = 0x039)]
            public BitFlagMap hsi_states;
            [TypeSerializer.Serialize(order = 0x03A)]
            public byte trigger_timestamp_ms;
            [TypeSerializer.Serialize(order = 0x03B)]
            public byte capture_index;
            [TypeSerializer.Serialize(order = 0x03C)]
            public short trigger_cycle_sample_index;
            [TypeSerializer.Serialize(order = 0x03E)]
            public short trigger_cycle_sample_count;
            [TypeSerializer.Serialize(order = 0x040)]
            public short first_sample_index;
            [TypeSerializer.Serialize(array_size = 2, order = 0x042)]
            public BitFlagMap limit_states_above;
            [TypeSerializer.Serialize(array_size = 2, order = 0x044)]
            public BitFlagMap limit_states_below;
            [TypeSerializer.Serialize(array_size = 2, order = 0x046)]
            public BitFlagMap limit_delta_above;
            [TypeSerializer.Serialize(array_size = 2, order = 0x048)]
            public BitFlagMap limit_delta_below;
            [TypeSerializer.Serialize(order = 0x04A)]
            public byte contiguous;
            [TypeSerializer.Serialize(order = 0x04B)]
            public byte consecutive_index;
            /// <summary>
            /// Ten bytes written by the DateTimeMS writer, filling 0x04C to 0x055.
            /// </summary>
            [TypeSerializer.Serialize(array_size = 10, order = 0x04C, write_func = "DateTimeMS")]
            public DateTime timing_point_timestamp;
            [TypeSerializer.Serialize(order = 0x056)]
            public short timing_point_index;
            [TypeSerializer.Serialize(array_size = 8, order = 0x058)]
            public uint[] sample_gain_factors;
            [TypeSerializer.Serialize(array_size = 11, order = 0x078)]
            public short[] rms_gain_factors;

            /// <summary>
            /// Reserved bytes 0x08E to 0x0FF, which bring the file name field to 0x100.
            /// </summary>
            [Serialize(array_size = 114, order = 0x08E)]
            public byte[] r2 = new byte[114];

            /// <summary>
            /// 256 characters of relative CSV path, padded with NUL characters by the constructors.
            /// </summary>
            [TypeSerializer.Serialize(array_size = 256, order = 0x100)]
            public string samples_filename;
            [TypeSerializer.Serialize(order = 0x200)]
            public Int32 num_samples;
            [TypeSerializer.Serialize(array_size = 250, order = 0x206)]
            public byte[] r3 = new byte[250];
            /// <summary>
            /// Declared after r3, but its order value places it between num_samples (0x200 to
            /// 0x203) and r3 (from 0x206).
            /// </summary>
            [TypeSerializer.Serialize(array_size = 2, order = 0x204)]
            public BitFlagMap trigger_cause;

            /// <summary>
            /// Final 256 reserved bytes, ending the image at 0x400.
            /// </summary>
            [TypeSerializer.Serialize(array_size = 256, order = 0x300)]
            public byte[] r4 = new byte[256];

            /// <summary>
            /// Squares the value, then converts it to 16.16 fixed point with F_To_I. Example: 2.0
            /// squares to 4.0 and returns 4 × 65536 = 262144.
            /// </summary>
            public static int SecF_To_SqrdSecI(float val)
            {
                const int bits_fraction = 16;
                int res = 0;
                float sqrd = (float)Math.Pow(val, 2);
                res = F_To_I(sqrd, bits_fraction);
                return res;
            }

            /// <summary>
            /// Converts to fixed point with bits_fraction fractional bits: the truncated integer
            /// part is shifted left, and the fraction is scaled by 2^bits_fraction, truncated and
            /// masked into the low bits. Example with 16 bits: 1.5 gives i = 1 and j = 32768, so
            /// the result is 65536 | 32768 = 98304 (0x18000). With 16 fractional bits, integer
            /// parts of 32768 and above reach the sign bit.
            /// </summary>
            public static int F_To_I(float val, int bits_fraction)
            {
                int res = 0;
                int i = (int)val;
                float f = val - i;
                int j = (int)(f * (float)Math.Pow(2, bits_fraction));
                j &= (int)Math.Pow(2, bits_fraction) - 1;
                res = ((i << bits_fraction) | j);
                return res;
            }

            /// <summary>
            /// Builds the waveform image from a capture structure. Sample positions are rescaled
            /// from a base of 1024 samples per channel to the reduced rate. The limit maps copy the
            /// trigger cycle's sag and surge flags and transitions into a fixed bit layout, and the
            /// CSV file name is built from the record number and the timing timestamp.
            /// </summary>
            public NBL_Waveform_Trigger(Wave_RecordObj.Nex15_WaveCapStruct obj)
            {
                int num_samples_per_channel_sample_closed = 1024;
                int sample_rate_skip;
                // A reduction factor of 0 or less is treated as 1, which also keeps the division
                // below from dividing by zero.
                if (obj.header.sample_reduction_factor <= 0)
                    sample_rate_skip = 1;
                else
                    sample_rate_skip = obj.header.sample_reduction_factor;
                // Example: factor 4 gives 1024 / 4 = 256 samples per channel; factor 3 gives 341
                // after integer division.
                int num_samples_per_channel = num_samples_per_channel_sample_closed / sample_rate_skip;
                trigger_timestamp = obj.header.trigger_cycle_end_time;
                rms_sqrd_secondary = new int[12];
                // Slots 0 to 11 take source channels 0, 1, 2, 6, 14, 15, 16, none (slot 7 is
                // zero), 17, 3, 4 and 5, each converted to 16.16 fixed point.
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
                hsi_delta._set(obj.header.dsp_trigger_cycle_rms.hsi_transitions.toArr(),1);
                hsi_states = new BitFlagMap(1);
                hsi_states._set(obj.header.dsp_trigger_cycle_rms.hsi_states.toArr(), 1);
                // Keeps only the last decimal digit of the milliseconds, 0 to 9; e.g. 347 ms gives
                // 7.
                trigger_timestamp_ms = (byte)(obj.header.trigger_cycle_end_time.Millisecond % 10);
                capture_index = 0;
                // Example: ref_sample_index 512 with 256 samples per channel gives 512 × 256 /
                // 1024 = 128.
                trigger_cycle_sample_index = (short)(obj.header.dsp_trigger_cycle_rms.ref_sample_index * ((double)num_samples_per_channel / (double)num_samples_per_channel_sample_closed));
                trigger_cycle_sample_count = (short)(num_samples_per_channel);
                // With no RMS blocks the first sample index is 0.
                int temp = obj.rms_blocks.Length > 0 ? (short)obj.rms_blocks[0].rms.ref_sample_index : 0;
                first_sample_index = (short)(temp * ((double)num_samples_per_channel / (double)num_samples_per_channel_sample_closed));

                // Bit layout shared by all four limit maps here and in NBL_PQ_Record: bits 15 to
                // 13 from voltage flags 0 to 2, bit 12 from voltage flag 6, bits 11 to 9 from
                // current flags 0 to 2, bits 8 and 7 cleared, and bits 6 to 4 from voltage flags 3
                // to 5. Bits 3 to 0 are not assigned.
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
                // The timing point is the capture's start time when RMS blocks exist, else the
                // trigger cycle end time; the same value goes into the file name.
                timing_point_timestamp = (obj.rms_blocks.Length > 0) ? obj.starttime() : obj.header.trigger_cycle_end_time;
                timing_point_index = 0;
                sample_gain_factors = new uint[8];
                rms_gain_factors = new short[11];
                // Relative path logs\WAVEFORM\csv\WAVEFORM_<record number in hex>_<timing
                // time>.csv.
                this.samples_filename = @".\logs\" + LOG_TYPES.WAVEFORM.ToString() + @"\csv\" + LOG_TYPES.WAVEFORM.ToString() + "_" + util.toHex((int)obj.header.record_number) + "_" + timing_point_timestamp.ToString("yyyy-MM-dd_HH-mm-ss-fff") + ".csv";
                // Pads the path to the full 256-character field with NUL characters; a longer path
                // is not shortened here.
                this.samples_filename = this.samples_filename.PadRight(256, (char)0);
                // Divides by 4 before multiplying: e.g. 256 samples per channel and 8 blocks per
                // channel give 256 / 4 × 8 = 512.
                this.num_samples = num_samples_per_channel / 4 * obj.header.num_sample_blocks_per_channel;
                trigger_cause = new BitFlagMap(2);
                // Bit 0 (WAVEFORM_TRIGGER_CAUSE.MANUAL_CAPTURE) marks a manual trigger; otherwise
                // the cause bits are left as created.
                if (obj.header.manual_trigger > 0)
                    trigger_cause[0] = true;
            }

            /// <summary>
            /// Builds the same 1024-byte image from a transient record. RMS slots are mapped as for
            /// waveforms, the trigger cycle is a fixed 1024 samples with no rate reduction, and the
            /// limit maps are filled from the transient over-range flags.
            /// </summary>
            public NBL_Waveform_Trigger(Transient_RecordObj.Nex15_TransientRecord obj)
            {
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
                trigger_cycle_sample_index = (short)obj.fs.data.ref_sample_index;
                trigger_cycle_sample_count = 1024;
                first_sample_index = 0;

                // Placement depends on the global transient mode: phase-to-neutral flags go to
                // bits 15 to 13, phase-to-phase flags go to bits 6 to 4, and any other mode leaves
                // the map unset. The delta maps below repeat the same flags as the state maps.
                limit_states_above = new BitFlagMap(2);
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

                contiguous = 0;
                consecutive_index = 0;
                timing_point_timestamp = obj.fs.timestamp;
                // Equal to first_sample_index, which is 0 for transients.
                timing_point_index = this.first_sample_index;
                sample_gain_factors = new uint[8];
                rms_gain_factors = new short[11];
                this.samples_filename = @".\logs\" + LOG_TYPES.TRANSIENT.ToString() + @"\csv\" + LOG_TYPES.TRANSIENT.ToString() + "_" + util.toHex((int)obj.fs.record_number) + "_" + obj.fs.timestamp.ToString("yyyy-MM-dd_HH-mm-ss-fff") + ".csv";
                this.samples_filename = this.samples_filename.PadRight(256, (char)0);
                int num_samples_per_channel = 1024;
                // Fixed count: 1024 / 4 × 6 = 1536.
                this.num_samples = num_samples_per_channel / 4 * 6;
                // No trigger cause bit is set for transients.
                trigger_cause = new BitFlagMap(2);
            }
            /// <summary>
            /// Names bit positions in trigger_cause; only bit 0 is defined.
            /// </summary>
            public enum WAVEFORM_TRIGGER_CAUSE
            {
                MANUAL_CAPTURE = 0
            }
        }



        /// <summary>
        /// 128-byte (0x80) NBL image of one PQ record, the size _export_log_header gives PQ_LOG.
        /// The fields run from 0x000 to 0x05C, and r1 fills 0x05D to 0x07F.
        /// </summary>
        public class NBL_PQ_Record : TypeSerializer
        {
            [TypeSerializer.Serialize(array_size = 8,  order = 0x000)]
            public DateTime timestamp;
            [TypeSerializer.Serialize(order = 0x008)]
            public byte timestamp_ms;
            [TypeSerializer.Serialize(array_size = 2,  order = 0x009)]
            public BitFlagMap limit_states_above;
            [TypeSerializer.Serialize(array_size = 2,  order = 0x00B)]
            public BitFlagMap limit_states_below;
            [TypeSerializer.Serialize(array_size = 2,  order = 0x00D)]
            public BitFlagMap limit_delta_above;
            [TypeSerializer.Serialize(array_size = 2,  order = 0x00F)]
            public BitFlagMap limit_delta_below;
            [TypeSerializer.Serialize(                 order = 0x011)]
            public byte capture_num;
            [TypeSerializer.Serialize(                 order = 0x012)]
            public short sample_index;
            [TypeSerializer.Serialize(array_size = 12, order = 0x014)]
            public int[] rms_sqrd_secondary;
            [TypeSerializer.Serialize(array_size = 1,  order = 0x044)]
            public BitFlagMap hsi_delta;
            [TypeSerializer.Serialize(array_size = 1,  order = 0x045)]
            public BitFlagMap hsi_states;
            [TypeSerializer.Serialize(                 order = 0x046)]
            public byte non_continuous;
            /// <summary>
            /// Eleven 2-byte values at 0x047 to 0x05C; the constructor leaves them zero.
            /// </summary>
            [TypeSerializer.Serialize(array_size = 11, order = 0x047)]
            public short[] rms_gain_factors;

            [Serialize(array_size = 35, order = 0x05D)]
            public byte[] r1 = new byte[35];

            /// <summary>
            /// Fills the image from a PQ record using the same RMS channel order and limit-map bit
            /// layout as the waveform constructor of NBL_Waveform_Trigger. The capture number,
            /// sample index and non-continuous flag are written as 0.
            /// </summary>
            public NBL_PQ_Record(PQ_RecordObj.Nex15_PQRecord obj)
            {
                timestamp = obj.fs.timestamp;
                // Last decimal digit of the milliseconds, as in the waveform image.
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

                limit_delta_above = new BitFlagMap(2);
                limit_delta_above[15] = obj.fs.data.voltage_rms_surge_transition[0];
                limit_delta_above[14] = obj.fs.data.voltage_rms_surge_transition[1];
                limit_delta_above[13] = obj.fs.data.voltage_rms_surge_transition[2];
                limit_delta_above[12] = obj.fs.data.voltage_rms_surge_transition[6];
                limit_delta_above[11] = obj.fs.data.current_rms_surge_transition[0];
                limit_delta_above[10] = obj.fs.data.current_rms_surge_transition[1];
                limit_delta_above[9] = obj.fs.data.current_rms_surge_transition[2];
                limit_delta_above[8] = false;
                limit_delta_above[7] = false; 
                limit_delta_above[6] = obj.fs.data.voltage_rms_surge_transition[3];
                limit_delta_above[5] = obj.fs.data.voltage_rms_surge_transition[4];
                limit_delta_above[4] = obj.fs.data.voltage_rms_surge_transition[5];

                limit_delta_below = new BitFlagMap(2);
                limit_delta_below[15] = obj.fs.data.voltage_rms_sag_transition[0];
                limit_delta_below[14] = obj.fs.data.voltage_rms_sag_transition[1];
                limit_delta_below[13] = obj.fs.data.voltage_rms_sag_transition[2];
                limit_delta_below[12] = obj.fs.data.voltage_rms_sag_transition[6];
                limit_delta_below[11] = obj.fs.data.current_rms_sag_transition[0];
                limit_delta_below[10] = obj.fs.data.current_rms_sag_transition[1];
                limit_delta_below[9] = obj.fs.data.current_rms_sag_transition[2];
                limit_delta_below[8] = false;
                limit_delta_below[7] = false;
                limit_delta_below[6] = obj.fs.data.voltage_rms_sag_transition[3];
                limit_delta_below[5] = obj.fs.data.voltage_rms_sag_transition[4];
                limit_delta_below[4] = obj.fs.data.voltage_rms_sag_transition[5];

                capture_num = 0;
                sample_index = 0;
                rms_sqrd_secondary = new int[12];
                rms_sqrd_secondary[0] = NBL_Waveform_Trigger.F_To_I((float)obj.fs.data.one_cycle_rms[0].ToDouble(), 16);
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
                non_continuous = 0;
                rms_gain_factors = new short[11];
            }
        }

    }
}
