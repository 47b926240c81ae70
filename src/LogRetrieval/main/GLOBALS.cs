/*
 * Holds process-wide singletons, created once when the type is initialised: three forms, the
 * device file list, a command-line list and an interface status object, all shared by reference
 * across the program.
 */
using RALDARA.FtpLogRetrieval.Forms;
using RALDARA.Utilities;
using RALDARA.Utilities.IO;
namespace RALDARA.FtpLogRetrieval {
    public class GLOBALS {
        public static frmLogStatus frm_logtest = new frmLogStatus();
        public static frmMinimalRetrieval frm_minimal_retrieval = new frmMinimalRetrieval();
        public static frmGraphicalRetrieval frm_graphical_retrieval = new frmGraphicalRetrieval();
        public static Nex15_FileList device = new Nex15_FileList();
        public static CmdLineList cmd_line = new _CmdLineList();
        public static InterfaceStatus status = new InterfaceStatus();
    }
}
