/*
 * Reads and writes length-prefixed byte frames over a stream. Each frame is a 4-byte length in
 * BitConverter's machine byte order, followed by the body, and data is moved in chunks of at most
 * 65536 bytes. ReadFrame uses ReadExact to keep reading until the buffer is full. Other helpers
 * pack a type byte and UTF-8 text into a payload and split it back apart.
 */
using System;
using System.IO;
using System.Text;

internal class FramedStream {
	protected static readonly string Marker = StringTable.bj(24918);

	public static byte[] ReadFrame(Stream stream, int maxLength = 2147483647) {
		byte[] header = new byte[4];
		ReadExact(stream, header);
		int length = BitConverter.ToInt32(header, 0);
		// A zero length is rejected, which matches WriteFrame's refusal to send empty data.
		if (length < 1 || length > maxLength) {
			throw new InvalidDataException(string.Format(StringTable.bj(29835), length, maxLength));
		}
		byte[] body = new byte[length];
		try {
			ReadExact(stream, body);
		} catch (IOException ex) {
			throw new IOException(string.Format(StringTable.bj(29991), length), ex);
		}
		return body;
	}

	private static void ReadExact(Stream stream, byte[] buffer) {
		int offset = 0;
		while (offset < buffer.Length) {
			// Stream.Read may return fewer bytes than asked for, so the loop repeats until the
			// buffer is full.
			int read = stream.Read(buffer, offset, Math.Min(65536, buffer.Length - offset));
			if (read == 0) {
				// End of stream before any byte means the stream closed cleanly between frames,
				// while a later end means a truncated frame.
				if (offset == 0) {
					throw new EndOfStreamException(StringTable.bj(31156));
				}
				throw new IOException(string.Format(StringTable.bj(31197), offset, buffer.Length));
			}
			offset += read;
		}
	}

	public static void WriteFrame(Stream stream, byte[] data) {
		if (data == null || data.Length == 0) {
			throw new InvalidDataException(StringTable.bj(26123));
		}
		int offset = 0;
		try {
			stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
			while (offset < data.Length) {
				int count = Math.Min(65536, data.Length - offset);
				stream.Write(data, offset, count);
				offset += count;
			}
			stream.Flush();
		} catch (IOException ex) {
			// The message carries the first payload byte and the count of body bytes written.
			throw new IOException(string.Format(StringTable.bj(26299), data[0]) + string.Format(StringTable.bj(24850), offset, data.Length), ex);
		}
	}

	/// <summary>
	/// Returns false only for the eighteen listed values and true for every other byte.
	/// </summary>
	protected static bool IsReservedByte(byte value) {
		switch (value) {
		case 16:
		case 25:
		case 32:
		case 34:
		case 48:
		case 52:
		case 64:
		case 80:
		case 96:
		case 112:
		case 118:
		case 128:
		case 160:
		case 176:
		case 180:
		case 208:
		case 211:
		case 213:
			return false;
		default:
			return true;
		}
	}

	protected static byte[] EncodeHeader(byte type, string text) {
		if (string.IsNullOrEmpty(text)) {
			return new byte[] { type };
		}
		// For example, type 5 with "ab" gives {5, 0x61, 0x62}.
		byte[] buffer = new byte[Encoding.UTF8.GetByteCount(text) + 1];
		buffer[0] = type;
		Encoding.UTF8.GetBytes(text, 0, text.Length, buffer, 1);
		return buffer;
	}

	protected static bool SplitHeader(byte[] data, out byte type, out string text) {
		type = 0;
		text = string.Empty;
		if (data == null || data.Length < 1) {
			return false;
		}
		type = data[0];
		// A one-byte payload yields empty text.
		text = Encoding.UTF8.GetString(data, 1, data.Length - 1);
		return true;
	}
}
