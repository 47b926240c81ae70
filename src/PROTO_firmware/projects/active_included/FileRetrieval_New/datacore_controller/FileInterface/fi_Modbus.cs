/*
 * Presents a remote file reached over a Modbus link as if it were local. open downloads the remote
 * file through a ModbusLDAWrapper into a temporary file, then opens that copy. Every later read,
 * write, seek and copy is passed to the fi_FileSystem object that holds the copy. The directory
 * given through dir must already be open, and only read-only mode is handled; other modes report
 * an UNDEFINED error. The static settings local_temp_dir, delete_temp_files and
 * use_random_temp_filenames are shared by all instances and choose where the copy goes, how it is
 * named and whether close deletes it.
 */
using System;

using RALDARA.Utilities.IO.Wrapper;

using RALDARA.Utilities;
using RALDARA.Utilities.Diagnostic;
using RALDARA.LogRetrieval.Utilities;

namespace RALDARA.Utilities.IO
{
    public class fi_Modbus : FileInterface
    {
        /// <summary>
        /// Number of download attempts open makes before it reports failure.
        /// </summary>
        private const int DEFAULT_RETRIES = 3;

        /// <summary>
        /// Download wrapper; it stays null when the parameterless constructor is used, and a
        /// read-only open then reports NULL_OBJECT.
        /// </summary>
        ModbusLDAWrapper _mfw;
        /// <summary>
        /// Local temporary file that receives the download and serves every read; mode, state,
        /// position and length are all taken from it.
        /// </summary>
        fi_FileSystem _file;
        /// <summary>
        /// Remote path requested by the caller, kept apart from _file.filename, which is the local
        /// name derived in open.
        /// </summary>
        string _filename;
        di_Modbus _dir;
        FI_STATE _state;
        /// <summary>
        /// Folder for temporary copies; it must be non-null before any instance is built because
        /// _init_file reads its Length, and an empty string falls back to the TEMP environment
        /// variable.
        /// </summary>
        public static string local_temp_dir;

        //This variable determines whether or not to cleanup the temporary
        //files created by the close() function
        public static bool delete_temp_files;
        /// <summary>
        /// When true, open names the local copy from a time-seeded random number instead of from
        /// the remote path.
        /// </summary>
        public static bool use_random_temp_filenames;
        ExceptionMode _exceptionMode;  //optional exception handling


        /// <summary>
        /// Setting has no effect while the file is open; dir and mode follow the same rule.
        /// </summary>
        public string filename
        {
            get { return _filename; }
            set { if (state == FI_STATE.OPEN)return; _filename = value; }
        }


        public DirectoryInterface dir
        {
            get { return _dir; }
            // The cast needs a di_Modbus; any other DirectoryInterface throws InvalidCastException
            // here.
            set { if (state == FI_STATE.OPEN)return; _dir = (di_Modbus)value; }
        }


        public FI_OPEN_MODE mode
        {
            get { if (_file == null) return FI_OPEN_MODE.UNKNOWN; return _file.mode; }
            set { if (state == FI_STATE.OPEN)return;  _file.mode = value; }
        }

        public FI_STATE state
        {
            // Reads the state of the local copy, so it shows OPEN only after both the download and
            // the local open have succeeded.
            get { return _file.state; }
            set { ;}
        }

        public long cur_pos
        {
            get
            {
                if (_file == null) return 0;
                return _file.cur_pos;
            }
            set
            {
                if (state != FI_STATE.OPEN) return;
                _file.cur_pos = value;
            }
        }

        public long length
        {
            get
            {
                if (_file == null) return 0;
                return _file.length;
            }
            set
            { ;}
        }

        public ExceptionMode exceptionMode
        {
            get { return _exceptionMode; }
        }


