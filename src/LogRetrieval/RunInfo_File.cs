/*
 * Maps a fixed 128-byte block as a TypeSerializer subclass. It has eight 16-byte string fields
 * whose order values step by 16 from 0 to 112, so each field begins where the previous one ends.
 */
namespace RALDARA.LogRetrieval
{
    #region Namespace Using(s)
    using RALDARA.Utilities;
    using RALDARA.Utilities.IO;
    #endregion //Namespace Using(s)

    /// <summary>
    /// This class describes the RunInfo modbus memory map entry of meter variation 
    /// information.
    /// </summary>
    public class RunInfo : TypeSerializer
    {
        #region Constants
        /// <summary>
        /// Source location string for the block; it is used as given and is not parsed here.
        /// </summary>
        public const string FILE_NAME = "\\\\modbusmap\\4x\\0x0008\\0x40";
        #endregion //Constants

        #region Fields
        [SerializeAttribute( array_size = 16, order = 0 )]
        public string comm_run_variation_0;

        [SerializeAttribute( array_size = 16, order = 16 )]
        public string comm_run_variation_1;

        [SerializeAttribute( array_size = 16, order = 32 )]
        public string comm_run_variation_2;

        [SerializeAttribute( array_size = 16, order = 48 )]
        public string comm_run_variation_3;

        [SerializeAttribute( array_size = 16, order = 64 )]
        public string comm_run_variation_4;

        [SerializeAttribute( array_size = 16, order = 80 )]
        public string comm_run_variation_5;

        [SerializeAttribute( array_size = 16, order = 96 )]
        public string comm_run_variation_6;

        /// <summary>
        /// The last field ends at byte 128, which is the full extent of the layout.
        /// </summary>
        [SerializeAttribute( array_size = 16, order = 112 )]
        public string comm_run_variation_7;
        #endregion //Fields
    }//end class RunInfo
}//end RALDARA.LogRetrieval
