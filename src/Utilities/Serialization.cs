using System;
using System.IO;
using System.Text;

namespace FlaxClient.Utilities
{
    /// <summary>
    /// General purpose data serialization utilities.
    /// </summary>
    internal static class Serialization
    {
        /// <summary>
        /// Writes the new line character to the output stream.
        /// </summary>
        /// <param name="fs"></param>
        public static void WriteLine(this Stream fs)
        {
            // Byte 10 is a line feed alone; no carriage return is written.
            fs.WriteByte(10);
        }

        /// <summary>
        /// Writes text and new line data to the output stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="data"></param>
        public static void WriteLine(this Stream fs, String data)
        {
            // Each char is written as one byte, its low 8 bits, with no length prefix or
            // terminator.
            for (int i = 0; i < data.Length; i++)
            {
                fs.WriteByte((byte)data[i]);
            }
            fs.WriteByte(10);
        }

        /// <summary>
        /// Writes text data tos the output stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="data"></param>
        public static void WriteText(this Stream fs, String data)
        {
            // Same one-byte-per-char form as WriteLine, without the trailing line feed. ReadText
            // reads it back up to a given length or a zero byte.
            for (int i = 0; i < data.Length; i++)
            {
                fs.WriteByte((byte)data[i]);
            }
        }

        /// <summary>
        /// Writes char data to the output stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="data"></param>
        public static void Write(this Stream fs, char data)
        {
            // Only the low 8 bits of the char are written.
            fs.WriteByte((byte)data);
        }

        /// <summary>
        /// Writes string data to the output stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="data"></param>
        public static void WriteUTF8(this Stream fs, String data)
        {
            // Null and empty both write a zero length and no bytes, so both read back as
            // string.Empty. The literal 0 binds to the Int32 overload, giving a 4-byte prefix.
            if (string.IsNullOrEmpty(data))
            {
                fs.Write(0);
                return;
            }
            // The prefix counts UTF-8 bytes, not chars: "é" is one char but writes length 2.
            var arr = Encoding.UTF8.GetBytes(data);
            fs.Write(arr.Length);
            fs.Write(arr, 0, arr.Length);
        }

        /// <summary>
        /// Writes string data with custom char offset to the output stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        public static void WriteUTF8(this Stream fs, String data, byte offset)
        {
            if (string.IsNullOrEmpty(data))
            {
                fs.Write(0);
                return;
            }
            var arr = Encoding.UTF8.GetBytes(data);
            // The length is the byte count before shifting; the shift does not change it.
            int len = arr.Length;
            fs.Write(len);
            // Byte addition wraps modulo 256: with offset 10, byte 250 becomes 4. ReadStringUTF8
            // with the same offset subtracts it and wraps back to 250.
            for (int i = 0; i < len; i++)
                arr[i] += offset;
            fs.Write(arr, 0, len);
        }

        /// <summary>
        /// Writes bool data to the output stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="value"></param>
        public static void Write(this Stream fs, bool value)
        {
            fs.WriteByte((byte)(value ? 1 : 0));
        }

        /// <summary>
        /// Writes Int16 data to the output stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="value"></param>
        public static void Write(this Stream fs, Int16 value)
        {
            // BitConverter uses the machine's byte order, little-endian on x86 and x64. Every
            // reader here uses the same order, so data written and read on such a machine matches.
            byte[] arr = BitConverter.GetBytes(value);
            fs.Write(arr, 0, 2);
        }

        /// <summary>
        /// Writes UInt16 data to the output stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="value"></param>
        public static void Write(this Stream fs, UInt16 value)
        {
            byte[] arr = BitConverter.GetBytes(value);
            fs.Write(arr, 0, 2);
        }

        /// <summary>
        /// Writes Int32 data to the output stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="value"></param>
        public static void Write(this Stream fs, Int32 value)
        {
            byte[] arr = BitConverter.GetBytes(value);
            fs.Write(arr, 0, 4);
        }

        /// <summary>
        /// Writes UInt32 data to the output stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="value"></param>
        public static void Write(this Stream fs, UInt32 value)
        {
            byte[] arr = BitConverter.GetBytes(value);
            fs.Write(arr, 0, 4);
        }

