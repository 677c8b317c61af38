/*
 * Rebuilds an ordered byte stream from sequence-numbered segments and cuts it into messages, each
 * a header ended by CRLFCRLF plus a body. ProcessSegment turns each segment's sequence into a
 * signed offset from nextSequence. Data at or behind that point goes through Append, while data
 * further ahead waits in pending until the gap closes. Append grows buffer, advances nextSequence
 * and calls DrainMessages, which parses headers and passes each complete message to the callback.
 * A conflicting byte or a broken limit calls Abort, which latches failed so every later segment is
 * ignored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

internal sealed class SegmentReassembler
{
    /// <summary>
    /// Contiguous bytes ending just before nextSequence, so the first byte's sequence is
    /// nextSequence minus buffer.Count.
    /// </summary>
    private readonly List<byte> buffer = new List<byte>();

    /// <summary>
    /// Segments that arrived ahead of nextSequence, kept in arrival order rather than sorted.
    /// </summary>
    private readonly List<(uint Sequence, byte[] Data)> pending = new List<(uint, byte[])>();

    private uint nextSequence;

    private int pendingBytes;

    /// <summary>
    /// Where the terminator scan resumes, so bytes already searched are not scanned again.
    /// </summary>
    private int searchStart;

    /// <summary>
    /// Header length plus the 4 terminator bytes plus the body; only meaningful while header is
    /// non-null.
    /// </summary>
    private int messageLength;

    private ResponseHeader header;

    private bool failed;

    private readonly uint initialSequence;

    private DateTime lastActivity;

    internal uint InitialSequence => initialSequence;

    internal DateTime LastActivity
    {
        get
        {
            return lastActivity;
        }
        set
        {
            lastActivity = value;
        }
    }

    internal SegmentReassembler(uint sequence, bool consumesSequence)
    {
        initialSequence = sequence;
        // With consumesSequence set, the initial sequence number carries no data byte, so the
        // first expected byte is one past it.
        nextSequence = sequence + (uint)(consumesSequence ? 1 : 0);
    }

    internal void ProcessSegment(FlowInfo flow, Action<ResponseHeader> onMessage)
    {
        if (failed || flow.t == 0)
        {
            return;
        }
        byte[] data;
        using (MemoryStream memoryStream = flow.d())
        {
            data = memoryStream.ToArray();
        }
        // The same one-number shift applies when flow.q is set.
        uint sequence = flow.s + (uint)(flow.q ? 1 : 0);
        // Bytes that overlap what is already buffered or pending must match exactly, or the stream
        // is abandoned.
        if (!IsConsistent(sequence, data))
        {
            Abort();
            return;
        }
        // The unsigned difference cast to int gives a signed distance across wraparound:
        // nextSequence 4294967295 and sequence 2 give offset 3.
        int offset = (int)(sequence - nextSequence);
        if (offset > 131072 || (long)offset + data.Length > 131072L)
        {
            Abort();
            return;
        }
        if (offset > 0)
        {
            // A segment that lies entirely inside one already pending is a duplicate and is
            // dropped.
            foreach ((uint Sequence, byte[] Data) segment in pending)
            {
                int relative = (int)(sequence - segment.Sequence);
                if (relative >= 0 && (long)relative + data.Length <= segment.Data.Length)
                {
                    return;
                }
            }
            if (pending.Count >= 64 || pendingBytes + buffer.Count + data.Length > 131072)
            {
                Abort();
                return;
            }
            pending.Add((sequence, data));
            pendingBytes += data.Length;
            return;
        }
        // A negative offset means the segment starts behind nextSequence. With offset -10 and 25
        // bytes, 10 are skipped and 15 are appended.
        Append(data, Math.Min(data.Length, -(long)offset), onMessage);
        while (!failed)
        {
            int found = -1;
            for (int index = 0; index < pending.Count; index++)
            {
                // Picks the first pending segment that now starts at or before nextSequence. The
                // loop repeats until none does.
                if ((int)(pending[index].Sequence - nextSequence) <= 0)
                {
                    found = index;
                    break;
                }
            }
            if (found < 0)
            {
                return;
            }
            (uint Sequence, byte[] Data) next = pending[found];
            pending.RemoveAt(found);
            pendingBytes -= next.Data.Length;
            // Counts the bytes of this segment that are already in the stream, so Append skips
            // them.
            int overlap = (int)(nextSequence - next.Sequence);
            Append(next.Data, Math.Min(next.Data.Length, overlap), onMessage);
        }
    }

    private bool IsConsistent(uint sequence, byte[] data)
    {
        uint bufferStart = nextSequence - (uint)buffer.Count;
        // A negative value means data starts before the buffer's first byte, so the comparison
        // begins at index -relative.
        int relative = (int)(sequence - bufferStart);
        long index = Math.Max(0L, -(long)relative);
        while (index < data.Length && index + relative < buffer.Count)
        {
            if (data[(int)index] != buffer[(int)(index + relative)])
            {
                return false;
            }
            index++;
        }
        foreach ((uint Sequence, byte[] Data) segment in pending)
        {
            int segmentRelative = (int)(sequence - segment.Sequence);
            long segmentIndex = Math.Max(0L, -(long)segmentRelative);
            while (segmentIndex < data.Length && segmentIndex + segmentRelative < segment.Data.Length)
            {
                if (data[(int)segmentIndex] != segment.Data[(int)(segmentIndex + segmentRelative)])
                {
                    return false;
                }
                segmentIndex++;
            }
        }
        return true;
    }

    private void Append(byte[] data, long skip, Action<ResponseHeader> onMessage)
    {
        if (skip >= data.Length)
        {
            return;
        }
        // The cap counts pending bytes too, so held and buffered data together stay within 128
        // KiB.
        if ((long)buffer.Count + pendingBytes + data.Length - skip > 131072L)
        {
            Abort();
            return;
        }
        for (int index = (int)skip; index < data.Length; index++)
        {
            buffer.Add(data[index]);
        }
        nextSequence += (uint)(data.Length - skip);
        DrainMessages(onMessage);
    }

    private void DrainMessages(Action<ResponseHeader> onMessage)
    {
        while (!failed)
        {
            if (header == null)
            {
                int num = 0;
                // Skips leading CRLF pairs before a header. A lone CR without LF stops the skip.
                while (num + 1 < buffer.Count && buffer[num] == 13)
                {
                    if (buffer[num + 1] != 10)
                    {
                        break;
                    }
                    num += 2;
                }
                if (num > 0)
                {
                    buffer.RemoveRange(0, num);
                    searchStart = 0;
                }
                int headerEnd = -1;
                int index = searchStart;
                while (index + 3 < buffer.Count)
                {
                    if (buffer[index] == 13 && buffer[index + 1] == 10 && buffer[index + 2] == 13 && buffer[index + 3] == 10)
                    {
                        headerEnd = index;
                        break;
                    }
                    index++;
                }
                if (headerEnd < 0)
                {
                    if (buffer.Count > 16384)
                    {
                        Abort();
                        break;
                    }
                    // Backs up 3 bytes so a terminator split across two appends is still found.
                    searchStart = Math.Max(0, buffer.Count - 3);
                    break;
                }
                // A header longer than 16384 bytes, one that fails to parse, or one without a u
                // value ends the stream, since the body length can't be known.
                if (headerEnd > 16384 || !ResponseHeader.a(Encoding.UTF8.GetString(buffer.GetRange(0, headerEnd).ToArray()), out header) || !header.u.HasValue)
                {
                    Abort();
                    break;
                }
                // A terminator at index 100 and u equal to 50 give a message of 154 bytes.
                messageLength = headerEnd + 4 + header.u.Value;
                if (messageLength > 65536)
                {
                    Abort();
                    break;
                }
            }
            if (buffer.Count < messageLength)
            {
                break;
            }
            // State is reset before the callback runs, and the loop then checks the remaining
            // bytes for another message.
            ResponseHeader message = header;
            buffer.RemoveRange(0, messageLength);
            header = null;
            searchStart = 0;
            onMessage(message);
        }
    }

    private void Abort()
    {
        failed = true;
        header = null;
        pending.Clear();
        pendingBytes = 0;
        buffer.Clear();
    }

    /// <summary>
    /// Checks a single whole array with no stream state. The result is true when a header ending
    /// within the first 16388 bytes parses and any declared body length fits: a 200-byte array with
    /// the terminator at 100 and u of 96 passes.
    /// </summary>
    internal static bool TryParseHeader(byte[] data, out ResponseHeader result)
    {
        result = null;
        if (data.Length > 65536)
        {
            return false;
        }
        for (int i = 0; i + 3 < data.Length && i <= 16384; i++)
        {
            if (data[i] == 13 && data[i + 1] == 10 && data[i + 2] == 13 && data[i + 3] == 10)
            {
                if (!ResponseHeader.a(Encoding.UTF8.GetString(data, 0, i), out result))
                {
                    return false;
                }
                if (result.u.HasValue)
                {
                    return data.Length - i - 4 >= result.u.Value;
                }
                return true;
            }
        }
        return false;
    }
}
