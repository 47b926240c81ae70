/*
 * Provides a table-driven reflected CRC-16 (polynomial 0xA001, start 0xFFFF, no final XOR), an
 * 8-bit two's-complement LRC, and parsing of hex ASCII digits. The static constructor fills the
 * CRC table before any member runs, and calcCRC16 rebuilds it only if the built flag is false.
 */
using System;

namespace RALDARA.Utilities.IO
{
	/// <summary>
	/// CRC16
	/// </summary>
	public class CommUtilities
	{
		private static UInt16[] crctable;
		private static bool crctablebuit;

		
		static CommUtilities()
		{
			crctablebuit=false;
			crc16_init();
		}
		
		private static void crc16_init()
		{
			crctable = new UInt16[256];
			
			for (UInt16 j = 0; j < 256; j ++)
			{
				// Odd-parity bytes add 0xC001 to j<<6 ^ j<<7: j = 1 gives 0xC0C1, and j = 3 (even
				// parity) gives 0x0140.
				if (parity((byte)j) == 1)
				{  
					crctable[j] = (UInt16)(0xC001 ^ (UInt16)((UInt16)j << 6) ^ (UInt16)((UInt16)j << 7));
				}
				else
				{  
					crctable[j] = (UInt16)((UInt16)((UInt16)j << 6) ^ (UInt16)((UInt16)j << 7));
				}
			}
			crctablebuit=true;
		}
		
		private static int parity(byte bvalue)
		{
			int i, v;
			v = 0;        
	        for (i = 0; i < 8; i++)       
		    { 
		    	if ((bvalue & (1<<i)) != 0) v += 1;
		    }
		    return v & 0x01;
		}
		
		public static UInt16 calcCRC16(byte[] message, UInt32 messageLength)
		{
			if(!crctablebuit) crc16_init();
			
			UInt16 result = 0xFFFF;
			UInt32 nleft = messageLength;
			UInt32 ptr = 0;
			while(nleft-- != 0)
			{
				// Each byte is XORed with the low register byte to pick an entry, which is then
				// XORed into the register shifted right 8.
				result = (UInt16)((result >> 8) ^ crctable[message[ptr] ^ (result & 0xFF)]);
				ptr++;
			}
			return (UInt16)(result);
		}
						
		public static byte LRC8(byte[] buffer, int length)
		{
			byte lrc = 0;

			for (int i = 0; i < length; i++)
			{
				lrc =(byte)((lrc + buffer[i]) % 256);
			}

			// Two's complement of the sum, so all bytes plus the LRC total 0 mod 256; e.g. 0x01,
			// 0x02 give 0xFD.
			lrc =(byte)((~lrc+1) % 256);
			
			return (byte)lrc;
		}
		
		public static byte HexASCIIPairtoByte(byte[] data, int start)
		{
			return (byte)HexASCIItoUint(data, start, 2);
		}
		
		public static UInt32 HexASCIItoUint(byte[] data, int start, int length)
		{
			UInt32[] digit = new UInt32[length];
			for(int c=0; c<length; c++)
			{
				// Only '0'-'9' and uppercase 'A'-'F' are recognized; any other byte leaves its
				// digit 0.
				UInt32 val = data[c + start];

				//if between 0-9
				if(val >= 0x30 && val <= 0x39)
				{
					digit[c] = val - 0x30;
				}
				//if between A-F
				else if(val >= 0x41 && val <= 0x46)
				{
					digit[c] = val - 0x41 + 0xA;
				}
			}
			
			// Lengths 1, 2, 4, 6 and 8 are assembled most significant digit first, so "1A" gives
			// 26; any other length returns 0.
			if(length == 1)
			{
				return digit[0];
			}
			else if(length == 2)
			{
				return digit[0] * 16 + digit[1];
			}
			else if(length == 4)
			{
				return digit[0] * 16 * 16 * 16 + digit[1] * 16 * 16 + digit[2] * 16 + digit[3];			
			}
			else if(length == 6)
			{
				return digit[0] * (UInt32)System.Math.Pow(2, 20) + digit[1] * (UInt32)System.Math.Pow(2, 16) + digit[2] * 16 * 16 * 16 + digit[3] * 16 * 16 + digit[4] * 16 + digit[5];			
			}
			else if(length == 8)
			{
				return digit[0] * (UInt32)System.Math.Pow(2,28) + digit[1] * (UInt32)System.Math.Pow(2, 24) + digit[2] * (UInt32)System.Math.Pow(2, 20) + digit[3] * (UInt32)System.Math.Pow(2, 16) + digit[4] * 16 * 16 * 16 + digit[5] * 16 * 16 + digit[6] * 16 + digit[7];			
			}
		
			return 0;
		}

	}
}
