/*
 * Bit flag map of size 8 with little-endian bit order, which LogHeader reads and writes as its
 * 8-byte valid bitmap.
 */
namespace RALDARA.FtpLogRetrieval.Logs
{
    using RALDARA.Utilities;

    public class LogValidBitFlags : BitFlagMap
    {
        public LogValidBitFlags()
            : base(8)
        {
            this.bit_order = BITFLAGMAP_ORDER.LITTLE_ENDIAN;
        }
    }
}
