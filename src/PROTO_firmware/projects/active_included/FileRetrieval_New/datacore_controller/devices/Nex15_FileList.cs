/*
 * Drives retrieval from one meter. open picks a directory source from the location string, and
 * query_ps and query_settings then read settings and identity files through that directory.
 * query_settings also builds a log list with one entry for each supported log type. query_logs
 * then fetches each log's header, appends it to a local CSV and initialises the log, after which
 * export can write a log out as an NBL document. The calls depend on that order: query_settings
 * needs the dir that open sets and uses _ps to create the log list, and query_log needs that list.
 */
using System;
using System.Collections.Generic;
using RALDARA.Utilities;
using RALDARA.Utilities.IO;
using RALDARA.LogRetrieval.Logs;
using RALDARA.LogRetrieval.Utilities;
using RALDARA.Utilities.IO.Wrapper;

using RALDARA.LogRetrieval.Logs.RecordObjs;

namespace RALDARA.LogRetrieval
{
    /// <summary>
    /// DEVICE_ID::NEX_15 File List sytem implementation.
    /// This has a forward dependency to the log* subsystem
    /// </summary>
    public class Nex15_FileList : DeviceInterface
    {
        /// <summary>
        /// Created by query_settings; the setter discards any value given to it.
        /// </summary>
        private LogList _logs;
        public LogList logs
        {
            get { return _logs; }
            set { ;}
        }

        //properties defined under the settings category in the GUI
        private ProgrammableSettings _ps;
        /// <summary>
        /// Used by query_settings when building the log list and by export; filled by query_ps or
        /// set directly.
        /// </summary>
        public ProgrammableSettings ps
        {
            get { return _ps; }
            set { _ps = value; }
        }



        /// <summary>
        /// These relative paths are resolved by whichever DirectoryInterface open selected.
        /// </summary>
        public const string PS_FILE_NAME_REL = "\\C\\SYSTEM\\NX1500.nps";
        /// <summary>
        /// Folder holding each log's header file; query_logheader_filename joins it with one of the
        /// names below.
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

        //properties public to the GUI
        public DirectoryInterface dir;
        /// <summary>
        /// This field and the four after it are filled by query_settings, in the order they are
        /// declared.
        /// </summary>
        public MeterId_File meterid;
        public BootInfo_File bootinfo;

        public RunInfo runinfo;

        public InstalledBoardStatus installed_board_status;

        public Utilities.Device_MasterLog master_log;



        /// <summary>
        /// Retrieve the files necessary to verify links are valid and that any exist at all
        /// </summary>
        /// <param name="location">The location property from the DirectoryInterface object to open</param>
        public int open(string location) { return open(location, "", ""); }
        public int open(string location, string username, string password)
        {
            //if the string begins with 'ftp://'
            if (location.StartsWith("ftp://")) return 0;

            //if the string begins with 'mftn://'
            if (location.StartsWith("mftn://"))
            {
                // An empty username or password falls back to the di_Modbus defaults; the whole
                // location string, scheme included, is passed on.
                di_Modbus mfo = new di_Modbus();
                mfo.location = location;
                mfo.username = username == "" ? di_Modbus.MODBUS_DEFAULT_USER : username;
                mfo.password = password == "" ? di_Modbus.MODBUS_DEFAULT_PASS : password;
                dir = mfo;
                int res = dir.open();

                // Result 1 is remapped to 3, which keeps it distinct from the 2 returned for a
                // local folder.
                if (res == 1)
                    res = 3;

                return res;
            }

            //if the string begins with 'mfts://'
            if (location.StartsWith("mfts://"))
            {
                di_Modbus mfo = new di_Modbus();
                mfo.location = location;
                mfo.username = username == "" ? di_Modbus.MODBUS_DEFAULT_USER : username;
                mfo.password = password == "" ? di_Modbus.MODBUS_DEFAULT_PASS : password;
                dir = mfo;
                int res = dir.open();

                if (res == 1)
                    res = 3;

                return res;
            }

            //if the string describes a directory on the the file-system
            if (System.IO.Directory.Exists(location))
            {
                dir = new di_FileSystem();
                dir.location = location;

                // Any negative result from the folder's open is reported as -2.
                if (dir.open() < 0) return -2;   //try and open the directory
                else return 2;
            }

            //otherwise, we don't have anything to load.
            return -5;
        }


        /// <summary>
        /// Always returns 0; a null dir or log list is skipped.
        /// </summary>
        public int close()
        {
            if (dir != null) dir.close();
            if (_logs != null) _logs.clean();
            return 0;
        }

