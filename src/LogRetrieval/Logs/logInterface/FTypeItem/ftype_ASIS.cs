/*
 * Keeps an uninterpreted run of bytes and offers numeric, hex and string views of it. Parse fills
 * _data_arr either from a decimal string or from a slice of a byte array; the slice length comes
 * from size, or from the bytes left when size is zero. Each ToX conversion then reads from index 0
 * of that buffer through BitConverter, so results follow the machine's byte order. The conversions
 * check _size rather than the array length, and return zero when the buffer is null or _size is
 * below the width they need. CopyOf duplicates the buffer together with the base fields.
 */
namespace RALDARA.LogRetrieval.Logs
{
    #region Namespace Using(s)
    using System;
    using RALDARA.Utilities;
    #endregion //Namespace Using(s)

    /// <summary>
    /// Acts as a placeholder for file data that is not to be interpreted. It is often
    /// used for OEM specific adaptations. 
    /// </summary>
    [Serializable]
    public class ftype_ASIS : FTypeItem
    {
        /// <summary>
        /// Null until a Parse call stores bytes; every reader tests for null first.
        /// </summary>
        protected byte[] _data_arr;

        #region Constructor(s)
        public ftype_ASIS() : base()
        {
            _type = FTYPE.INTERNAL_ASIS;
        }//end constructor()
        #endregion //Constructor(s)

        /// <summary>
        /// Width in bytes that sets both how many bytes Parse copies and which conversions will
        /// read; setting it does not resize the stored buffer.
        /// </summary>
        public override uint size 
        {
            get { return _size; }
            set { _size = value; }
        }

        #region Conversion function(s)
        public override byte ToUInt8()
        {
            if (_data_arr == null) return 0;
            byte val = 0;
            if (_size >=1) val = _data_arr[0];
            return val;
        }//end ToUInt8()

        public override sbyte ToInt8()
        {
            if (_data_arr == null) return 0;
            sbyte val = 0;
            if (_size >= 1) val = (sbyte)_data_arr[0];
            return val;
        }//end ToInt8()

        /// <summary>
        /// Reads the first two bytes; with _size of 1 this returns 0 rather than widening the
        /// single byte.
        /// </summary>
        public override ushort ToUInt16()
        {
            if (_data_arr == null) return 0;
            ushort val = 0;
            if (_size >= 2)
            {
                byte[] tmp = util.subarr(_data_arr, 0, 2);
                val = BitConverter.ToUInt16(tmp, 0);
            }
            return val;
        }//end ToUInt16()

        public override short ToInt16()
        {
            if (_data_arr == null) return 0;
            short val = 0;
            if (_size >= 2)
            {
                byte[] tmp = util.subarr(_data_arr, 0, 2);
                val = BitConverter.ToInt16(tmp, 0);
            }
            return val;
        }//end ToInt16()

        public override uint ToUInt32()
        {
            if (_data_arr == null) return 0;
            uint val = 0;
            if (_size >= 4)
            {
                byte[] tmp = util.subarr(_data_arr, 0, 4);
                val = BitConverter.ToUInt32(tmp, 0);
            }
            return val;
        }//end ToUInt32()

        public override int ToInt32()
        {
            if (_data_arr == null) return 0;
            int val = 0;
            if (_size >= 4)
            {
                byte[] tmp = util.subarr(_data_arr, 0, 4);
                val = BitConverter.ToInt32(tmp, 0);
            }
            return val;
        }//end ToInt32()

        public override ulong ToUInt64()
        {
            if (_data_arr == null) return 0;
            ulong val = 0;
            if (_size >= 8)
            {
                byte[] tmp = util.subarr(_data_arr, 0, 8);
                val = BitConverter.ToUInt64(tmp, 0);
            }
            return val;
        }//end ToUInt64()

        public override long ToInt64()
        {
            if (_data_arr == null) return 0;
            long val = 0;
            if (_size >= 8)
            {
                byte[] tmp = util.subarr(_data_arr, 0, 8);
                val = BitConverter.ToInt64(tmp, 0);
            }
            return val;
        }//end ToInt64()

