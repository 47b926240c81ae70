/*
 * Reads a meter's files through a DirectoryInterface chosen from the location's scheme, then
 * builds one log object per log type and exports them. Callers open a location, then call query_ps
 * to load the programmable settings. Next, query_settings reads the meter identity and boot info,
 * saves a master log and creates the log objects. Then query_logs imports each header, and export
 * writes a chosen log. The dir field is shared by every log object created in query_settings, and
 * close releases it along with the log list; results are signed ints where negatives mean failure.
 */
using System;
using System.IO;
using System.Windows.Forms;
using RALDARA.FtpLogRetrieval.Logs;
using RALDARA.FtpLogRetrieval.Utilities;
using RALDARA.Utilities;
using RALDARA.Utilities.IO;
namespace RALDARA.FtpLogRetrieval {
    public class Nex15_FileList : DeviceInterface {
        /// <summary>
        /// Device-relative path with backslash separators; query_ps hands it to a FileInterface as
        /// its filename.
        /// </summary>
        public const string PS_FILE_NAME_REL = "\\C\\SYSTEM\\NX1500.nps";

        /// <summary>
        /// Header paths are this root joined with one of the names below, e.g. INTERVAL_3 gives
        /// \I\int3.bin in query_logheader_filename.
        /// </summary>
        public const string LOG_HEADER_ROOT_REL = "\\I";
        public const string LOG_INT_1_HEADER_NAME = "\\int1.bin";
        public const string LOG_INT_2_HEADER_NAME = "\\int2.bin";
        public const string LOG_INT_3_HEADER_NAME = "\\int3.bin";
        public const string LOG_INT_4_HEADER_NAME = "\\int4.bin";
        public const string LOG_INT_5_HEADER_NAME = "\\int5.bin";
        public const string LOG_INT_6_HEADER_NAME = "\\int6.bin";
        public const string LOG_INT_7_HEADER_NAME = "\\int7.bin";
        public const string LOG_INT_8_HEADER_NAME = "\\int8.bin";
        public const string LOG_EVENT_HEADER_NAME = "\\et.bin";
        public const string LOG_LIMIT_HEADER_NAME = "\\limit.bin";
        public const string LOG_DI_HEADER_NAME = "\\digin.bin";
        public const string LOG_DO_HEADER_NAME = "\\digout.bin";
        public const string LOG_FLICKER_HEADER_NAME = "\\flicker.bin";
        public const string LOG_SYSEVENT_HEADER_NAME = "\\sysevent.bin";
        public const string LOG_WAVE_HEADER_NAME = "\\waveform.bin";
        public const string LOG_PQ_HEADER_NAME = "\\pq.bin";
        public const string LOG_TRANS_HEADER_NAME = "\\trans.bin";

        public const string LOG_ROOT_REL = "\\C\\LOGS";

        public const int MAX_NUM_LOG_FILES = 800;
        LogList _logs;
        ProgrammableSettings _ps;
        /// <summary>
        /// The setter discards its value, so the list is replaced only by query_settings.
        /// </summary>
        public LogList logs { get { return _logs; } set { } }

        public ProgrammableSettings ps {
            get {
                return _ps;
            }
            set { _ps = value; }
        }
        public DirectoryInterface dir;
        public MeterId_File meterid;
        public BootInfo_File bootinfo;
        public Device_MasterLog master_log;

        /// <summary>
        /// Empty credentials become anonymous in the overload below.
        /// </summary>
        public int open(string location) { return open(location, "", ""); }
        public int open(string location, string username, string password) {
            if (location.StartsWith("ftp://")) {
                return 0;
            } else if (location.StartsWith("mftn://")) {
                di_Modbus dir = new di_Modbus();
                dir.location = location;
                // Only an empty string is replaced; a null username or password is passed on
                // unchanged.
                dir.username = username == "" ? "anonymous" : username;
                dir.password = password == "" ? "anonymous" : password;
                this.dir = dir;
                int status = this.dir.open();
                // A result of 1 is reported as 3, keeping it distinct from the 2 returned for a
                // local folder.
                if (status == 1) { status = 3; }
                return status;
            } else if (location.StartsWith("mfts://")) {
                di_Modbus dir = new di_Modbus();
                dir.location = location;
                dir.username = username == "" ? "anonymous" : username;
                dir.password = password == "" ? "anonymous" : password;
                this.dir = dir;
                int status = this.dir.open();
                if (status == 1) { status = 3; }
                return status;
            } else if (System.IO.Directory.Exists(location) == true) {
                dir = new di_FileSystem();
                dir.location = location;
                if (dir.open() < 0) { return -2; }
                return 2;
            }
            return -5;
        }

