/*
 * Abstract base for a value item that holds raw bytes of a set size and converts them on demand to
 * integers, floats, hex or text. Subclasses implement the parsing and the conversions, and set
 * _type in their own constructors. Beside the value, each item carries a settings object and two
 * settable positions, line and point, which the base only stores. The nested FTYPE enum lists the
 * type codes that FTypeItemFactory maps to concrete item classes.
 */
namespace RALDARA.FtpLogRetrieval.Logs
{
    public abstract class FTypeItem : ItemDescriptor
    {
        /// <summary>
        /// Byte count of the value; subclasses expose it through the abstract size property and
        /// test it before each conversion.
        /// </summary>
        protected uint _size;
        protected ProgrammableSettings _ps;
        protected FTYPE _type;
        protected uint _line;
        protected uint _point;

        /// <summary>
        /// Runs before any subclass constructor body, so a subclass such as ftype_ASIS can still
        /// replace UNDEFINED with its own code.
        /// </summary>
        public FTypeItem()
        {
            this._type = FTYPE.UNDEFINED;
        }

        /// <summary>
        /// Leaves _type at the enum default 0, which is NOT_SET rather than UNDEFINED.
        /// </summary>
        public FTypeItem(ProgrammableSettings ps)
        {
            this._ps = ps;
        }

        /// <summary>
        /// Returns the base ItemDescriptor type, so callers cast the copy back, as
        /// FTypeItemFactory.clone_ftype_list does.
        /// </summary>
        public abstract ItemDescriptor CopyOf();
        public abstract double ToDouble();
        public abstract byte[] ToArr();
        public abstract byte[] ToArr(bool msb);
        public abstract float ToFloat();
        public abstract byte ToUInt8();
        public abstract sbyte ToInt8();
        public abstract ushort ToUInt16();
        public abstract short ToInt16();
        public abstract uint ToUInt32();
        public abstract int ToInt32();
        public abstract ulong ToUInt64();
        public abstract long ToInt64();
        public abstract string ToHex();
        public abstract override string ToString();
        public abstract void Parse(byte[] arr);
        public abstract void Parse(byte[] arr, int offset);
        public abstract void Parse(byte[] arr, int offset, bool reverse);
        public abstract void Parse(string str);

        public abstract uint size { get; set; }
        public ProgrammableSettings ps
        {
            get
            {
                return this._ps;
            }
            set
            {
                this._ps = value;
            }
        }

        /// <summary>
        /// Read-only from outside; only subclasses change the code, through _type.
        /// </summary>
        public FTYPE type
        {
            get
            {
                return this._type;
            }
        }

        public uint line
        {
            get
            {
                return this._line;
            }
            set
            {
                this._line = value;
            }
        }

        public uint point
        {
            get
            {
                return this._point;
            }
            set
            {
                this._point = value;
            }
        }

        /// <summary>
        /// Member values are written in a mix of decimal and hex, yet each equals the hex digits in
        /// its name, e.g. FTYPE_14 = 20 = 0x14 and FTYPE_44 = 68 = 0x44.
        /// </summary>
        public enum FTYPE
        {
            FTYPE_01 = 1,
            FTYPE_02 = 2,
            FTYPE_03 = 3,
            FTYPE_04 = 4,
            FTYPE_05 = 5,
            FTYPE_06 = 6,
            FTYPE_07 = 7,
            FTYPE_08 = 8,
            FTYPE_09 = 9,
            FTYPE_0A = 10,
            FTYPE_0B = 11,
            FTYPE_0C = 12,
            FTYPE_0D = 13,
            FTYPE_0E = 14,
            FTYPE_0F = 15,
            FTYPE_10 = 0x10,
            FTYPE_11 = 0x11,
            FTYPE_12 = 0x12,
            FTYPE_13 = 0x13,
            FTYPE_14 = 20,
            FTYPE_15 = 0x15,
            FTYPE_16 = 0x16,
            FTYPE_17 = 0x17,
            FTYPE_18 = 0x18,
            FTYPE_19 = 0x19,
            FTYPE_1A = 0x1a,
            FTYPE_1B = 0x1b,
            FTYPE_1C = 0x1c,
            FTYPE_1D = 0x1d,
            FTYPE_1E = 30,
            FTYPE_1F = 0x1f,
            FTYPE_20 = 0x20,
            FTYPE_21 = 0x21,
            FTYPE_22 = 0x22,
            FTYPE_23 = 0x23,
            FTYPE_24 = 0x24,
            FTYPE_25 = 0x25,
            FTYPE_26 = 0x26,
            FTYPE_27 = 0x27,
            FTYPE_28 = 40,
            FTYPE_29 = 0x29,
            FTYPE_2A = 0x2a,
            FTYPE_2B = 0x2b,
            FTYPE_2C = 0x2c,
            FTYPE_2D = 0x2d,
            FTYPE_2E = 0x2e,
            FTYPE_2F = 0x2f,
            FTYPE_30 = 0x30,
            FTYPE_31 = 0x31,
            FTYPE_32 = 50,
            FTYPE_33 = 0x33,
            FTYPE_34 = 0x34,
            FTYPE_35 = 0x35,
            FTYPE_36 = 0x36,
            FTYPE_37 = 0x37,
            FTYPE_38 = 0x38,
            FTYPE_39 = 0x39,
            FTYPE_3A = 0x3a,
            FTYPE_3B = 0x3b,
            FTYPE_3C = 60,
            FTYPE_3D = 0x3d,
            FTYPE_3E = 0x3e,
            FTYPE_3F = 0x3f,
            FTYPE_40 = 0x40,
            FTYPE_41 = 0x41,
            FTYPE_42 = 0x42,
            FTYPE_43 = 0x43,
            FTYPE_44 = 68,
            FTYPE_45 = 0x45,
            /// <summary>
            /// 0x100 does not fit in one byte, so this code cannot equal any of the byte-sized
            /// codes above, including UNDEFINED at 0xff.
            /// </summary>
            INTERNAL_ASIS = 0x100,
            NOT_SET = 0,
            UNDEFINED = 0xff
        }
    }
}