        #region GET-FUNCTIONS
        //////////////////////////////////////////////////////////
        //////////Get Functions///////////////////////////////////
        //////////////////////////////////////////////////////////

        public int query_ps()
        {
            // Returns -1 when the directory is not open; otherwise it returns 1 whatever the
            // settings import produced.
            if (dir.state != DI_STATE.OPEN) return -1;

            FileInterface fi = dir.query_fi();
            fi.filename = PS_FILE_NAME_REL;

            _ps = new ProgrammableSettings();
            _ps.import(fi);

            return 1;
        }


        /// <summary>
        /// Reads meter identity, boot info, run info and board status in turn. It stops with -1
        /// when a file cannot be imported or opened and with -2 when a read fails. On success it
        /// builds the log list and returns its size. Each step fetches a fresh FileInterface from
        /// dir.
        /// </summary>
        public int query_settings()
        {
            FileInterface fi = dir.query_fi();

            fi.filename = "\\I" + "\\METERID.BIN";
            meterid = new MeterId_File();
            if (meterid.import(fi) <= 0) { Log.print("<color=FF990000>!!!! <color=FFFF0000>Unable to retrieve MeterID.bin.  Unable to continue. <color=FF990000>!!!!"); return -1; }
            // The designation and serial are read through GLOBALS.device rather than through this
            // object, so that device's ps and meterid must already be loaded; the master log is
            // named designation_serial plus its EXTENSION in the meter root folder.
            string base_file_name = GLOBALS.device.ps.meter_id.meter_designation + "_" + GLOBALS.device.meterid.serial_number;
            master_log = new Device_MasterLog();
            string masterlog_folder = LogRetrievalManager.get_meter_root_folder(Settings.cur_local_path);
            string master_log_path = util.make_filename(masterlog_folder, base_file_name + "." + master_log.EXTENSION);
            master_log.meterid = meterid;
            // Saved before the remaining files are read, so it is written even when a later step
            // fails.
            master_log.Save(master_log_path);


            fi = dir.query_fi();

            //insert boot info:
            fi.filename = "\\C\\BOOTINFO.BIN";
            bootinfo = new BootInfo_File();
            fi.mode = FI_OPEN_MODE.READ_ONLY;
            int res = fi.open(); if (res < 0) { Log.print("<color=FF990000>!!!! <color=FFFF0000>Unable to retrieve BOOTINFO.bin.  Unable to continue. <color=FF990000>!!!!"); return -1; }
            byte[] arr; 
            
                                          // The 184 bytes read here are parsed as the boot info.
                                          res = fi.read(out arr, 184); 
            
            if (res < 0) { Log.print("<color=FF990000>!!!! <color=FFFF0000>Unable to read BOOTINFO.bin.  Unable to continue. <color=FF990000>!!!!"    ); return -2; }
            
            System.IO.BinaryReader br = new System.IO.BinaryReader(new System.IO.MemoryStream(arr));
            bootinfo.ReadStreamMSB(br);
            br.Close();



            //insert Comms run info:
            fi = dir.query_fi();
            fi.filename = "\\\\modbusmap\\4x\\0x0008\\0x40";
            runinfo = new RunInfo();
            fi.mode = FI_OPEN_MODE.READ_ONLY;
            res = fi.open();
            if (res < 0) { Log.print("<color=FF990000>!!!! <color=FFFF0000>Unable to retrieve Comm Run info." + "  " + fi.filename+" Unable to continue. <color=FF990000>!!!!"); return -1; }
            
                                         // The run info is parsed from the 128 bytes read into
                                         // arr.
                                         res = fi.read(out arr, 128); 
            if (res < 0) { Log.print("<color=FF990000>!!!! <color=FFFF0000>Unable to read Comm Run info." + "  " + fi.filename+" Unable to continue. <color=FF990000>!!!!"); return -2; }
            
            
            br = new System.IO.BinaryReader(new System.IO.MemoryStream(arr));
            runinfo.ReadStreamMSB(br);
            br.Close();

            //insert Installed Board Status:
            fi = dir.query_fi();
            fi.filename = "\\\\modbusmap\\4x\\0xF690\\0x63";
            installed_board_status = new InstalledBoardStatus();
            fi.mode = FI_OPEN_MODE.READ_ONLY;
            res = fi.open();
            if (res < 0) { Log.print("<color=FF990000>!!!! <color=FFFF0000>Unable to retrieve Installed Board Status." + "  " + fi.filename+" Unable to continue. <color=FF990000>!!!!"); return -1; }
                                 
                                         // The board status is parsed from 194 bytes.
                                         res = fi.read(out arr, 194); 
            if (res < 0) { Log.print("<color=FF990000>!!!! <color=FFFF0000>Unable to read Installed Board Status." + "  " + fi.filename + " Unable to continue. <color=FF990000>!!!!"); return -2; }
            
            br = new System.IO.BinaryReader(new System.IO.MemoryStream(arr));
            installed_board_status.ReadStreamMSB(br);
            br.Close();

            // Prints 32 board entries, so board_info must hold at least 32 elements after parsing.
            for (int k = 0; k < 32; k++) Log.print("Installed Board " + k + ": " + installed_board_status.board_info[k].hardware_id+" "+ installed_board_status.board_info[k].status);


            //create all log objects
            LOG_TYPES[] logs = this.enum_logs();
            _logs = new ll_Nex15_File(_ps);
            for (int i = 0; i < logs.Length; i++)
            {
                int cur_log_id = _logs.add_log(logs[i]);
                // Each recognised log object receives this object's directory; an unrecognised
                // type only raises a message box and gets no directory.
                if (_logs[cur_log_id] is li_Nex15_EN50160)
                {
                    ((li_Nex15_EN50160)_logs[cur_log_id]).dir = dir;
                }
                else if (_logs[cur_log_id] is li_Nex15_File)
                {
                    ((li_Nex15_File)_logs[cur_log_id]).dir = dir;
                }
                else System.Windows.Forms.MessageBox.Show("Log Interface not supported, " + _logs[cur_log_id].log_type);
            }
            // This is the number of log types attempted, 18, not the number that were given a
            // directory.
            return (int)logs.Length;
        }

