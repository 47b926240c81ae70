using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;

namespace RALDARA.Utilities
{
	/// <summary>
	/// Listing all the useful functions for data conversion often 
	/// needed when dealing with embedded system messages.
	/// </summary>
	public static class util
	{
		public static bool IS_SYSTEM_LSB;
		static util()
        {
            int x = 1;
            byte[] y = BitConverter.GetBytes(x);
            // GetBytes(1) puts the 1 in the first byte only on a little-endian host.
            if (y[0] == 1) IS_SYSTEM_LSB = true;
            else IS_SYSTEM_LSB = false;
        }

		/// <summary>
		///	Compare sequences of bytes which may have different length. A shorter 
		///	sequence is less than a longer sequence of the same content.
		/// </summary>
		/// <param name="array_1"></param>
		/// <param name="offset_1"></param>
		/// <param name="size_1"></param>
		/// <param name="array_2"></param>
		/// <param name="offset_2"></param>
		/// <param name="size_2"></param>
		/// <returns></returns>
		public static int Compare(byte[] array_1, int offset_1, int size_1,
										byte[] array_2, int offset_2, int size_2)
		{
			// Sizes are clipped to the end of each array, so a size past the end compares only the
			// bytes that exist.
			if (offset_1 + size_1 > array_1.Length)
				size_1 = array_1.Length - offset_1;
			if ((offset_2 + size_2) > array_2.Length)
				size_2 = array_2.Length - offset_2;

			int size = (size_1 < size_2) ? size_1 : size_2;
			for (int i = 0; i < size; i++)
			{
				// Bytes compare as unsigned values, so 0x80 is greater than 0x7F.
				if (array_1[offset_1 + i] < array_2[offset_2 + i])
					return -1;
				else if (array_1[offset_1 + i] > array_2[offset_2 + i])
					return 1;
			}
			// When the common prefix is equal, the shorter range is less: {1, 2} compared with {1,
			// 2, 0} gives -1.
			if (size_1 < size_2)
				return -1;
			else if (size_1 > size_2)
				return 1;
			else
				return 0;
		}

		/// <summary>Returns true if val_1 and val_2 are close enough to be 
		/// considered the same.  A check is skipped when its mult or margin
		/// argument is zero.
		/// </summary>
		/// <param name="val_1"></param>
		/// <param name="val_2"></param>
		/// <param name="mult"></param>
		/// <param name="margin"></param>
		/// <returns></returns>
		public static bool ValueAboutNear(double val_1, double val_2, double mult, double margin)
		{
			bool about_near = true;
			double distance = Math.Abs(val_2 - val_1);
			// A mult of zero turns this check off. Otherwise val_1 must not be more than val_2 *
			// mult: with 100 and 105, a mult of 2 passes because 100 <= 210.
			about_near &= (mult == 0.0) || ((val_1 <= (val_2 * mult)));
			// The margin is relative to val_1. With 100 and 105, the ratio is 5 / 100 = 0.05,
			// which passes a margin of 0.1.
			about_near &= (margin == 0.0) || ((distance / val_1) <= margin);
			return about_near;
		}

		/// <summary>
		///	Converts all the bytes into their escaped strings in Octal. The Octal 
		///	value is also padded to all three digits to be readable later in a file. 
		/// </summary>
		/// <param name="arr">The byte array containing the data.</param>
		/// <returns>A string of octal bytes comma-separated.</returns>
		public static string ToEscapedOctal(byte[] arr)
		{
			StringBuilder s = new StringBuilder(arr.Length * 5, arr.Length * 5);
			for (int i = 0; i < arr.Length; i++)
			{
				// The verbatim string adds two backslash characters, and every byte gets three
				// octal digits, so each byte takes exactly 5 characters and fits the fixed
				// capacity. 10 becomes \\012.
				s.Append(@"\\");
				s.Append(Convert.ToString(arr[i], 8).PadLeft(3, '0')); 
			}
			return s.ToString();
		}


		/// <summary>
		/// Converts a byte into a hexadecimal ASCII string.
		/// </summary>
		/// <param name="b">The byte to convert.</param>
		/// <returns>The string containing the ASCII hexadecimal formatted data.</returns>
		public static string toHex(byte b)
		{
			int lower_half = b & 0x0F;
			int upper_half = (b >> 4) & 0x0F;
			char c;
			string ret;
			if ((lower_half >= 0) && (lower_half < 10))
			{
				c = (char)(lower_half + 0x30);
				ret = c.ToString();
			}
			else
			{
				// 10 + 0x37 = 0x41 ('A'), so the letter digits come out in upper case. 0xAF gives
				// "AF".
				c = (char)(lower_half + 0x37);
				ret = c.ToString();
			}

			if ((upper_half >= 0) && (upper_half < 10))
			{
				c = (char)(upper_half + 0x30);
				ret = new string(c, 1) + ret;
			}
			else
			{
				c = (char)(upper_half + 0x37);
				ret = new string(c, 1) + ret;
			}

			return ret;
		}

		/// <summary>
		/// Converts a byte array into a hexadecimal ASCII string.
		/// </summary>
		/// <param name="arr">The byte array to convert.</param>
		/// <returns>The string containing the ASCII hexadecimal formatted data.</returns>
		public static string toHex(byte[] arr)
		{
			StringBuilder s = new StringBuilder(arr.Length*2, arr.Length*2);
			for (int i = 0; i < arr.Length; i++)
			{
				int lower_half = arr[i] & 0x0F;
				int upper_half = (arr[i] >> 4) & 0x0F;
				
				if ((upper_half >= 0) && (upper_half < 10))
					s.Append((char)(upper_half + 0x30));
				else
					s.Append((char)(upper_half + 0x37));

				if (lower_half >= 0 && lower_half < 10)
					s.Append((char)(lower_half + 0x30));
				else
					s.Append((char)(lower_half + 0x37));
			}
			return s.ToString();
		}

		/// <summary>
		/// Converts a section of a byte array into a hexadecimal ASCII string.
		/// </summary>
		/// <param name="arr">The byte array to convert.</param>
		/// <param name="offset">The offset to start for conversion.</param>
		/// <param name="len">The number of elements to convert.</param>
		/// <returns>The string containing the ASCII hexadecimal formatted data.</returns>
		public static string toHex(byte[] arr, int offset, int len)
		{
			StringBuilder s = new StringBuilder(len * 2, len * 2);
			for (int i = 0; i < len; i++)
			{
				int lower_half = arr[i + offset] & 0x0F;
				int upper_half = (arr[i + offset] >> 4) & 0x0F;

				if ((upper_half >= 0) && (upper_half < 10))
					s.Append((char)(upper_half + 0x30));
				else
					s.Append((char)(upper_half + 0x37));

				if (lower_half >= 0 && lower_half < 10)
					s.Append((char)(lower_half + 0x30));
				else
					s.Append((char)(lower_half + 0x37));
			}
			return s.ToString();
		}

