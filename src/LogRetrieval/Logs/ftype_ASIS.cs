/*
 * Item that keeps its value as the raw bytes it was parsed from, with no interpretation at parse
 * time. Parse fills _data_arr, taking _size bytes when a size was set beforehand or else the
 * largest of 8, 4, 2 or 1 bytes that fits. Each To... method then reads the leading bytes with
 * BitConverter in the machine's byte order, but only when _size covers that width, and returns
 * zero otherwise. CopyOf, ToArr and ToHex expose the bytes without converting them.
 */
namespace RALDARA.FtpLogRetrieval.Logs
{
    using RALDARA.Utilities;
    using System;

    public class ftype_ASIS : FTypeItem
    {
        protected byte[] _data_arr;

        public ftype_ASIS()
        {
            this._type = FTYPE.INTERNAL_ASIS;
        }

        public override ItemDescriptor CopyOf()
        {
            // The byte array is cloned so the copy can change apart from the source, while the
            // settings object is shared by reference.
            ftype_ASIS copy = new ftype_ASIS { _ps = this._ps, _line = this._line, _point = this._point, _size = this._size, _type = this._type };
            if (this._data_arr != null)
            {
                copy._data_arr = (byte[]) this._data_arr.Clone();
            }
            return copy;
        }

        /// <summary>
        /// Reads a decimal ulong and keeps its 8 bytes in machine byte order, e.g. "258" on a
        /// little-endian machine gives 02 01 00 00 00 00 00 00; text that is not a whole number
        /// within ulong range makes ulong.Parse throw.
        /// </summary>
        public override void Parse(string str)
        {
            this._size = 8;
            ulong num = ulong.Parse(str);
            this._data_arr = BitConverter.GetBytes(num);
        }

        public override void Parse(byte[] arr)
        {
            this.Parse(arr, 0, false);
        }

        public override void Parse(byte[] arr, int offset)
        {
            this.Parse(arr, offset, false);
        }

        public override void Parse(byte[] arr, int offset, bool reverse)
        {
            // A null array or a negative offset leaves the item unchanged.
            if ((arr != null) && (offset >= 0))
            {
                uint num = 0;
                // A preset size takes exactly that many bytes; otherwise the remaining length
                // rounds down to 8, 4, 2 or 1, e.g. 7 bytes left gives 4 and 3 left gives 2, and
                // an offset equal to the length returns without parsing. The rounded count is used
                // for this copy only; _size keeps its value.
                if (this._size > 0)
                {
                    num = this._size;
                }
                else
                {
                    num = (uint) (arr.Length - offset);
                    if (num <= 0)
                    {
                        return;
                    }
                    if (num >= 8)
                    {
                        num = 8;
                    }
                    else if (num >= 4)
                    {
                        num = 4;
                    }
                    else if (num >= 2)
                    {
                        num = 2;
                    }
                    else
                    {
                        num = 1;
                    }
                }
                // reverse selects util.subarrR in place of util.subarr, with the same offset and
                // count.
                if (reverse)
                {
                    this._data_arr = RALDARA.Utilities.util.subarrR(arr, offset, (int) num);
                }
                else
                {
                    this._data_arr = RALDARA.Utilities.util.subarr(arr, offset, (int) num);
                }
            }
        }

        public override byte ToUInt8()
        {
            if (this._data_arr == null)
            {
                return 0;
            }
            byte num = 0;
            // The width test uses _size, not the length of the stored array.
            if (this._size >= 1)
            {
                num = this._data_arr[0];
            }
            return num;
        }

        public override sbyte ToInt8()
        {
            if (this._data_arr == null)
            {
                return 0;
            }
            sbyte num = 0;
            if (this._size >= 1)
            {
                num = (sbyte) this._data_arr[0];
            }
            return num;
        }

        public override ushort ToUInt16()
        {
            if (this._data_arr == null)
            {
                return 0;
            }
            ushort num = 0;
            if (this._size >= 2)
            {
                // Only the first 2 bytes are used, e.g. 02 01 gives 258 on a little-endian
                // machine; an 8-byte value yields just its first two bytes.
                byte[] buffer = RALDARA.Utilities.util.subarr(this._data_arr, 0, 2);
                num = BitConverter.ToUInt16(buffer, 0);
            }
            return num;
        }

