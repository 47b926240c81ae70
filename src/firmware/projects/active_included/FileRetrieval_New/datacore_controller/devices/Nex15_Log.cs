/*
 * Declares an eight-bit BitFlagMap subclass whose constructor sets its bit order to little-endian.
 */
using RALDARA.Utilities;
using RALDARA.Utilities.IO;

using RALDARA.LogRetrieval.Logs.RecordObjs;


namespace RALDARA.LogRetrieval.Logs
{
    public class LogValidBitFlags : BitFlagMap
    {
        public LogValidBitFlags()
            : base(8) { bit_order = BITFLAGMAP_ORDER.LITTLE_ENDIAN; }
    }
}
