using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace Configuration
{
    /// <summary>
    /// One window per user session: the first instance holds a named mutex and listens on a pipe;
    /// a later instance asks it to come to the front (ActivateExisting) and exits. dei registers
    /// what the first instance does when asked.
    /// </summary>
    internal static class SingleInstance
    {
        private static readonly string Name = typeof(SingleInstance).Assembly.GetName().Name + "." + Environment.UserName;

        private static Mutex mutex;

        private static Action activationRequested;

        private static Thread listener;

        public static bool TryAcquire()
        {
            bool created;
            var candidate = new Mutex(true, Name, out created);
            if (!created)
            {
                candidate.Dispose();
                return false;
            }
            mutex = candidate;
            listener = new Thread(Listen) { IsBackground = true };
            listener.Start();
            return true;
        }

        public static void ActivateExisting()
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", Name, PipeDirection.Out))
                {
                    client.Connect(2000);
                    client.WriteByte(1);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is TimeoutException)
            {
            }
        }

        public static void Release()
        {
            if (mutex == null)
                return;
            mutex.ReleaseMutex();
            mutex.Dispose();
            mutex = null;
        }

        public static void dei(Action handler)
        {
            activationRequested = handler;
        }

        private static void Listen()
        {
            while (true)
            {
                try
                {
                    using (var server = new NamedPipeServerStream(Name, PipeDirection.In))
                    {
                        server.WaitForConnection();
                        if (server.ReadByte() == 1)
                            activationRequested?.Invoke();
                    }
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