        public int open()
        {
            // The Modbus directory has to be opened first; otherwise INVALID_PROCESSING_STATE is
            // reported and nothing is downloaded.
            if(_dir.state != DI_STATE.OPEN) return ErrorLog.report(ERROR_CODES.INVALID_PROCESSING_STATE,1,"");


            if (use_random_temp_filenames)
            {
                // The scaled time reading is reduced below Int32.MaxValue so it fits the int seed,
                // e.g. 4294967296 % 2147483647 = 2; the same value also forms the second half of
                // the name.
                double tmp = StopWatch.Now() * 10000;
                ulong tmpu = (ulong)tmp;
                tmpu %= (uint)Int32.MaxValue; //force the low word to not contain a leading '1'
                tmp = tmpu;
                Random rnd = new Random((int)tmp);

                // The name is the hex of one random draw, an underscore, the hex of the seed, and
                // ".tmp".
                _file.filename = 
                    util.toHex(rnd.Next(Int32.MaxValue)) + "_" +
                    util.toHex((int)(tmp))+".tmp";
            }
            else
            {
                //remove leading '\\' characters
                string []arr;
                // A map path such as \\modbusmap\4x\0x0008\0x40 splits on '\' into "", "",
                // "modbusmap", "4x", "0x0008", "0x40", so elements 3 to 5 give
                // modbusmap_4x_0x0008_0x40.bin; a path with fewer segments throws
                // IndexOutOfRangeException.
                if (_filename.StartsWith("\\\\modbusmap"))
                {
                    arr = _filename.Split('\\');
                    _file.filename = "modbusmap_" + arr[3] + "_" + arr[4] + "_" + arr[5] + ".bin";
                }
                else
                {
                    string ext;
                    string name;
                    // Any other path keeps only the name part returned by util.split_filename,
                    // which is then placed in the temporary folder.
                    util.split_filename(_filename, out ext, out name);
                    _file.filename = name;
                }
            }

            if (mode == FI_OPEN_MODE.READ_ONLY)
            {
                if (_mfw == null) return ErrorLog.report(ERROR_CODES.NULL_OBJECT);
                _mfw.RemoteFile = _filename;
                // The download target is the derived local name inside the folder held by _file.
                _mfw.LocalFile = util.make_filename(_file.dir.location, _file.filename);
                MsgLog.report(
                    "Remote file '" + _mfw.RemoteFile + "' is being saved to local file '" + _mfw.LocalFile + "'.",
                    MsgLog.InfoType.CHAN_ACTION
                );

                int retries = DEFAULT_RETRIES;
                bool success = false;
                // Runs up to DEFAULT_RETRIES downloads. The decrement still runs after a success,
                // so retries can reach zero even when the download worked; only the success flag
                // tells the outcome.
                for (; retries > 0 && !success; retries--)
                {
                    ERROR_CODES ret = (ERROR_CODES)_mfw.Download();
                    if (ret == ERROR_CODES.SUCCESS) success = true;
                    else MsgLog.report("    Failed opening remote file, retrying...", MsgLog.InfoType.CHAN_RETRY);
                }

                if (retries <= 0 && !success) return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE, ErrorLog.ErrorLocation.LocationID.FI_FTP_OPEN_RETRIES, "Unable to retrieve file '" + dir.location + filename + "': Retries Exceeded." );

                // The remote path is cleared once the copy is local.
                _mfw.RemoteFile = "";
            }
            else if (mode == FI_OPEN_MODE.WRITE_ONLY)
            {
                return ErrorLog.report(ERROR_CODES.UNDEFINED);
            }
            else
            {
                return ErrorLog.report(ERROR_CODES.UNDEFINED);
            }

            // Opens the downloaded copy; its result becomes the result of open.
            return _file.open();
        }