		/// <summary>
		/// Converts an interger into a hexadecimal ASCII string.  System endian-ness is taken into account.
		/// </summary>
		/// <param name="num">The integer to convert.</param>
		/// <returns>The string containing the ASCII hexadecimal formatted data.</returns>
		public static string toHex(int num)
		{
			byte[] arr = BitConverter.GetBytes(num);
			// GetBytes gives host order. Reversing it on a little-endian host makes the text read
			// most significant first, so 0x1234 gives "00001234", and -1 gives "FFFFFFFF".
			if (IS_SYSTEM_LSB)
				Array.Reverse(arr);
			return toHex(arr);
		}

		/// <summary>
		/// Converts an unsigned interger into a hexadecimal ASCII string.  System endian-ness is taken into account.
		/// </summary>
		/// <param name="num">The unsigned integer to convert.</param>
		/// <returns>The string containing the ASCII hexadecimal formatted data.</returns>
		public static string toHex(uint num)
		{
			byte[] arr = BitConverter.GetBytes(num);
			if (IS_SYSTEM_LSB)
				Array.Reverse(arr);
			return toHex(arr);
		}

		/// <summary>
		/// Converts an unsigned 16-bit interger into a hexadecimal ASCII string.  System endian-ness is taken into account.
		/// </summary>
		/// <param name="num">The unsigned 16-bit integer to convert.</param>
		/// <returns>The string containing the ASCII hexadecimal formatted data.</returns>
		public static string toHex(UInt16 num)
		{
			byte[] arr = BitConverter.GetBytes(num);
			if (IS_SYSTEM_LSB)
				Array.Reverse(arr);
			return toHex(arr);
		}

		/// <summary>
		/// Converts a long (64-bit interger) into a hexadecimal ASCII string.  System endian-ness is taken into account.
		/// </summary>
		/// <param name="num">The integer to convert.</param>
		/// <returns>The string containing the ASCII hexadecimal formatted data.</returns>
		public static string toHex(long num)
		{
			byte[] arr = BitConverter.GetBytes(num);
			if (IS_SYSTEM_LSB)
				Array.Reverse(arr);
			return toHex(arr);
		}

		/// <summary>
		/// Converts a hex string into a byte array.
		/// </summary>
		/// <param name="hex_str">The string to convert.</param>
		/// <returns>The converted byte array.</returns>
		public static byte[] FromHex(string hex_str)
		{
			hex_str = hex_str.ToUpper();
			int size = (hex_str.Length + 1) / 2;
			byte[] arr = new byte[size];
			// Decoding runs from the right end two characters at a time, so an odd-length string
			// gets a lone high-order nibble. "ABC" gives {0x0A, 0xBC}, "ABCD" gives {0xAB, 0xCD},
			// and "" gives an empty array.
			int index = hex_str.Length - 1;
			int high_char;
			int low_char;
			byte high_nibble;
			byte low_nibble;
			while (index > 0)
			{
				high_char = hex_str[index-1];
				low_char = hex_str[index];
				
				// After ToUpper, any character above '@' counts as a letter digit, so 'A' (0x41) -
				// 0x37 = 10. Anything else counts as a decimal digit.
				if (high_char > 0x40)
					high_nibble = (byte)(high_char - 0x37);
				else
					high_nibble = (byte)(high_char - 0x30);

				if (low_char > 0x40)
					low_nibble = (byte)(low_char - 0x37);
				else
					low_nibble = (byte)(low_char - 0x30);

				arr[index / 2] = (byte)(((high_nibble << 4) & 0xF0) | (low_nibble & 0x0F));

				index -= 2;
			}
			// The index is 0 here only when the length is odd. The remaining first character
			// becomes byte 0 with a zero high nibble.
			if (index == 0)
			{
				low_char = hex_str[index];
				high_nibble = 0x00;

				if (low_char > 0x40)
					low_nibble = (byte)(low_char - 0x37);
				else
					low_nibble = (byte)(low_char - 0x30);

				arr[index / 2] = (byte)(((high_nibble << 4) & 0xF0) | (low_nibble & 0x0F));
			}
			return arr;
		}

		/// <summary>
		///	Reverse the sub array and provide the link to the new sub array.
		/// </summary>
		/// <param name="arr">The original array.</param>
		/// <param name="offset">The starting access for the sub array.</param>
		/// <param name="size">The size of the sub array.</param>
		/// <returns>The reversed sub array.</returns>
		public static byte[] subarrR(byte[] arr, int offset, int size)
		{
			byte[] rev_arr = subarr(arr, offset, size);
			if (rev_arr == null)
				return null;
			Array.Reverse(rev_arr);
			return rev_arr;
		}

		/// <summary>
		/// Standard sub array creation code which doesn't throw an exception.
		/// </summary>
		/// <param name="arr">The array to copy from.</param>
		/// <param name="offset">The offset to the sub array.</param>
		/// <param name="size">The size of the sub array.</param>
		/// <returns>null if error, else a copy of the section of the source array.</returns>
		public static byte[] subarr(byte[] arr, int offset, int size)
		{
			if (arr == null)
				return null;
			if (size < 1)
				return null;
			if (offset + size > arr.Length)
				return null;
			byte[] new_arr = new byte[size];
			Array.Copy(arr, offset, new_arr, 0, size);
			return new_arr;
		}

		public static byte[] subarr(byte[] arr, int offset)
		{
			if (arr == null)
				return null;
			int size = arr.Length - offset;
			return subarr(arr, offset, size);
		}


		/// <summary>
		/// Converts a string of length into a byte array with 1 byte
		/// per character.
		/// </summary>
		/// <param name="str">The string to convert.</param>
		/// <returns>The byte array of the string.</returns>
		public static byte[] toArr(string str)
		{
			return toArr(str, 1);
		}

		/// <summary>
		/// Converts a string of length into a byte array with "bytes_per_char" bytes
		/// per character.  This output will always be Big Endian order.
		/// </summary>
		/// <param name="str">The string to convert.</param>
		/// <param name="bytes_per_char">The number of bytes per character.</param>
		/// <returns>The byte array of the string.</returns>
		public static byte[] toArr(string str, int bytes_per_char)
		{
			return toArr(str, bytes_per_char, str.Length);
		}

		/// <summary>
		/// Converts a string of length into a byte array with "bytes_per_char" bytes
		/// per character.  This output will always be Big Endian order.
		/// </summary>
		/// <param name="str">The string to convert.</param>
		/// <param name="bytes_per_char">The number of bytes per character.</param>
		/// <param name="size">The number of characters to copy from the string.</param>
		/// <returns>The byte array of the string.</returns>
		public static byte[] toArr(string str, int bytes_per_char, int size)
		{
			return toArr(str, bytes_per_char, size, true);
		}
		
