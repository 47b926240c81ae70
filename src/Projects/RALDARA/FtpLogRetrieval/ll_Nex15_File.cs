/*
 * Supplies log interface objects for this log list: query_li returns an EN50160-specific interface
 * for EN50160 and a general file interface for every other type, each new instance given the
 * ProgrammableSettings passed to the constructor.
 */
namespace RALDARA.FtpLogRetrieval
{
    using RALDARA.FtpLogRetrieval.Logs;
    using RALDARA.FtpLogRetrieval.Logs.RecordObjs;
    using RALDARA.FtpLogRetrieval.Utilities;

    public class ll_Nex15_File : LogList
    {
        protected ProgrammableSettings _ps;

        public ll_Nex15_File(ProgrammableSettings ps)
        {
            _ps = ps;
        }

        public override LogInterface query_li(LOG_TYPES logtype)
        {
            switch (logtype)
            {
                case (LOG_TYPES.EN50160):
                    {
                        li_Nex15_EN50160 li = new li_Nex15_EN50160();
                        li.ps = _ps;
                        return li;
                    }
            }
            // Reached for every type except EN50160, so each call builds a new object rather than
            // reusing one.
            li_Nex15_File li1 = new li_Nex15_File();
            li1.ps = _ps;
            return (li1);
        }
    }
}
