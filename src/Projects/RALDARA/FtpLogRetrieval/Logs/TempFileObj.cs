/*
 * Scratch file in the TEMP folder under a random hex name, whose stream TempObj writes to and
 * seeks in directly. The default constructor creates the file at once; the string constructor only
 * records a name and opens no stream. read serves byte ranges from a 1 MiB cache window, and
 * clean, also called by the finalizer, closes the stream and deletes the file.
 */
namespace RALDARA.FtpLogRetrieval.Logs
{
    using RALDARA.Utilities;
    using System;
    using System.IO;

    public class TempFileObj
    {
        private const int BUF_READ_SIZE = 0x100000;
        public string filename;
        public Stream stream;
        private byte[] buffer;
        private long buffer_start;
        private long buffer_len;

        public byte[] read(long offset, int size)
        {
            // Refills the window from offset when the range is not fully inside it, e.g. with
            // 1,048,576 bytes cached from 0, read(1048570, 10) ends at 1048580 and reloads from
            // 1048570; the first call with a size above 0 always reloads, since the window starts
            // empty.
            if ((offset < this.buffer_start) || ((offset + size) > (this.buffer_start + this.buffer_len)))
            {
                this.buffer = new byte[BUF_READ_SIZE];
                this.stream.Seek(offset, SeekOrigin.Begin);
                this.buffer_len = this.stream.Read(this.buffer, 0, BUF_READ_SIZE);
                this.buffer_start = offset;
            }
            byte[] buffer = null;
            // Returns null when the reload read no bytes, such as at or past the end of the file.
            if ((this.buffer_len == 0L) || (this.buffer.Length == 0))
            {
                return buffer;
            }
            return util.subarr(this.buffer, (int) (offset - this.buffer_start), size);
        }

        private string _generate_filename()
        {
            Random random = new Random();
            this.filename = util.make_filename(Environment.GetEnvironmentVariable("TEMP"), util.toHex(random.Next(0x7fffffff)) + ".tfo");
            try
            {
                // CreateNew throws when the name already exists; the catch turns that into an
                // empty name so that the caller can retry.
                this.stream = new FileStream(this.filename, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite);
                return this.filename;
            }
            catch (Exception)
            {
                return "";
            }
        }

        private string generate_filename()
        {
            string str = "";
            int num = 0;
            // Up to 10 attempts; if all of them fail, filename stays empty and clean skips the
            // file.
            while ((str == "") && (num < 10))
            {
                str = this._generate_filename();
                num++;
            }
            return str;
        }

        public void init()
        {
            this.filename = this.generate_filename();
        }

        public void clean()
        {
            if (this.filename != "")
            {
                try
                {
                    this.stream.Close();
                    File.Delete(this.filename);
                }
                catch (Exception)
                {
                }
            }
        }

        public TempFileObj()
        {
            this.init();
        }

        public TempFileObj(string file)
        {
            this.filename = file;
        }

        ~TempFileObj()
        {
            this.clean();
        }
    }
}