		/// <summary>
		/// Converts a string of length into a byte array with "bytes_per_char" bytes
		/// per character.  Considering byte_order_msb specifies the byte order in each
		/// character from most to least significant.
		/// </summary>
		/// <param name="str">The string to convert.</param>
		/// <param name="bytes_per_char">The number of bytes per character.</param>
		/// <param name="size">The number of characters to copy from the string.</param>
		/// <param name="byte_order_msb">True if the first byte is to be the most significant.</param>
		/// <returns>The byte array of the string.</returns>
		public static byte[] toArr(string str, int bytes_per_char, int size, bool byte_order_msb)
		{
			// size must not exceed str.Length. A bytes_per_char other than 1 or 2 leaves the array
			// all zero.
			byte[] arr = new byte[(size * bytes_per_char)];
			for (int i = 0; i < size; i++)
			{
				uint ch = str[i];
				if (bytes_per_char == 1)
				{
					// Only the low 8 bits of each character are kept.
					arr[i] = (byte)ch;
				}
				else if (bytes_per_char == 2)
				{
					if (byte_order_msb)
					{
						// Each UTF-16 code unit takes two bytes: 'A' gives 00 41 in MSB order.
						arr[i * 2] = (byte)((ch >> 8) & 0xFF);
						arr[i * 2 + 1] = (byte)(ch & 0xFF);
					}
					else
					{
						arr[i * 2] = (byte)(ch & 0xFF);
						arr[i * 2 + 1] = (byte)((ch >> 8) & 0xFF);
					}
				}
			}
			return arr;
		}

		public static byte[] toArr(byte val)
		{
			byte[] arr = new byte[] { val };
			return arr;
		}

		public static byte[] toArr(short val)
		{
			return toArr(val, true);
		}
		public static byte[] toArr(UInt16 val)
		{
			return toArr(val, true);
		}
		public static byte[] toArr(int val)
		{
			return toArr(val, true);
		}
		public static byte[] toArr(uint val)
		{
			return toArr(val, true);
		}
		public static byte[] toArr(long val)
		{
			return toArr(val, true);
		}
		public static byte[] toArr(UInt64 val)
		{
			return toArr(val, true);
		}
		public static byte[] toArr(float val)
		{
			return toArr(val, true);
		}
		public static byte[] toArr(double val)
		{
			return toArr(val, true);
		}
		
		public static byte[] toArr(short val, bool byte_order_msb)
		{
			byte[] arr = new byte[2];
			if (byte_order_msb)
			{
				// Shifts fix the byte order no matter what the host is. For 0x1234 the output is
				// {0x12, 0x34}, or {0x34, 0x12} when byte_order_msb is false.
				arr[0] = (byte)((val >> 8) & 0xFF);
				arr[1] = (byte)(val & 0xFF);
			}
			else
			{
				arr[0] = (byte)(val & 0xFF);
				arr[1] = (byte)((val >> 8) & 0xFF);
			}
			return arr;
		}
		public static byte[] toArr(UInt16 val, bool byte_order_msb)
		{
			byte[] arr = new byte[2];
			if (byte_order_msb)
			{
				arr[0] = (byte)((val >> 8) & 0xFF);
				arr[1] = (byte)(val & 0xFF);
			}
			else
			{
				arr[0] = (byte)(val & 0xFF);
				arr[1] = (byte)((val >> 8) & 0xFF);
			}
			return arr;
		}
		public static byte[] toArr(int val, bool byte_order_msb)
		{
			byte[] arr = new byte[4];
			if (byte_order_msb)
			{
				arr[0] = (byte)((val >> 24) & 0xFF);
				arr[1] = (byte)((val >> 16) & 0xFF);
				arr[2] = (byte)((val >> 8) & 0xFF);
				arr[3] = (byte)(val & 0xFF);
			}
			else
			{
				arr[0] = (byte)(val & 0xFF);
				arr[1] = (byte)((val >> 8) & 0xFF);
				arr[2] = (byte)((val >> 16) & 0xFF);
				arr[3] = (byte)((val >> 24) & 0xFF);
			}
			return arr;
		}
		public static byte[] toArr(uint val, bool byte_order_msb)
		{
			byte[] arr = new byte[4];
			if (byte_order_msb)
			{
				arr[0] = (byte)((val >> 24) & 0xFF);
				arr[1] = (byte)((val >> 16) & 0xFF);
				arr[2] = (byte)((val >> 8) & 0xFF);
				arr[3] = (byte)(val & 0xFF);
			}
			else
			{
				arr[0] = (byte)(val & 0xFF);
				arr[1] = (byte)((val >> 8) & 0xFF);
				arr[2] = (byte)((val >> 16) & 0xFF);
				arr[3] = (byte)((val >> 24) & 0xFF);
			}
			return arr;
		}
		public static byte[] toArr(long val, bool byte_order_msb)
		{
			byte[] arr = new byte[8];
			if (byte_order_msb)
			{
				arr[0] = (byte)((val >> 56) & 0xFF);
				arr[1] = (byte)((val >> 48) & 0xFF);
				arr[2] = (byte)((val >> 40) & 0xFF);
				arr[3] = (byte)((val >> 32) & 0xFF);
				arr[4] = (byte)((val >> 24) & 0xFF);
				arr[5] = (byte)((val >> 16) & 0xFF);
				arr[6] = (byte)((val >> 8) & 0xFF);
				arr[7] = (byte)(val & 0xFF);
			}
			else
			{
				arr[0] = (byte)(val & 0xFF);
				arr[1] = (byte)((val >> 8) & 0xFF);
				arr[2] = (byte)((val >> 16) & 0xFF);
				arr[3] = (byte)((val >> 24) & 0xFF);
				arr[4] = (byte)((val >> 32) & 0xFF);
				arr[5] = (byte)((val >> 40) & 0xFF);
				arr[6] = (byte)((val >> 48) & 0xFF);
				arr[7] = (byte)((val >> 56) & 0xFF);
			}
			return arr;
		}
		public static byte[] toArr(UInt64 val, bool byte_order_msb)
		{
			byte[] arr = new byte[8];
			if (byte_order_msb)
			{
				arr[0] = (byte)((val >> 56) & 0xFF);
				arr[1] = (byte)((val >> 48) & 0xFF);
				arr[2] = (byte)((val >> 40) & 0xFF);
				arr[3] = (byte)((val >> 32) & 0xFF);
				arr[4] = (byte)((val >> 24) & 0xFF);
				arr[5] = (byte)((val >> 16) & 0xFF);
				arr[6] = (byte)((val >> 8) & 0xFF);
				arr[7] = (byte)(val & 0xFF);
			}
			else
			{
				arr[0] = (byte)(val & 0xFF);
				arr[1] = (byte)((val >> 8) & 0xFF);
				arr[2] = (byte)((val >> 16) & 0xFF);
				arr[3] = (byte)((val >> 24) & 0xFF);
				arr[4] = (byte)((val >> 32) & 0xFF);
				arr[5] = (byte)((val >> 40) & 0xFF);
				arr[6] = (byte)((val >> 48) & 0xFF);
				arr[7] = (byte)((val >> 56) & 0xFF);
			}
			return arr;
		}
		public static byte[] toArr(float val, bool byte_order_msb)
		{
			byte[] arr = new byte[4];
			byte[] raw = BitConverter.GetBytes(val);
			if (byte_order_msb)
			{
				// raw is in host order. Reversing it gives most-significant-first only on a
				// little-endian host, unlike the integer overloads, which use shifts.
				arr[0] = raw[3];
				arr[1] = raw[2];
				arr[2] = raw[1];
				arr[3] = raw[0];
			}
			else
			{
				arr[0] = raw[0];
				arr[1] = raw[1];
				arr[2] = raw[2];
				arr[3] = raw[3];
			}
			return arr;
		}
		public static byte[] toArr(double val, bool byte_order_msb)
		{
			byte[] arr = new byte[8];
			byte[] raw = BitConverter.GetBytes(val);
			if (byte_order_msb)
			{
				arr[0] = raw[7];
				arr[1] = raw[6];
				arr[2] = raw[5];
				arr[3] = raw[4];
				arr[4] = raw[3];
				arr[5] = raw[2];
				arr[6] = raw[1];
				arr[7] = raw[0];
			}
			else
			{
				arr[0] = raw[0];
				arr[1] = raw[1];
				arr[2] = raw[2];
				arr[3] = raw[3];
				arr[4] = raw[4];
				arr[5] = raw[5];
				arr[6] = raw[6];
				arr[7] = raw[7];
			}
			return arr;
		}

