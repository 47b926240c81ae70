using System;
using System.IO;
using System.Collections.Generic;

namespace RALDARA.Utilities.IO
{
    /// <summary>
    /// A directory cursor over the local file system. Operations other than open/close need state
    /// OPEN, and mode CREATE lets missing directories be created.
    /// </summary>
    public class di_FileSystem : RALDARA.Utilities.IO.DirectoryInterface
    {
        string _location;
        DI_STATE _state;
        DI_MODE _mode;

        #region Properties

        // Sets/Gets the current working directory
        public string location
        {
            get
            {
                return _location;
            }

            set
            {
                _location = value;
                // Changing the location closes the cursor, so open() must be called again before
                // navigating or listing.
                _state = DI_STATE.CLOSED;
            }
        }

        // sets/gets the state of the DirectoryInterface object
        public DI_STATE state
        {
            get { return _state; }
            set { _state = value; }
        }

        // sets/gets the dir object mode
        public DI_MODE mode
        {
            get { return _mode; }
            set
            {
                // The mode is fixed while OPEN; the assignment is ignored rather than rejected.
                if (_state == DI_STATE.OPEN) return;

                _mode = value;
            }
        }
        #endregion

        //------- Directory Operations -------//
        // Opens the current directory specified; CLOSED -> OPEN
        ///<retval> =  1 on success
        ///             2 on success (created new path)
        ///            -1 on failure; dir dles not exist
        ///            -2 on failure; could not create directory
        ///</retval>
        public int open()
        {
            int ret_val;

            // check if dir exists
            if (Directory.Exists(_location)) 
            {
                _state = DI_STATE.OPEN;
                ret_val = 1;
            }
            else if(_mode == DI_MODE.CREATE)
            {// else try creating
                try
                {
                    MsgLog.report("Creating directory '"+_location+"'", MsgLog.InfoType.MRT_MESSAGE | MsgLog.InfoType.MRT_ALL_FILES);
                    // CreateDirectory also creates any missing parent directories.
                    Directory.CreateDirectory(_location);
                    _state = DI_STATE.OPEN;
                    ret_val = 2;
                }
                catch (Exception except)
                {
                    ErrorLog.append(except.ToString());
                    _state = DI_STATE.CLOSED;
                    ret_val = -2;
                }
            }
            else 
            {
                _state = DI_STATE.CLOSED;
                ret_val = -1;
            }
            return ret_val;
        }

        // closes the current directory currently open
        ///<retval> =  0 ; always successful
        ///</retval>
        public int close()
        {
            _state = DI_STATE.CLOSED;
            return 0;
        }

        //------- dir OPERATIONS -------//
        // moves up one directory OPEN -> OPEN
        ///<retval> =  1 on success
        ///            -1 on failure; state = CLOSED; 
        ///            -2 on failure; no parent dir exists && state = OPEN
        ///</retval>
        public int move_up()
        {
            // Each navigation and listing method returns -1 without touching the file system when
            // CLOSED.
            if (_state == DI_STATE.CLOSED) return -1;

            // Parent is null at a root, which yields -2.
            DirectoryInfo upper = new DirectoryInfo(_location).Parent;

            if (upper != null && Directory.Exists(upper.FullName))
            {
                // The location is stored in the full-path form from DirectoryInfo, not as the
                // caller wrote it.
                _location = upper.FullName;
                return 1;
            }
            else return -2;
        }

        // moves down one directory OPEN -> OPEN
        ///<param name="sub_folder">
        ///      folder to move to (can be full dir)
        ///</param>
        ///<retval> =  1 on success (existing folder)
        ///            2 on success (unexisting folder)
        ///           -1 on failure; state = CLOSED; 
        ///           -2 on failure; folder does not exist && state = OPEN
        ///           -3 on failure; could not create folder
        ///</retval>
        public int move_down(string sub_folder)
        {
            if (_state == DI_STATE.CLOSED) return -1;

            int ret_val;
            // Both strings must be non-empty, or the indexing throws.
            char last_char = _location[_location.Length - 1];
            char first_char = sub_folder[0];
            // combine the current dir with dir to move to

            // case 1: _location ends in '/', sub_folder starts with '/'
            if (last_char == '/' || last_char == '\\')
            {
                // remove it
                if (first_char == '\\' || first_char == '/')
                {
                    // Only one separator is dropped: "C:\data\" + "\logs" becomes "C:\data\logs".
                    sub_folder = sub_folder.Remove(0, 1);
                }
            }
            // Case 2: _location ends in non-'/', sub_folder starts with non-'/'
            else
            {
                // add '/'
                if (first_char == '\\' || first_char == '/')
                {
                    // fine
                }
                else
                {
                    // A backslash is added even if _location uses '/': "C:\data" + "logs" becomes
                    // "C:\data\logs".
                    sub_folder = "\\" + sub_folder;
                }
            }

            string combined_path = _location + sub_folder;

            // 'move' to dir
            if (Directory.Exists(combined_path))
            {
                _location = combined_path;
                ret_val = 1;
            }
            else if (_mode == DI_MODE.CREATE)
            {// else try creating
                try
                {
                    Directory.CreateDirectory(combined_path);
                    _location = combined_path;
                    _state = DI_STATE.OPEN;
                    ret_val = 2;
                }
                catch (Exception exception)
                {
                    ErrorLog.append(exception.ToString());
                    //Failure
                    ret_val = -3;
                }
            }
            else ret_val = -2;

            return ret_val;
        }

