/*
 * Supplies the factory that LogList.add_log calls for each new entry. Every interface it builds
 * receives the ProgrammableSettings passed to the constructor, and add_log then sets that
 * interface's log_type and record descriptor.
 */
using RALDARA.LogRetrieval.Logs;
namespace RALDARA.LogRetrieval
{
    public class ll_Nex15_File : LogList
    {
        #region Fields
        protected ProgrammableSettings _ps;
        #endregion //Fields

        #region LogList Function Overload
        public override LogInterface query_li( LOG_TYPES logtype )
        {
            // Only EN50160 gets its own interface class; every other log type, UNKNOWN included,
            // gets li_Nex15_File.
            switch( logtype )
            {
                case LOG_TYPES.EN50160:
                    li_Nex15_EN50160 en50160 = new li_Nex15_EN50160();
                    en50160.ps = _ps;
                    return en50160;

                default:
                    li_Nex15_File file = new li_Nex15_File();
                    file.ps = _ps;
                    return file;
            }//end switch
        }//end query_li(LOG_TYPES logtype)
        #endregion //LogList Function Overload

        #region Class Constructor(s)
        public ll_Nex15_File( ProgrammableSettings ps )
            : base()
        {
            _ps = ps;
        }//end Constructor(...)
        #endregion //Class Constructor(s)
    }//end class ll_Nex15_File
}//end RALDARA.LogRetrieval