		/// <summary>
		/// Returns a byte from the array with the offset specified.  The section of the byte array
		/// will be copied to protect the original array from being inadvertently modified.  If the
		/// reverse flag is true, the section will be reversed before this function returns.
		/// </summary>
		public static byte ToUInt8(byte[] arr, int offset, bool reverse)
		{
			ByteParser parser = new ByteParser();
			parser.size = 1;
			parser.Parse(arr, offset, reverse);
			return parser.ToUInt8();
		}
		/// <summary>
		/// Returns a byte from the array with the offset specified.  The section of the byte array
		/// will be copied to protect the original array from being inadvertently modified.  If the
		/// reverse flag is true, the section will be reversed before this function returns.
		/// </summary>
		public static sbyte ToInt8(byte[] arr, int offset, bool reverse)
		{
			ByteParser parser = new ByteParser();
			parser.size = 1;
			parser.Parse(arr, offset, reverse);
			return parser.ToInt8();
		}
		/// <summary>
		/// Returns a 16-bit integer from the array with the offset specified.  The section of the byte array
		/// will be copied to protect the original array from being inadvertently modified.  If the
		/// reverse flag is true, the section will be reversed before this function returns.
		/// </summary>
		public static UInt16 ToUInt16(byte[] arr, int offset, bool reverse)
		{
			ByteParser parser = new ByteParser();
			parser.size = 2;
			parser.Parse(arr, offset, reverse);
			return parser.ToUInt16();
		}
		/// <summary>
		/// Returns a signed 16-bit integer from the array with the offset specified.  The section of the byte array
		/// will be copied to protect the original array from being inadvertently modified.  If the
		/// reverse flag is true, the section will be reversed before this function returns.
		/// </summary>
		public static Int16 ToInt16(byte[] arr, int offset, bool reverse)
		{
			ByteParser parser = new ByteParser();
			parser.size = 2;
			parser.Parse(arr, offset, reverse);
			return parser.ToInt16();
		}
		/// <summary>
		/// Returns a 32-bit unsigned integer from the array with the offset specified.  The section of the byte array
		/// will be copied to protect the original array from being inadvertently modified.  If the
		/// reverse flag is true, the section will be reversed before this function returns.
		/// </summary>
		public static UInt32 ToUInt32(byte[] arr, int offset, bool reverse)
		{
			ByteParser parser = new ByteParser();
			parser.size = 4;
			parser.Parse(arr, offset, reverse);
			return parser.ToUInt32();
		}
		/// <summary>
		/// Returns a 32-bit signed integer from the array with the offset specified.  The section of the byte array
		/// will be copied to protect the original array from being inadvertently modified.  If the
		/// reverse flag is true, the section will be reversed before this function returns.
		/// </summary>
		public static int ToInt32(byte[] arr, int offset, bool reverse)
		{
			ByteParser parser = new ByteParser();
			parser.size = 4;
			parser.Parse(arr, offset, reverse);
			return parser.ToInt32();
		}
		/// <summary>
		/// Returns a 64-bit unsigned integer from the array with the offset specified.  The section of the byte array
		/// will be copied to protect the original array from being inadvertently modified.  If the
		/// reverse flag is true, the section will be reversed before this function returns.
		/// </summary>
		public static UInt64 ToUInt64(byte[] arr, int offset, bool reverse)
		{
			ByteParser parser = new ByteParser();
			parser.size = 8;
			parser.Parse(arr, offset, reverse);
			return parser.ToUInt64();
		}
		/// <summary>
		/// Returns a 64-bit signed integer from the array with the offset specified.  The section of the byte array
		/// will be copied to protect the original array from being inadvertently modified.  If the
		/// reverse flag is true, the section will be reversed before this function returns.
		/// </summary>
		public static Int64 ToInt64(byte[] arr, int offset, bool reverse)
		{
			ByteParser parser = new ByteParser();
			parser.size = 8;
			parser.Parse(arr, offset, reverse);
			return parser.ToInt64();
		}
		/// <summary>
		/// Returns a floating-point number from the array with the offset specified.  The section of the byte array
		/// will be copied to protect the original array from being inadvertently modified.  If the
		/// reverse flag is true, the section will be reversed before this function returns.
		/// </summary>
		public static float ToFloat(byte[] arr, int offset, bool reverse)
		{
			ByteParser parser = new ByteParser();
			parser.size = 4;
			parser.Parse(arr, offset, reverse);
			return parser.ToFloat();
		}
		/// <summary>
		/// Returns a 64-bit floating-point number from the array with the offset specified.  The section of the byte array
		/// will be copied to protect the original array from being inadvertently modified.  If the
		/// reverse flag is true, the section will be reversed before this function returns.
		/// </summary>
		public static double ToDouble(byte[] arr, int offset, bool reverse)
		{
			ByteParser parser = new ByteParser();
			parser.size = 8;
			parser.Parse(arr, offset, reverse);
			return parser.ToDouble();
		}

		public static string ToString(byte[] arr, int offset, int size)
		{
			if (arr == null)
				return "";
			int count = size;
			// The count is clipped to the end of the array. Each byte becomes the character with
			// that code.
			if (count + offset > arr.Length)
				count = arr.Length - offset;
			StringBuilder sb = new StringBuilder(count, count);
			for (int i = 0; i < count; i++)
				sb.Append((char)arr[i+offset]);
			return sb.ToString();
		}