        /// <summary>
        /// Writes Int64 data to the output stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="value"></param>
        public static void Write(this Stream fs, Int64 value)
        {
            byte[] arr = BitConverter.GetBytes(value);
            fs.Write(arr, 0, 8);
        }

        /// <summary>
        /// Writes single-precision floating point value to the output stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="value"></param>
        public static void Write(this Stream fs, float value)
        {
            byte[] arr = BitConverter.GetBytes(value);
            fs.Write(arr, 0, 4);
        }

        /// <summary>
        /// Writes array of single-precision floating point values to the output stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="val"></param>
        public static void Write(this Stream fs, float[] val)
        {
            // No count is written; the reader must pass the element count to ReadFloats.
            for (int i = 0; i < val.Length; i++)
            {
                byte[] arr = BitConverter.GetBytes(val[i]);
                fs.Write(arr, 0, 4);
            }
        }

        /// <summary>
        /// Writes double-precision floating point value to the output stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="val"></param>
        public static void Write(this Stream fs, double val)
        {
            byte[] arr = BitConverter.GetBytes(val);
            fs.Write(arr, 0, 8);
        }

        /// <summary>
        /// Writes DateTime value to the output stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="val"></param>
        public static void Write(this Stream fs, DateTime val)
        {
            // ToBinary keeps the DateTimeKind with the ticks, so ReadDateTime can restore it
            // through FromBinary.
            byte[] arr = BitConverter.GetBytes(val.ToBinary());
            fs.Write(arr, 0, 8);
        }

        /// <summary>
        /// Writes GUID value to the output stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="val"></param>
        public static void Write(this Stream fs, Guid val)
        {
            // ToByteArray gives 16 bytes in the layout the Guid(byte[]) constructor in ReadGuid
            // expects.
            byte[] arr = val.ToByteArray();
            fs.Write(arr, 0, 16);
        }

        /// <summary>
        /// Writes array of GUIDs to the output stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="val"></param>
        public static void Write(this Stream fs, Guid[] val)
        {
            // Null and empty arrays both write count 0 and read back as an empty array, never
            // null.
            if (val == null || val.Length < 1)
            {
                fs.Write(0);
                return;
            }
            fs.Write(val.Length);
            for (int i = 0; i < val.Length; i++)
            {
                byte[] arr = val[i].ToByteArray();
                fs.Write(arr, 0, 16);
            }
        }

        /// <summary>
        /// Writes TimeSpan value to the output stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="val"></param>
        public static void Write(this Stream fs, TimeSpan val)
        {
            // Stored as the 64-bit tick count: 1.5 seconds is 15,000,000 ticks.
            byte[] arr = BitConverter.GetBytes(val.Ticks);
            fs.Write(arr, 0, 8);
        }

        /// <summary>
        /// Reads string value from the input stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static String ReadText(this Stream fs, int length)
        {
            string value = string.Empty;
            // Reads at most length bytes. A zero byte acts as a terminator and -1 marks end of
            // stream; both end the read early and neither is added to the result.
            while (fs.CanRead && length > 0)
            {
                int v = fs.ReadByte();
                if (v <= 0)
                    break;
                // Each byte maps to the char with the same code, the inverse of WriteText.
                value += ((char)v).ToString();
                length--;
            }
            return value;
        }

        /// <summary>
        /// Fills the array, calling Read again while the stream (a network one, for example) returns
        /// fewer bytes. Only the end of the stream leaves the rest unread.
        /// </summary>
        private static void ReadAll(this Stream fs, byte[] arr)
        {
            int read = 0, last;
            while (read < arr.Length && (last = fs.Read(arr, read, arr.Length - read)) > 0)
                read += last;
        }

        /// <summary>
        /// Reads string value from the input stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public static String ReadStringUTF8(this Stream fs)
        {
            // Expects the Int32 byte-count prefix written by WriteUTF8.
            int length = fs.ReadInt();
            if (length == 0)
                return string.Empty;
            byte[] arr = new byte[length];
            fs.ReadAll(arr);
            return Encoding.UTF8.GetString(arr);
        }

        /// <summary>
        /// Reads string value from the input stream with custom char offset.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static String ReadStringUTF8(this Stream fs, byte offset)
        {
            int length = fs.ReadInt();
            if (length <= 0)
                return string.Empty;
            byte[] arr = new byte[length];
            fs.ReadAll(arr);
            // Undoes the shift from WriteUTF8(data, offset); the offset must match or the bytes
            // decode as different text.
            for (int i = 0; i < length; i++)
                arr[i] -= offset;
            return Encoding.UTF8.GetString(arr);
        }

