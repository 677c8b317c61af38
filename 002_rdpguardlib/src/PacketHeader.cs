/*
 * Reads three header bytes (revision, message kind, segment count) from the stream's current
 * position. It classifies the message as kind 21, 22 or 23, but only when both the revision and
 * the segment count lie between 1 and 9.
 */
using System;
using System.IO;

/// <summary>The first bytes of a captured network message.</summary>
internal sealed class PacketHeader
{
	public Byte MessageKind;
	public Byte Revision;
	public Byte SegmentCount;

	private Boolean HasValidVersion
	{
		get
		{
			return this.SegmentCount >= 1 && this.Revision >= 1 && this.SegmentCount < 10 && this.Revision < 10;
		}
	}

	public Boolean IsRequest
	{
		get
		{
			return this.HasValidVersion && 21 == this.MessageKind;
		}
	}

	public Boolean IsResponse
	{
		get
		{
			return this.HasValidVersion && 22 == this.MessageKind;
		}
	}

	public Boolean IsNotice
	{
		get
		{
			return this.HasValidVersion && 23 == this.MessageKind;
		}
	}

	public PacketHeader(MemoryStream stream)
	{
		// A stream shorter than three bytes leaves every byte at zero, so all the Is properties
		// return false.
		if (stream.Length < 3L)
		{
			return;
		}
		// The using block disposes the caller's stream after reading.
		using (stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			this.Revision = reader.ReadByte();
			this.MessageKind = reader.ReadByte();
			this.SegmentCount = reader.ReadByte();
		}
	}
}
