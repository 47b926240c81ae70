/*
 * Describes a fixed binary record as a TypeSerializer subclass. Each public field carries a
 * SerializeAttribute whose order grows by the previous field's array_size or type width, so the
 * fields form a packed sequence with no gaps. For example, cf_size is a ulong at 4 and takes 8
 * bytes, which puts cf_serial at 12. The last field, r1, runs from 174 to 184.
 */
namespace RALDARA.LogRetrieval
{
    #region Namespace Using(s)
    using RALDARA.Utilities;
    using RALDARA.Utilities.IO;
    #endregion //Namespace Using(s)

    /// <summary>
    /// This class describes the layout of the meter leveling BOOTINFO.BIN file output by 
    /// the Nexus firmware.
    /// </summary>
    public class BootInfo_File : TypeSerializer
    {
        #region Constants
        public const string FILE_NAME = "\\C\\BOOTINFO.BIN";
        #endregion //Constants

        #region Fields
        [SerializeAttribute( array_size = 4, order = 0 )]
        public string comm_boot_ver;

        [SerializeAttribute( order = 4 )]
        public ulong cf_size;

        [SerializeAttribute( array_size = 20, order = 12 )]
        public string cf_serial;

        [SerializeAttribute( array_size = 8, order = 32 )]
        public string cf_fat_type;

        /// <summary>
        /// Pre-sized to match its array_size of 4, in the same way that flag is built with the
        /// width of 2 that its attribute declares.
        /// </summary>
        [SerializeAttribute( array_size = 4, order = 40 )]
        public byte[] cf_reserved = new byte[4];

        [SerializeAttribute( array_size = 2, order = 44 )]
        public BitFlagMap flag = new BitFlagMap(2);

        /// <summary>
        /// Eight 16-byte variation strings follow back to back, starting at 46 and ending with the
        /// one at 158.
        /// </summary>
        [SerializeAttribute( array_size = 16, order = 46 )]
        public string comm_boot_variation_0;

        [SerializeAttribute( array_size = 16, order = 62 )]
        public string comm_boot_variation_1;

        [SerializeAttribute( array_size = 16, order = 78 )]
        public string comm_boot_variation_2;

        [SerializeAttribute( array_size = 16, order = 94 )]
        public string comm_boot_variation_3;

        [SerializeAttribute( array_size = 16, order = 110 )]
        public string comm_boot_variation_4;

        [SerializeAttribute( array_size = 16, order = 126 )]
        public string comm_boot_variation_5;

        [SerializeAttribute( array_size = 16, order = 142 )]
        public string comm_boot_variation_6;

        [SerializeAttribute( array_size = 16, order = 158 )]
        public string comm_boot_variation_7;

        [SerializeAttribute( array_size = 10, order = 174 )]
        public byte[] r1 = new byte[10];
        #endregion //Fields
    }//end class BootInfo_File
}//end RALDARA.LogRetrieval