        // moves to the specified dir  (must be full path name)
        ///<retval> =  1  on success
        ///            2  on success (unexisting folder)
        ///           -1  on failure; state = CLOSED; 
        ///           -2  on failure; folder does not exist && state = OPEN
        ///           -3  on failure; could not create folder
        ///</retval>
        public int move_to(string folder)
        {
            // A relative folder is resolved against the process working directory, both when
            // checking and when creating.
            if (_state == DI_STATE.CLOSED) return -1;

            int ret_val;
            // 'move' to dir
            if (Directory.Exists(folder))
            {
                _location = folder;
                ret_val = 1;
            }
            else if (_mode == DI_MODE.CREATE)
            {// else try creating
                try
                {
                    Directory.CreateDirectory(folder);
                    _location = folder;
                    _state = DI_STATE.OPEN;
                    ret_val = 2;
                }
                catch (Exception exception)
                {
                    ErrorLog.append(exception.ToString());
                    //Failure
                    ret_val = -3;
                }
            }
            else ret_val = -2;

            return ret_val;
        }

        //------- File OPERATIONS -------//
        // Returns list of all entries in the current directory; OPEN
        ///<retval> =  n; number of entries found
        ///            -1 on failure; state = CLOSED; 
        ///            -2 on failure;
        ///</retval>
        public int get_dir(out string[] dir_list)
        {
            dir_list = null;
            if (_state == DI_STATE.CLOSED) return -1;

            try
            {
                dir_list = Directory.GetFileSystemEntries(_location);
                // GetFileSystemEntries returns paths prefixed with _location as given. With
                // "C:\data", the entry "C:\data\a.txt" becomes "\a.txt"; with "C:\data\" it
                // becomes "a.txt".
                int offset = _location.Length; // strip off full path; not needed by caller

                for (int i = 0; i < dir_list.Length; i++)
                {
                    dir_list[i] = dir_list[i].Remove(0, offset);
                }

                // 0 means an empty directory, distinct from the negative error codes.
                return dir_list.Length;
            }
            catch (Exception except)
            {
                ErrorLog.append(except.ToString());

                dir_list = null;
                return -2;
            }
        }
        // Returns list of all files in the current directory; OPEN
        ///<retval> =  n; number of entries found
        ///            -1 on failure; state = CLOSED; 
        ///            -2 on failure;
        ///</retval>
        public int get_dirf(out string[] dir_list)
        {
            dir_list = null;
            if (_state == DI_STATE.CLOSED) return -1;

            try
            {
                dir_list = Directory.GetFiles(_location);
                int offset = _location.Length; // strip off full path; not needed by caller

                for (int i = 0; i < dir_list.Length; i++)
                {
                    dir_list[i] = dir_list[i].Remove(0, offset);
                }

                return dir_list.Length;
            }
            catch (Exception except)
            {
                ErrorLog.append(except.ToString());

                dir_list = null;
                return -2;
            }
        }

        // Returns list of all directories in the current directory; OPEN
        ///<retval> =  n; number of entries found
        ///            -1 on failure; state = CLOSED; 
        ///            -2 on failure;
        ///</retval>
        public int get_dird(out string[] dir_list)
        {
            dir_list = null;
            if (_state == DI_STATE.CLOSED) return -1;

            try
            {
                dir_list = Directory.GetDirectories(_location);
                int offset = _location.Length; // strip off full path; not needed by caller

                for (int i = 0; i < dir_list.Length; i++)
                {
                    dir_list[i] = dir_list[i].Remove(0, offset);
                }

                return dir_list.Length;
            }
            catch (Exception except)
            {
                ErrorLog.append(except.ToString());

                dir_list = null;
                return -2;
            }
        }

        /**
         * Returns a file interface object (called once)
         * 
         * @return   Reference to file interface object 
         *           tracking this directory, or null if there
         *           was an error
         *           (throws no exceptions)
         */
        public FileInterface query_fi()
        {
            // Each call returns a new object, all pointing back to this directory cursor.
            FileInterface tmp = new fi_FileSystem();
            tmp.dir = this;

            return tmp;
        }
    }
}
