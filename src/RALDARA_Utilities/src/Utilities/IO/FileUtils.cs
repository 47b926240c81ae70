/*
 * Small file helpers: reading a text file into lines, reading only its first lines, counting
 * lines, taking the file name from a path, computing a CRC32 over a file in blocks, writing lines,
 * and creating a file's directory. The file-based methods open a FileStream with a reader or
 * writer and close both in their finally blocks. Most of them report failure through their return
 * value (null, a partial count or an error code) instead of throwing; the CRC method rethrows. The
 * methods share no state.
 */
using System;
using System.Collections.Generic;
using System.IO; 

namespace RALDARA.Utilities.IO
{
    public static class FileUtils
    {
        /// <summary>
        /// Reads the whole file, then splits on CRLF, CR or LF. CRLF comes first in the separator
        /// array so Split takes it as one break, not two. With StringSplitOptions.None a trailing
        /// newline leaves a final empty element: "a\nb\n" gives ["a","b",""]. Returns null if
        /// opening or reading fails.
        /// </summary>
        public static string[] ReadLines(string filename)
        {
            string[] lines = null;

            string contents = "";

            System.IO.FileStream fs = null;
            System.IO.StreamReader sr = null;

            try
            {
                fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                sr = new System.IO.StreamReader(fs);
                contents = sr.ReadToEnd();
            }
            catch (Exception)
            {
                if (sr != null) sr.Close();
                if (fs != null) fs.Close();
                return lines;
            }
            finally
            {
                if (sr != null) sr.Close();
                if (fs != null) fs.Close();
            }

            lines = contents.Split( new string[3]{"\r\n","\r","\n"}, StringSplitOptions.None);

            return lines;
        }
    
        /// <summary>
        /// Returns at most num_lines lines and stops early at end of stream, so a short file gives
        /// fewer. Zero or a negative count gives an empty array, and failure gives null. Because
        /// ReadLine is used, a trailing newline adds no empty element.
        /// </summary>
        public static string[] ReadLines(string filename, int num_lines )
        {
            string[] lines = null;
            List<string> all_lines = new List<string>();

            System.IO.FileStream fs = null;
            System.IO.StreamReader sr = null;

            try
            {
                fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                sr = new System.IO.StreamReader(fs);
                for (int i = 0; i < num_lines; i++)
                {
                    if (sr.EndOfStream) break;
                    all_lines.Add(sr.ReadLine());
                }
            }
            catch (Exception)
            {
                if (sr != null) sr.Close();
                if (fs != null) fs.Close();
                return lines;
            }
            finally
            {
                if (sr != null) sr.Close();
                if (fs != null) fs.Close();
            }

            lines = all_lines.ToArray();

            return lines;
        }

        /// <summary>
        /// Everything after the last '\' or '/' is kept, and with strip_extension it is cut at its
        /// last dot. For example, "C:\data/log.v1.txt" becomes "log.v1.txt", then "log.v1".
        /// ".profile" becomes an empty string because its dot is at position 0.
        /// </summary>
        public static string GetFileName(string full_file, bool strip_extension )
        {
            string filename = full_file;
            string result = full_file;

            int pos = filename.LastIndexOfAny(new char[] { '\\', '/' });
            if ( pos >= 0 )
            {
                filename = filename.Substring(pos + 1);
            }

            if (strip_extension)
            {
                pos = filename.LastIndexOf('.');
                if (pos >= 0) filename = filename.Substring(0, pos);
            }

            result = filename;

            return result;
        }


        /// <summary>
        /// Counts ReadLine calls until end of stream. A last line with no newline still counts, and
        /// an empty file gives 0. On failure it returns the count reached so far, which is 0 if the
        /// file could not be opened.
        /// </summary>
        public static int CountLines(string filename)
        {
            int num_lines = 0;

            FileStream fs = null;
            StreamReader sr = null;

            try
            {
                fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                sr = new System.IO.StreamReader(fs);

                while (!sr.EndOfStream)
                {
                    String line = sr.ReadLine();
                    num_lines++;
                }
            }
            catch (Exception)
            {
                if (sr != null) sr.Close();
                if (fs != null) fs.Close();
            }
            finally
            {
                if (sr != null) sr.Close();
                if (fs != null) fs.Close();
            }

            return num_lines;
        }


        /// <summary>
        /// Invoked after each block with the stream position and total length, so a caller can show
        /// progress.
        /// </summary>
        public delegate void FileUpdateFn(string filename, ulong position, ulong totalsize );
        public static uint ComputeCRC32(string filename, uint blocksize, FileUpdateFn updatefn )
        {
            FileStream fs = null;
            BinaryReader br = null;

            // This running value is fed back into each block's CRC32 call and is returned
            // unchanged after the last block.
            uint crc = 0xffffffff;


            try
            {
                fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                br = new BinaryReader(fs);

                // Caps the block at the file length. For an empty file the loop body never runs,
                // so the starting value is returned.
                if ( blocksize > br.BaseStream.Length ) blocksize = (uint)br.BaseStream.Length; 
                while (br.BaseStream.Position < br.BaseStream.Length)
                {
                    // The final block may be shorter than blocksize, so data.Length is what goes
                    // to the CRC call.
                    byte[] data = br.ReadBytes((int)blocksize);
                    crc = Utilities.Checksum.CRC32.ComputeCRC32(data, 0, data.Length, crc);
                    if (updatefn != null) updatefn(filename, (ulong)br.BaseStream.Position, (ulong)br.BaseStream.Length);
                }
            }
            catch (Exception ex )
            {
                if (br != null) br.Close();
                if (fs != null) fs.Close();

                // Unlike the other readers, this method passes the failure on to the caller.
                throw ex;
            }
            finally
            {
                if (br != null) br.Close();
                if (fs != null) fs.Close();
            }

            return crc;
        }

        /// <summary>
        /// FileMode.Create truncates an existing file. The result starts as INCOMPLETE, becomes
        /// SUCCESS only after every line is written, and becomes FAILED on any exception. It is
        /// returned cast to int.
        /// </summary>
        public static int WriteLines(string filename, List<string> lines )
        {
            ERROR_CODES ec = ERROR_CODES.INCOMPLETE;
            int result = -1;

            FileStream fs = null;
            StreamWriter sw = null;

            try
            {
                fs = new System.IO.FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                sw = new System.IO.StreamWriter(fs);

                for (int i = 0; i < lines.Count; i++) sw.WriteLine(lines[i]);

                ec = ERROR_CODES.SUCCESS; 
            }
            catch (Exception)
            {
                if (sw != null) sw.Close();
                if (fs != null) fs.Close();

                ec = ERROR_CODES.FAILED; 
            }
            finally
            {
                if (sw != null) sw.Close();
                if (fs != null) fs.Close();
            }

            result = (int)ec;
            return result;
        }
       
        /// <summary>
        /// Directory.CreateDirectory also creates missing parents and does nothing if the directory
        /// already exists. Denied access returns null, and other exceptions reach the caller.
        /// </summary>
        public static string EnsurePathExists( string filename)
        {
            string result = null;
            string path;
            string file;

            util.split_filename(filename, out path, out file);

            try
            {
                Directory.CreateDirectory(path);
                result = path;
            }
            catch (UnauthorizedAccessException)
            {
                result = null;
            }

            return result;
        }



    }
}
