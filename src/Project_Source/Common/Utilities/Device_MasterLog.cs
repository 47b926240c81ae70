/*
 * Holds the fixed header of the device master log file and saves it to disk or loads it back.
 * TypeSerializer writes and reads the marked fields in their order through WriteStream and
 * ReadStream. The constructor fills the tag and version from virtual properties, so a subclass
 * that overrides them writes its own header. Save creates the file through the directory and file
 * interfaces, then writes it with a BinaryWriter. Load reads the whole file into memory,
 * deserializes it and rejects a wrong tag.
 */
using System.IO;
using RALDARA.Utilities;
using raldara_util = RALDARA.Utilities.util;

namespace RALDARA.LogRetrieval.Utilities
{
	public class Device_MasterLog : TypeSerializer
	{// master Log side - single file
		#region Properties

		/// <summary>
		/// The order numbers follow the running byte count: a 16-byte tag at 0, two 2-byte versions
		/// at 16 and 18, 12 bytes at 20, and meterid at 32.
		/// </summary>
		[TypeSerializer.Serialize(array_size=16, order=0)]
		public string file_tag;	// 16	[FILE META]
		[TypeSerializer.Serialize(array_size=12, order=20)]
		public byte[] r1 = new byte[12];
		[TypeSerializer.Serialize(order=16)]
		public ushort file_version_major;	// 2
		[TypeSerializer.Serialize(order=18)]
		public ushort file_version_minor;	// 2

		[TypeSerializer.Serialize(order = 32)]
		public MeterId_File meterid;

		public virtual string EXTENSION
		{
			get { return "dml"; }
		}

		public virtual string BLOCK_ID_TAG
		{
			get { return "DEV_MASTERLOG___"; }
		}

		public virtual string TYPE_DESCRIPTION
		{
			get { return "Binary"; }
		}

		public virtual ushort TYPE_VERSION_MAJOR
		{
			get { return 1; }
		}

		public virtual ushort TYPE_VERSION_MINOR
		{
			get { return 0; }
		}

		#endregion

		public Device_MasterLog()
		{
			// Virtual getters run the most derived override, even when called from this base
			// constructor.
			this.file_tag = this.BLOCK_ID_TAG;
			this.file_version_major = this.TYPE_VERSION_MAJOR;
			this.file_version_minor = this.TYPE_VERSION_MINOR;
			this.meterid = new MeterId_File();
		}

		/// <summary>
		/// Saves this file to disk
		/// </summary>
		/// <param name="filename">including extension</param>
		/// <returns>1 if successful </returns>
		public virtual int Save(string filename)
		{
			string location;
			string shortname;
			raldara_util.split_filename(filename, out location, out shortname);
			RALDARA.Utilities.IO.DirectoryInterface di = new RALDARA.Utilities.IO.di_FileSystem();
			di.location = location;
			di.mode = RALDARA.Utilities.IO.DI_MODE.CREATE;

			RALDARA.Utilities.IO.FileInterface fi = di.query_fi();
			fi.filename = shortname;
			fi.mode = RALDARA.Utilities.IO.FI_OPEN_MODE.WRITE_ONLY;

			// The file is opened and closed through the file interface before the stream write; a
			// negative result throws IOException.
			int result = fi.open();
			if (result < 0)
				throw new IOException("Unable to open Device Master Log: " + result);
			result = fi.close();
			if (result < 0)
				throw new IOException("Unable to close Device Master Log: " + result);

			FileStream fs = null;
			BinaryWriter bw = null; 
			try
			{
				fs = new FileStream(filename, FileMode.Create, FileAccess.Write);
				bw = new BinaryWriter(fs);

				this.WriteStream(bw);
			}
			catch
			{// report failure
				// Any exception thrown while writing becomes a -1 return instead of propagating.
				return -1;
			}
			finally
			{
				// Closing the BinaryWriter also closes its FileStream, so the stream is closed
				// directly only when the writer was never created.
				if (bw != null)
					bw.Close();
				else if (fs != null)
					fs.Close();
			}
				
			return 1;
		}

		/// <summary>
		/// Loads this file from disk
		/// </summary>
		/// <param name="filename">including extension</param>
		/// <returns>1 if successful</returns>
		public virtual int Load(string filename)
		{
			this.check_extension(filename);

			string location;
			string shortname;
			raldara_util.split_filename(filename, out location, out shortname);
			RALDARA.Utilities.IO.DirectoryInterface di = new RALDARA.Utilities.IO.di_FileSystem();
			di.location = location;
			di.mode = RALDARA.Utilities.IO.DI_MODE.READ;

			RALDARA.Utilities.IO.FileInterface fi = di.query_fi();
			fi.filename = shortname;
			fi.mode = RALDARA.Utilities.IO.FI_OPEN_MODE.READ_ONLY;

			int result = fi.open();
			if (result < 0)
				throw new IOException("Unable to open Device Master Log: " + result);

			byte[] bys;
			// Reads the whole file, fi.length bytes, in one call, then deserializes it from
			// memory.
			result = fi.read(out bys, (int)fi.length);
			if (result < 0)
				throw new IOException("Unable to read Device Master Log: " + result);

			result = fi.close();
			if (result < 0)
				throw new IOException("Unable to close Device Master Log: " + result);

			MemoryStream ms = new MemoryStream(bys);
			BinaryReader br = new BinaryReader(ms);

			this.ReadStream(br);
			// A tag other than BLOCK_ID_TAG throws; the version comparison below does not change
			// the return value.
			if (!this.check_tag(this.file_tag))
				throw new IOException("Invalid Device Master Log tag");
			result = this.check_version(this.file_version_major, this.file_version_minor);

			return 1;
		}

		public bool check_extension(string filename)
		{
			string ext = raldara_util.get_extension(filename);
			// Plain string equality, so the comparison is case-sensitive.
			if (ext == this.EXTENSION)
				return true;

			return false;
		}

		public bool check_tag(string tag)
		{
			if (tag == this.BLOCK_ID_TAG)
				return true;

			return false;
		}

		/// <summary>
		/// Compares major versions first and minor only on a tie: 1 when the file is newer than
		/// this type, -1 when older, 0 when equal. For example, 1.2 against 1.0 gives 1 and 0.9
		/// gives -1.
		/// </summary>
		public int check_version(ushort ver_major, ushort ver_minor)
		{
			if (ver_major > this.TYPE_VERSION_MAJOR)
				return 1;
			else if (ver_major < this.TYPE_VERSION_MAJOR)
				return -1;
			else
			{
				if (ver_minor > this.TYPE_VERSION_MINOR)
					return 1;
				else if (ver_minor < this.TYPE_VERSION_MINOR)
					return -1;
				else
					return 0;
			}
		}
	}
}
