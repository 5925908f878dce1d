// Stand-in for the outside OA communication library: the named-pipe server that OA clients talk to.
//
// Wire format (both directions, one client at a time, pipe in byte mode):
//   each message = 4-byte little-endian unsigned length N, followed by N bytes of UTF-8 text.
//   Client -> middleware: the XML of one `command`, e.g.
//     <command name="VC_OA_STARTSESSION"><parameter name="VC_CMD_PARAM_VERSION" type="string">1.0</parameter></command>
//   Middleware -> client: the XML of the reply `command` (same name, first parameter
//     VC_CMD_PARAM_RETURN_RESULT = VC_CMD_RET_SUCCESS / VC_CMD_RET_FAIL). The reply text comes from a
//     .NET string, so its XML declaration may say encoding="utf-16": decode the bytes as UTF-8 into a
//     string first, then parse that string.
//   A length of 0 is an empty message (ignored). A length above 16 MiB is a protocol error: the
//   connection is dropped. When the client closes its end, the server waits for the next client.
// Byte mode plus this framing is used because message mode throws on Mono.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualCommisioning.SVCCOACommLibManaged
{
    /// <summary>
    /// Serves one OA client at a time over a named pipe. Listen starts a reader thread and returns at
    /// once; the thread hands every received message to the <see cref="IExecuteCommands"/> and, when a
    /// client leaves, waits for the next one. Send may be called from any thread, also from inside the
    /// handler that is processing a message.
    /// </summary>
    public class SVCCPipeConnector
    {
        /// <summary>Largest message accepted from a client (16 MiB).</summary>
        private const int MaxMessageLength = 16 * 1024 * 1024;

        private static readonly UTF8Encoding _encoding = new UTF8Encoding(false);

        private readonly IExecuteCommands _executor;
        private readonly string _pipeName;
        private readonly int _inBufferSize;
        private readonly int _outBufferSize;
        private readonly object _stateLock = new object();
        private readonly object _writeLock = new object();
        private Thread _readerThread;
        private NamedPipeServerStream _pipe;
        private bool _connected;

        /// <summary>
        /// Prepares a server for the pipe name; nothing is opened before Listen.
        /// </summary>
        /// <param name="executor">Receives the text of every message.</param>
        /// <param name="pipeName">The pipe name clients connect to, e.g. SVCCOaPipe.</param>
        /// <param name="inBufferSize">Input buffer size of the pipe.</param>
        /// <param name="outBufferSize">Output buffer size of the pipe.</param>
        public SVCCPipeConnector(IExecuteCommands executor, string pipeName, int inBufferSize, int outBufferSize)
        {
            _executor = executor;
            _pipeName = pipeName;
            _inBufferSize = inBufferSize;
            _outBufferSize = outBufferSize;
        }

        /// <summary>
        /// Starts the reader thread, which opens the pipe and waits for clients. Does not block.
        /// False if already listening or the connector has no executor or pipe name.
        /// </summary>
        public bool Listen()
        {
            if (_executor == null || string.IsNullOrWhiteSpace(_pipeName))
            {
                SLBTraceTool.Text(SLBTraceLevelProvider.Err(), "Pipe connector has no executor or pipe name!");
                return false;
            }

            lock (_stateLock)
            {
                if (_readerThread != null)
                {
                    SLBTraceTool.Text(SLBTraceLevelProvider.Err(), "Pipe {0} is already listening!", _pipeName);
                    return false;
                }
                _readerThread = new Thread(ReaderLoop)
                {
                    IsBackground = true,
                    Name = "SVCCPipeConnector " + _pipeName
                };
                _readerThread.Start();
            }
            return true;
        }

        /// <summary>
        /// Stops listening: drops the connected client, ends the reader thread and closes the pipe.
        /// True once the reader thread has ended (also when it was not running). May be called from
        /// inside a handler; the reader thread then ends when the handler returns.
        /// </summary>
        public bool RequestStop()
        {
            Thread readerThread;
            NamedPipeServerStream pipe;
            bool connected;
            lock (_stateLock)
            {
                readerThread = _readerThread;
                if (readerThread == null)
                {
                    return true;
                }
                // From here on the old reader thread is no longer the current one and ends.
                _readerThread = null;
                pipe = _pipe;
                connected = _connected;
                _pipe = null;
                _connected = false;
            }

            if (!connected)
            {
                WakeWaitingServer();
            }
            DisposePipe(pipe);

            bool stopped = readerThread == Thread.CurrentThread || readerThread.Join(TimeSpan.FromSeconds(5));
            if (!stopped)
            {
                SLBTraceTool.Text(SLBTraceLevelProvider.Err(), "Reader thread of pipe {0} did not end!", _pipeName);
            }
            return stopped;
        }

        /// <summary>
        /// Sends one message (framed as described at the top of this file) to the connected client.
        /// False if no client is connected or writing fails.
        /// </summary>
        public bool Send(string message)
        {
            NamedPipeServerStream pipe;
            lock (_stateLock)
            {
                pipe = _connected ? _pipe : null;
            }
            if (pipe == null)
            {
                SLBTraceTool.Text(SLBTraceLevelProvider.Err(), "Send on pipe {0}: no client connected!", _pipeName);
                return false;
            }

            byte[] payload = _encoding.GetBytes(message ?? string.Empty);
            byte[] frame = new byte[4 + payload.Length];
            WriteLength(frame, payload.Length);
            Buffer.BlockCopy(payload, 0, frame, 4, payload.Length);

            try
            {
                lock (_writeLock)
                {
                    // One write per frame and no Flush: pipe writes are not buffered, and Flush
                    // throws on Mono once a client that already read the reply has gone.
                    pipe.Write(frame, 0, frame.Length);
                }
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                SLBTraceTool.Text(SLBTraceLevelProvider.Err(), "Send on pipe {0} failed: {1}", _pipeName, ex.Message);
                return false;
            }
        }

        private void ReaderLoop()
        {
            NamedPipeServerStream pipe = null;
            while (IsCurrentReader())
            {
                if (pipe == null)
                {
                    pipe = CreatePipe();
                    if (pipe == null)
                    {
                        // A server that is just closing may still hold the name; try again a little later.
                        Thread.Sleep(500);
                        continue;
                    }
                }

                lock (_stateLock)
                {
                    if (_readerThread != Thread.CurrentThread)
                    {
                        break;
                    }
                    _pipe = pipe;
                }

                NamedPipeServerStream next = null;
                try
                {
                    pipe.WaitForConnection();
                    bool serve;
                    lock (_stateLock)
                    {
                        serve = _readerThread == Thread.CurrentThread && _pipe == pipe;
                        _connected = serve;
                    }
                    if (serve)
                    {
                        SLBTraceTool.Text(SLBTraceLevelProvider.Inf(), "Client connected to pipe {0}.", _pipeName);
                        ServeClient(pipe);
                        SLBTraceTool.Text(SLBTraceLevelProvider.Inf(), "Client left pipe {0}.", _pipeName);
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    if (IsCurrentReader())
                    {
                        SLBTraceTool.Text(SLBTraceLevelProvider.Wrn(), "Pipe {0}: {1}", _pipeName, ex.Message);
                    }
                }
                finally
                {
                    lock (_stateLock)
                    {
                        if (_pipe == pipe)
                        {
                            _pipe = null;
                            _connected = false;
                        }
                    }
                    // The next server is opened before this one closes, so the name stays served
                    // and a client that reconnects at once is not refused.
                    next = IsCurrentReader() ? CreatePipe() : null;
                    DisposePipe(pipe);
                }
                pipe = next;
            }
            DisposePipe(pipe);
        }

        /// <summary>A new server instance of the pipe, or null if it cannot be opened now.</summary>
        private NamedPipeServerStream CreatePipe()
        {
            try
            {
                return new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 2, PipeTransmissionMode.Byte,
                    PipeOptions.Asynchronous, _inBufferSize, _outBufferSize);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is NotSupportedException || ex is ArgumentException)
            {
                SLBTraceTool.Text(SLBTraceLevelProvider.Err(), "Can't open pipe {0}: {1}", _pipeName, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads messages until the client leaves, the connection breaks or the connector stops.
        /// </summary>
        private void ServeClient(NamedPipeServerStream pipe)
        {
            byte[] header = new byte[4];
            while (IsCurrentReader())
            {
                if (!ReadExactly(pipe, header, 4))
                {
                    return;
                }
                int length = ReadLength(header);
                if (length < 0 || length > MaxMessageLength)
                {
                    SLBTraceTool.Text(SLBTraceLevelProvider.Err(), "Pipe {0}: message length {1} out of range, dropping client!", _pipeName, length);
                    return;
                }
                if (length == 0)
                {
                    continue;
                }

                byte[] payload = new byte[length];
                if (!ReadExactly(pipe, payload, length))
                {
                    return;
                }

                string text = _encoding.GetString(payload);
                try
                {
                    _executor.ExecuteCommand(text);
                }
                catch (Exception ex)
                {
                    // A failing handler must not end the connection or the reader thread.
                    SLBTraceTool.Text(SLBTraceLevelProvider.Err(), "Executing command from pipe {0} failed: {1}", _pipeName, ex);
                }
            }
        }

        /// <summary>True while the calling thread is the connector's reader thread (no stop requested).</summary>
        private bool IsCurrentReader()
        {
            lock (_stateLock)
            {
                return _readerThread == Thread.CurrentThread;
            }
        }

        /// <summary>False if the stream ends before count bytes arrived.</summary>
        private static bool ReadExactly(Stream stream, byte[] buffer, int count)
        {
            int offset = 0;
            while (offset < count)
            {
                int read = stream.Read(buffer, offset, count - offset);
                if (read <= 0)
                {
                    return false;
                }
                offset += read;
            }
            return true;
        }

        private static void WriteLength(byte[] frame, int length)
        {
            frame[0] = (byte)length;
            frame[1] = (byte)(length >> 8);
            frame[2] = (byte)(length >> 16);
            frame[3] = (byte)(length >> 24);
        }

        private static int ReadLength(byte[] header)
        {
            return header[0] | (header[1] << 8) | (header[2] << 16) | (header[3] << 24);
        }

        /// <summary>Drops the client of the pipe and closes it; null is ignored.</summary>
        private static void DisposePipe(NamedPipeServerStream pipe)
        {
            if (pipe == null)
            {
                return;
            }
            try
            {
                if (pipe.IsConnected)
                {
                    pipe.Disconnect();
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                // Already broken or closed: disposing is all that is left to do.
            }
            pipe.Dispose();
        }

        /// <summary>
        /// A server blocked in WaitForConnection does not notice its pipe being closed on every
        /// platform; a short client connection wakes it so it can see the stop request.
        /// </summary>
        private void WakeWaitingServer()
        {
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut))
                {
                    client.Connect(200);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is TimeoutException || ex is UnauthorizedAccessException || ex is InvalidOperationException)
            {
                // No server is waiting (it is being re-created or already gone): nothing to wake.
            }
        }
    }
}
