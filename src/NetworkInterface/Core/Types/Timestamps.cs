/*
 * Holds an eight-byte timestamp made of century, two-digit year, month, day, hour, minute, second
 * and hundredths. It is read from or written to byte arrays and binary streams in that field
 * order, and converts to DateTime and to bracketed text via TimeConverter.
 */
using System;
using System.IO;

using RALDARA.Utilities.Conversion;
namespace RALDARA.Utilities.Types {

    /// <summary>
    /// The declaration order of the fields is the byte order used by ToArr, FromArr and
    /// FromBinaryReader.
    /// </summary>
    public struct Timestamp_8byte {
    
        public byte century;
        public byte year;
        public byte month;
        public byte day;
        public byte hour;
        public byte minute;
        public byte second;
        public byte centisec;

        /////////////////////////////////////////////////
        public override string ToString() {
            string tempstr = TimeConverter.ToDateTimeStr(ToDateTime());
            return tempstr;
        }
        /////////////////////////////////////////////////
        public void MaskFields() {
            // Keeps only the low bits each field can use: 7 for century, year and hundredths, 4
            // for month, 5 for day, and 6 for hour, minute and second. Higher bits are cleared in
            // place.
            century &= 0x7F;
            year    &= 0x7F;
            month   &= 0x0F;
            day     &= 0x1F;
            hour    &= 0x3F;
            minute  &= 0x3F;
            second  &= 0x3F;
            centisec&= 0x7F;
        }
        /////////////////////////////////////////////////
        public System.DateTime ToDateTime() {
            Timestamp_8byte time;
            System.DateTime ret_dt;
            try {
                // Assigning a struct copies it, so masking changes the copy and leaves this
                // instance's bytes intact.
                time = this;
                time.MaskFields();
                // The year is century * 100 + year and milliseconds are hundredths * 10; for
                // example, hundredths 50 give 500 ms.
                ret_dt = new System.DateTime(time.century * 100 + time.year,
                                             time.month,
                                             time.day,
                                             time.hour,
                                             time.minute,
                                             time.second,
                                             time.centisec * 10);
            } catch (Exception) {
                // Any value DateTime rejects, such as month 0 or 13 or hundredths above 99 (1000
                // ms or more), yields DateTime(1,1,1) instead of an exception.
                ret_dt = new System.DateTime(1, 1, 1, 0, 0, 0, 0);
            }
            return ret_dt;
        }
        /////////////////////////////////////////////////
        public byte[] ToArr() {
            byte[] arr = new byte[8];
            arr[0] = century;
            arr[1] = year;
            arr[2] = month;
            arr[3] = day;
            arr[4] = hour;
            arr[5] = minute;
            arr[6] = second;
            arr[7] = centisec;
            return arr;
        }
        ////////////////////////////////////////////////
        public void FromArr(byte[] arr) {
            // arr needs at least 8 bytes; no masking is applied on input.
            century = arr[0];
            year    = arr[1];
            month   = arr[2];
            day     = arr[3];
            hour    = arr[4];
            minute  = arr[5];
            second  = arr[6];
            centisec= arr[7];
        }
        ////////////////////////////////////////////////
        public void FromArr(byte[] arr, int offset) {
            // Reads arr[offset] through arr[offset + 7], so offset + 8 must not exceed the array
            // length.
            century = arr[offset];
            year    = arr[1 + offset];
            month   = arr[2 + offset];
            day     = arr[3 + offset];
            hour    = arr[4 + offset];
            minute  = arr[5 + offset];
            second  = arr[6 + offset];
            centisec= arr[7 + offset];
        }
        ////////////////////////////////////////////////
        public void FromBinaryReader(BinaryReader br) {
            // Consumes exactly eight bytes from the reader's current position; ReadByte throws
            // EndOfStreamException if the stream ends first.
            century = br.ReadByte();
            year    = br.ReadByte();
            month   = br.ReadByte();
            day     = br.ReadByte();
            hour    = br.ReadByte();
            minute  = br.ReadByte();
            second  = br.ReadByte();
            centisec= br.ReadByte();
        }
        ////////////////////////////////////////////////
        public static Timestamp_8byte FromBinaryReaderS(BinaryReader br) {
            Timestamp_8byte ret_val = new Timestamp_8byte();
            ret_val.FromBinaryReader(br);
            return ret_val;
        }
        ////////////////////////////////////////////////
        public static Timestamp_8byte FromArrS(byte[] arr) {
            Timestamp_8byte ret_val = new Timestamp_8byte();
            ret_val.FromArr(arr);
            return ret_val;
        }
    };


} // End namespace RALDARA.Utilities.Types
