using System;
using System.IO;
using RALDARA.Utilities.Conversion;

namespace RALDARA.Utilities.IO
{
	/// <summary>
	/// File access through FileInterface. open, close, seek and kill return ErrorLog.report codes,
	/// and callers treat zero or less as failure. read and write return the byte count, or -1 for a
	/// bad argument, -2 for the wrong mode, -3 when not open and -4 for failed I/O.
	/// </summary>
	public class fi_FileSystem : FileInterface
	{
		private const Int32 COPY_BUF_SIZE = 1024;
		
	    private FileStream fstream;
		private BinaryReader b_in;
		private BinaryWriter b_out;
		private string _filename;
		private DirectoryInterface _dir;
		private FI_OPEN_MODE _mode;
		private FI_STATE _state;
		private ExceptionMode _exceptionMode;

		///////////////////////
		//	PROPERTIES
		///////////////////////

		// filename property
		public string filename
		{
			get {return _filename;}
			// The filename, dir and mode setters are silently ignored while the file is open, so
			// change them only between close and open.
			set {if(_state == FI_STATE.OPEN) return; _filename = value;}
		}
		
		// *dir property
		public DirectoryInterface dir
		{
			get {return _dir;}
			set {if(_state == FI_STATE.OPEN) return; _dir = value;}
		}
	
		// mode property
		public FI_OPEN_MODE mode
		{
			get {return _mode;}
			set {if(_state == FI_STATE.OPEN) return; _mode = value;}
		}
	
		// state property
		public FI_STATE state
		{
			get {return _state;}
			set {}
		}
	
		// cur_pos property
		public Int64 cur_pos
		{
			// Returns -2 when the file is not open, as length does.
			get {if(_state == FI_STATE.OPEN) return fstream.Position; return -2;}
			set {}
		}
		
		// length property
		public Int64 length
		{
			get {if(_state == FI_STATE.OPEN) return fstream.Length; return -2;}
			set {}
		}
		
		public ExceptionMode exceptionMode
		{
			// Returns the object itself, so callers change the mode through its field.
			get { return _exceptionMode; }
		}

		///////////////////////
		//	METHODS
		///////////////////////