        /// <summary>
        /// Reads boolean value from the input stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public static bool ReadBool(this Stream fs)
        {
            // Only byte 1 is true; any other byte, and -1 at end of stream, gives false.
            return fs.ReadByte() == 1;
        }

        /// <summary>
        /// Reads Int16 value from the input stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public static Int16 ReadShort(this Stream fs)
        {
            byte[] arr = new byte[2];
            fs.ReadAll(arr);
            return BitConverter.ToInt16(arr, 0);
        }

        /// <summary>
        /// Reads UInt16 value from the input stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public static UInt16 ReadUShort(this Stream fs)
        {
            byte[] arr = new byte[2];
            fs.ReadAll(arr);
            return BitConverter.ToUInt16(arr, 0);
        }

        /// <summary>
        /// Reads Int32 value from the input stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public static Int32 ReadInt(this Stream fs)
        {
            byte[] arr = new byte[4];
            fs.ReadAll(arr);
            return BitConverter.ToInt32(arr, 0);
        }

        /// <summary>
        /// Reads UInt32 value from the input stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public static UInt32 ReadUInt(this Stream fs)
        {
            byte[] arr = new byte[4];
            fs.ReadAll(arr);
            return BitConverter.ToUInt32(arr, 0);
        }

        /// <summary>
        /// Reads UInt64 value from the input stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public static UInt64 ReadULong(this Stream fs)
        {
            byte[] arr = new byte[8];
            fs.ReadAll(arr);
            return BitConverter.ToUInt64(arr, 0);
        }

        /// <summary>
        /// Reads Int64 value from the input stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public static Int64 ReadLong(this Stream fs)
        {
            byte[] arr = new byte[8];
            fs.ReadAll(arr);
            return BitConverter.ToInt64(arr, 0);
        }

        /// <summary>
        /// Reads single-precision floating point value from the input stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public static unsafe float ReadFloat(this Stream fs)
        {
            byte[] arr = new byte[4];
            fs.ReadAll(arr);
            // Reinterprets the four bytes in native order, the layout BitConverter.GetBytes(float)
            // produces.
            fixed (byte* arrb = arr)
                return *((float*)arrb);
        }

        /// <summary>
        /// Reads array of single-precision floating point values from the input stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static unsafe float[] ReadFloats(this Stream fs, uint size)
        {
            var result = new float[size];
            // One buffer is reused for every element. size must be the count the writer used,
            // since Write(float[]) stores none.
            byte[] arr = new byte[4];
            for (var i = 0; i < size; i++)
            {
                fs.ReadAll(arr);
                fixed (byte* arrb = arr)
                    result[i] = *((float*)arrb);
            }
            return result;
        }

        /// <summary>
        /// Reads double-precision floating point value from the input stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public static double ReadDouble(this Stream fs)
        {
            byte[] arr = new byte[8];
            fs.ReadAll(arr);
            return BitConverter.ToDouble(arr, 0);
        }

        /// <summary>
        /// Reads DateTime value from the input stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public static DateTime ReadDateTime(this Stream fs)
        {
            byte[] arr = new byte[8];
            fs.ReadAll(arr);
            return DateTime.FromBinary(BitConverter.ToInt64(arr, 0));
        }

        /// <summary>
        /// Reads GUID value from the input stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public static Guid ReadGuid(this Stream fs)
        {
            byte[] arr = new byte[16];
            fs.ReadAll(arr);
            return new Guid(arr);
        }

        /// <summary>
        /// Reads array of GUIDs from the input stream.
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public static Guid[] ReadGuids(this Stream fs)
        {
            // Expects the count prefix from Write(Guid[]). A zero or negative count yields an
            // empty array.
            int size = fs.ReadInt();
            var value = size > 0 ? new Guid[size] : new Guid[0];
            if (size > 0)
            {
                for (int i = 0; i < size; i++)
                {
                    byte[] arr = new byte[16];
                    fs.ReadAll(arr);
                    value[i] = new Guid(arr);
                }
            }
            return value;
        }
    }
}