		public static string ToString(byte[] arr)
		{
			return ToString(arr, 0, arr.Length);
		}

		public static string ToString(DateTime timestamp)
		{
			string msg = timestamp.ToString("yyyy/MM/dd HH:mm:ss.fff");
			return msg;
		}

		/// <summary>
		/// Converts the string using Visual Basic's conversion scheme to make
		/// sense of Hexadecimal strings that start with 0x.  Zero is returned
		/// on any format error.
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static double Val(string str)
		{
			double value = 0;
			if (str == null)
				return value;
			int len = str.Length;
			if (len == 0)
				return value;
			char[] delims = { };
			// An empty delimiter set makes TrimStart remove leading white space.
			str = str.TrimStart(delims);
			str = str.ToUpper();
			if (str.StartsWith("0X"))
			{
				try
				{
					str = str.Substring(2);
					// Text after "0X" is read as unsigned hex, so "0x1F" gives 31. Text that does
					// not parse leaves 0.
					value = ulong.Parse(str, System.Globalization.NumberStyles.HexNumber);
				}
				catch (FormatException ) { }
			}
			else
			{
				try
				{
					value = double.Parse(str, System.Globalization.NumberStyles.Float);
				}
				catch (FormatException ) { }
			}
			return value;
		}


		/// <summary>
		/// Starts at the beginning of the string and iterates until it reaches the end_at sequence
		/// or reaches the end of the string.  At that point text before is returned and the original 
		/// string, including the sequence, is returned in rest_str.  If the sequence could not be found,
		/// rest_str becomes a blank string.  The sequence that ends should not be in the bytes before it. 
		/// The function does not handle sequences that can be found in the middle.
		/// </summary>
		/// <param name="str">The string to read from.</param>
		/// <param name="end_at">The sequence that ends the substring.</param>
		/// <param name="rest_str">The rest of the string starting with the end_at sequence is returned here.</param>
		/// <returns>The substring.</returns>
		public static string substr(string str, string end_at, out string rest_str)
		{
			// rest_str starts with end_at itself, so "key=val" split at "=" gives "key" and
			// "=val". An empty end_at matches at index 0 and gives "".
			int index = str.IndexOf(end_at);
			string sub_str;
			if (index < 0)
			{
				sub_str = str;
				rest_str = "";
			}
			else
			{
				sub_str = str.Substring(0, index);
				rest_str = str.Substring(index);
			}
			return sub_str;
		}

		/// <summary>
		/// Splits the full pathname of a file into its path and file-name.  
		/// Also returns the file-name return value.  If no path is specified,
		/// an empty string is returned.
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="path"></param>
		/// <param name="file"></param>
		/// <returns></returns>
		public static string split_filename(string filename, out string path, out string file)
		{
			char[] delims = { '/', '\\' };
			int index = filename.LastIndexOfAny(delims);
			if (index < 0)
			{
				path = "";
				file = filename;
			}
			else
			{
				// The path keeps its trailing separator: "a/b.txt" gives "a/" and "b.txt". Either
				// kind of slash counts.
				path = filename.Substring(0, index + 1);
				file = filename.Substring(index + 1);
			}
			return file;
		}

		/// <summary>
		/// Takes a path and a filename and concatinates them with a backslash (on Win).
		/// </summary>
		/// <param name="path"></param>
		/// <param name="file"></param>
		/// <returns></returns>
		public static string make_filename(string path, string file)
		{
			string file_part;
			// Only one leading separator is stripped from file.
			if (file.StartsWith("/") || file.StartsWith("\\"))
				file_part = file.Substring(1);
			else
				file_part = file;
			string filename;
            if (path.EndsWith("/") || path.EndsWith("\\"))
				filename = path + file_part;
			else
				filename = path + @"\" + file_part;
			// Backslashes become the platform separator. Forward slashes stay as they are.
			return filename.Replace('\\', System.IO.Path.DirectorySeparatorChar);
		}

		/// <summary>
		///	Returns the extention of the file without the dot.
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static string get_extension(string filename)
		{
			char[] delims = { '.' };

			string extension = "";
			try
			{
				// The last dot wins, so "a.tar.gz" gives "gz", and a trailing dot gives "".
				int index = filename.LastIndexOfAny(delims);
				if (index >= 0)
				{
					extension = filename.Substring(index + 1);
				}
				else 
				{
					extension = filename.Substring(filename.Length - 3); 
				}
			}
			catch (ArgumentOutOfRangeException)
			{
				extension = "";
			}

			return extension;
		}

		/// <summary>
		/// Round a double to be powers of the pow argument.; 
		/// </summary>
		/// <example>
		///	Powers for pow = 2:  1, 2, 4, 8, 16, 32, ...
		///	round_to_power(13, 2);  returns 16.
		/// </example>
		/// <param name="val"></param>
		/// <param name="pow"></param>
		/// <returns></returns>
		public static double round_to_power(double val, double pow)
		{
			// A pow of 1 or less would never grow, so val is returned unchanged.
			if (pow <= 1)
				return val;
			int exp = 1;
			double max_val = Math.Pow(pow, exp);
			// The result is the smallest power, starting at pow^1, that is at least val. 13 with
			// base 2 gives 16, and any val up to pow gives pow itself.
			while (val > max_val)
			{
				exp++;
				max_val = Math.Pow(pow, exp);
			}
			return max_val;
		}

		public unsafe static void memcpy(byte* dest, byte* src, int count)
		{
			// Copies forward one byte at a time and checks nothing. Both pointers must cover count
			// bytes, and a count of zero or less copies nothing.
			for (long i = 0; i < count; i++, src++, dest++)
				*dest = *src;
		}



