/*
 * Wraps a 4-byte value kept as a raw byte array, with implicit conversions to and from int and
 * uint through util helpers, plus ITypeSerializer stream reads and writes.
 */
using System.IO;
using RALDARA.Utilities.Conversion;

namespace RALDARA.Utilities.Types
{
	//
	//	TYPES
	//

	//	4-byte unsigned integer that is internally stored in LSW format 
	public struct LSW_4b : ITypeSerializer
	{
		/// <summary>
		/// Null in a default struct until a conversion or a read sets it.
		/// </summary>
		private byte[] _data;

		public static implicit	operator int(LSW_4b	rhs)
		{
			int	temp	= util.ToInt32(rhs._data, 0, false);
			return temp;
		}
		public static	implicit operator	uint(LSW_4b	rhs)
		{
			uint temp	= util.ToUInt32(rhs._data, 0,	false);
			return temp;
		}
		public static	implicit operator	LSW_4b(int rhs)
		{
			LSW_4b temp;
			temp._data = util.toArr(rhs, false);
			return temp;
		}
		public static	implicit operator	LSW_4b(uint	rhs)
		{
			LSW_4b temp;
			temp._data	= util.toArr(rhs, false);
			return temp;
		}

		public override string	ToString()
		{
			return ((uint)this).ToString();
		}

		public void	ReadStream(System.IO.BinaryReader	br)
		{
			_data	= br.ReadBytes(4);
		}

		public void ReadStreamMSB(System.IO.BinaryReader br)
		{
			// Swaps the bytes within each 2-byte half: stream bytes b0 b1 b2 b3 are kept as b1 b0
			// b3 b2.
			byte[] temp = new byte[4];
			
			_data	= br.ReadBytes(4);
			temp[0] = _data[1];
			temp[1] = _data[0];
			temp[2] = _data[3];
			temp[3] = _data[2];
			_data = temp;
		}

		public void	WriteStream(System.IO.BinaryWriter	bw)
		{
			bw.Write(_data);
		}

		public void WriteStreamMSB(System.IO.BinaryWriter bw)
		{
			// Applies the same swap, so it restores the stream order that ReadStreamMSB read.
			byte[] temp = new byte[4];
			temp[0] = _data[1];
			temp[1] = _data[0];
			temp[2] = _data[3];
			temp[3] = _data[2];
			bw.Write(temp);
		}
	}
}
