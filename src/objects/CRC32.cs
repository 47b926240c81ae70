/*
 * Computes a bit-reflected CRC-32 over buf[offset..offset+length) with polynomial 0xEDB88320,
 * starting from 0xFFFFFFFF or a given seed and inverting the result; e.g. "123456789" gives
 * 0xCBF43926. The lookup table is built on first use.
 */
using	System;

namespace RALDARA.Utilities.Checksum
{
	public class CRC32
	{
        public const UInt32	DEFAULT_SEED	= 0xffffffff;

		private static bool _suppress_invert = false;
		
		private static UInt32[] _table_crc32;
		
		static public UInt32 ComputeCRC32(byte[]	buf, int	offset, int	length)
		{
			UInt32	crc;

			crc	= ComputeCRC32(buf, offset, length, DEFAULT_SEED);

			return crc;
		}

		public static UInt32 ComputeCRC32(byte[]	buf, int	offset, int	length, UInt32	seed)
		{
			if(_table_crc32 == null)
				_init_table_crc32();
			
			UInt32	crc			= seed;
			UInt32	_table_index;

			for (int	i = offset; i < offset + length; i++)
			{
				// The low register byte XOR the input byte picks the entry; the register then
				// shifts right 8 and XORs that entry in.
				_table_index = ( (UInt32)	(crc & 0x00000000000000FF) ^ buf[i]);
				crc = ((UInt32) (crc & 0xFFFFFF00)) >> 8;
				crc =	crc & 0xFFFFFF;
				crc ^= _table_crc32[_table_index];
			}
			if(!_suppress_invert)
				crc =	~crc;
			
			return crc;
		}



		private static void _init_table_crc32()
		{
			const UInt32	polynomial = 0xedb88320;

			_table_crc32 =	new UInt32[256];
			UInt32 crc_next = 0;
			for (UInt32	i = 0; i	< 256; i++)
			{
				// Each entry is i put through eight shift-and-conditional-XOR rounds; e.g. 128
				// yields 0xEDB88320.
				crc_next = i;
				for ( UInt32 j = 8; j >	0; j--)
				{
					if ((crc_next & 1) != 0)
					{
						crc_next =	((UInt32) (crc_next &	0xFFFFFFFE)) >> 1;
						crc_next =	crc_next & 0x7FFFFFFF;
						crc_next ^= polynomial;

					}
					else
					{
						crc_next =	((UInt32) (crc_next &	0xFFFFFFFE)) >> 1;
						crc_next =	crc_next & 0x7FFFFFFF;
 
					}
				}

				_table_crc32[i] =	crc_next;
			}
		}
	}
}