		/// <summary>This should preserve the value of the argument array.</summary>
		/// <param name="arr"></param>
		/// <returns>A masked copy of the eight date bytes.</returns>
		public static byte[] mask_date_array(byte[] arr, int offset)
		{
			// Works on a copy so that the caller's bytes keep any flag bits above each mask.
			// Throws if fewer than 8 bytes follow offset.
			byte[] masked = new byte[8];
			Array.Copy(arr, offset, masked, 0, 8);
			// The masks cap each field: century and year up to 127, month up to 15, day and hour
			// up to 31, minute and second up to 63, centiseconds up to 127.
			masked[0] &= 0x7F;
			masked[1] &= 0x7F;
			masked[2] &= 0x0F;
			masked[3] &= 0x1F;
			masked[4] &= 0x1F;
			masked[5] &= 0x3F;
			masked[6] &= 0x3F;
			masked[7] &= 0x7F;
			return masked;
		}
		public static DateTime toDate(byte[] arr)
		{
			return toDate(arr, 0);
		}
		public static DateTime toDate(byte[] arr, int offset)
		{
			byte[] date = mask_date_array(arr, offset);
			// A zero century, month or day marks an unset date and maps to 0001-01-01 without
			// trying the constructor.
			if (date[0] == 0 || date[2] == 0 || date[3] == 0)
				return new DateTime(1, 1, 1, 0, 0, 0, 0);
			DateTime timestamp;
			try
			{
				// Year = century * 100 + year byte. Masked values that are still out of range,
				// such as month 13 or 127 centiseconds (1270 ms), make the constructor throw, and
				// the catch turns that into 0001-01-01.
				timestamp = new DateTime(date[0] * 100 + date[1],
													date[2],
													date[3],
													date[4],
													date[5],
													date[6],
													date[7] * 10);
			}
			catch (ArgumentOutOfRangeException)
			{
				timestamp = new DateTime(1, 1, 1, 0, 0, 0, 0);
			}
			return timestamp;
		}
		public static DateTime toDate(byte[] arr, int offset, int size)
		{
			switch (size)
			{
				case 6:
					byte[] new_arr = new byte[8];
					// The six-byte form starts at the year within the century. It gets a fixed
					// century of 20 in front and zero centiseconds after, so the eight-byte
					// decoder can read it.
					new_arr[0] = 20;
					Array.Copy(arr, offset, new_arr, 1, 6);
					new_arr[7] = 0;
					return util.toDate(new_arr, 0);
				case 8:
					return util.toDate(arr, offset);
				case 10:
					return util.toDateMS(arr, offset);
			}
			// Sizes other than 6, 8 and 10 are decoded as the eight-byte form.
			return util.toDate(arr, offset);
		}
		public static DateTime toDateMS(byte[] arr, int offset)
		{
			DateTime dt = util.toDate(arr, offset);
			// Byte 9 holds the milliseconds digit that the centisecond byte cannot hold. The
			// overload of toArr that takes include_ms writes it as Millisecond % 10, so 123 ms is
			// stored as byte 7 = 12 and byte 9 = 3, and reads back as 120 + 3. Byte 8 is ignored
			// here. The array needs at least offset + 10 bytes.
			dt = dt.AddMilliseconds(arr[offset + 9]);
			return dt;
		}
		public static DateTime toDateuS(byte[] arr, int offset)
		{
			DateTime dt = util.toDate(arr, offset);
			// The two bytes after the eight date bytes are a sub-second count that is multiplied
			// by 10 to get 100 ns ticks, so it counts microseconds. For example, 250 adds 2500
			// ticks, which is 0.25 ms. With reverse set, a little-endian host reads byte 8 as the
			// high byte.
			double fraction = util.ToUInt16(arr, offset + 8, true);
			long ticks = (long)(fraction * 10.0);
			dt = dt.AddTicks(ticks);
			return dt;
		}

		public static byte[] toArr(DateTime date)
		{
			byte[] ret_arr = new byte[8];
			// Layout: century, year within century, month, day, hour, minute, second,
			// centiseconds. Each field is one byte, and the year is split so that it fits.
			ret_arr[0] = (byte)(date.Year / 100);
			ret_arr[1] = (byte)(date.Year % 100);
			ret_arr[2] = (byte)(date.Month);
			ret_arr[3] = (byte)(date.Day);
			ret_arr[4] = (byte)(date.Hour);
			ret_arr[5] = (byte)(date.Minute);
			ret_arr[6] = (byte)(date.Second);
			// The eight-byte layout holds only centiseconds, so the last milliseconds digit is
			// dropped: 999 ms is stored as 99 and reads back as 990.
			ret_arr[7] = (byte)(date.Millisecond / 10);
			return ret_arr;
		}

		public static byte[] toArr(DateTime date, bool include_ms)
		{
			if (!include_ms)
				return toArr(date);
			byte[] ret_arr = new byte[10];
			ret_arr[0] = (byte)(date.Year / 100);
			ret_arr[1] = (byte)(date.Year % 100);
			ret_arr[2] = (byte)(date.Month);
			ret_arr[3] = (byte)(date.Day);
			ret_arr[4] = (byte)(date.Hour);
			ret_arr[5] = (byte)(date.Minute);
			ret_arr[6] = (byte)(date.Second);
			ret_arr[7] = (byte)(date.Millisecond / 10);
			ret_arr[8] = 0;
			// Byte 8 is always written as zero, and byte 9 carries the last milliseconds digit,
			// which toDateMS adds back.
			ret_arr[9] = (byte)(date.Millisecond % 10);
			return ret_arr;
		}

	}


	/// <summary>
	/// A class that takes an array of bytes and helps you put them into
	/// a common set of C++ types and vice-versa.
	/// </summary>
	public class ByteParser
	{
		protected byte[] _data_arr;
		protected uint _size;

		/// <summary>
		/// A size of zero makes the next Parse pick the width from the remaining array length.
		/// </summary>
		public uint size
		{
			get { return _size; }
			set { _size = value; }
		}

