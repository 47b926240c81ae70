/*
 * Reads and writes a binary device master log made of a 32-byte header (tag, major and minor
 * version, reserved bytes) followed by a meter identifier record. Save first creates the target
 * file through the directory and file interfaces, then overwrites it with a FileStream and writes
 * the attributed fields through the inherited WriteStream. Load reads the whole file into memory,
 * fills the fields through ReadStream, and only then checks the tag. The header constants are
 * virtual properties, so a subclass can change the values that the constructor stamps and the
 * checks compare against.
 */
using System.IO;
using RALDARA.Utilities.IO;
using RALDARA.Utilities;


namespace RALDARA.FtpLogRetrieval.Utilities
{
    public class Device_MasterLog : TypeSerializer
    {
        /// <summary>
        /// Stamps the header with this type's tag and version, so a saved file carries them and
        /// Load can compare against them.
        /// </summary>
        public Device_MasterLog()
        {
            file_tag = BLOCK_ID_TAG;
            file_version_major = TYPE_VERSION_MAJOR;
            file_version_minor = TYPE_VERSION_MINOR;
            meterid = new MeterId_File();
        }

        #region Device File Info
        public virtual string EXTENSION { get { return "dml"; } }
        public virtual string BLOCK_ID_TAG { get { return "DEV_MASTERLOG___"; } }
        public virtual string TYPE_DESCRIPTION { get { return "Binary"; } }

        public virtual ushort TYPE_VERSION_MAJOR { get { return 1; } }
        public virtual ushort TYPE_VERSION_MINOR { get { return 0; } }

        /// <summary>
        /// The order values are byte offsets: tag 0–15, versions at 16 and 18, reserved 20–31, so
        /// the meter identifier starts at byte 32.
        /// </summary>
        [TypeSerializer.SerializeAttribute(array_size = 16, order = 0)]
        public string file_tag; /* should be equal to:  DEV_MASTERLOG___ */		//16 bytes
        [TypeSerializer.SerializeAttribute(order = 16)]
        public ushort file_version_major;     //2 bytes
        [TypeSerializer.SerializeAttribute(order = 18)]
        public ushort file_version_minor;     //2 bytes
        [TypeSerializer.SerializeAttribute(array_size = 12, order = 20)]
        public byte[] r1 = new byte[12];	    //12 -- reserved
        [TypeSerializer.SerializeAttribute(order = 32)]
        public MeterId_File meterid;		  //MeterId file
        #endregion
      

        #region Save Load
        /// <summary>
        /// Any negative status from the file interface becomes an IOException. Otherwise the method
        /// returns 1.
        /// </summary>
        public virtual int Save(string filename)
        {
            /* create a directory interface */
            string base_name;
            string name;
            util.split_filename(filename, out base_name, out name);
            DirectoryInterface di = new di_FileSystem();
            di.location = base_name;
            // CREATE mode, together with the open and close below, makes sure the location and an
            // empty file exist before the FileStream writes the content.
            di.mode = DI_MODE.CREATE;

            /* now create the file */
            FileInterface fi = di.query_fi();
            fi.filename = name;
            fi.mode = FI_OPEN_MODE.WRITE_ONLY;
            int ret_val = fi.open();
            if (ret_val < 0)
                throw new IOException("Unable to open Device Master Log: " + ret_val);

            ret_val = fi.close();
            if (ret_val < 0)
                throw new IOException("Unable to close Device Master Log: " + ret_val);

            /* .NET uses structures differently from MFC (the programmers controlled padding) so we have
                 to read and write out the values so that we can successfully read back values ******/
            FileStream fs = null;
            BinaryWriter str = null;
            try
            {
                // FileMode.Create truncates the file that was just created and writes it from the
                // start.
                fs = new FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                str = new BinaryWriter(fs);
                WriteStream(str);
            }
            catch { throw; }
            finally
            {
                // Closing the BinaryWriter also closes the underlying stream, so fs is closed
                // directly only when the writer was never built.
                if (str != null) str.Close();
                else if (fs != null) fs.Close();
            }

            return 1;
        } //end Save

        /// <summary>
        /// Fields are overwritten from the file, so after a successful call this object holds the
        /// loaded values.
        /// </summary>
        public virtual int Load(string filename)
        {
            /* check the file */
            check_extension(filename);

            string base_name;
            string name;
            util.split_filename(filename, out base_name, out name);

            /* open the file */
            DirectoryInterface di = new di_FileSystem();
            di.location = base_name;
            di.mode = DI_MODE.READ;

            FileInterface fi = di.query_fi();
            fi.filename = name;
            fi.mode = FI_OPEN_MODE.READ_ONLY;

            int ret_val = fi.open();
            if (ret_val < 0)
                throw new IOException("Unable to open Device Master Log: " + ret_val);

            /* read the file */
            byte[] buffer;
            // Reads the whole file in one call, with the length narrowed to int.
            ret_val = fi.read(out buffer, (int)fi.length);
            if (ret_val < 0)
                throw new IOException("Unable to read Device Master Log: " + ret_val);

            ret_val = fi.close();
            if (ret_val < 0)
                throw new IOException("Unable to close Device Master Log: " + ret_val);

            MemoryStream mem_stm = new MemoryStream(buffer);
            BinaryReader reader = new BinaryReader(mem_stm);
            // The tag is checked only after the whole file has been deserialized, and a mismatch
            // throws.
            ReadStream(reader);

            /* check the file */
            if (!check_tag(file_tag))
                throw new IOException("Invalid Device Master Log tag: " + file_tag);
            ret_val = check_version(file_version_major, file_version_minor);
            if (ret_val != 0) { }

            return 1;
        } //end Load
        #endregion

        public bool check_extension(string filename)
        {
            /* parse out the filename */
            string file_str = util.get_extension(filename);

            // An exact, case-sensitive string comparison.
            if (file_str == EXTENSION) return true;
            else return false;
        }

        public bool check_tag(string tag)
        {
            if (tag == BLOCK_ID_TAG) return true;
            else return false;
        }

        /// <summary>
        /// Returns 1 if the file is newer, -1 if it is older and 0 if it matches. The major version
        /// decides first: a file at 1.3 gives 1, a file at 0.9 gives -1, and 1.0 gives 0.
        /// </summary>
        public int check_version(ushort ver_major, ushort ver_minor)
        {
            if (ver_major > TYPE_VERSION_MAJOR) return 1;
            else if (ver_major < TYPE_VERSION_MAJOR) return -1;
            else if (ver_minor > TYPE_VERSION_MINOR) return 1;
            else if (ver_minor < TYPE_VERSION_MINOR) return -1;
            else return 0;
        }
    }
} //end namespace RALDARA.FtpLogRetrieval.Utilities