        public int close()
        {
            if (this == null) return ErrorLog.report(ERROR_CODES.NULL_OBJECT);

            if (mode == FI_OPEN_MODE.READ_ONLY)
            {
                // With delete_temp_files set, the result of deleting the copy replaces the close
                // result.
                int ret = _file.close();
                if(delete_temp_files) ret = _file.kill();
                return ret;
            }
            else if (mode == FI_OPEN_MODE.WRITE_ONLY)
            {
                return ErrorLog.report(ERROR_CODES.UNDEFINED);
            }
            else
            {
                return ErrorLog.report(ERROR_CODES.UNDEFINED);
            }
        }

        /// <summary>
        /// Deleting through this interface always reports UNDEFINED.
        /// </summary>
        public int kill()
        {
            return ErrorLog.report(ERROR_CODES.UNDEFINED);
        }

        public int seek(long location)
        {
            if (state != FI_STATE.OPEN) return ErrorLog.report(ERROR_CODES.INVALID_PROCESSING_STATE);
            return _file.seek(location);
        }

        public int read(out byte[] arr, int num)
        {
            arr = null;
            if (state != FI_STATE.OPEN) return ErrorLog.report(ERROR_CODES.INVALID_PROCESSING_STATE);
            return _file.read(out arr, num);
        }

        public int read(out byte[] arr, int num, long location)
        {
            arr = null;
            if (state != FI_STATE.OPEN) return ErrorLog.report(ERROR_CODES.INVALID_PROCESSING_STATE);
            return _file.read(out arr, num, location);
        }

        public int write(byte[] arr, int num)
        {
            if (state != FI_STATE.OPEN) return ErrorLog.report(ERROR_CODES.INVALID_PROCESSING_STATE);
            return _file.write(arr, num);
        }

        public int write(byte[] arr, int num, long location)
        {
            if (state != FI_STATE.OPEN) return ErrorLog.report(ERROR_CODES.INVALID_PROCESSING_STATE);
            return _file.write(arr, num, location);
        }

        public int write(string str)
        {
            if (state != FI_STATE.OPEN) return ErrorLog.report(ERROR_CODES.INVALID_PROCESSING_STATE);
            return _file.write(str);
        }

        public long copy(FileInterface dest)
        {
            if (state != FI_STATE.OPEN) return ErrorLog.report(ERROR_CODES.INVALID_PROCESSING_STATE);
            return _file.copy(dest);
        }


        /// <summary>
        /// Stores the running byte count of the current download in a static counter that every
        /// transfer writes to.
        /// </summary>
        protected void _mfw_DataArrived(byte[] buf, int offset, int received, int total)
        {
         LogRetrievalManager.current_bytes_transferred = received;
        }

        /// <summary>
        /// Builds the temporary file object in local_temp_dir, or in the TEMP folder when that
        /// setting is empty.
        /// </summary>
        private void _init_file()
        {
            di_FileSystem dir = new di_FileSystem();
            if(local_temp_dir.Length> 0) dir.location= local_temp_dir;
            else dir.location= Environment.GetEnvironmentVariable("TEMP");
            _file = (fi_FileSystem)dir.query_fi();
        }

        /// <summary>
        /// Without a wrapper, a read-only open on this instance fails.
        /// </summary>
        public fi_Modbus()
        {
            _exceptionMode = new ExceptionMode();
            _exceptionMode.write_function_exception_mode = FUNCTION_EXCEPTION_MODE.RETURN_ERROR_CODE;
            _init_file();
            
        }
        public fi_Modbus(ModbusLDAWrapper mfw_obj)
        {
            _mfw = mfw_obj;
            // Subscribes so that each DataArrived event from the wrapper updates the shared
            // progress counter.
            _mfw.DataArrived += this._mfw_DataArrived;

            _exceptionMode = new ExceptionMode();
            _exceptionMode.write_function_exception_mode = FUNCTION_EXCEPTION_MODE.RETURN_ERROR_CODE;
            _init_file();
        }
        ~fi_Modbus()
        {
            // Finalization calls close, which in read-only mode may delete the local copy; any
            // exception thrown there is swallowed.
            try { close(); }
            catch (Exception) { ;}
        }
    }
}
