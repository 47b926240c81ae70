namespace RALDARA.Utilities.IO
{
    /// <summary>
    /// A base interface for directory objects, includes a many "wrappers" around OS (operating system) methods
    /// </summary>
    public interface DirectoryInterface
    {
        /// <summary>
        /// Location of the directory
        /// </summary>
        string location { get; set; }

        /// <summary>
        /// Determines how the directory object can be opened.
        /// </summary>
        DI_MODE mode { get; set; }

        /// <summary>
        /// The state is typed DI_STATE, whose zero value UNKNOWN is neither OPEN nor CLOSED. A
        /// state left at its default shows a directory that was never opened or closed.
        /// </summary>
        DI_STATE state { get; set; }

        /// <summary>
        /// Open a directory for access, OS call
        /// </summary>
        /// <returns>0 if successful, error otherwise</returns>
        int open();

        /// <summary>
        /// Close a directory, useful for operating systems that cache directory lookups
        /// </summary>
        /// <returns>0 if successful, error otherwise</returns>
        int close();

        /// <summary>
        /// Directory specific command to move "up" one directory (e.g., file system ==> C:\parent_directory\current_directory to
        /// C:\parent_directory\)
        /// </summary>
        /// <returns>0 if successful, error otherwise</returns>
        int move_up();

        /// <summary>
        /// Move down into a subdirectory, 1 level below of the current directory.  Where to move is specified as a string, but
        /// not a full file system path.  E.g., move_down("test") will move the current location of this directory "down"
        /// into a directory named "test".
        /// </summary>
        /// <param name="sub_folder">Next directory to move into</param>
        /// <returns>0 if successful, error otherwise</returns>
        int move_down(string sub_folder);

        /// <summary>
        /// Set the current directory based on a full (or partial) path to a directory.  move_to(@"C:\"), will move to root of C drive
        /// </summary>
        /// <param name="folder">Folder path to move to for this directory</param>
        /// <returns>0 if successful, error otherwise</returns>
        int move_to(string folder);

        /// <summary>
        /// Get a listing of files and folders below this directory, returned as a sorted string array
        /// </summary>
        /// <param name="dir_list">Sorted (alphabetical) listing of directories below this directory</param>
        /// <returns>0 if successful, error otherwise</returns>
        int get_dir(out string[] dir_list);

        /// <summary>
        /// This has the same out-array contract as get_dir. C# requires dir_list to be assigned
        /// before a normal return, so on an error result it holds whatever the implementation
        /// assigned, possibly null.
        /// </summary>
        int get_dirf(out string[] dir_list);

        /// <summary>
        /// This follows the same out-parameter and int-return pattern as get_dir and get_dirf.
        /// </summary>
        int get_dird(out string[] dir_list);

        /// <summary>
        /// Query the file interface associated with this directory
        /// </summary>
        /// <returns>Associated fileinterface of this directory object</returns>
        FileInterface query_fi();
    }
}
