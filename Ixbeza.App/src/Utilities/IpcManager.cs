/*
 * Carries one-line text messages from a later copy of the app to the first over a named pipe named
 * after the guid. The first copy calls Initialize to start a background loop that accepts one
 * client at a time and raises RecievedMessage for each line received. Later copies call Send, and
 * Exit cancels the token and removes all subscribers.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using static RenvarelLib.Logging.EventLog;
using static RenvarelLib.Events.EventHelper;

namespace Ixbeza.App.Utilities
{
    public class IpcManager
    {
        private readonly string _PipeName;
        /// <summary>
        /// Guards Initialize and Exit so that the listener starts at most once; Exit does not reset
        /// it.
        /// </summary>
        private bool _Listening;
        private CancellationTokenSource _ListenerControl;

        public event EventHandler<string> RecievedMessage;

        public IpcManager(Guid guid)
        {
            _PipeName = guid.ToString();
            _Listening = false;
        }

        public void Initialize()
        {
            if (_Listening) return;
            _Listening = true;

            _ListenerControl = new CancellationTokenSource();
            // Listen runs on a thread-pool thread so its blocking waits don't hold up the caller.
            Task.Run(() => Listen(), _ListenerControl.Token);
        }

        public void Exit()
        {
            if (!_Listening) return;
            _ListenerControl.Cancel();

            // Clear subscribers to RecievedMessage
            if (RecievedMessage == null) return;
            foreach (var @delegate in RecievedMessage.GetInvocationList())
            {
                RecievedMessage -= @delegate as EventHandler<string>;
            }
        }

        /// <summary>
        /// Returns true once the line is written, or false after logging a connection timeout or
        /// pipe error.
        /// </summary>
        public bool Send(string message)
        {
            try
            {
                // Connect waits at most 3 s for the first copy's server end; after that Send
                // returns false.
                using (var pipeClient = new NamedPipeClientStream(".", _PipeName, PipeDirection.Out))
                using (var streamWriter = new StreamWriter(pipeClient))
                {
                    pipeClient.Connect(3000); // <-- Blocking operation here..
                    // AutoFlush pushes the line out before the streams are disposed.
                    streamWriter.AutoFlush = true;
                    streamWriter.WriteLine(message);

                    LogInfo($"New instance sent: {message}");
                }
            }
            catch (IOException ex)
            {
                LogWarn($"Failed to message existing instance {ex}");
                return false;
            }
            catch (InvalidOperationException ex)
            {
                LogWarn($"Failed to message existing instance {ex}");
                return false;
            }
            catch (TimeoutException ex)
            {
                LogWarn($"Failed to message existing instance {ex}");
                return false;
            }

            return true;
        }

        private async Task Listen()
        {
            while (true)
            {
                // A limit of one server instance means only one client is served at a time; a
                // fresh pipe is created after each client disconnects.
                using (var pipeServer = new NamedPipeServerStream(_PipeName, PipeDirection.In, 1))
                using (var streamReader = new StreamReader(pipeServer))
                {
                    pipeServer.WaitForConnection(); // <-- Blocking operation here..

                    // Reads until the client closes its end and raises the event once per line, so
                    // one connection can carry several messages.
                    while (!streamReader.EndOfStream)
                    {
                        FireEvent(this, RecievedMessage, await streamReader.ReadLineAsync());
                    }
                }
            }
        }
    }
}
