using System;
using System.IO;
using System.Text;

namespace Configuration
{
    /// <summary>
    /// Framing of the service pipe, the client side of the service's FramedStream: each frame is a
    /// 4-byte length (BitConverter, machine byte order, at least 1) and the body; the body is one
    /// command byte followed by UTF-8 text. Frames are written in 64 KiB chunks.
    /// </summary>
    internal class BinaryFraming
    {
        /// <summary>
        /// Name of the service's pipe. It is hidden in both programs; this stand-in uses the
        /// service side's number so that both ends name the same pipe.
        /// </summary>
        public static readonly string Header = StringDecoder.Decode(24918);

        public static byte[] ReadFrame(Stream stream, int maxLength = int.MaxValue)
        {
            byte[] header = new byte[4];
            ReadExact(stream, header);
            int length = BitConverter.ToInt32(header, 0);
            if (length < 1 || length > maxLength)
                throw new InvalidDataException(string.Format(StringDecoder.Decode(29835), length, maxLength));
            byte[] body = new byte[length];
            ReadExact(stream, body);
            return body;
        }

        private static void ReadExact(Stream stream, byte[] buffer)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                int read = stream.Read(buffer, offset, Math.Min(65536, buffer.Length - offset));
                // Zero bytes before any data is a clean end of the stream; later it is a cut frame.
                if (read == 0)
                {
                    if (offset == 0)
                        throw new EndOfStreamException();
                    throw new IOException(string.Format(StringDecoder.Decode(31197), offset, buffer.Length));
                }
                offset += read;
            }
        }

        public static void WriteFrame(Stream stream, byte[] data)
        {
            if (data == null || data.Length == 0)
                throw new InvalidDataException(StringDecoder.Decode(26123));
            stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
            for (int offset = 0; offset < data.Length; offset += 65536)
                stream.Write(data, offset, Math.Min(65536, data.Length - offset));
            stream.Flush();
        }

        /// <summary>
        /// Null or empty text gives the command byte alone.
        /// </summary>
        public static byte[] EncodeWithPrefix(byte command, string text)
        {
            if (string.IsNullOrEmpty(text))
                return new byte[] { command };
            byte[] buffer = new byte[Encoding.UTF8.GetByteCount(text) + 1];
            buffer[0] = command;
            Encoding.UTF8.GetBytes(text, 0, text.Length, buffer, 1);
            return buffer;
        }

        public static bool TryDecodePrefix(byte[] data, out byte command, out string text)
        {
            command = 0;
            text = string.Empty;
            if (data == null || data.Length < 1)
                return false;
            command = data[0];
            text = Encoding.UTF8.GetString(data, 1, data.Length - 1);
            return true;
        }
    }
}