        public override short ToInt16()
        {
            if (this._data_arr == null)
            {
                return 0;
            }
            short num = 0;
            if (this._size >= 2)
            {
                byte[] buffer = RALDARA.Utilities.util.subarr(this._data_arr, 0, 2);
                num = BitConverter.ToInt16(buffer, 0);
            }
            return num;
        }

        public override uint ToUInt32()
        {
            if (this._data_arr == null)
            {
                return 0;
            }
            uint num = 0;
            if (this._size >= 4)
            {
                byte[] buffer = RALDARA.Utilities.util.subarr(this._data_arr, 0, 4);
                num = BitConverter.ToUInt32(buffer, 0);
            }
            return num;
        }

        public override int ToInt32()
        {
            if (this._data_arr == null)
            {
                return 0;
            }
            int num = 0;
            if (this._size >= 4)
            {
                byte[] buffer = RALDARA.Utilities.util.subarr(this._data_arr, 0, 4);
                num = BitConverter.ToInt32(buffer, 0);
            }
            return num;
        }

        public override ulong ToUInt64()
        {
            if (this._data_arr == null)
            {
                return 0UL;
            }
            ulong num = 0UL;
            if (this._size >= 8)
            {
                byte[] buffer = RALDARA.Utilities.util.subarr(this._data_arr, 0, 8);
                num = BitConverter.ToUInt64(buffer, 0);
            }
            return num;
        }

        public override long ToInt64()
        {
            if (this._data_arr == null)
            {
                return 0L;
            }
            long num = 0L;
            if (this._size >= 8)
            {
                byte[] buffer = RALDARA.Utilities.util.subarr(this._data_arr, 0, 8);
                num = BitConverter.ToInt64(buffer, 0);
            }
            return num;
        }

        public override float ToFloat()
        {
            if (this._data_arr == null)
            {
                return 0f;
            }
            float num = 0f;
            if (this._size >= 4)
            {
                // Reads the first 4 bytes as a float even when 8 are stored.
                byte[] buffer = RALDARA.Utilities.util.subarr(this._data_arr, 0, 4);
                num = BitConverter.ToSingle(buffer, 0);
            }
            return num;
        }

        public override double ToDouble()
        {
            if (this._data_arr == null)
            {
                return 0.0;
            }
            double num = 0.0;
            if (this._size >= 8)
            {
                byte[] buffer = RALDARA.Utilities.util.subarr(this._data_arr, 0, 8);
                num = BitConverter.ToDouble(buffer, 0);
            }
            return num;
        }

        public override byte[] ToArr()
        {
            return this.ToArr(false);
        }

        /// <summary>
        /// Returns a clone so callers cannot alter the stored bytes; msb reverses the whole array,
        /// e.g. 01 02 03 04 becomes 04 03 02 01.
        /// </summary>
        public override byte[] ToArr(bool msb)
        {
            if (this._data_arr == null)
            {
                return null;
            }
            byte[] inArray = (byte[]) this._data_arr.Clone();
            if (msb)
            {
                Array.Reverse(inArray);
            }
            return inArray;
        }

        public override string ToHex()
        {
            if (this._data_arr == null)
            {
                return "";
            }
            return RALDARA.Utilities.util.toHex(this._data_arr);
        }

        /// <summary>
        /// "EMPTY" means nothing was parsed; sizes 1, 2, 4 and 8 print as unsigned decimal, and any
        /// other size, including 0, prints "0".
        /// </summary>
        public override string ToString()
        {
            if (this._data_arr == null)
            {
                return "EMPTY";
            }
            switch (this._size)
            {
                case 1:
                    return this.ToUInt8().ToString();

                case 2:
                    return this.ToUInt16().ToString();

                case 4:
                {
                    uint num = this.ToUInt32();
                    return num.ToString();
                }
                case 8:
                    return this.ToUInt64().ToString();
            }
            return "0";
        }

        /// <summary>
        /// Setting this before Parse(byte[]) fixes how many bytes are taken.
        /// </summary>
        public override uint size
        {
            get
            {
                return this._size;
            }
            set
            {
                this._size = value;
            }
        }
    }
}