        public override float ToFloat()
        {
            if (_data_arr == null) return 0.0f;
            float val = 0.0f;
            if (_size >= 4)
            {
                byte[] tmp = util.subarr(_data_arr, 0, 4);
                val = BitConverter.ToSingle(tmp, 0);
            }
            return val;
        }//end ToFloat()

        public override double ToDouble()
        {
            if (_data_arr == null) return 0.0;
            double val = 0.0;
            if (_size >= 8)
            {
                byte[] tmp = util.subarr(_data_arr, 0, 8);
                val = BitConverter.ToDouble(tmp, 0);
            }
            return val;
        }//end ToDouble()

		public override byte[] ToArr()
		{
			return ToArr( false );
		}//end ToArr()

        /// <summary>
        /// Returns a new array so callers cannot alter the stored bytes. With msb set the copy is
        /// reversed, so bytes 01 02 come back as 02 01.
        /// </summary>
        public override byte[] ToArr(bool msb)
        {
            if (_data_arr == null) return null;
            byte[] arr = (byte[])_data_arr.Clone();

			if (msb) Array.Reverse( arr );

			return arr;
        }//end ToArr()

        public override string ToHex()
        {
            if (_data_arr == null) return "";
            return util.toHex(_data_arr);
        }//end ToHex()

        public override string ToString()
        {
            if (_data_arr == null) return "EMPTY";
            // Picks the unsigned conversion that matches the width. A 2-byte item holding 34 12
            // prints 4660 on a little-endian machine, while any other width, such as 3, prints 0.
            switch (_size)
            {
                case 1:
                    return ToUInt8().ToString();
                case 2:
                    return ToUInt16().ToString();
                case 4:
                    return ToUInt32().ToString();
                case 8:
                    return ToUInt64().ToString();
                default:
                    return "0";
            }
        }//end ToString()
        #endregion //Conversion function(s)

        #region Parse function(s)
        public override void Parse(String str)
        {
            // Always stores eight bytes: on a little-endian machine "258" becomes 02 01 00 00 00
            // 00 00 00, which ToString reads back as 258. UInt64.Parse throws on text that is not
            // a non-negative integer or that exceeds the ulong range.
            _size = 8;
            ulong val = UInt64.Parse(str);
            _data_arr = BitConverter.GetBytes(val);
        }//end Parse(String str)

        public override void Parse(byte[] arr)
        {
            Parse(arr, 0, false);
        }//end Parse(byte[] arr)

        public override void Parse(byte[] arr, int offset)
        {
            Parse(arr, offset, false);
        }//end Parse(byte[] arr, int offset)

        public override void Parse(byte[] arr, int offset, bool reverse)
        {
            // A null array or a negative offset leaves the item unchanged.
            if (arr == null || offset < 0) return;

            uint count = 0;
            if (_size > 0)
                count = _size;
            else
            {
                // With no preset size, the count of bytes left after offset is rounded down to 8,
                // 4, 2 or 1. For example, seven remaining bytes give a count of 4, so only the
                // first four are kept. An offset equal to the array length gives zero and returns
                // without change.
                count = (uint)(arr.Length - offset);
                if (count <= 0) return;
                if (count >= 8) count = 8;
                else if (count >= 4) count = 4;
                else if (count >= 2) count = 2;
                else count = 1;
            }

            // The reverse flag only chooses util.subarrR over util.subarr for the copy.
            if (reverse)
                _data_arr = util.subarrR(arr, offset, (int)count);
            else
                _data_arr = util.subarr(arr, offset, (int)count);
        }//end Parse(byte[] arr, int offset)
        #endregion //Parse function(s)

        /// <summary>
        /// Create a copy of this ftype_ASIS object, including a copy of its data.
        /// </summary>
        /// <returns></returns>
        public override ItemDescriptor CopyOf()
        {
            // The constructor sets _type to INTERNAL_ASIS, but the assignment below overwrites it
            // with this object's _type. The cloned buffer keeps the two items independent.
            ftype_ASIS copy = new ftype_ASIS();
            if (_data_arr != null)
                copy._data_arr = (byte[])_data_arr.Clone();
            
            copy._ps = _ps;
            copy._line = _line;
            copy._point = _point;
            copy._size = _size;
            copy._type = _type;
            return copy;
        }//end CopyOf()
    }//end class ftype_ASIS
}//end namespace RALDARA.LogRetrieval.Logs