        /// <summary>
        /// Either field is null if open or query_settings never ran; each is released only when
        /// present, and 0 is returned in every case.
        /// </summary>
        public int close() {
            if (dir != null) {
                dir.close();
            }
            if (_logs != null) {
                _logs.clean();
            }
            return 0;
        }
        /// <summary>
        /// Returns -1 unless dir is OPEN. query_settings reads ps.meter_id and passes _ps to the
        /// log list, so this must run first. The import result is not checked; 1 is returned once
        /// import returns.
        /// </summary>
        public int query_ps() {
            if (dir.state != DI_STATE.OPEN) { return -1; }
            FileInterface fi = dir.query_fi();
            fi.filename = PS_FILE_NAME_REL;
            _ps = new ProgrammableSettings();
            _ps.import(fi);
            return 1;
        }
        /// <summary>
        /// Returns -1 if a file cannot be opened and -2 if it cannot be read, otherwise the number
        /// of log types created (18 from enum_logs). The master log is saved before BOOTINFO.BIN is
        /// read, so it is on disk even when the later steps fail.
        /// </summary>
        public int query_settings() {
            //get meterid.bin
            FileInterface fi = dir.query_fi();
            fi.filename = "\\I\\METERID.BIN";
            meterid = new MeterId_File();
            fi.mode = FI_OPEN_MODE.READ_ONLY;
            int err = fi.open();
            if (err < 0) { Log.print("<color=FF990000>!!!! <color=FFFF0000>Unable to retrieve MeterID.bin.  Unable to continue. <color=FF990000>!!!!"); return -1; }
            byte[] buf;
            // Reads a fixed 144 bytes into buf; ReadStreamMSB then parses them from memory.
            err = fi.read(out buf, 144);
            if (err < 0) { Log.print("<color=FF990000>!!!! <color=FFFF0000>Unable to read MeterID.bin.  Unable to continue. <color=FF990000>!!!!"); return -2; }
            BinaryReader br = new BinaryReader(new MemoryStream(buf));
            meterid.ReadStreamMSB(br);
            br.Close();

            // The name comes from the shared GLOBALS.device instance, not this, so that instance's
            // ps must already be loaded by query_ps; e.g. designation ABC and serial 123 give
            // ABC_123 plus the master log's extension.
            string filename = GLOBALS.device.ps.meter_id.meter_designation + "_" + GLOBALS.device.meterid.serial_number;
            master_log = new Device_MasterLog();
            string out_fn = util.make_filename(LogRetrievalManager.get_meter_root_folder(Settings.cur_local_path),
                        filename + "." + master_log.EXTENSION);
            master_log.meterid = meterid;
            master_log.Save( out_fn );

            //get bootinfo.bin
            fi = dir.query_fi();
            fi.filename = "\\C\\BOOTINFO.BIN";
            bootinfo = new BootInfo_File();
            fi.mode = FI_OPEN_MODE.READ_ONLY;
            err = fi.open();
            if (err < 0) { Log.print("<color=FF990000>!!!! <color=FFFF0000>Unable to retrieve BOOTINFO.bin.  Unable to continue. <color=FF990000>!!!!"); return -1; }
            err = fi.read(out buf, 184);
            if (err < 0) { Log.print("<color=FF990000>!!!! <color=FFFF0000>Unable to read BOOTINFO.bin.  Unable to continue. <color=FF990000>!!!!"); return -2; }
            br = new BinaryReader(new MemoryStream(buf));
            bootinfo.ReadStreamMSB(br);
            br.Close();


            LOG_TYPES[] type = enum_logs();
            // Replaces any earlier list. Each add_log returns the index used to reach the new
            // entry, and every log gets the same dir, so its later reads go through the open
            // connection.
            _logs = new ll_Nex15_File(_ps);
            for (int i = 0; i < type.Length; i++) {
                int index = _logs.add_log(type[i]);
                LogInterface li = _logs[index];
                if (li is li_Nex15_EN50160) {
                    ((li_Nex15_EN50160)_logs[index]).dir = dir;
                } else if (li is li_Nex15_File) {
                    ((li_Nex15_File)_logs[index]).dir = dir;
                } else {
                    // An unsupported type only shows a message and the loop goes on, so the
                    // returned count still includes it.
                    MessageBox.Show("Log Interface not supported, " + li.log_type);
                }
               
            }
            return type.Length;
        }
        /// <summary>
        /// Queries all of the log headers.  The count of logs retrieved is returned
        /// </summary>
        /// <returns>number of log headers successfully gathered</returns>
        public int query_logs() {
            // Requires query_settings to have built _logs. A header counts only when query_log
            // returns more than 0, so failed imports (-2) are left out, while EN50160, which
            // returns 1, is counted whenever it is in the list.
            int count = 0;
            for (int i = 0; i < _logs.Length; i++) {
                if (query_log(_logs[i].log_type) > 0) {
                    count++;
                }
            }
            return count;
        }
        /// <summary>
        /// Queries the device for a specific log's header information
        /// </summary>
        /// <param name="log_type">The type of log that should be gathered</param>
        /// <returns>number of bytes read for the header file</returns>
        public int query_log(LOG_TYPES log_type) {
            FileInterface fi = dir.query_fi();
            // A new header object is made per call, so a repeated query replaces the log's header
            // rather than merging into it.
            LogHeader ilog = new LogHeader();
            switch (log_type) {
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
                    fi.filename = query_logheader_filename(log_type);
                    // Header files are read through the device connection; a negative status skips
                    // the export and leaves the log's previous header in place.
                    int status = ilog.import(fi);
                    if (status >= 0) {
                        // A CSV copy of the header is written under the local meter folder before
                        // the header is attached; init runs only after header is set.
                        FileInterface out_fi = _get_header_output_file(log_type);
                        ilog.export(out_fi, RecordObjs.EXPORT_FORMAT.TEXT_FILE_CSV);
                        out_fi.close();

                        _logs[log_type].header = ilog;
                        _logs[log_type].init();

                        return status;
                    } else { return -2; }
                // EN50160 has no header file on the device, so it gets an empty header, is
                // initialised directly and returns 1.
                case LOG_TYPES.EN50160:
                    _logs[log_type].header = ilog;
                    _logs[log_type].init();
                    return 1;
                // Types not listed return -1 without touching _logs.
                default: return -1;
            }
        }

