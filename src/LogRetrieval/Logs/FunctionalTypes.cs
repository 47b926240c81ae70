/*
 * Defines the abstract item type that log items are handled through, plus helpers that build, copy
 * and size item lists. An FTypeItem carries its line and point, a settings reference, a type code
 * and a byte size. Concrete subclasses supply the numeric conversions, hex and string output, and
 * Parse from strings or byte arrays. Record classes size their data with get_ftype_list_size and
 * then Parse items at successive offsets, so each item's size decides where the next item starts.
 */
using RALDARA.Utilities;
using RALDARA.Utilities.IO;
using RALDARA.LogRetrieval;

namespace RALDARA.LogRetrieval.Logs
{
    [System.Serializable]
    public abstract class FTypeItem : ItemDescriptor
    {
        #region enumerations
        /// <summary>
        /// Codes run 0x00-0x45, plus UNDEFINED at 0xFF; INTERNAL_ASIS is 0x100, outside the range
        /// of a single byte.
        /// </summary>
        public enum FTYPE
        {
            NOT_SET = 0x00,
            FTYPE_01 = 0x01,
            FTYPE_02 = 0x02,
            FTYPE_03 = 0x03,
            FTYPE_04 = 0x04,
            FTYPE_05 = 0x05,
            FTYPE_06 = 0x06,
            FTYPE_07 = 0x07,
            FTYPE_08 = 0x08,
            FTYPE_09 = 0x09,
            FTYPE_0A = 0x0A,
            FTYPE_0B = 0x0B,
            FTYPE_0C = 0x0C,
            FTYPE_0D = 0x0D,
            FTYPE_0E = 0x0E,
            FTYPE_0F = 0x0F,
            FTYPE_10 = 0x10,
            FTYPE_11 = 0x11,
            FTYPE_12 = 0x12,
            FTYPE_13 = 0x13,
            FTYPE_14 = 0x14,
            FTYPE_15 = 0x15,
            FTYPE_16 = 0x16,
            FTYPE_17 = 0x17,
            FTYPE_18 = 0x18,
            FTYPE_19 = 0x19,
            FTYPE_1A = 0x1A,
            FTYPE_1B = 0x1B,
            FTYPE_1C = 0x1C,
            FTYPE_1D = 0x1D,
            FTYPE_1E = 0x1E,
            FTYPE_1F = 0x1F,
            FTYPE_20 = 0x20,
            FTYPE_21 = 0x21,
            FTYPE_22 = 0x22,
            FTYPE_23 = 0x23,
            FTYPE_24 = 0x24,
            FTYPE_25 = 0x25,
            FTYPE_26 = 0x26,
            FTYPE_27 = 0x27,
            FTYPE_28 = 0x28,
            FTYPE_29 = 0x29,
            FTYPE_2A = 0x2A,
            FTYPE_2B = 0x2B,
            FTYPE_2C = 0x2C,
            FTYPE_2D = 0x2D,
            FTYPE_2E = 0x2E,
            FTYPE_2F = 0x2F,
            FTYPE_30 = 0x30,
            FTYPE_31 = 0x31,
            FTYPE_32 = 0x32,
            FTYPE_33 = 0x33,
            FTYPE_34 = 0x34,
            FTYPE_35 = 0x35,
            FTYPE_36 = 0x36,
            FTYPE_37 = 0x37,
            FTYPE_38 = 0x38,
            FTYPE_39 = 0x39,
            FTYPE_3A = 0x3A,
            FTYPE_3B = 0x3B,
            FTYPE_3C = 0x3C,
            FTYPE_3D = 0x3D,
            FTYPE_3E = 0x3E,
            FTYPE_3F = 0x3F,
            FTYPE_40 = 0x40,
            FTYPE_41 = 0x41,
            FTYPE_42 = 0x42,
            FTYPE_43 = 0x43,
            FTYPE_44 = 0x44,
            FTYPE_45 = 0x45,
            UNDEFINED = 0xFF,
            INTERNAL_ASIS = 0x100
        }
        #endregion enumerations

        #region properties
        protected uint _size;
        protected ProgrammableSettings _ps;
        protected FTYPE _type;
        protected uint _line;
        protected uint _point;
        public ProgrammableSettings ps { get { return this._ps; } set { this._ps = value; } }
        public FTYPE type { get { return this._type; } }
        public uint line { get { return this._line; } set { this._line = value; } }
        public uint point { get { return this._point; } set { this._point = value; } }
        /// <summary>
        /// Byte length of the item; record readers advance their parse offset by this amount.
        /// </summary>
        public abstract uint size { get; set; }
        #endregion properties
        public abstract byte ToUInt8();
        public abstract sbyte ToInt8();
        public abstract ushort ToUInt16();
        public abstract short ToInt16();
        public abstract uint ToUInt32();
        public abstract int ToInt32();
        public abstract ulong ToUInt64();
        public abstract long ToInt64();
        public abstract float ToFloat();
        public abstract double ToDouble();
        public abstract byte[] ToArr();
        public abstract byte[] ToArr(bool msb);
        public abstract string ToHex();
        public abstract override string ToString();
        public abstract void Parse(string str);
        public abstract void Parse(byte[] arr);
        public abstract void Parse(byte[] arr, int offset);
        /// <summary>
        /// DO record import calls this overload with reverse set to true for the item data.
        /// </summary>
        public abstract void Parse(byte[] arr, int offset, bool reverse);
        public abstract ItemDescriptor CopyOf();

        /// <summary>
        /// The parameterless constructor marks the type UNDEFINED, while the settings constructor
        /// leaves _type at its zero default, NOT_SET.
        /// </summary>
        public FTypeItem()
        { this._type = FTYPE.UNDEFINED; }
        public FTypeItem(ProgrammableSettings ps)
        {this._ps = ps;}
    }

    public class FTypeItemFactory
    {
        /// <summary>
        /// Every FTYPE value, INTERNAL_ASIS included, yields a new ftype_ASIS.
        /// </summary>
        public static FTypeItem query_ftype_obj(FTypeItem.FTYPE ftype)
        {
            switch (ftype)
            {
                case FTypeItem.FTYPE.INTERNAL_ASIS:
                    return new ftype_ASIS();
                default:
                    return new ftype_ASIS();
            }
        }

        /// <summary>
        /// Builds a new array of the same length filled with each item's CopyOf result; an empty
        /// list gives an empty array.
        /// </summary>
        public static FTypeItem[] clone_ftype_list(FTypeItem[] arr)
        {
            FTypeItem[] ret_val = new FTypeItem[arr.Length];
            for (int i = 0; i < arr.Length; i++)
                ret_val[i] = (FTypeItem)arr[i].CopyOf();
            return ret_val;
        }

        /// <summary>
        /// Sums item sizes in a long, e.g. sizes 2, 4 and 4 give 10 and an empty list gives 0.
        /// rd_DO_RecordObj.init uses the result as its item data size.
        /// </summary>
        public static long get_ftype_list_size(FTypeItem[] arr)
        {
            long ret_val = 0;
            for (int i = 0; i < arr.Length; i++)
                ret_val += (long)(arr[i].size);
            return ret_val;
        }
    }
}
