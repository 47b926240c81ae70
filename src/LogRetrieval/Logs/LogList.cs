namespace RALDARA.LogRetrieval.Logs
{
    #region Namespace Using(s)
    using System;
    using RALDARA.LogRetrieval.Logs.RecordObjs;
    #endregion //Namespace Using(s)

    #region Abstract Class LogList
    /// <summary>
    /// This class implements the functions required by all log list types.
    /// </summary>
    public abstract class LogList
    {
        #region Class Variables
        /// <summary>
        /// This member is an array of LogInterface objects, each index matches a different
        /// type of log interface. The contents vary from log list type to another. 
        /// </summary>
        protected LogInterface[] _logs;

        #region Abstract query_li
        /// <summary>
        /// This function queries the correct log interface object type from the child class.
        /// </summary>
        /// <param name="logtype">log type to setup an interface for</param>
        /// <returns>A standard constructed log interface query'd from the child class.</returns>
        public abstract LogInterface query_li( LOG_TYPES logtype );
        #endregion //Abstract query_li
        #endregion //Class Variables

        #region Property: Length
        /// <summary>
        /// Readonly property that returns the current length of the interface list. 
        /// </summary>
        public int Length
        {
            get
            {
                // _logs is never null. The constructor starts it empty, and add_log only replaces
                // it with a larger array.
                return _logs.Length;
            }//end get
        }//end Length
        #endregion //Property: Length

        #region Array Accessors
        /// <summary>
        /// This accessor allows the LogInterface object list to be accessed through
        /// and indexing operation.
        /// </summary>
        /// <param name="index">index to get</param>
        /// <returns>LogInterface object, or null if the index is out of range.</returns>
        public LogInterface this[int index]
        {
            get
            {
                // Out-of-range indexes, including negative ones, yield null rather than throwing.
                if( index >= 0 && index < _logs.Length )
                    return _logs[index];
                else
                    return null;
            }//end get
        }//end this[int index]

        public LogInterface this[LOG_TYPES logtype]
        {
            get
            {
                // This is a linear scan. add_log does not reject duplicate types, so the entry
                // added first wins.
                for( int lc = 0; lc < _logs.Length; lc++ )
                {
                    if( _logs[lc].log_type == logtype )
                        return _logs[lc];
                }//end for(...)

                return null;
            }//end get
        }

        /// <summary>
        /// This overloaded accessor allows a string to be passed as the 
        /// log_type for which log to access.
        /// </summary>
        /// <param name="logname">Log name to find and return a reference to.</param>
        /// <returns>Return null if not found.</returns>
        public LogInterface this[string logname]
        {
            get
            {
                for( int lc = 0; lc < _logs.Length; lc++ )
                {
                    // This matches the enum member name exactly and case-sensitively, e.g.
                    // "INTERVAL_1". An unknown name returns null.
                    if( _logs[lc].log_type.ToString() == logname )
                        return _logs[lc];
                }//end for(...)

                return null;
            }//end get
        }//end this[String group_name]
        #endregion //Array Accessors

        #region Function: add_log
        /// <summary>
        /// this method adds a log interface to the list and ties it to the
        /// flags that the _li manages. call this function before attempting 
        /// to access a select LogInterface.
        /// </summary>
        /// <param name="logtype">log type constant</param>
        /// <returns>index in array of added log interface.</returns>
        public int add_log( LOG_TYPES logtype )
        {
            //Note this is a O(N) operator that is not run as often as the access
            //operator.

            //Copy contents over to new array
            LogInterface[] tmp = new LogInterface[_logs.Length + 1];
            // query_li must return a non-null object, because log_type is assigned to it below
            // without a check.
            LogInterface tmp_log = query_li( logtype );
            tmp[_logs.Length] = tmp_log;
            // Each call copies the whole array, so adding N logs costs O(N²) element copies in
            // total. The new entry always goes in the last slot.
            Array.Copy( _logs, tmp, _logs.Length );

            //Replace existing
            _logs = tmp;

            #region Tie Log type to tmp_li
            tmp_log.log_type = logtype;

            // Interval types, UNKNOWN and EVENT_TRIGGERED all get the interval descriptor. FLICKER
            // and SYSTEM_EVENT get the base RecordDescriptor. Any type not listed keeps whatever
            // rec_desc query_li left on the object.
            switch( logtype )
            {
                case LOG_TYPES.UNKNOWN:
                case LOG_TYPES.INTERVAL_1:
                case LOG_TYPES.INTERVAL_2:
                case LOG_TYPES.INTERVAL_3:
                case LOG_TYPES.INTERVAL_4:
                case LOG_TYPES.INTERVAL_5:
                case LOG_TYPES.INTERVAL_6:
                case LOG_TYPES.INTERVAL_7:
                case LOG_TYPES.INTERVAL_8:
                    tmp_log.rec_desc = new rd_Int_RecordObj( logtype );
                    break;
                case LOG_TYPES.EVENT_TRIGGERED:
                    tmp_log.rec_desc = new rd_Int_RecordObj( logtype );
                    break;
                case LOG_TYPES.DIGITAL_OUTPUT:
                    tmp_log.rec_desc = new rd_DO_RecordObj( logtype );
                    break;
                case LOG_TYPES.LIMIT_LOG:
                    tmp_log.rec_desc = new rd_Limit_RecordObj( logtype );
                    break;
                case LOG_TYPES.DIGITAL_INPUT:
                    tmp_log.rec_desc = new rd_DI_RecordObj( logtype );
                    break;
                case LOG_TYPES.FLICKER:
                case LOG_TYPES.SYSTEM_EVENT:
                    tmp_log.rec_desc = new RecordDescriptor( logtype );
                    break;
                case LOG_TYPES.WAVEFORM:
                    tmp_log.rec_desc = new rd_Wave_RecordObj();
                    break;
                case LOG_TYPES.PQ_LOG:
                    tmp_log.rec_desc = new rd_PQ_RecordObj();
                    break;
                case LOG_TYPES.EN50160:
                    tmp_log.rec_desc = new rd_EN50160_RecordObj();
                    break;
                case LOG_TYPES.TRANSIENT:
                    tmp_log.rec_desc = new rd_Transient_RecordObj();
                    break;
                default:
                    break;
            }//end switch
            #endregion //Tie Log type to tmp_li

            // This is the index of the entry just added, equal to the array length before the
            // call.
            return _logs.Length - 1;
        }//end add_log(LOG_TYPES li)
        #endregion //Function: add_log

        #region Function: clean
        /// <summary>
        /// This function cleans the members of the list.  Even if destruction is
        /// not executed, cleaning is useful if recycling the reference object.
        /// </summary>
        public void clean()
        {
            // Entries are cleaned in place; the array keeps its length and its entries.
            for( int lc = 0; lc < _logs.Length; lc++ )
                _logs[lc].clean();
        }//end clean()
        #endregion //Function: clean

        #region Constructor(s)
        /// <summary>
        /// This default constructor initializes the object list to size 0.  To use add
        /// call the add_log method.
        /// </summary>
        public LogList()
        {
            _logs = new LogInterface[0];
        }//end LogList()
        #endregion // Constructor(s)

        #region Destructor
        /// <summary>
        /// This runs on the garbage collector's finalizer thread, at no set time after the list
        /// becomes unreachable.
        /// </summary>
        ~LogList()
        {
            clean();
        }//end destructor
        #endregion //Destructor
    }//end class LogList
    #endregion //Abstract Class LogList
}