		// open()
		public Int32 open()
		{
			//	ERROR CHECK: Preconditions: state=CLOSED(1), dir != null
			if(_state == FI_STATE.OPEN)
			{
				return ErrorLog.report(ERROR_CODES.INVALID_PROCESSING_STATE, 1, "");
			}
			if(_dir == null)
			{
				return ErrorLog.report(ERROR_CODES.INVALID_PROCESSING_STATE, 2, "Directory not set.");
			}

			//	open it and put in a try block so exceptions can be caught
			try
			{
				//	if the dir is not open, open it
				if(_dir.state != DI_STATE.OPEN)
				{
					if(_dir.open() <= 0)
					{
						return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE, 3, "Unable to open directory.");
					}
				}

				//	if the filename is relative, it must already contain the dir location		
				if(_filename.StartsWith(_dir.location))
					_filename = _filename.Substring(_dir.location.Length);//erase it
		
				//	open this file with the user specified _mode
				switch(_mode)
				{
					// APPEND writes at the end, READ_ONLY needs an existing file, and WRITE_ONLY
					// creates or truncates. EDIT opens or creates without truncating and is
					// write-only. Only READ_ONLY sets b_in; the other modes set b_out.
					case FI_OPEN_MODE.APPEND:
						fstream = new FileStream(util.make_filename(_dir.location, _filename), FileMode.Append, FileAccess.Write);
						b_out = new BinaryWriter(fstream);
						break;
					case FI_OPEN_MODE.READ_ONLY:
						fstream = new FileStream(util.make_filename(_dir.location, _filename), FileMode.Open, FileAccess.Read);
						b_in = new BinaryReader(fstream);
						break;
					case FI_OPEN_MODE.WRITE_ONLY:
						fstream = new FileStream(util.make_filename(_dir.location, _filename), FileMode.Create, FileAccess.Write);
						b_out = new BinaryWriter(fstream);
						break;
					case FI_OPEN_MODE.EDIT:
						fstream = new FileStream(util.make_filename(_dir.location, _filename), FileMode.OpenOrCreate, FileAccess.Write);
						b_out = new BinaryWriter(fstream);
						break;
					default:
						return ErrorLog.report(ERROR_CODES.INVALID_VALUE, 4, "Invalid File Mode.");
				}

				// state is OPEN
				_state = FI_STATE.OPEN;
				return ErrorLog.report(ERROR_CODES.SUCCESS);
			}
			//	filename not specified
			catch(ArgumentNullException e)
			{
				ErrorLog.append(e.ToString());
			}
			//	filename doesn't point to existing file
			catch(FileNotFoundException e)
			{
				ErrorLog.append(e.ToString());
			}
			//	caller doesn't have permissions
			catch(System.Security.SecurityException e)
			{
				ErrorLog.append(e.ToString());
			}
			//	dir isn't valid
			catch(DirectoryNotFoundException e)
			{
				ErrorLog.append(e.ToString());
			}
			//	net address not accesible or no permissions
			catch(UnauthorizedAccessException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(PathTooLongException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(ArgumentOutOfRangeException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(ArgumentException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(IOException e)
			{
				ErrorLog.append(e.ToString());
			}
			
            // Every caught exception is logged and ends here as code 5.
            return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE, 5, "");
		}

		// close()
		public Int32 close()
		{
			//	close with the BinaryReader or BinaryWriter
			if(b_in != null)
			{
				// Closing a reader or writer also closes fstream, and closing fstream again has no
				// effect. close can be called with nothing open and always reports success.
				b_in.Close();
				b_in = null;
			}
			if(b_out != null)
			{
				b_out.Close();
				b_out = null;
			}
			
			//	close with the FileStream
			if(fstream != null)
			{
				fstream.Close();
				fstream = null;
			}

			//	state is CLOSED
			_state = FI_STATE.CLOSED;
			return ErrorLog.report(ERROR_CODES.SUCCESS);
		}

		// kill() - delete the file
		// must not already be opened
		public Int32 kill()
		{
			//	ERROR CHECK: Preconditions: state must not be open
			if(_state == FI_STATE.OPEN)
			{
                return ErrorLog.report(ERROR_CODES.INVALID_PROCESSING_STATE, 1, "Unable to kill an open file.");
			}

			//	kill it and put in a try block so exceptions can be caught
			try
			{
				//	if the dir is not open, open it
				if(_dir.state != DI_STATE.OPEN)
				{
					if(_dir.open() <= 0)
					{
						return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE, 2, "Unable to open directory.");			
					}
				}

				//	if the filename is relative, it must already contain the dir location		
				if(_filename.StartsWith(_dir.location))
					_filename = _filename.Substring(_dir.location.Length);//erase it
		
				string new_filename = util.make_filename(_dir.location, _filename);

				// Deleting a file that does not exist does not throw, so that case reports
				// success.
				System.IO.File.Delete(new_filename);

				return ErrorLog.report(ERROR_CODES.SUCCESS);
			}
			catch(UnauthorizedAccessException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(ArgumentNullException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(ArgumentException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(PathTooLongException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(DirectoryNotFoundException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(IOException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(NotSupportedException e)
			{
				ErrorLog.append(e.ToString());
			}

            return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE, 3, "");
		}

		// seek()
		public Int32 seek(Int64 location)
		{
			//	ERROR CHECK: Preconditions: state=OPEN(2)
			if(_state != FI_STATE.OPEN)
			{
				return ErrorLog.report(ERROR_CODES.INVALID_PROCESSING_STATE, 1, "");
			}

			//	seek
			try
			{
				// A position past the end is allowed, but a negative one throws
				// ArgumentOutOfRangeException.
				fstream.Position = location;
				return ErrorLog.report(ERROR_CODES.SUCCESS);
			}
			catch(NotSupportedException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(ArgumentOutOfRangeException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(EndOfStreamException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(IOException e)
			{
				ErrorLog.append(e.ToString());
			}

			return ErrorLog.report(ERROR_CODES.UNABLE_TO_OPEN_FILE, 2, "");
		}

		// read(byte[] arr, Int32 num)
		public Int32 read(out byte[] arr, Int32 num)
		{
			arr = null;
			//	ERROR CHECK: Preconditions: num>=0(1),
			//	mode=READ_MODE, state=OPEN(2)
			if(num <= 0)
			{
				return -1;
			}
			if(_mode != FI_OPEN_MODE.READ_ONLY)
			{
				return -2;
			}
			if(_state != FI_STATE.OPEN)
			{
				return -3;
			}
			
			//	read byte array
			try
			{
				// Returns fewer than num bytes near the end and an empty array at the end. That
				// gives 0, which ends the loop in copy.
				arr = b_in.ReadBytes(num);
				return arr.Length;
			}
			catch(ArgumentOutOfRangeException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(ObjectDisposedException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(IOException e)
			{
				ErrorLog.append(e.ToString());
			}
			
			return -4;
		}
	
		// read(byte[] arr, Int32 num, Int32 location)
		public Int32 read(out byte[] arr, Int32 num, Int64 location)
		{
			arr = null;
			//	ERROR CHECK: Preconditions: num>=0(1),
			//	mode=READ_MODE, state=OPEN(2)
			if(num <= 0)
			{
				return -1;
			}
			if(_mode != FI_OPEN_MODE.READ_ONLY)
			{
				return -2;
			}
			if(_state != FI_STATE.OPEN)
			{
				return -3;
			}

			//	seek to the location
			try
			{
				fstream.Position = location;
			}
			catch(NotSupportedException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(ArgumentOutOfRangeException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(EndOfStreamException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(IOException e)
			{
				ErrorLog.append(e.ToString());
			}
			// A failed seek leaves the position different from location, so -4 is returned without
			// reading.
			if(fstream.Position != location)
				return -4;
			
			//	read byte array
			try
			{
				arr = b_in.ReadBytes(num);
				return arr.Length;
			}
			catch(ArgumentOutOfRangeException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(ObjectDisposedException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(IOException e)
			{
				ErrorLog.append(e.ToString());
			}

			return -4;
		}

		// write(char[] arr, Int32 num)
		public Int32 write(byte[] arr, Int32 num)
		{
			//	ERROR CHECK: Preconditions: mode=WRITE_MODE, state=OPEN(2)
			if(num <= 0 || arr.Length == 0)
			{
				return -1;
			}
			if(_mode != FI_OPEN_MODE.WRITE_ONLY &&
				_mode != FI_OPEN_MODE.APPEND &&
				_mode != FI_OPEN_MODE.EDIT)
			{
				return -2;
			}
			if(_state != FI_STATE.OPEN)
			{
				return -3;
			}

			//	write byte array
			try
			{	
				// A num larger than the array is clamped, so num 1024 with a 300-byte array writes
				// and returns 300.
				if(num > arr.Length)
					num = arr.Length;

				b_out.Write(arr, 0, num);
				return num;
			}
			catch(ArgumentOutOfRangeException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(ArgumentNullException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(ObjectDisposedException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(ArgumentException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(IOException e)
			{
				ErrorLog.append(e.ToString());
				// IOException is rethrown only in THROW_EXCEPTION mode, which the constructor
				// selects; otherwise -4 is returned.
				if(_exceptionMode.write_function_exception_mode == FUNCTION_EXCEPTION_MODE.THROW_EXCEPTION)
					throw e;
			}

			return -4;
		}

		// write(char[] arr, Int32 num, Int32 location)
		public Int32 write(byte[] arr, Int32 num, Int64 location)
		{
			//	ERROR CHECK: Preconditions: mode=WRITE_MODE, state=OPEN(2)
			if(num <= 0 || arr.Length == 0)
			{
				return -1;
			}
			if(_mode != FI_OPEN_MODE.WRITE_ONLY &&
				_mode != FI_OPEN_MODE.APPEND &&
				_mode != FI_OPEN_MODE.EDIT)
			{
				return -2;
			}

			if(_state != FI_STATE.OPEN)
			{
				return -3;
			}

			//	seek to the location
			try
			{
				fstream.Position = location;
			}
			catch(NotSupportedException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(ArgumentOutOfRangeException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(EndOfStreamException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(IOException e)
			{
				ErrorLog.append(e.ToString());
				if(_exceptionMode.write_function_exception_mode == FUNCTION_EXCEPTION_MODE.THROW_EXCEPTION)
					throw e;
			}
			if(fstream.Position != location)
				return -4;

			//	write byte array
			try
			{	
				if(num > arr.Length)
					num = arr.Length;

				b_out.Write(arr, 0, num);
				return num;
			}
			catch(ArgumentOutOfRangeException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(ArgumentNullException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(ObjectDisposedException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(ArgumentException e)
			{
				ErrorLog.append(e.ToString());
			}
			catch(IOException e)
			{
				ErrorLog.append(e.ToString());
				if(_exceptionMode.write_function_exception_mode == FUNCTION_EXCEPTION_MODE.THROW_EXCEPTION)
					throw e;
			}
			return -4;
		}

		// write(string str)
		public Int32 write(string str)
		{
			byte[] arr = util.toArr(str);
			//	attempt to write a string will always catch any exceptions the arr.Length is always exact
			return write(arr, arr.Length);
		}
		
		// copy
		public Int64 copy(FileInterface dest)
		{
			// mode can only be changed while closed, so a file already open in the wrong mode
			// fails with -1 or -2.
			if(this.mode != FI_OPEN_MODE.READ_ONLY)
			{
				if(this.state == FI_STATE.OPEN)
					return -1;
				this.mode = FI_OPEN_MODE.READ_ONLY;
			}
			if( dest.mode != FI_OPEN_MODE.WRITE_ONLY)
			{
				if(dest.state == FI_STATE.OPEN)
					return -2;
				dest.mode = FI_OPEN_MODE.WRITE_ONLY;
			}
			if(this.state != FI_STATE.OPEN)
			{
				if(this.open() <= 0)
					return -3;
			}
			if(dest.state != FI_STATE.OPEN)
			{
				if(dest.open() <= 0)
					return -4;
			}
			
			byte[] buf;
			while(this.read(out buf, COPY_BUF_SIZE) > 0)
			{
				// The last chunk can be shorter than COPY_BUF_SIZE. write clamps num to
				// buf.Length, so only the bytes actually read are written.
				dest.write(buf, COPY_BUF_SIZE);
			}

			//	verify files are same length

			if(this.cur_pos != this.length)
			{
				this.close();
				dest.close();
				return -5;
			}
			if(this.length != dest.length)
			{
				this.close();
				dest.close();
				return -6;
			}
			
			// The length is read before close, since it returns -2 once the file is closed.
			Int64 bytes_copied = dest.length;
			this.close();
			dest.close();
			return bytes_copied;
		}

		///////////////////////
		//	CONSTRUCTORS
		///////////////////////
		public fi_FileSystem()
		{
			filename = "";
            _exceptionMode = new ExceptionMode();
            // Overrides the ExceptionMode default, so write I/O errors throw unless a caller
            // changes the mode through exceptionMode.
            _exceptionMode.write_function_exception_mode = FUNCTION_EXCEPTION_MODE.THROW_EXCEPTION;
		}

		// destructor
		~fi_FileSystem()
		{
			// An exception escaping a finalizer ends the process, so any error from close is
			// discarded.
			try
			{
				close();
			}
			catch { }
		}
	}

    /// <summary>
    /// Chooses per file between returning error codes and rethrowing, and defaults to returning
    /// codes.
    /// </summary>
    public class ExceptionMode
    {
        public FUNCTION_EXCEPTION_MODE write_function_exception_mode;

        public ExceptionMode()
        {
            write_function_exception_mode = FUNCTION_EXCEPTION_MODE.RETURN_ERROR_CODE;
        }
    }

}
