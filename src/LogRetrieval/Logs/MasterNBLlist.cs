/*
 * Keeps a master list file for one log type: a text file whose first line is a header and whose
 * later lines each name one log file. The constructor writes the header through setMasterFile, and
 * AddEntry then appends one line per file. Each write opens the shared file interface, writes to
 * it and closes it again.
 */
namespace RALDARA.LogRetrieval.Logs
{
  public class MasterNBLlist
  {
    protected RALDARA.Utilities.IO.DirectoryInterface di; 
    protected RALDARA.Utilities.IO.FileInterface fi;
    protected string  _root_folder;

    public LOG_TYPES logtype;
    /// <summary>
    /// Builds the folder as the meter root folder plus logs\&lt;log type&gt; and names the file
    /// &lt;log type&gt;.mfnbl. It writes a header such as MASTER_NBL_LIST_, Master Log File for
    /// TRANSIENT, Version: 1.00. It returns the open result, and only a positive code means the
    /// header was written.
    /// </summary>
    public int setMasterFile(string path, LOG_TYPES log_type)
    {
      logtype = log_type;
      _root_folder = path;

      string mfname = "";
      string root_folder = "";
      string	designation = GLOBALS.device.ps.meter_id.meter_designation;
      string	serial		  = GLOBALS.device.meterid.serial_number;

      root_folder = Utilities.LogRetrievalManager.get_meter_root_folder( _root_folder);
      root_folder = RALDARA.Utilities.util.make_filename(root_folder, "logs\\" + logtype.ToString());

      di = new RALDARA.Utilities.IO.di_FileSystem();
      di.location = root_folder;
      di.mode = RALDARA.Utilities.IO.DI_MODE.CREATE;
      mfname = logtype.ToString() + ".mfnbl";

      fi = di.query_fi();
      fi.filename = mfname;

      _output = fi;

      string rstr = 	"MASTER_NBL_LIST_";
      rstr += ", Master Log File for " + log_type.ToString();

      rstr += ", Version: ";
      rstr += "1.00";

      rstr += "\r\n";

      int rcode = open(RALDARA.Utilities.IO.FI_OPEN_MODE.WRITE_ONLY);
      if (rcode > 0)
      {
        _output.write(rstr);
        close();
      }
      fi.mode = RALDARA.Utilities.IO.FI_OPEN_MODE.APPEND;
      return rcode;
    }
    public int AddEntry(string filename, LOG_TYPES log_type, string description)
    {
      int rcode = -99;
      string delim = ", ";
      string rStr;
      // Each entry is one line of the form filename, log type, description, ending in CR LF.
      rStr = filename + delim;
      rStr = rStr + log_type.ToString() + delim ;
      rStr = rStr + description + "\r\n";
      rcode= open(RALDARA.Utilities.IO.FI_OPEN_MODE.APPEND);
      if (rcode > 0)
      {
        rcode = _output.write(rStr);
        close();
      }
      return rcode;
    }
    protected int open(RALDARA.Utilities.IO.FI_OPEN_MODE mode)
    { 
      fi.mode = mode;
      return fi.open(); 
    }
    protected int close() { return fi.close();}

    protected RALDARA.Utilities.IO.FileInterface _output;
    public MasterNBLlist(string path, LOG_TYPES log_type)
    {
      setMasterFile(path, log_type);
    }
  }
}
