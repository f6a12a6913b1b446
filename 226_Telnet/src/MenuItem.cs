namespace PRIRORA.Telnet {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using PRIRORA.Severity;
    using PRIRORA.TermMan;
    using PRIRORA.UtilsLib;

    public class TelnetListener {
        const int Backspace = 8;
        const int MaxListenerPorts = 10;         // Number of consecutive ports tried for the listener
        const int LineFeed = 10;
        const int CarriageReturn = 13;
        const int Escape = 27;
        const int Space = 32;
        const int Delete = 127;
        const int Will = 251;
        const int Wont = 252;
        const int Do = 253;
        const int Dont = 254;
        const int InterpretAsCommand = 255;
        const int SuppressGoAhead = 3;
        const int Echo = 1;
        const int EscapeSequenceLength = 3;
        const int Linemode = 34;

        private static WriteableReader pageQueue;      // Page receiving the entered lines
        [ThreadStatic]
        private static bool negotiating;               // Negotiation mode
        [ThreadStatic]
        private static byte negotiationCode;           // Current negotiation code
        private static bool serverEcho;                // Server echoes and suppresses go-ahead
        private static bool lineMode;                  // Client is left in line mode
        private static int listenPortBase;
        private static TcpListener listener = null;   // Telnet server

        /// <summary>
        /// This constructor activates the separate Thread that listens to connections.
        /// </summary>
        /// <param name="portBase">
        /// The port number to listen to for incoming connections.
        /// The default value is 23.
        /// </param>
        public TelnetListener(int portBase = 23) {
            listenPortBase = portBase;
            serverEcho = true;
            lineMode = false;

            Thread listen = new Thread(ListenForClients) {
                IsBackground = true, Name = "Telnet Listener"
            };
            listen.Start();

            ThreadManager.Add(listen);
        }

        // Up arrow
        private static readonly byte[] arrowUp = Encoding.ASCII.GetBytes("\u001B[A");

        // Down arrow
        private static readonly byte[] arrowDown = Encoding.ASCII.GetBytes("\u001B[B");

        // Move the cursor to the line start and clear the line
        private static readonly byte[] clearLine = Encoding.ASCII.GetBytes("\u001B[80D\u001B[K");

        // Erase the last character from the screen
        private static readonly byte[] eraseCharacter = { 8, 32, 8 };

        private static readonly object pageLock = new object();
        private static readonly List<NetworkStream> clients = new List<NetworkStream>();

        // Telnet emulator code diagnostics
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("Telnet");

        /// <summary>
        /// Write to telnet
        /// </summary>
        /// <param name="buffer">Array of characters to write to client</param>
        /// <param name="index">Start index of the first character</param>
        /// <param name="count">Amount of characters to be sent</param>
        public static void Broadcast(char[] buffer, int index, int count) {
            lock (clients) {
                foreach (NetworkStream x in clients) {
                    byte[] b = Encoding.ASCII.GetBytes(buffer, index, count);
                    try {
                        x.Write(b, 0, b.Length);
                    } catch {
                        // no usable solution
                    }
                }
            }
        }

        /// <summary>
        /// Write to telnet
        /// </summary>
        /// <param name="buffer">One character to write to client</param>
        public static void Broadcast(char buffer) {
            Broadcast(new[] { buffer }, 0, 1);
        }

        /// <summary>
        /// Sends encoded characters directly, If payload is empty, then nothing is sent.
        /// </summary>
        /// <param name="s">NetworkStream for a single client</param>
        /// <param name="payload">Byte array of characters to be sent</param>
        private static void SendBytes(NetworkStream s, params byte[] payload) {
            if (payload.Length == 0) {
                return;
            }

            try {
                s.Write(payload, 0, payload.Length);
                return;
            } catch {
                // no usable solution
            }
        }

        /// <summary>
        /// Erase characters before the cursor from the screen
        /// </summary>
        /// <param name="s">NetworkStream for a single client</param>
        /// <param name="length">Number of characters to delete</param>
        private static void EraseCharacters(NetworkStream s, int length) {
            if (length > 0) {
                string text = string.Format("\u001B[{0}D\u001B[K", length);
                byte[] b = Encoding.ASCII.GetBytes(text);
                SendBytes(s, b);
            }
        }

        /// <summary>
        /// Add the line to the keyboard queue
        /// </summary>
        /// <param name="line">The line</param>
        /// <param name="len">The length of the line (in bytes)</param>
        private static void PushToPage(byte[] line, int len) {
            lock (pageLock) {
                if (pageQueue != null) {
                    trace.TraceEvent(TraceEventType.Verbose, 0, "Push data");
                    for (int x = 0; x < len; x++) {
                        trace.TraceEvent(TraceEventType.Verbose, 0, "Push {0}", line[x]);
                        pageQueue.Push((char)line[x]);
                    }
                }
            }
        }

        /// <summary>
        /// Remove the client out of the client list.
        /// </summary>
        /// <param name="client">A client</param>
        private static void RemoveClient(NetworkStream client) {
            lock (clients) {
                foreach (NetworkStream s in clients) {
                    if (s == client) {
                        trace.TraceEvent(TraceEventType.Information, 0, "Remove stream as Telnet client goes...");
                        clients.Remove(s);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Set the shared page queue
        /// </summary>
        /// <param name="q">The queue </param>
        public static void SetReader(WriteableReader q) {
            lock (pageLock) {
                pageQueue = q;
            }
        }

        /// <summary>
        /// Emulate and respond to Telnet option indications
        /// </summary>
        /// <param name="code">Code of the current option</param>
        /// <param name="s">NetworkStream of the client</param>
        private static void HandleOption(byte code, NetworkStream s) {
            if (negotiationCode != 0) {
                if (negotiationCode == Will) {
                    trace.TraceEvent(TraceEventType.Verbose, 0, "Will {0}", code);
                    byte[] b = new byte[3];
                    if (serverEcho && code == SuppressGoAhead) {
                        b[0] = InterpretAsCommand;
                        b[1] = Do;
                        b[2] = SuppressGoAhead;
                    } else {
                        b[0] = InterpretAsCommand;
                        b[1] = Dont;
                        b[2] = code;
                    }

                    try {
                        s.Write(b, 0, 3);
                    } catch {
                        // no usable solution
                    }
                } else if (negotiationCode == Wont) {
                    trace.TraceEvent(TraceEventType.Verbose, 0, "Won't {0}", code);
                } else if (negotiationCode == Do) {
                    trace.TraceEvent(TraceEventType.Verbose, 0, "Do {0}", code);
                    byte[] b = new byte[3];
                    if (serverEcho && code == SuppressGoAhead) {
                        b[0] = InterpretAsCommand;
                        b[1] = Will;
                        b[2] = SuppressGoAhead;
                    } else {
                        b[0] = InterpretAsCommand;
                        b[1] = Wont;
                        b[2] = code;
                    }

                    try {
                        s.Write(b, 0, 3);
                    } catch {
                        // no usable solution
                    }
                } else if (negotiationCode == Dont) {
                    trace.TraceEvent(TraceEventType.Verbose, 0, "Don't {0}", code);
                } else {
                    trace.TraceEvent(TraceEventType.Error, 0, "Error processing options!");
                }

                negotiating = false;
                negotiationCode = 0;
            } else if (code == InterpretAsCommand) {
                negotiating = true;
                return;
            } else if (code == Will || code == Wont || code == Do || code == Dont) {
                negotiating = true;
                negotiationCode = code;
            } else {
                negotiating = false;
                negotiationCode = 0;
            }
        }

        /// <summary>
        /// Prefix comparison
        /// </summary>
        /// <param name="a">Array to compare</param>
        /// <param name="b">First bytes of array to compare</param>
        private static bool StartsWith(byte[] a, byte[] b) {
            if (a.Length < b.Length) {
                return false;
            }

            for (int x = 0; x < b.Length; x++) {
                if (a[x] != b[x]) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Processing the input of one client connection.
        /// </summary>
        /// <param name="client">The connection of a single client</param>
        private static void ServeClient(TcpClient client) {
            ThreadManager.Add();

            trace.TraceEvent(TraceEventType.Information, 0, "Telnet loop starts");

            NetworkStream stream = client.GetStream();

            lock (clients) {
                clients.Add(stream);
            }

            // Send greeting: Character mode, echo.
            if (!lineMode) {
                trace.TraceEvent(TraceEventType.Information, 0, "Asking for char mode...");
                SendBytes(stream, InterpretAsCommand, Dont, Linemode);
            }

            if (serverEcho) {
                trace.TraceEvent(TraceEventType.Information, 0, "Asking for echo mode...");
                SendBytes(stream, InterpretAsCommand, Do, Echo);
            }

            try {
                byte[] command = new byte[256];
                int commandLen;

                byte lastByte = 0;
                int shownLength = 0;
                byte[] last = new byte[256];
                int lastLength = 0;

                byte[] arrowBuffer = new byte[8];
                int arrowIndex = 0;
                bool arrowKeyMode = false;

                CommandHelper cyclicBuffer = new CommandHelper();

                while ((commandLen = stream.Read(command, 0, command.Length)) != 0) {
                    for (int ix = 0; ix < commandLen; ++ix) {
                        if (command[ix] == InterpretAsCommand || negotiating) {
                            trace.TraceEvent(TraceEventType.Verbose, 0, "Telnet gets [{0}]", command[ix]);
                            HandleOption(command[ix], stream);
                            continue;
                        } else {
                            trace.TraceEvent(TraceEventType.Verbose, 0, "Userbytes gets [{0:X}]", command[ix]);
                        }

                        // Check for end of line: CR followed by LF or NUL
                        char c = (char)command[ix];
                        if (command[ix] == 0 || command[ix] == LineFeed) {
                            if (lastByte == CarriageReturn) {
                                if (!arrowKeyMode) {
                                    cyclicBuffer.BuildSymbol(last, lastLength);
                                    if (lastLength > 0) {
                                        EraseCharacters(stream, lastLength);
                                    }

                                    last[lastLength++] = CarriageReturn;
                                    last[lastLength++] = LineFeed;
                                    PushToPage(last, lastLength);
                                    shownLength = 0;
                                }

                                cyclicBuffer.PublishDialog();

                                lastLength = 0;
                                lastByte = 0;
                                arrowIndex = 0;
                                arrowKeyMode = false;
                                continue;
                            }
                        }

                        // Backspace
                        if (command[ix] == Backspace || command[ix] == Delete) {
                            if (lastLength > 0) {
                                lastLength--;
                            }

                            cyclicBuffer.PublishDialog();
                            arrowIndex = 0;
                            arrowKeyMode = false;
                            if (serverEcho && shownLength > 0) {
                                SendBytes(stream, eraseCharacter);
                                shownLength--;
                            }
                        } else if (command[ix] == Escape) {
                            arrowIndex = 0;
                            arrowKeyMode = true;
                            arrowBuffer[arrowIndex++] = command[ix];
                        } else {
                            bool CT = !char.IsControl(c) && !char.IsWhiteSpace(c) ||
                                      command[ix] == Space;
                            if (arrowKeyMode) {
                                arrowBuffer[arrowIndex++] = command[ix];
                                if (arrowIndex == EscapeSequenceLength) {
                                    if (StartsWith(arrowBuffer, arrowUp)) {
                                        byte[] last2 = cyclicBuffer.JoinSelection();
                                        if (last2 != null) {
                                            lastLength = last2.Length;
                                            Array.Copy(last2, last, lastLength);
                                            EraseCharacters(stream, shownLength);
                                            SendBytes(stream, last2);
                                            shownLength = lastLength;
                                        }

                                        arrowIndex = 0;
                                        arrowKeyMode = false;
                                    } else if (StartsWith(arrowBuffer, arrowDown)) {
                                        byte[] last2 = cyclicBuffer.ReduceBuilder();
                                        if (last2 != null) {
                                            lastLength = last2.Length;
                                            Array.Copy(last2, last, lastLength);
                                            EraseCharacters(stream, shownLength);
                                            SendBytes(stream, last2);
                                            shownLength = lastLength;
                                        }

                                        arrowIndex = 0;
                                        arrowKeyMode = false;
                                    } else {
                                        arrowIndex = 0;
                                        arrowKeyMode = false;
                                    }
                                }
                            } else if (CT && lastLength < last.Length - 2) {
                                last[lastLength++] = command[ix];
                                shownLength++;
                                if (serverEcho) {
                                    SendBytes(stream, command[ix]);
                                }
                            }
                        }

                        lastByte = command[ix];
                    }
                }
            } catch {
            }

            // Remove this client from the client list.
            RemoveClient(stream);
            client.Close();

            trace.TraceEvent(TraceEventType.Information, 0, "Telnet loop terminates");
        }

        /// <summary>
        /// Listen to incoming connections.
        /// This function runs as a separate thread; if the base port is taken,
        /// the following ports are tried.
        /// </summary>
        private static void ListenForClients() {
            ThreadManager.Add();
            try {
                IPAddress ipAddr = IPAddress.Any;

                for (int offset = 0; offset < MaxListenerPorts; offset++) {
                    try {
                        listener = new TcpListener(ipAddr, listenPortBase + offset);
                        listener.Start();
                        trace.TraceEvent(TraceEventType.Information, 0, "Telnet listener created on port " + (listenPortBase + offset));
                        break;
                    } catch {
                        listener = null;
                        trace.TraceEvent(TraceEventType.Error, 0, "Failed creating telnet listener on port " + (listenPortBase + offset));
                        if (offset < MaxListenerPorts - 1) {
                            trace.TraceEvent(TraceEventType.Error, 0, "Try creating telnet listener on port " + (listenPortBase + offset + 1));
                        }
                    }
                }

                if (listener != null) {
                    while (!LifetimeManagement.ApplicationHasBegunShuttingDown) {
                        ConnectionInvoker invoker = new ConnectionInvoker();
                        trace.TraceEvent(TraceEventType.Information, 0, "Telnet server waiting for telnet connections... ");
                        invoker.Client = listener.AcceptTcpClient(); // blocking call
                        trace.TraceEvent(TraceEventType.Information, 0, "Telnet connection accepted");

                        Thread session = new Thread(invoker.Run) {
                            IsBackground = true, Name = "Telnet Session"
                        };
                        session.Start();

                        ThreadManager.Add(session);
                    }
                }
            } catch (SocketException e) {
                if (e.SocketErrorCode != SocketError.Interrupted) {
                    trace.TraceEvent(TraceEventType.Error, 0, "SocketException accepting telnet connection: {0}", e);
                }
            } catch (Exception ex) {
                trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
            } finally {
                // Close the listener 
                listener?.Stop();
            }
        }

        /// <summary>
        /// Close the streams of all telnet clients
        /// </summary>
        public static void RemoveAllClients() {
            trace.TraceEvent(TraceEventType.Information, 0, "RemoveAllClients - closing all streams");
            lock (clients) {
                foreach (NetworkStream stream in clients) {
                    stream.Close(100);
                }
            }
        }

        /// <summary>
        /// At the application close, stop the telnet listener
        /// </summary>
        public static void StopServer() {
            if (listener != null) {
                try {
                    listener.Stop();
                } catch (SocketException e) {
                    trace.TraceEvent(TraceEventType.Information, 0, "telnet server stopped with {0}", e.Message);
                }
            }
        }

        private sealed class ConnectionInvoker {
            public TcpClient Client;
            public ConnectionInvoker() { }

            internal void Run() {
                ServeClient(Client);
            }
        }
    }

    /// <summary>
    /// Text writer that sends its output to all telnet clients.
    /// </summary>
    public class BuilderTree : TextWriter {
        #region Constructor

        /// <summary>
        /// Write characters to all telnet clients
        /// </summary>
        public BuilderTree() { }

        #endregion

        #region Writer methods

        /// <summary>
        /// Send the encoded characters to every telnet client
        /// </summary>
        /// <param name="buffer">Characters to transfer</param>
        /// <param name="index">Start index of first character to send</param>
        /// <param name="count">Length of characters to send</param>
        public override void Write(char[] buffer, int index, int count) {
            TelnetListener.Broadcast(buffer, index, count);
        }

        /// <summary>
        /// Send the encoded character to every telnet client
        /// </summary>
        /// <param name="chr">Char character to send</param>
        public override void Write(char chr) {
            TelnetListener.Broadcast(chr);
        }

        /// <summary>
        /// Get the proper encoding (console.out)
        /// </summary>
        public override Encoding Encoding => System.Console.Out.Encoding;

        #endregion
    }
}
