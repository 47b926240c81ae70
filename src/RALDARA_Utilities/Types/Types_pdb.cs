/*
 * Holds a six-byte date-time stamp with one byte per field, in the order year, month, day, hour,
 * minute, second, and the year counted from 2000. Static and instance readers fill it from a
 * BinaryReader or a byte array, ToArr writes the same order back, and ToDateTime masks off the
 * high bits of each field before building a DateTime.
 */
using System;
using System.IO;

using RALDARA.Utilities;
using RALDARA.Utilities.Conversion;

namespace RALDARA.Utilities.Types
{
	/// <summary>
	/// Six byte timestamp with seconds for places like Rugged GPS
	/// Year-Month-Day Hour-Minute-Second, note that the year is offset by 2000
	/// </summary>
	public struct Timestamp_6byte
	{
		public static Timestamp_6byte FromBinaryReaderS( BinaryReader br )
		{
			Timestamp_6byte result = new Timestamp_6byte();
			result.FromBinaryReader( br );
			return result;
		}

		public static Timestamp_6byte FromArrS( byte[] arr )
		{
			Timestamp_6byte result = new Timestamp_6byte( );
			result.FromArr( arr );
			return result;
		}


		public byte year;
		public byte month;
		public byte day;

		public byte hour;
		public byte minute;
		public byte second;

		/// <summary>
		/// Gives the timestamp as a formatted date and time string
		/// </summary>
		/// <returns>string representing date</returns>
		public override string ToString()
		{
			string result = TimeConverter.ToDateTimeStr( ToDateTime(  ) );
			return result;
		}

		public void MaskFields()
		{
			year &= 0x7F;
			month &= 0x0F;
			day &= 0x1F;
			hour &= 0x3F;
			minute &= 0x3F;
			second &= 0x3F;
		}

		public DateTime ToDateTime(  )
		{
			DateTime result;

			try
			{
				// Copying the struct lets the masking leave the stored bytes unchanged; for
				// example, a year byte of 24 gives 2024.
				Timestamp_6byte v = this;
				v.MaskFields(  );
				result = new DateTime(2000+v.year, v.month, v.day, v.hour, v.minute, v.second, 0);
			}
			catch( Exception )
			{
				// Out-of-range values, such as month 0 or 13 after masking, make DateTime throw,
				// so the minimum date is returned instead.
				result = new DateTime(1, 1, 1);
			}
			return result;
		}

		public byte[] ToArr()
		{
			byte[] result = new byte[6];
			result[0] = year;
			result[1] = month;
			result[2] = day;

			result[3] = hour;
			result[4] = minute;
			result[5] = second;
			return result;
		}
			
		public void FromArr( byte[] arr )
		{
			year = arr[0];
			month = arr[1];
			day = arr[2];

			hour = arr[3];
			minute = arr[4];
			second = arr[5];
		}
			
		public void FromArr( byte[] arr, int offset )
		{
			// Reads the six bytes starting at offset, so arr needs at least offset+6 elements.
			year = arr[0+offset];
			month = arr[1+offset];
			day = arr[2+offset];

			hour = arr[3+offset];
			minute = arr[4+offset];
			second = arr[5+offset];
		}

		public void FromBinaryReader( BinaryReader br )
		{
			year = br.ReadByte(  );
			month = br.ReadByte(  );
			day = br.ReadByte(  );

			hour = br.ReadByte(  );
			minute = br.ReadByte(  );
			second = br.ReadByte(  );
		}
	}

}
