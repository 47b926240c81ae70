/*
 * Holds a percentage as a float but converts and serializes it as a 16-bit unsigned count of
 * hundredths, so 0 to 655.35 fits. Conversions from double and float round to hundredths and then
 * go through the ushort constructor. The stream methods write or read that ushort either with the
 * BinaryWriter/BinaryReader defaults or through util helpers called with a true flag.
 */
using System;
using System.IO;

namespace RALDARA.Utilities.Types
{
    // SHORT UINT
    // Short unsigned fixed-point value with 2 decimal places; max value = 65535/100 = 655.35
    public struct Percentage_2b : ITypeSerializer
    {
        public float percent;

        // IMPLICIT CASTS
        public static implicit operator double(Percentage_2b rhs)
        {
            double lhs = rhs.percent;

            return lhs;
        }

        public static implicit operator float(Percentage_2b rhs)
        {
            float lhs = (float)rhs.percent;

            return lhs;
        }

        public static implicit operator ushort(Percentage_2b rhs)
        {
            // Rounds to the nearest hundredth before truncating to ushort, so 12.34f gives 1234
            // even if the float product is slightly under 1234.
            ushort lhs = (ushort)Math.Round(rhs.percent * 100);

            return lhs;
        }

        // IMPLICIT CASTS
        public static implicit operator Percentage_2b(double rhs)
        {
            // Math.Round rounds halves to even, so 0.125 becomes 12.5, then 12, and is stored as
            // 0.12.
            Percentage_2b lhs = new Percentage_2b((ushort)Math.Round(rhs * 100));

            return lhs;
        }

        public static implicit operator Percentage_2b(float rhs)
        {
            Percentage_2b lhs = new Percentage_2b((ushort)Math.Round(rhs * 100));

            return lhs;
        }

        public static implicit operator Percentage_2b(ushort rhs)
        {
            Percentage_2b lhs = new Percentage_2b(rhs);

            return lhs;
        }

        // unit formatting (string)
        public override string ToString()
        {
            // Always shows two decimals, so 12.34 prints as "12.34%".
            return percent.ToString("0.00") + "%";
        }

        //--- Consturctors ---//
        // Default
        public Percentage_2b(ushort val)
        {
            percent = val / 100.0f;
        }

        //--- Serialization Methods ---//
        public void ReadStream(BinaryReader br)
        {
            ushort tmp = br.ReadUInt16();
            // Restores the value from hundredths, so a stored 1234 reads back as 12.34.
            percent = tmp / 100.0f;
        }

        public void ReadStreamMSB(BinaryReader br)
        {
            byte[] buffer = br.ReadBytes(2);
            ushort tmp = util.ToUInt16(buffer, 0, true);
            percent = tmp / 100.0f;
        }

        public void WriteStream(BinaryWriter bw)
        {
            ushort tmp = (ushort)Math.Round(percent * 100);
            bw.Write(tmp);
        }

        public void WriteStreamMSB(BinaryWriter bw)
        {
            ushort tmp = (ushort)Math.Round(percent * 100);
            byte[] val = util.toArr(tmp, true);
            bw.Write(val);
        }
    }
}
