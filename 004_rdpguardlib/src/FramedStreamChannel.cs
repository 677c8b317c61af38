/*
 * Exchanges length-prefixed binary messages over a named-pipe client. Connect opens the pipe and
 * starts a background thread running readPipe, which rebuilds each frame and raises
 * MessageReceived; WriteFrame sends frames the same way. When the stream ends, fails or delivers
 * an empty frame, readPipe closes the pipe and raises Closed.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

using Microsoft.Win32.SafeHandles;

public class FramedStreamChannel
{
    public delegate void MessageHandler(byte[] data);
    public delegate void ClosedHandler();

    public event MessageHandler MessageReceived;
    public event ClosedHandler Closed;

    private Stream pipeStream;
    private SafeFileHandle externalProcHandle;
    private string pipeName;

    public bool IsConnected
    {
        get; private set;
    }

    /// <summary>
    /// Opens the named pipe on this machine and starts reading its frames in the background.
    /// </summary>
    public void Connect(string name, int timeout)
    {
        if (IsConnected)
            return;
        // The "." server name limits the connection to the local machine, and Connect(timeout)
        // throws if no server answers in time, leaving IsConnected false.
        var pipe = new NamedPipeClientStream(".", name, PipeDirection.InOut);
        pipe.Connect(timeout);
        pipeStream = pipe;
        pipeName = name;
        IsConnected = true;
        new Thread(readPipe) { IsBackground = true }.Start();
    }

    public void Disconnect()
    {
        if (!IsConnected)
            return;
        closePipe();
    }

    private void readPipe()
    {
        // Payloads larger than this buffer are read in chunks of at most 16 MiB and collected in
        // the MemoryStream.
        const int bufferSize = 16 * 1024 * 1024;
        byte[] buffer = new byte[bufferSize];
        while (true)
        {
            int totalRead = 0;
            using (MemoryStream ms = new MemoryStream())
            {
                try
                {
                    int bytesRead = pipeStream.Read(buffer, 0, 4);
                    if (bytesRead == 0)
                        break;
                    // A single Read may return fewer than the four header bytes, so the header is
                    // finished in a loop, and a stream that ends mid-header stops reading.
                    while (bytesRead < 4)
                    {
                        int headerRead = pipeStream.Read(buffer, bytesRead, 4 - bytesRead);
                        if (headerRead == 0)
                            break;
                        bytesRead += headerRead;
                    }
                    if (bytesRead < 4)
                        break;

                    int bytesToRead = BitConverter.ToInt32(buffer, 0);
                    do
                    {
                        bytesRead = pipeStream.Read(buffer, 0, Math.Min(bytesToRead - totalRead, bufferSize));
                        if (bytesRead == 0 && totalRead < bytesToRead)
                        {
                            // Resetting the count stops a truncated frame from being delivered. A
                            // zero-length frame also leaves totalRead at 0, so it ends the loop
                            // below as well.
                            totalRead = 0;
                            break;
                        }
                        ms.Write(buffer, 0, bytesRead);
                        totalRead += bytesRead;
                    }
                    while (totalRead < bytesToRead);
                }
                catch
                {
                    break;
                }
                if (totalRead == 0)
                    break;
                if (this.MessageReceived != null)
                    this.MessageReceived(ms.ToArray());
            }
        }

        // Disconnect has already run closePipe and cleared IsConnected, so Closed is not raised
        // when the local side disconnects.
        if (!this.IsConnected)
            return;

        closePipe();

        if (this.Closed != null)
            this.Closed();
    }

    public void WriteFrame(byte[] data)
    {
        // A 5-byte payload goes out as the header 05 00 00 00 on a little-endian machine, followed
        // by the five bytes, which matches how readPipe decodes it.
        pipeStream.Write(BitConverter.GetBytes(data.Length), 0, 4);
        pipeStream.Flush();
        pipeStream.Write(data, 0, data.Length);
    }

    private void closePipe()
    {
        this.IsConnected = false;
        pipeName = null;

        if (pipeStream != null)
        {
            pipeStream.Close();
            pipeStream = null;
        }

        if (externalProcHandle != null)
        {
            externalProcHandle.Close();
            externalProcHandle = null;
        }
    }
}