        /// <summary>
        /// Counts logs whose query_log returned a positive value; a header import that returns 0 is
        /// not counted.
        /// </summary>
        public int query_logs()
        {
            int success_count = 0;
            for (int i = 0; i < _logs.Length; i++)
            {
                if (query_log(_logs[i].log_type) > 0) success_count++;
            }
            return success_count;
        }
        /// <summary>
        /// The file-backed types return -2 when the header import fails; on success they return the
        /// import result after the CSV export and init.
        /// </summary>
        public int query_log(LOG_TYPES log_type)
        {
            FileInterface fi = dir.query_fi();
            LogHeader header = new LogHeader();

            switch (log_type)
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
                {
                    // For example, INTERVAL_3 reads \I\int3.bin.
                    fi.filename = query_logheader_filename(log_type);
                    int res = header.import(fi);
                    if (res < 0) return -2;

                    FileInterface fi_header = _get_header_output_file(log_type);
                    // The header is appended as CSV to the local LogHeader.csv before the log is
                    // given the header and initialised.
                    header.export(fi_header, EXPORT_FORMAT.TEXT_FILE_CSV);
                    fi_header.close();

                    _logs[log_type].header = (header);
                    _logs[log_type].init();
                    return res;
                }

                // EN50160 has no header file, so a header with record_count 1 is made in memory
                // and the call returns 1.
                case LOG_TYPES.EN50160:
                {
                    header.record_count = 1;
                    _logs[log_type].header = (header);
                    _logs[log_type].init();
                    return 1;
                }
            }

            // Any type outside these cases returns -1 without touching the log list.
            return -1;
        }
        /// <summary>
        /// Builds the meter root folder joined with logs\&lt;type name&gt;, e.g. logs\PQ_LOG,
        /// holding LogHeader.csv; APPEND mode means repeated queries add rows to the same file.
        /// </summary>
        private FileInterface _get_header_output_file(LOG_TYPES log_type)
        {
            DirectoryInterface dirint = new di_FileSystem();
            dirint.location = util.make_filename(LogRetrievalManager.get_meter_root_folder(Settings.cur_local_path), "logs\\" + log_type.ToString());
            FileInterface fi = dirint.query_fi();
            fi.filename = "LogHeader.csv";
            fi.mode = FI_OPEN_MODE.APPEND;
            return fi;
        }

