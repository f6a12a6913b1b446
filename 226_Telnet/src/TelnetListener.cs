/*
 * Runs a Telnet server on a background thread that binds the first free port from a configurable
 * start, accepts clients and gives each its own session thread. Each session adds its
 * NetworkStream to a shared list and answers option negotiation. It converts CR NUL to CR LF and
 * pushes the remaining data bytes one character at a time into the tree set by SetNodeTree. Output
 * goes the other way: Write sends ASCII bytes to every listed stream under the list lock, so all
 * connected clients see the same text. Negotiation state is kept per thread, while echo mode, the
 * port and the tree are shared by all sessions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using PRIRORA.Severity;

using PRIRORA.UtilsLib;

using PRIRORA.TermMan;

namespace PRIRORA.Telnet
{
    /// <summary>
    /// Only the constructor is an instance member; the listener state and the Write methods are
    /// static and shared by every instance.
    /// </summary>
    public class TelnetListener
    {
        // IAC is always sent as the first character of a sequence in the datastream.
        private const int IAC = 255; // interpret as command: Indicates that what follows is control information, not data.

        // WILL <feature> / WON'T <feature>
        // The sender wants to enable WILL or disable WON'T its local end of specified feature.
        // Where request is accepted, receiver sends DO.
        // Where request is refused, sends DONT.
        private const int WILL = 251;

        private const int WONT = 252;

        // DO <feature> / DON'T <feature>
        // The sender wants the receiver to active DO or deactivate DON'T the specified feature.
        // Where request is accepted, receiver sends WILL.
        // Where request is refused, sends WONT.
        private const int DO = 253;

        private const int DONT = 254;

        private const int MSG_LENGTH = 3;

        // telnet options as defined in the Assigned Numbers RFC:
        private const int OPT_ECHO = 1;

        /// <summary>
        /// Suppress Go Ahead is the only option the server accepts, and only in echo mode.
        /// </summary>
        private const int OPT_SGA = 3;

        private static readonly SeverityTraceSource source = new SeverityTraceSource("Telnet", true);

        /// <summary>
        /// Holds every open client stream and doubles as the lock for all reads and changes of the
        /// list, so Write and RemoveStream never run at the same time.
        /// </summary>
        private static readonly List<NetworkStream> streams =
            new List<NetworkStream>();

        /// <summary>
        /// Number of consecutive ports Start tries: with the default start of 23, that is ports 23
        /// through 32.
        /// </summary>
        private const int nListeners = 10;
        private const int CR = 13;
        /// <summary>
        /// The constructor overwrites this before starting the listener thread, so Start reads the
        /// new value.
        /// </summary>
        private static int portNumberStart = 23;

        /// <summary>
        /// Receives decoded client input; while it is null, received data is only traced.
        /// </summary>
        private static DeviceTree nodeTree;

        /// <summary>
        /// Per session thread: true while bytes still belong to an IAC command, so Declare routes
        /// them to ProcessOption even when they are not 255.
        /// </summary>
        [ThreadStatic]
        private static bool inOptions;
        /// <summary>
        /// Per session thread: the pending WILL, WONT, DO or DONT verb waiting for its option code,
        /// or 0 when none is pending.
        /// </summary>
        [ThreadStatic]
        private static byte optionByte;

        private static bool echoMode; // whether server will echo all bytes

        /// <summary>
        /// Start the server
        /// </summary>
        /// <param name="clientEcho">whether to client echo all characters received by server</param>
        public TelnetListener(bool clientEcho, int portNumber = 23)
        {
            source.TraceEvent(TraceEventType.Information, 0,
                "TelnetListener called with echo {0}", clientEcho ? "true" : "false");

            echoMode = clientEcho;
            portNumberStart = portNumber;
            // A background thread does not keep the process alive, and the constructor returns at
            // once.
            var thread = new Thread(Start)
            {
                IsBackground = true,
                Name = "Telnet Listener"
            };
            thread.Start();
            StoreEventArgs.Trace(thread);
        }

        /// <summary>
        /// Converts the characters to ASCII and writes them to every connected client. A failed
        /// write on one stream is ignored so the others still get the data; a dead stream leaves
        /// the list only when its session loop ends.
        /// </summary>
        public static void Write(char[] buffer, int index, int count)
        {
            lock (streams)
            {
                foreach (var stream in streams)
                {
                    var b = Encoding.ASCII.GetBytes(buffer, index, count);
                    try
                    {
                        stream.Write(b, 0, b.Length);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Wraps a single character in a one-element array for the buffered overload.
        /// </summary>
        public static void Write(char ch)
        {
            var tmp = new char[1];
            tmp[0] = ch;
            Write(tmp, 0, 1);
        }

        /// <summary>
        /// Finds the stream by reference. The break after Remove is needed because changing a List
        /// during foreach makes the next step of the enumeration throw.
        /// </summary>
        private static void RemoveStream(NetworkStream stream)
        {
            lock (streams)
            {
                foreach (var s in streams)
                {
                    if (s == stream)
                    {
                        source.TraceEvent(TraceEventType.Information, 0,
                            "Remove stream as Telnet client goes...");
                        streams.Remove(s);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Affects all sessions, including ones already connected, because Declare reads the field
        /// after every read.
        /// </summary>
        public static void SetNodeTree(DeviceTree nodeTree)
        {
            TelnetListener.nodeTree = nodeTree;
        }

        /// <summary>
        /// Advances a per-thread state machine by one byte; the parameter is the incoming byte, and
        /// the field of the same name holds the pending verb. With a verb pending, this byte is the
        /// option code: WILL and DO get a three-byte reply, WONT and DONT are only traced, and the
        /// state resets. Example in echo mode: IAC WILL 3 gets IAC DO 3, while IAC WILL 24 gets IAC
        /// DONT 24.
        /// </summary>
        private static void ProcessOption(byte optionByte, NetworkStream stream)
        {
            if (TelnetListener.optionByte != 0)
            {
                if (TelnetListener.optionByte == WILL)
                {
                    source.TraceEvent(TraceEventType.Verbose, 0, "Will {0}", optionByte);
                    var msg = new byte[3];
                    // The offer is accepted only for SGA in echo mode; any other offered option is
                    // refused with DONT.
                    if ((echoMode) && (optionByte == OPT_SGA))
                    {
                        msg[0] = IAC;
                        msg[1] = DO;
                        msg[2] = OPT_SGA;
                    }
                    else
                    {
                        msg[0] = IAC;
                        msg[1] = DONT;
                        msg[2] = optionByte;
                    }
                    try
                    {
                        stream.Write(msg, 0, 3);
                    }
                    catch
                    {
                    }
                }
                else if (TelnetListener.optionByte == WONT)
                {
                    source.TraceEvent(TraceEventType.Verbose, 0, "Won't {0}", optionByte);
                }
                else if (TelnetListener.optionByte == DO)
                {
                    source.TraceEvent(TraceEventType.Verbose, 0, "Do {0}", optionByte);
                    var msg = new byte[3];
                    // Mirrors the WILL case: in echo mode the server agrees to SGA with WILL, and
                    // it refuses everything else with WONT.
                    if ((echoMode) && (optionByte == OPT_SGA))
                    {
                        msg[0] = IAC;
                        msg[1] = WILL;
                        msg[2] = OPT_SGA;
                    }
                    else
                    {
                        msg[0] = IAC;
                        msg[1] = WONT;
                        msg[2] = optionByte;
                    }
                    try
                    {
                        stream.Write(msg, 0, 3);
                    }
                    catch
                    {
                    }
                }
                else if (TelnetListener.optionByte == DONT)
                {
                    source.TraceEvent(TraceEventType.Verbose, 0, "Don't {0}", optionByte);
                }
                else
                {
                    source.TraceEvent(TraceEventType.Error, 0, "Error processing options!");
                }
                // The option code completes the command, so the next byte is read as data unless
                // it is IAC.
                inOptions = false;
                TelnetListener.optionByte = 0;
            }
            else
            {
                if (optionByte == IAC)
                {
                    // following byte is a command
                    inOptions = true;
                }
                else if ((optionByte == WILL) ||
                         (optionByte == WONT) ||
                         (optionByte == DO) ||
                         (optionByte == DONT))
                {
                    // following byte is a value
                    inOptions = true;
                    TelnetListener.optionByte = optionByte;
                }
                else
                {
                    // Any other command byte ends the command with no reply and is not passed on
                    // as data.
                    inOptions = false;
                    TelnetListener.optionByte = 0;
                }
            }
        }

        /// <summary>
        /// Serves one client until it closes the connection or a read fails. It registers the
        /// stream for Write and sends DO ECHO in echo mode. It then splits each read into command
        /// bytes for ProcessOption and data bytes that are echoed and pushed.
        /// </summary>
        private static void Declare(TcpClient client)
        {
            StoreEventArgs.Trace();

            source.TraceEvent(TraceEventType.Information, 0, "Telnet loop starts");
            // Each read takes at most 256 bytes, which also bounds the data bytes copied into ib.
            var b = new byte[256];
            // Survives across reads, so a CR at the end of one read and a NUL at the start of the
            // next still become CR LF.
            var prevCrLf = false;
            var stream = client.GetStream();

            // Registered before any reply or echo is sent, so this client gets Write output from
            // here on.
            lock (streams)
            {
                streams.Add(stream);
            }

            if (echoMode)
            {
                source.TraceEvent(TraceEventType.Information, 0,
                    "Asking for echo mode...");
                var msg = new byte[3];
                msg[0] = IAC;
                msg[1] = DO;
                msg[2] = OPT_ECHO;

                try
                {
                    stream.Write(msg, 0, 3);
                }
                catch
                {
                }
            }

            try
            {
                int i;
                // A return of 0 means the client closed the connection; an exception from the read
                // ends the loop through the catch below.
                while ((i = stream.Read(b, 0, b.Length)) != 0)
                {
                    // A fresh buffer for each read holds only this read's data bytes, never more
                    // than i.
                    var ib = new byte[256];
                    var ibI = 0;
                    for (var j = 0; j < i; j++)
                    {
                        // inOptions keeps bytes that follow IAC on the command path even though
                        // they are below 255.
                        if ((b[j] == IAC) || (inOptions))
                        {
                            source.TraceEvent(TraceEventType.Verbose, 0, "Telnet gets [{0}]", b[j]);
                            ProcessOption(b[j], stream);
                        }
                        else
                        {
                            // a CR followed by NUL is turned into CR LF
                            if (b[j] == CR)
                            {
                                prevCrLf = true;
                            }
                            else if (b[j] == 0)
                            {
                                if (prevCrLf)
                                {
                                    // Example: bytes 13 0 become 13 10; a NUL without a CR before
                                    // it passes through as 0, and the CR itself stays in the data.
                                    b[j] = 10;
                                    prevCrLf = false;
                                }
                            }
                            else
                            {
                                prevCrLf = false;
                            }

                            source.TraceEvent(TraceEventType.Verbose, 0, "Userbytes gets [{0}]", b[j]);
                            ib[ibI++] = b[j];
                            if (echoMode)
                            {
                                // The echo goes through the shared Write, so every connected
                                // client, not only the sender, receives the character.
                                Write((char) b[j]);
                            }
                        }
                    }
                    // A read that held only command bytes produces no text and pushes nothing.
                    if (ibI > 0)
                    {
                        var line = Encoding.ASCII.GetString(ib, 0, ibI);
                        source.TraceEvent(TraceEventType.Verbose, 0, "Received: {0}",
                            line);

                        if (nodeTree != null)
                        {
                            source.TraceEvent(TraceEventType.Verbose, 0, "Push data");
                            for (var j = 0; j < ibI; j++)
                            {
                                source.TraceEvent(TraceEventType.Verbose, 0,
                                    "Push {0}", line[j]);
                                // Each data byte, including CR and a converted LF, is pushed as a
                                // character in arrival order.
                                nodeTree.InsertPane((char) ib[j]);
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // Reached after a normal close and after a swallowed exception alike, so the stream
            // leaves the list before the client is closed.
            RemoveStream(stream);
            client.Close();
            source.TraceEvent(TraceEventType.Information, 0, "Telnet loop terminates");
        }

        /// <summary>
        /// Tries up to nListeners ports from portNumberStart and keeps the first that starts. It
        /// then accepts clients until the application shuts down, handing each one to a new session
        /// thread. If no port can be bound, it returns without accepting. The shutdown flag is
        /// checked only after each blocking accept returns.
        /// </summary>
        private static void Start()
        {
            StoreEventArgs.Trace();

            TcpListener server = null;
            try
            {
                var localAddr = IPAddress.Any;
                for (var i = 0; i < nListeners; i++)
                {
                    try
                    {
                        server = new TcpListener(localAddr, portNumberStart + i);
                        server.Start();
                        source.TraceEvent(TraceEventType.Information, 0,
                            "Telnet listener created on port " + (portNumberStart + i));
                        break;
                    }
                    catch (Exception)
                    {
                        // Cleared so the check after the loop can tell that all tries failed.
                        server = null;
                        source.TraceEvent(TraceEventType.Error, 0,
                            "Failed creating telnet listener on port " + (portNumberStart + i));
                        if (i < (nListeners - 1))
                        {
                            source.TraceEvent(TraceEventType.Error, 0,
                                "Try creating telnet listener on port " + (portNumberStart + i + 1));
                        }
                    }
                }

                if (server != null)
                {
                    while (!ApplicationState.ApplicationIsShuttingDown)
                    {
                        // A new context for each client gives each session thread its own
                        // TcpClient reference.
                        var ctx = new ThreadContext();
                        source.TraceEvent(TraceEventType.Information, 0,
                            "Telnet server waiting for telnet connections... ");
                        ctx.client = server.AcceptTcpClient();
                        source.TraceEvent(TraceEventType.Information, 0,
                            "Telnet connection accepted");
                        var thread = new Thread(ctx.ThreadProc)
                        {
                            IsBackground = true,
                            Name = "Telenet Session"
                        };
                        thread.Start();
                        StoreEventArgs.Trace(thread);
                    }
                }
            }
            catch (SocketException e)
            {
                source.TraceEvent(TraceEventType.Error, 0,
                    "SocketException accepting telnet connection: {0}", e);
            }
            catch (Exception e)
            {
                source.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", e);
            }
            finally
            {
                // Stops the bound listener on every exit path; server is null when no port was
                // bound.
                server?.Stop();
            }
        }

        /// <summary>
        /// Carries the accepted client into the session thread, since ThreadStart takes no
        /// argument.
        /// </summary>
        private sealed class ThreadContext
        {
            public TcpClient client;

            public void ThreadProc()
            {
                Declare(client);
            }
        }
    }
}