		/// <summary>
		/// Return the parsed data as an unsigned 8-bit value.
		/// </summary>
		/// <returns>
		/// Returns zero with any error parsing the data.
		/// </returns>
		public byte ToUInt8()
		{
			if (_data_arr == null)
				return 0;
			byte val = 0;
			if (_size >= 1)
			{
				val = _data_arr[0];
			}
			return val;
		}
		/// <summary>
		/// Return the parsed data as an signed 8-bit value.
		/// </summary>
		/// <returns>
		/// Returns zero with any error parsing the data.
		/// </returns>
		public sbyte ToInt8()
		{
			if (_data_arr == null)
				return 0;
			sbyte val = 0;
			if (_size >= 1)
			{
				val = (sbyte)_data_arr[0];
			}
			return val;
		}
		/// <summary>
		/// Return the parsed data as an unsigned 16-bit value.
		/// </summary>
		/// <returns>
		/// Returns zero with any error parsing the data.
		/// </returns>
		public UInt16 ToUInt16()
		{
			if (_data_arr == null)
				return 0;
			UInt16 val = 0;
			if (_size >= 2)
			{
				byte[] arr = util.subarr(_data_arr, 0, 2);
				// BitConverter reads in host byte order. Any byte-order change has to be made by
				// Parse.
				val = BitConverter.ToUInt16(arr, 0);
			}
			return val;
		}
		/// <summary>
		/// Return the parsed data as a signed 16-bit value.
		/// </summary>
		/// <returns>
		/// Returns zero with any error parsing the data.
		/// </returns>
		public Int16 ToInt16()
		{
			if (_data_arr == null)
				return 0;
			Int16 val = 0;
			if (_size >= 2)
			{
				byte[] arr = util.subarr(_data_arr, 0, 2);
				val = BitConverter.ToInt16(arr, 0);
			}
			return val;
		}
		/// <summary>
		/// Return the parsed data as an unsigned 32-bit value.
		/// </summary>
		/// <returns>
		/// Returns zero with any error parsing the data.
		/// </returns>
		public uint ToUInt32()
		{
			if (_data_arr == null)
				return 0;
			uint val = 0;
			if (_size >= 4)
			{
				byte[] arr = util.subarr(_data_arr, 0, 4);
				val = BitConverter.ToUInt32(arr, 0);
			}
			return val;
		}
		/// <summary>
		/// Return the parsed data as a signed 32-bit value.
		/// </summary>
		/// <returns>
		/// Returns zero with any error parsing the data.
		/// </returns>
		public int ToInt32()
		{
			if (_data_arr == null)
				return 0;
			int val = 0;
			if (_size >= 4)
			{
				byte[] arr = util.subarr(_data_arr, 0, 4);
				val = BitConverter.ToInt32(arr, 0);
			}
			return val;
		}
		/// <summary>
		/// Return the parsed data as an unsigned 64-bit value.
		/// </summary>
		/// <returns>
		/// Returns zero with any error parsing the data.
		/// </returns>
		public UInt64 ToUInt64()
		{
			if (_data_arr == null)
				return 0;
			UInt64 val = 0;
			if (_size >= 8)
			{
				byte[] arr = util.subarr(_data_arr, 0, 8);
				val = BitConverter.ToUInt64(arr, 0);
			}
			return val;
		}
		/// <summary>
		/// Return the parsed data as a signed 64-bit value.
		/// </summary>
		/// <returns>
		/// Returns zero with any error parsing the data.
		/// </returns>
		public Int64 ToInt64()
		{
			if (_data_arr == null)
				return 0;
			Int64 val = 0;
			if (_size >= 8)
			{
				byte[] arr = util.subarr(_data_arr, 0, 8);
				val = BitConverter.ToInt64(arr, 0);
			}
			return val;
		}
		/// <summary>
		/// Return the parsed data as a 32-bit floating value.
		/// </summary>
		/// <returns>
		/// Returns zero with any error parsing the data.
		/// </returns>
		public float ToFloat()
		{
			if (_data_arr == null)
				return 0;
			float val = 0;
			if (_size >= 4)
			{
				byte[] arr = util.subarr(_data_arr, 0, 4);
				val = BitConverter.ToSingle(arr, 0);
			}
			return val;
		}
		/// <summary>
		/// Return the parsed data as a 64-bit floating value.
		/// </summary>
		/// <returns>
		/// Returns zero with any error parsing the data.
		/// </returns>
		public double ToDouble()
		{
			if (_data_arr == null)
				return 0;
			double val = 0;
			if (_size >= 8)
			{
				byte[] arr = util.subarr(_data_arr, 0, 8);
				val = BitConverter.ToDouble(arr, 0);
			}
			return val;
		}

		/// <summary>
		/// Returns a copy of the byte array used in the parse in the same order it was used.
		/// </summary>
		/// <returns>null on error.</returns>
		public byte[] ToArr()
		{
			return ToArr(false);
		}
		/// <summary>
		/// Returns a copy of the byte array used in the parse reversed if requested.
		/// </summary>
		/// <returns>null on error.</returns>
		public byte[] ToArr(bool msb)
		{
			if (_data_arr == null)
				return null;
			// Clone keeps callers from changing the parsed data, and reversal applies only to the
			// copy.
			byte[] arr = (byte[])_data_arr.Clone();
			if (msb)
			{
				Array.Reverse(arr);
			}
			return arr;
		}

		/// <summary>
		/// Returns the parsed hexidecimal byte array of the value in the ByteParser object.
		/// </summary>
		/// <returns></returns>
		public string ToHex()
		{
			if (_data_arr == null)
				return "";
			return util.toHex(_data_arr);
		}

		/// <summary>
		/// Returns the parsed byte array as an unsigned decimal string
		/// if it is 1, 2, 4 or 8 bytes long.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			if (_data_arr == null) 
				return "EMPTY";
			// Sizes other than 1, 2, 4 and 8 give "0". No parsed data gives "EMPTY".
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
		}

		/// <summary>
		/// Specify a number as a string.
		/// </summary>
		/// <param name="str"></param>
		public void Parse(string str)
		{
			// Decimal text is stored as an 8-byte value in host order. Text that does not parse
			// throws.
			_size = 8;
			ulong u64 = ulong.Parse(str);
			_data_arr = BitConverter.GetBytes(u64);
		}

		/// <summary>
		/// Allocate and copy the byte array.
		/// </summary>
		/// <param name="arr"></param>
		public void Parse(byte[] arr)
		{
			Parse(arr, 0, false);
		}

		/// <summary>
		/// Sets up the copy from the array using the current size.  The size
		/// is not adjusted to insure it doesn't go past the end of the array.
		/// </summary>
		/// <param name="arr"></param>
		/// <param name="offset"></param>
		public void Parse(byte[] arr, int offset)
		{
			Parse(arr, offset, false);
		}

		/// <summary>
		/// Setup the parse of the array with the desired array-offset and reverse preference.
		/// </summary>
		/// <param name="arr"></param>
		/// <param name="offset"></param>
		/// <param name="reverse"></param>
		public void Parse(byte[] arr, int offset, bool reverse)
		{
			// A null array or a negative offset returns without touching _data_arr, so any earlier
			// parse result stays in place.
			if ((arr == null) || (offset < 0))
				return;

			// A nonzero size is used as given. If it runs past the end of the array, subarr
			// returns null and every getter then yields zero.
			uint sz = 0;
			if (_size != 0)
				sz = _size;
			else
			{
				// Auto-determine a size
				sz = (uint)(arr.Length - offset);
				if (sz == 0)
					return;
				// Auto-sizing takes the largest of 8, 4, 2 or 1 bytes that fits in what remains.
				// Five bytes left gives 4.
				if (sz >= 8)
					sz = 8;
				else if (sz >= 4)
					sz = 4;
				else if (sz >= 2)
					sz = 2;
				else
					sz = 1;
			}
			// Reversal happens here, once. The getters then hand the bytes to BitConverter in host
			// order, so setting reverse on a little-endian host reads big-endian data: {0x12,
			// 0x34} gives 0x1234.
			if (reverse)
				_data_arr = util.subarrR(arr, offset, (int)sz);
			else
				_data_arr = util.subarr(arr, offset, (int)sz);
		}

