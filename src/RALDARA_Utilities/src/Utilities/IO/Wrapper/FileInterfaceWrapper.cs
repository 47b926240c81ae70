/*
 * Declares the abstract contract that file-transfer back ends implement for directory work,
 * upload, download, logon and whole-file reads and writes. It also supplies shared pieces: user
 * and password fields that start as "anonymous", an AbortAction flag, a one-byte XOR encoder, and
 * protected helpers that raise the DataArrived and MsgErrorOccured delegates. Subclasses hold
 * their transports in the protected fi and di fields.
 */
namespace RALDARA.Utilities.IO.Wrapper
{
	/// <summary>
	/// This class is an abstraction of a file interface.
	/// </summary>
	public abstract class FileInterfaceWrapper
	{
		/// <summary>
		/// Receives the buffer, the offset of new data in it, the count received and a total, and
		/// is raised through _post_DataArrived.
		/// </summary>
		public delegate void DataArrivalEvent(byte[] buf, int offset, int recieved, int total);
		public delegate void MsgErrorEvent(int error);
		
		public string LocalFile;
		public string RemoteFile;
		public string User;
		public string Password;
		public bool AbortAction;  //Flag to safely abort transmit operations
		
		protected FileInterface fi;
		protected DirectoryInterface di;
		
		public DataArrivalEvent DataArrived;
		public MsgErrorEvent MsgErrorOccured;
		
		// Directory Method(s)
		public abstract int     ChangeDirectory(string dirName);
		public abstract int     DeleteFile();
		public abstract int     Download();
		public abstract int     Download(int sequenceNumber, Modbus.LDA_Flags flags, out byte[] rxData);
		public abstract int     GetFileDetails(out string strDetails);
		public abstract int     GetFileChecksum(out string strDetails, out uint checksum);
		public abstract string[]    ListDirectory();
		public abstract string[]    GetFiles();
		public abstract int     GetFilenamesAndSizes(out string[] filenames, out uint[] fileSizes);
		public abstract int     Logoff();
        public abstract int     Logon();
        public abstract int     MakeDirectory(string newDir);
        public abstract int     RemoveDirectory(string dirName);
        public abstract int     RenameFile(string newName, bool directory);
        public abstract int     Upload();
        public abstract int     Upload(int sequenceNumber, Modbus.LDA_Flags flags, int fileSize, byte[] uData, out byte[] rxData);
        public abstract int     GetSecurityStatus();
        
		// File Method(s)
		public abstract string  GetSecurityStatus(out int err);
		public abstract int     AbortTransmission();
		public abstract string  AbortTransmission(out int err);
		public abstract int     Close();
		public abstract string  Close(out int err);
		
		// File Method(s)
		public abstract int WriteDataFile( string fileName, byte[] Data);
		public abstract int ReadFile( string fileName, out byte[] Data);
		
		/// <summary>
		/// XOR with the same key undoes itself, e.g. 0x5A with key 0xFF gives 0xA5, and encoding
		/// 0xA5 again gives 0x5A, so this one method both encodes and decodes.
		/// </summary>
		public byte Encode_XOR(byte data_byte, byte key_byte)
		{
			byte ret_byte;
			
			ret_byte = (byte)(data_byte ^ key_byte);
			return ret_byte;
		}
		
		public byte[] Encode_XOR_Array(byte[] data_bytes, byte key)
		{
			// Returns a new array of the same length and leaves the input unchanged; an empty
			// input gives an empty result.
			byte[] ret_array = new byte[data_bytes.Length];
				
			for (int i = 0; i < data_bytes.Length; i++)
			{
				ret_array[i] = Encode_XOR(data_bytes[i], key);
			}		
			return ret_array;
		}
		
		protected void _post_DataArrived(byte[] buf, int offset, int recieved, int total)
		{
			// With no subscriber attached, the call does nothing instead of throwing.
			if ( DataArrived != null) DataArrived(buf, offset, recieved, total);
		}
		
		protected void _post_MsgErrorOccured(int error)
		{
			if ( MsgErrorOccured != null) MsgErrorOccured(error);
		}
		
		public FileInterfaceWrapper()
		{
			User = "anonymous";
			// Password starts as the same string as User, "anonymous".
			Password = User;
			AbortAction = false;
		}
	}
}
