/*
 * Runs a small Telnet server that feeds keystrokes from network clients into a terminal object and
 * copies text output to every connected client. The constructor starts a background listener
 * thread, which binds to the base port or one of the next nine and starts one background session
 * thread for each accepted client. Each session adds its stream to a shared, locked list, splits
 * incoming bytes into Telnet option negotiation and user data, and pushes the user data one
 * character at a time to the emulator registered through CopyEmulator. Output written through
 * CheckMenuItem, or through the TextWriter subclass at the end, goes to all streams in that list.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using PRIRORA.TermMan;

namespace PRIRORA.Telnet {
    public class PackageStackServerLayout {
        /// <summary>
        /// The settings are stored in static fields, so every session reads the values passed by
        /// the most recently constructed instance.
        /// </summary>
        public PackageStackServerLayout(bool echo, int port = 23) {
            trace.TraceEvent(TraceEventType.Information, 8, "TelnetListener called with echo {0}", echo ? "true" : "false");
            echoMode = echo;
            basePort = port;
            Thread listenerThread;
            listenerThread = new Thread(Listen) { IsBackground = true, Name = "Telnet Listener" };
            listenerThread.Start();
            ToolbarEventArgsServerLayout.UncheckMethod(listenerThread);
        }

        /// <summary>
        /// Holds one stream per live session and is shared by the session threads and any output
        /// caller, so every access locks on the list itself.
        /// </summary>
        private static readonly List<NetworkStream> clientStreams = new List<NetworkStream>();
        private static int basePort = 23;
        private static BuilderOptionsServerLayout terminal;
        /// <summary>
        /// Thread-static, so each session thread keeps its own negotiation state and starts with
        /// the defaults, false and 0.
        /// </summary>
        [ThreadStatic]
        private static bool inCommand = false;
        [ThreadStatic]
        private static byte pendingVerb = 0;
        private static bool echoMode = false;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("Telnet", true);

        private const int LineFeed = 10;
        private const int PortAttempts = 10;
        private const int CarriageReturn = 13;
        private const byte Will = 251;
        private const byte Wont = 252;
        private const byte Do = 253;
        private const int Dont = 254;
        private const int Iac = 255;
        private const int EchoOption = 1;
        private const int SuppressGoAhead = 3;
        private const int CommandLength = 3;

        /// <summary>
        /// Writes the same text to every connected client while holding the list lock, so the set
        /// of clients cannot change mid-broadcast. Encoding.ASCII turns any non-ASCII character
        /// into '?'. A failed write is swallowed so that one dead client does not stop output to
        /// the others; that client's stream is removed later, when its session loop ends.
        /// </summary>
        public static void CheckMenuItem(char[] buffer, int index, int count) {
            lock (clientStreams) {
                foreach (var stream in clientStreams) {
                    var bytes = Encoding.ASCII.GetBytes(buffer, index, count);
                    try { stream.Write(bytes, 0, bytes.Length); } catch { }
                }
            }
        }

        public static void CheckMenuItem(char chr) {
            CheckMenuItem(new char[] { chr }, 0, 1);
        }

        static void RemoveStream(NetworkStream clientStream) {
            lock (clientStreams) {
                // The loop stops right after Remove, because changing a List while enumerating it
                // makes the next iteration throw.
                foreach(var stream in clientStreams) {
                    if(stream == clientStream) {
                        trace.TraceEvent(TraceEventType.Information, 0, "Remove stream as Telnet client goes...");
                        clientStreams.Remove(stream);
                        break;
                    }
                }
            }
        }

        public static void CopyEmulator(BuilderOptionsServerLayout emulator) {
            terminal = emulator;
        }

        /// <summary>
        /// Handles one byte of a three-byte option command, IAC verb option. For example, with echo
        /// mode on, the bytes 255 251 3 (IAC WILL SUPPRESS-GO-AHEAD) go like this: 255 sets
        /// inCommand, 251 is stored as pendingVerb, and 3 triggers the reply 255 253 3 (IAC DO 3).
        /// A WILL for any other option, such as 24, is refused with IAC DONT 24.
        /// </summary>
        private static void ProcessCommandByte(byte value, NetworkStream stream) {
            if(pendingVerb != 0) {
                if(pendingVerb == Will) {
                    trace.TraceEvent(TraceEventType.Verbose, 0, "Will {0}", value);
                    Byte[] reply = new byte[CommandLength];
                    // Only suppress-go-ahead is accepted, and only in echo mode. Every other
                    // offered option is declined, so the client keeps its default behavior for it.
                    if(echoMode && (value == SuppressGoAhead)) {
                        reply[0] = Iac;
                        reply[CommandLength-2] = Do;
                        reply[CommandLength-1] = SuppressGoAhead;
                    } else {
                        reply[0] = Iac;
                        reply[CommandLength-2] = Dont;
                        reply[CommandLength-1] = value;
                    }
                    try { stream.Write(reply, 0, 3); } catch { }
                } else if(pendingVerb == Wont) {
                    trace.TraceEvent(TraceEventType.Verbose, 0, "Won't {0}", value);
                } else if(pendingVerb == Do) {
                    trace.TraceEvent(TraceEventType.Verbose, 0, "Do {0}", value);
                    Byte[] reply = new byte[CommandLength];
                    // The DO case mirrors the WILL case: the server agrees to suppress go-ahead
                    // itself and answers WONT to every other request.
                    if(echoMode && (value == SuppressGoAhead)) {
                        reply[0] = Iac;
                        reply[CommandLength - 2] = Will;
                        reply[CommandLength - 1] = SuppressGoAhead;
                    } else {
                        reply[0] = Iac;
                        reply[CommandLength - 2] = Wont;
                        reply[CommandLength - 1] = value;
                    }
                    try { stream.Write(reply, 0, 3); } catch { }
                } else if(pendingVerb == Dont){
                    trace.TraceEvent(TraceEventType.Verbose, 0, "Don't {0}", value);
                } else {
                    trace.TraceEvent(TraceEventType.Error, 0, "Error processing options!");
                }
                // Both flags are cleared so the next byte is read as user data unless it is
                // another IAC.
                inCommand = false;
                pendingVerb = 0;
            } else if(value == Iac) {
                inCommand = true;
            } else if(value == Will || value == Wont || value == Do || value == Dont) {
                inCommand = true;
                pendingVerb = value;
            } else {
                inCommand = false;
                pendingVerb = 0;
            }
        }

        /// <summary>
        /// Runs on its own thread for one client until the client closes the connection or a read
        /// fails. Afterwards it removes the stream from the broadcast list and closes the client.
        /// </summary>
        private static void RunSession(TcpClient client) {
            ToolbarEventArgsServerLayout.UncheckMethod();
            trace.TraceEvent(TraceEventType.Information, 0, "Telnet loop starts");
            Byte[] buffer = new Byte[256];
            bool lastWasCr = false;

            NetworkStream stream = client.GetStream();
            lock(clientStreams) {
                clientStreams.Add(stream);
            }
            if(echoMode) {
                trace.TraceEvent(TraceEventType.Information, 0, "Asking for echo mode...");
                // Sends IAC DO ECHO when the connection opens, before any input is read.
                var request = new byte[CommandLength];
                request[0] = Iac;
                request[CommandLength - 2] = Do;
                request[CommandLength - 1] = EchoOption;
                try { stream.Write(request, 0, 3); } catch { }
            }

            try {
                Int32 read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) != 0) {
                    // Sized like the read buffer, so count can never go past it, since every byte
                    // read adds at most one entry.
                    Byte[] userBytes = new byte[256];
                    int count = 0;
                    for(int i = 0; i < read; i++) {
                        // Once IAC has been seen, inCommand sends the following bytes here too,
                        // even if they arrive in a later read, because the state lives in
                        // thread-static fields and not in this loop.
                        if (buffer[i] == Iac || inCommand) {
                            trace.TraceEvent(TraceEventType.Verbose, 0, "Telnet gets [{0}]", buffer[i]);
                            ProcessCommandByte(buffer[i], stream);
                        } else {
                            if (buffer[i] == CarriageReturn) {
                                lastWasCr = true;
                            } else if (buffer[i] == 0 && lastWasCr) {
                                buffer[i] = LineFeed;
                                lastWasCr = false;
                            }
                            trace.TraceEvent(TraceEventType.Verbose, 0, "Userbytes gets [{0}]", buffer[i]);
                            userBytes[count++] = buffer[i];
                            // In echo mode each user byte is sent back through the broadcast, so
                            // every connected client sees it, not only the one that typed it.
                            if (echoMode) {
                                CheckMenuItem((char)buffer[i]);
                            }
                        }
                    }
                    if(count>0) {
                        String text = Encoding.ASCII.GetString(userBytes, 0, count);
                        trace.TraceEvent(TraceEventType.Verbose, 0, "Received: {0}", text);
                        // If no emulator has been registered yet, the decoded input is only traced
                        // and is then lost.
                        if(terminal != null) {
                            trace.TraceEvent(TraceEventType.Verbose, 0, "Push data");
                            for (int i = 0; i < count; ++i) {
                                trace.TraceEvent(TraceEventType.Verbose, 0, "Push {0}", text[i]);
                                terminal.DisconnectAspect((char)userBytes[i]);
                            }
                        }
                    }
                }
            } catch { }
            // Also reached after any exception in the read loop, because the catch above swallows
            // it.
            RemoveStream(stream);
            client.Close();
            trace.TraceEvent(TraceEventType.Information, 0, "Telnet loop terminates");
        }

        private static void Listen() {
            ToolbarEventArgsServerLayout.UncheckMethod();
            TcpListener listener = null;
            try {
                var address = IPAddress.Any;
                // Try creating listener on the given port; if that fails, try the following ports, ten ports in all.
                for(int i = 0; i < PortAttempts; ++i) {
                    try {
                        listener = new TcpListener(address, basePort + i);
                        listener.Start();
                        trace.TraceEvent(TraceEventType.Information, 0, "Telnet listener created on port " + (basePort + i));
                        break;
                    } catch {
                        listener = null;
                        trace.TraceEvent(TraceEventType.Error, 0, "Failed creating telnet listener on port " + (basePort + i));
                        if(i<(PortAttempts -1)) {
                            trace.TraceEvent(TraceEventType.Error, 0, "Try creating telnet listener on port " + (basePort + i + 1));
                        }
                    }
                }
                // If every attempt failed, listener is still null, and the method returns without
                // accepting any connections.
                if(listener != null) {
                    // AcceptTcpClient blocks, so the shutdown flag is checked only after each new
                    // connection is accepted.
                    while(!ProcessUtil.ApplicationIsShuttingDown) {
                        trace.TraceEvent(TraceEventType.Information, 0, "Telnet server waiting for telnet connections... ");

                        // Accept new connection
                        Thread sessionThread;
                        var starter = new SessionStarter { client = listener.AcceptTcpClient() };
                        trace.TraceEvent(TraceEventType.Information, 0, "Telnet connection accepted");

                        sessionThread = new Thread(starter.Run) { IsBackground = true, Name = "Telenet Session" };
                        sessionThread.Start();
                        ToolbarEventArgsServerLayout.UncheckMethod(sessionThread);
                    }
                }
                
            } catch (SocketException se) {
                trace.TraceEvent(TraceEventType.Error, 0, "SocketException accepting telnet connection: {0}", se);
            } catch (Exception e) {
                trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", e);
            } finally {
                if (listener != null) {
                    listener.Stop();
                }
            }
        }

        /// <summary>
        /// Holds the accepted client so that a parameterless thread entry point can pass it on to
        /// RunSession.
        /// </summary>
        private sealed class SessionStarter {
            public TcpClient client;

            public void Run() {
                PackageStackServerLayout.RunSession(client);
            }
        }
    }

    /// <summary>
    /// A TextWriter that broadcasts every character written to it to all Telnet clients, for
    /// example so that it can be plugged in as a console-style output writer.
    /// </summary>
    public class RegistryServiceServerLayout : System.IO.TextWriter {
        public RegistryServiceServerLayout() : base() {

        }
        public override void Write(char[] buffer, int index, int count) {
            PackageStackServerLayout.CheckMenuItem(buffer, index, count);
        }
        public override void Write(char chr) {
            PackageStackServerLayout.CheckMenuItem(chr);
        }
        /// <summary>
        /// Reports the console's encoding, while the bytes actually sent are always ASCII-encoded
        /// by CheckMenuItem.
        /// </summary>
        public override Encoding Encoding {
            get {
                return Console.Out.Encoding;
            }
        }
    }
}