		/// <summary>
		/// Returns a copy of the ByteParser object including a copy of its
		/// parsed data.
		/// </summary>
		/// <returns></returns>
		public ByteParser CopyOf()
		{
			ByteParser new_obj = new ByteParser();
			if (_data_arr != null)
				new_obj._data_arr = (byte[])this._data_arr.Clone();
			new_obj._size = this._size;
			return new_obj;
		}
	}

	public class SysUtil
	{
		public static string temp_path_override;

		/// <summary>
		/// This function checks the EXE folder for the existance of a file.
		/// </summary>
		/// <param name="filename">The file to look for.</param>
		/// <returns>True if the file exists, false if it doesn't exist.</returns>
		public static bool check_for_assembly(string filename)
		{
			// Looks next to the running executable, not in the current directory.
			bool exists = File.Exists(Application.StartupPath + "\\" + filename);
			return exists;
		}

        static Random _random;

		public static string get_temp_filename()
		{
			string temp_path;
			// Directory.Exists is false for null, so an unset override falls back to the TEMP
			// variable.
			if (Directory.Exists(temp_path_override))
			{
				temp_path = temp_path_override;
			}
			else
			{
				temp_path = System.Environment.GetEnvironmentVariable("TEMP");
				DirectoryInfo di = new DirectoryInfo(temp_path);
				temp_path = di.FullName;
			}
            if (_random == null) _random = new Random();
			// The timestamp plus eight hex digits of a random int keeps names created within the
			// same timestamp from colliding. One Random is created lazily and shared.
			string temp_file = RALDARA.Utilities.Conversion.TimeConverter.ToFilenameDateTime(RALDARA.Utilities.Diagnostic.HiResTime.Now, true) + util.toHex(_random.Next()) + ".tmp";
			string filename = util.make_filename(temp_path, temp_file);
			return filename;
		}

		public static string GetTempPath()
		{
			string ret_path = temp_path_override;
			// The override is returned only while that directory exists.
			if (!Directory.Exists(temp_path_override))
			{
				string temp_path = System.Environment.GetEnvironmentVariable("TEMP");
				DirectoryInfo di = new DirectoryInfo(temp_path);
				ret_path = di.FullName;
			}
			return ret_path;
		}

		public static bool GetIsCurrentUserAdmin()
		{
			bool admin_flag = false;
			System.Security.Principal.WindowsIdentity current_id = System.Security.Principal.WindowsIdentity.GetCurrent();
			System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(current_id);
			admin_flag = principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
			return admin_flag;
		}
	}


	public class AppUtil
	{
		[System.Runtime.InteropServices.DllImport("kernel32.dll")]
		public static extern bool Beep(int freq, int duration);

		/// <summary>
		/// Waits the given number of milliseconds while keeping the application responsive.
		/// </summary>
		/// <param name="ms_to_wait"></param>
		/// <returns></returns>
		public static int Wait(double ms_to_wait)
		{
			double start_time = RALDARA.Utilities.Diagnostic.StopWatch.Now();
			double end_time = start_time + ms_to_wait;
			// The do-while runs at least once, so a zero or negative wait still sleeps about 1 ms
			// and pumps messages.
			do
			{
				System.Threading.Thread.Sleep(1);
				// Pumping messages keeps the UI responsive, but it also lets event handlers run,
				// including ones that call back into the caller, while the wait is in progress.
				Application.DoEvents();
			} while (RALDARA.Utilities.Diagnostic.StopWatch.Now() < end_time);
			return 1;
		}

		/// <summary>
		/// Formats an App Version String from an assembly.
		/// </summary>
		/// <param name="t_assembly"></param>
		/// <param name="debug"></param>
		/// <returns></returns>
		public static string BuildAppVersionString(Assembly t_assembly, bool debug)
		{
			Version ver = t_assembly.GetName().Version;
			string tagline = (debug ? "[Debug] " : "") + "v" + ver.Major.ToString("0") + "." + ver.Minor.ToString("00") + "." + ver.Build.ToString("0000") + "." + ver.Revision.ToString("0000");
			return tagline;
		}

		/// <summary>
		/// Returns an assembly's version tag string.
		/// </summary>
		/// <returns></returns>
		public static string BuildAppVersionString()
		{
			Assembly t_assembly = Assembly.GetEntryAssembly();
			string tagline = BuildAppVersionString(t_assembly, false);
			return tagline;
		}


		/// <summary>
		/// Obtains the date a project was built.
		/// </summary>
		/// <param name="assm"></param>
		/// <returns></returns>
		public static string GetBuildInfo_BuildDate(Assembly assm)
		{
			string build_date = null;
			string assm_name = assm.GetName().Name;
			// The type name match ignores case. Without a "<assembly name>.BuildInfo" type that
			// has a public static BUILDDATE field, the result is null.
			Type build_info = assm.GetType(assm_name + ".BuildInfo", false, true);
			if (build_info != null)
			{
				FieldInfo field_info = build_info.GetField("BUILDDATE");
				if (field_info != null)
					build_date = field_info.GetValue(null).ToString();
			}
			return build_date;
		}


		public static string CondenseStackTrace(string stack_trace)
		{
			string condensed_trace = "";
			string[] lines = RALDARA.Utilities.StringUtils.SplitString(stack_trace, "\n");
			bool found_system = false;
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i];
				// Every line in a run of consecutive "   at System." frames is set to null. When
				// the run ends, the line just before the first non-system line becomes the single
				// "   at --system--" marker.
				if (line.StartsWith("   at System."))
				{
					if (found_system)
					{
					}
					else
					{
						found_system = true;
					}
					line = null;
				}
				else
				{
					if (found_system)
					{
						// i - 1 is the last line of the run that just ended. For A, Sys1, Sys2, B
						// the result is A, null, marker, B.
						lines[i - 1] = "   at --system--";
						found_system = false;
					}
				}
				lines[i] = line;
			}
			if (found_system)
			{
				// A run that reaches the end of the trace puts its marker on the last line.
				lines[lines.Length - 1] = "   at --system--";
				found_system = false;
			}
			condensed_trace = StringUtils.Concatinate(lines, "\n", true);
			return condensed_trace;
		}

	}

	public static class ReflectUtil
	{
		public static string GetStackLocation(int depth, int iterations, bool include_system)
		{
			// Frame 0 is this method, so depth is counted from here.
			StackTrace st = new StackTrace(true);
			string full_path = "";
			bool system = false;
			StackFrame sf = st.GetFrame(depth);
			MethodBase method = sf.GetMethod();
			full_path += method.ReflectedType.ToString();
			full_path += ":" + method.ToString();
			// An iterations of -1, or a count that goes past the stack, means every remaining
			// frame from depth onward.
			if ((iterations == -1) || (depth + iterations > st.FrameCount))
				iterations = st.FrameCount - depth;
			for (int i = (depth + 1); i < (depth + iterations); i++)
			{
				sf = st.GetFrame(i);
				method = sf.GetMethod();
				// Only namespaces that start with "System." match, and a run of such frames adds
				// just one "system > " marker.
				if (!include_system && method.ReflectedType.Namespace.StartsWith("System."))
				{
					if (!system)
					{
						full_path = "system > " + full_path;
						system = true;
					}
				}
				else
				{
					// Each outer frame is prepended, so callers read left to right ending with the
					// frame at depth. Only the first frame gets its full type name and signature.
					full_path = ":" + method.Name + " > " + full_path;
					full_path = method.ReflectedType.Name + full_path;
					system = false;
				}
			}
			return full_path;
		}
	}




}
