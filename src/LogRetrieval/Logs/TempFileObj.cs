/*
 * Provides a scratch file in the TEMP directory with a one-megabyte read window over its stream.
 * The default constructor creates the file under a random hex name, retrying when creation fails.
 * read serves byte ranges from the cached window and refills it when a request falls outside.
 * clean, also run by the finalizer, closes the stream and deletes the file.
 */
namespace RALDARA.LogRetrieval.Logs
{
  /// <summary>
  /// Temporary file with a buffered reader.
  /// </summary>

  public class TempFileObj
  {
    const int BUF_READ_SIZE = 1024 * 1024;

    public System.IO.Stream	stream;
    public string	filename;

    byte[]	buffer;
    long	buffer_start;
    internal long	buffer_len;

    public byte[] read(long offset, int size)
    {
      // Refill when the range leaves the window: with a window of 0..1048576, read(1048000, 1000)
      // ends at 1049000, so the window reloads starting at 1048000.
      if (offset < buffer_start || offset + size > buffer_start + buffer_len)
      {
        buffer = new byte[BUF_READ_SIZE];
        stream.Seek(offset, System.IO.SeekOrigin.Begin);
        buffer_len = stream.Read(buffer, 0, BUF_READ_SIZE); 
        buffer_start = offset;
      }

      // Null signals that nothing was read at this offset.
      if (buffer_len == 0 || buffer.Length == 0)
        return null;

      return RALDARA.Utilities.util.subarr(buffer, (int)(offset - buffer_start), size);
    }

    private string _generate_filename()
    {
      System.Random rand = new System.Random();
      filename = RALDARA.Utilities.util.make_filename(System.Environment.GetEnvironmentVariable("TEMP"), RALDARA.Utilities.util.toHex(rand.Next(System.Int32.MaxValue)) + ".tfo");
      try
      {
        stream = new System.IO.FileStream(filename, System.IO.FileMode.CreateNew, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
        return filename;
      }
      catch (System.Exception)
      {
        return "";
      }
    }
    private string generate_filename()
    {
      string file = "";
      // Makes up to ten attempts and stops at the first that opens a file; CreateNew fails if the
      // name already exists.
      for (int c = 0; file == "" && c < 10; file = _generate_filename(), c++ ) ;
      return file;
    }
    public void init() { filename = generate_filename();  }
    public void clean()
    {
      // An empty name means creation failed; errors from closing and deleting are ignored.
      if (filename != "")
      {
        try
        {
          stream.Close();
          System.IO.File.Delete(filename);
        }
        catch (System.Exception)
        {
        }
      }
    }
    public TempFileObj() { init(); }
    /// <summary>
    /// Sets only the name; no stream is opened here.
    /// </summary>
    public TempFileObj(string file) { filename = file; }
    ~TempFileObj()
    {
      clean();
    }
  }
}
