/*
 * Describes the fixed binary layout of the boot information file named in FILE_NAME. Each field's
 * serialization attribute gives its size and position, and the TypeSerializer base does the actual
 * reading and writing.
 */
namespace RALDARA.FtpLogRetrieval
{
    using System;
    using RALDARA.Utilities;
    using RALDARA.Utilities.IO;
    using RALDARA.FtpLogRetrieval.Logs;
    using RALDARA.FtpLogRetrieval.Logs.RecordObjs;
    using RALDARA.FtpLogRetrieval.Utilities;

    public class BootInfo_File : RALDARA.Utilities.TypeSerializer
    {
        public const String FILE_NAME = "\\C\\BOOTINFO.BIN";

        /// <summary>
        /// Read as byte offsets, the order values tile without gaps: each equals the previous order
        /// plus its size. For example, cf_size at 0x4 plus 8 bytes puts cf_serial at 0xc, and r1 at
        /// 0xae plus 10 ends the record at 0xb8.
        /// </summary>
        [SerializeAttribute(array_size = 0x04, order = 0x0)]
        public String comm_boot_ver;

        #region Compact Flash
        [SerializeAttribute(order = 0x4)]
        public UInt64 cf_size;
        /// <summary>
        /// Declared before cf_serial but ordered at 0x28, right after cf_fat_type (0x20 + 8).
        /// </summary>
        [SerializeAttribute(array_size = 4, order = 0x28)]
        public byte[] cf_reserved = new byte[4];
        [SerializeAttribute(array_size = 0x14, order = 0xc)]
        public String cf_serial;
        [SerializeAttribute(array_size = 0x08, order = 0x20)]
        public String cf_fat_type; 
        #endregion

        [SerializeAttribute(array_size = 2, order = 0x2c)]
        public BitFlagMap flag = new BitFlagMap(2);

        /// <summary>
        /// Eight 16-byte slots run from 0x2e up to 0xae, each one 0x10 after the last.
        /// </summary>
        [SerializeAttribute(array_size = 0x010, order = 0x2e)]
        public String comm_boot_variation_0;
        [SerializeAttribute(array_size = 0x010, order = 0x3e)]
        public String comm_boot_variation_1;
        [SerializeAttribute(array_size = 0x010, order = 0x4e)]
        public String comm_boot_variation_2;
        [SerializeAttribute(array_size = 0x010, order = 0x5e)]
        public String comm_boot_variation_3;
        [SerializeAttribute(array_size = 0x010, order = 0x6e)]
        public String comm_boot_variation_4;
        [SerializeAttribute(array_size = 0x010, order = 0x7e)]
        public String comm_boot_variation_5;
        [SerializeAttribute(array_size = 0x010, order = 0x8e)]
        public String comm_boot_variation_6;
        [SerializeAttribute(array_size = 0x010, order = 0x9e)]
        public String comm_boot_variation_7;
        [SerializeAttribute(array_size = 0x0a, order = 0xae)]
        public byte[] r1 = new byte[10];
    }
}
