namespace RALDARA.Utilities.IO
{
    /// <summary>
    /// An interface for the file input/output class (encapsulates IO.StreamType in .NET)
    /// </summary>
    public interface FileInterface
    {
        /// <summary>
        /// File name, full or partial depending on user, see dir for directory information
        /// </summary>
        string filename { get; set; }

        /// <summary>
        /// Directory interface object associated with this file
        /// </summary>
        DirectoryInterface dir { get; set; }

        /// <summary>
        /// Mode of the open is the requested mode, preferably, other users are blocked from
        /// conflicting use
        /// </summary>
        FI_OPEN_MODE mode { get; set; }

        /// <summary>
        /// State of the file stream, prevents modification and determines legal actions
        /// </summary>
        FI_STATE state { get; set; }

        /// <summary>
        /// Current position within the stream (0-based, beginning is 0)
        /// </summary>
        long cur_pos { get; set; }

        /// <summary>
        /// Length, in bytes, of the stream.
        /// </summary>
        long length { get; set; }

        /// <summary>
        /// What method should this stream use to handle exceptions (THROW_EXCEPTION or RETURN_ERROR_CODE)
        /// </summary>
        ExceptionMode exceptionMode { get; }

        /// <summary>
        /// The mode property carries the requested open mode, so set it before calling open. Left
        /// at its default, it is UNKNOWN, which has the same value as NONE. Whether a failure here
        /// throws or comes back as a code depends on exceptionMode. That property has no setter, so
        /// each implementation fixes the choice itself.
        /// </summary>
        int open();

        /// <summary>
        /// The state property separates OPEN from CLOSED. Its zero default, UNKNOWN, is neither, so
        /// a stream that was never opened does not read as CLOSED.
        /// </summary>
        int close();

        /// <summary>
        /// This returns an int code like open and close, and follows the same exceptionMode choice
        /// between throwing and returning a code.
        /// </summary>
        int kill();

        /// <summary>
        /// Sets the position within the stream (seek to an offset from the beginning)
        /// </summary>
        /// <param name="location">Position, byte-wise, from the beginning of the file</param>
        /// <returns>0 if successful, error otherwise</returns>
        int seek(long location);

        /// <summary>
        /// Read bytes from the stream starting at the current file position
        /// </summary>
        /// <param name="arr">Array in which to store the data</param>
        /// <param name="num">Number of bytes to read</param>
        /// <returns>0 if successful, error otherwise</returns>
        int read(out byte[] arr, int num);

        /// <summary>
        /// Read bytes from the stream starting at location, after reading the current file is moved to the end
        /// of the file section that was just read.
        /// </summary>
        /// <remarks>Location is 0 indexed, meaning the beginning of the file is position 0.</remarks>
        /// <param name="arr">Array in which to store the data</param>
        /// <param name="num">Number of bytes to read</param>
        /// <param name="location">Starting location to start reading from the file</param>
        /// <returns>0 if successful, error otherwise</returns>
        int read(out byte[] arr, int num, long location);

        /// <summary>
        /// Writes bytes to the current position within the stream 
        /// </summary>
        /// <param name="arr">An array of bytes to write to the stream</param>
        /// <param name="num">The number of bytes to write</param>
        /// <returns>0 if successful, error otherwise</returns>
        int write(byte[] arr, int num);

        /// <summary>
        /// Write bytes to the stream starting at location, after writing the current file is moved to the end of the file section that was
        /// just written
        /// </summary>
        /// <param name="arr">An array of bytes to write to the stream</param>
        /// <param name="num">The number of bytes to write</param>
        /// <param name="location">Stating location for the write operation, 0 based</param>
        /// <returns>0 if successful, error otherwise</returns>
        int write(byte[] arr, int num, long location);

        /// <summary>
        /// Writes a string to the current position within the stream.  The string must be a single object as far as the
        /// file is concerned.  If multiple writes are needed (for the same item) use seek before writing to the place you want
        /// to write the next data.
        /// </summary>
        /// <param name="str">The string object to write to the file</param>
        /// <returns>0 if successful, error otherwise</returns>
        int write(string str);

        /// <summary>
        /// Copy the contents of this file to another file (deletes contents of destination file)
        /// </summary>
        /// <param name="dest">Destination for the transfer</param>
        /// <returns>The number of bytes transferred from this file to dest</returns>
        long copy(FileInterface dest);
    }
}
