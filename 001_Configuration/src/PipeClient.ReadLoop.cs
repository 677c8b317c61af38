using System;
using System.IO;
using System.IO.Pipes;

namespace Configuration
{
    internal sealed partial class PipeClient
    {
        /// <summary>
        /// Runs on the connection's own thread: hands each frame to MessageReceived until the
        /// stream ends or fails, then drops this connection (which raises Disconnected). A stream
        /// that is no longer current is dropped silently by DropConnection.
        /// </summary>
        private void ReadLoop(NamedPipeClientStream stream)
        {
            try
            {
                while (true)
                {
                    byte[] frame = BinaryFraming.ReadFrame(stream, 0x1_0000_00);
                    this.MessageReceived?.Invoke(frame);
                }
            }
            catch (Exception ex) when (ex is EndOfStreamException || ex is ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                this.RaiseError(ex);
            }
            this.DropConnection(stream);
        }
    }
}