        /// <summary>
        /// Maps a log type to its header path below LOG_HEADER_ROOT_REL; EN50160 and unlisted types
        /// give an empty string.
        /// </summary>
        public string query_logheader_filename(LOG_TYPES logtype)
        {
            switch (logtype)
            {
                case LOG_TYPES.INTERVAL_1: return LOG_HEADER_ROOT_REL + LOG_INT_1_HEADER_NAME;
                case LOG_TYPES.INTERVAL_2: return LOG_HEADER_ROOT_REL + LOG_INT_2_HEADER_NAME;
                case LOG_TYPES.INTERVAL_3: return LOG_HEADER_ROOT_REL + LOG_INT_3_HEADER_NAME;
                case LOG_TYPES.INTERVAL_4: return LOG_HEADER_ROOT_REL + LOG_INT_4_HEADER_NAME;
                case LOG_TYPES.INTERVAL_5: return LOG_HEADER_ROOT_REL + LOG_INT_5_HEADER_NAME;
                case LOG_TYPES.INTERVAL_6: return LOG_HEADER_ROOT_REL + LOG_INT_6_HEADER_NAME;
                case LOG_TYPES.INTERVAL_7: return LOG_HEADER_ROOT_REL + LOG_INT_7_HEADER_NAME;
                case LOG_TYPES.INTERVAL_8: return LOG_HEADER_ROOT_REL + LOG_INT_8_HEADER_NAME;
                case LOG_TYPES.EVENT_TRIGGERED: return LOG_HEADER_ROOT_REL + LOG_EVENT_HEADER_NAME;
                case LOG_TYPES.LIMIT_LOG: return LOG_HEADER_ROOT_REL + LOG_LIMIT_HEADER_NAME;
                case LOG_TYPES.DIGITAL_INPUT: return LOG_HEADER_ROOT_REL + LOG_DI_HEADER_NAME;
                case LOG_TYPES.DIGITAL_OUTPUT: return LOG_HEADER_ROOT_REL + LOG_DO_HEADER_NAME;
                case LOG_TYPES.FLICKER: return LOG_HEADER_ROOT_REL + LOG_FLICKER_HEADER_NAME;
                case LOG_TYPES.SYSTEM_EVENT: return LOG_HEADER_ROOT_REL + LOG_SYSEVENT_HEADER_NAME;
                case LOG_TYPES.WAVEFORM: return LOG_HEADER_ROOT_REL + LOG_WAVE_HEADER_NAME;
                case LOG_TYPES.PQ_LOG: return LOG_HEADER_ROOT_REL + LOG_PQ_HEADER_NAME;
                case LOG_TYPES.TRANSIENT: return LOG_HEADER_ROOT_REL + LOG_TRANS_HEADER_NAME;
                case LOG_TYPES.EN50160: return ""; //does not exist in log header
                default: return "";
            }
        }

        /// <summary>
        /// Fixed list of the 18 supported types; its order sets the order of the log list and the
        /// count that query_settings returns.
        /// </summary>
        public LOG_TYPES[] enum_logs()
        {
            LOG_TYPES[] arr = new LOG_TYPES[18];
            arr[0] = LOG_TYPES.INTERVAL_1;
            arr[1] = LOG_TYPES.INTERVAL_2;
            arr[2] = LOG_TYPES.INTERVAL_3;
            arr[3] = LOG_TYPES.INTERVAL_4;
            arr[4] = LOG_TYPES.INTERVAL_5;
            arr[5] = LOG_TYPES.INTERVAL_6;
            arr[6] = LOG_TYPES.INTERVAL_7;
            arr[7] = LOG_TYPES.INTERVAL_8;
            arr[8] = LOG_TYPES.EVENT_TRIGGERED;
            arr[9] = LOG_TYPES.LIMIT_LOG;
            arr[10] = LOG_TYPES.DIGITAL_INPUT;
            arr[11] = LOG_TYPES.DIGITAL_OUTPUT;
            arr[12] = LOG_TYPES.FLICKER;
            arr[13] = LOG_TYPES.SYSTEM_EVENT;
            arr[14] = LOG_TYPES.WAVEFORM;
            arr[15] = LOG_TYPES.PQ_LOG;
            arr[16] = LOG_TYPES.TRANSIENT;
            arr[17] = LOG_TYPES.EN50160;
            return arr;
        }





        #endregion



        #region IMPORT/EXPORT
        /// <summary>
        /// Wraps the settings and the chosen log in an NblDocument and returns its export result;
        /// the log list must already exist.
        /// </summary>
        private int export_NBL_LOG(FileInterface arr, LOG_TYPES logtype)
        {
            NblDocument nbl = new NblDocument();
            nbl.ps = _ps;
            nbl.logtype = logtype;
            nbl.log = _logs[logtype];
            return nbl.export(arr);

        }

        /// <summary>
        /// Only NBL_LOG is handled; any other format returns -1 and nothing is written.
        /// </summary>
        public int export(FileInterface arr, LOG_TYPES logtype, EXPORT_FORMAT format)
        {
            switch (format)
            {
                case EXPORT_FORMAT.NBL_LOG: return export_NBL_LOG(arr, logtype);

                default: return -1;
            }
        }

        #endregion
    }
}