        /// <summary>
        /// Builds LOGS\&lt;type name&gt;\LogHeader.csv under the local meter root, e.g.
        /// LOGS\INTERVAL_1\LogHeader.csv, opened in APPEND mode.
        /// </summary>
        FileInterface _get_header_output_file(LOG_TYPES log_type) {
            DirectoryInterface dir = new di_FileSystem();
            dir.location = util.make_filename(LogRetrievalManager.get_meter_root_folder(Settings.cur_local_path), "LOGS\\" 
                + log_type.ToString());
            FileInterface fi = dir.query_fi();
            fi.filename = "LogHeader.csv";
            fi.mode = FI_OPEN_MODE.APPEND;
            return fi;
        }
        /// <summary>
        /// EN50160 and any unknown type map to an empty string; query_log handles EN50160 without a
        /// file and never uses that value.
        /// </summary>
        public string query_logheader_filename(LOG_TYPES logtype) {
            switch (logtype) {
                case LOG_TYPES.INTERVAL_1: return Nex15_FileList.LOG_HEADER_ROOT_REL + Nex15_FileList.LOG_INT_1_HEADER_NAME;
                case LOG_TYPES.INTERVAL_2: return Nex15_FileList.LOG_HEADER_ROOT_REL + Nex15_FileList.LOG_INT_2_HEADER_NAME;
                case LOG_TYPES.INTERVAL_3: return Nex15_FileList.LOG_HEADER_ROOT_REL + Nex15_FileList.LOG_INT_3_HEADER_NAME;
                case LOG_TYPES.INTERVAL_4: return Nex15_FileList.LOG_HEADER_ROOT_REL + Nex15_FileList.LOG_INT_4_HEADER_NAME;
                case LOG_TYPES.INTERVAL_5: return Nex15_FileList.LOG_HEADER_ROOT_REL + Nex15_FileList.LOG_INT_5_HEADER_NAME;
                case LOG_TYPES.INTERVAL_6: return Nex15_FileList.LOG_HEADER_ROOT_REL + Nex15_FileList.LOG_INT_6_HEADER_NAME;
                case LOG_TYPES.INTERVAL_7: return Nex15_FileList.LOG_HEADER_ROOT_REL + Nex15_FileList.LOG_INT_7_HEADER_NAME;
                case LOG_TYPES.INTERVAL_8: return Nex15_FileList.LOG_HEADER_ROOT_REL + Nex15_FileList.LOG_INT_8_HEADER_NAME;
                case LOG_TYPES.EVENT_TRIGGERED: return Nex15_FileList.LOG_HEADER_ROOT_REL + Nex15_FileList.LOG_EVENT_HEADER_NAME;
                case LOG_TYPES.LIMIT_LOG: return Nex15_FileList.LOG_HEADER_ROOT_REL + Nex15_FileList.LOG_LIMIT_HEADER_NAME;
                case LOG_TYPES.DIGITAL_INPUT: return Nex15_FileList.LOG_HEADER_ROOT_REL + Nex15_FileList.LOG_DI_HEADER_NAME;
                case LOG_TYPES.DIGITAL_OUTPUT: return Nex15_FileList.LOG_HEADER_ROOT_REL + Nex15_FileList.LOG_DO_HEADER_NAME;
                case LOG_TYPES.FLICKER: return Nex15_FileList.LOG_HEADER_ROOT_REL + Nex15_FileList.LOG_FLICKER_HEADER_NAME;
                case LOG_TYPES.SYSTEM_EVENT: return Nex15_FileList.LOG_HEADER_ROOT_REL + Nex15_FileList.LOG_SYSEVENT_HEADER_NAME;
                case LOG_TYPES.WAVEFORM: return Nex15_FileList.LOG_HEADER_ROOT_REL + Nex15_FileList.LOG_WAVE_HEADER_NAME;
                case LOG_TYPES.PQ_LOG: return Nex15_FileList.LOG_HEADER_ROOT_REL + Nex15_FileList.LOG_PQ_HEADER_NAME;
                case LOG_TYPES.TRANSIENT: return Nex15_FileList.LOG_HEADER_ROOT_REL + Nex15_FileList.LOG_TRANS_HEADER_NAME;
                case LOG_TYPES.EN50160: return "";
                default: return "";
            }
        }
        /// <summary>
        /// Fixed order of 18 types; query_settings adds the logs in this order, so EN50160 is last.
        /// </summary>
        public LOG_TYPES[] enum_logs() {
            // enum the logs...
            LOG_TYPES[] log_types = new LOG_TYPES[18];
            log_types[0] = LOG_TYPES.INTERVAL_1;
            log_types[1] = LOG_TYPES.INTERVAL_2;
            log_types[2] = LOG_TYPES.INTERVAL_3;
            log_types[3] = LOG_TYPES.INTERVAL_4;
            log_types[4] = LOG_TYPES.INTERVAL_5;
            log_types[5] = LOG_TYPES.INTERVAL_6;
            log_types[6] = LOG_TYPES.INTERVAL_7;
            log_types[7] = LOG_TYPES.INTERVAL_8;
            log_types[8] = LOG_TYPES.EVENT_TRIGGERED;
            log_types[9] = LOG_TYPES.LIMIT_LOG;
            log_types[10] = LOG_TYPES.DIGITAL_INPUT;
            log_types[11] = LOG_TYPES.DIGITAL_OUTPUT;
            log_types[12] = LOG_TYPES.FLICKER;
            log_types[13] = LOG_TYPES.SYSTEM_EVENT;
            log_types[14] = LOG_TYPES.WAVEFORM;
            log_types[15] = LOG_TYPES.PQ_LOG;
            log_types[16] = LOG_TYPES.TRANSIENT;
            log_types[17] = LOG_TYPES.EN50160;

            return log_types;
        }

        /// <summary>
        /// Wraps the settings and the requested log in an NblDocument; both come from query_ps and
        /// query_settings, so those must have run first.
        /// </summary>
        int export_NBL_LOG(FileInterface arr, LOG_TYPES logtype) {
            NblDocument sm = new NblDocument();
            sm.ps = this._ps;
            sm.logtype = logtype;
            sm.log = this._logs[logtype];
            return sm.export(arr);
        }
        /// <summary>
        /// Only NBL_LOG is handled; every other format returns -1 without writing anything.
        /// </summary>
        public int export(FileInterface arr, LOG_TYPES logtype, RecordObjs.EXPORT_FORMAT format) {
            switch (format) {
                case RecordObjs.EXPORT_FORMAT.NBL_LOG: return export_NBL_LOG(arr, logtype);
                default: return -1;
            }
        }
    }
}
