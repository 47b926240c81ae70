namespace RALDARA.LogRetrieval
{
    #region Namespace Using(s)
    using RALDARA.Utilities;
    using RALDARA.Utilities.IO;
    #endregion //Namespace Using(s)

    /// <summary>
    /// This class describes the InstalledBoardStatus modbus memory map entry of hardware id
    /// and status information.
    /// </summary>
    public class InstalledBoardStatus : TypeSerializer
    {
        #region Constants
        /// <summary>
        /// Order values here match byte offsets: board_count takes bytes 0-1 and the board table
        /// starts at byte 2.
        /// </summary>
        public const string FILE_NAME = "\\\\modbusmap\\4x\\0xF690\\0x63";
        #endregion //Constants

        #region Fields
        [SerializeAttribute( order = 0 )]
        public ushort board_count;

        [SerializeAttribute( array_size = 32, order = 2 )]
        public BoardInfo[] board_info;
        #endregion //Fields

        /// <summary>
        /// Each entry is 6 bytes, a uint at 0 and a ushort at 4. The 32-entry table therefore spans
        /// bytes 2 to 193.
        /// </summary>
        public class BoardInfo : TypeSerializer
        {
            #region Fields
            [SerializeAttribute( order = 0 )]
            public uint hardware_id;

            [SerializeAttribute( order = 4 )]
            public ushort status;
            #endregion //Fields
        }//end class BoardInfo : TypeSerializer
    }//end class InstalledBoardStatus : TypeSerializer
}//end RALDARA.LogRetrieval
