/*
 * Runs a Telnet server: the constructor stores the echo flag and base port in static fields and
 * starts a background thread that binds a listener and accepts clients, giving each client its own
 * background session thread. Each session answers option negotiation, turns CR NUL into CR LF, and
 * pushes received characters one at a time to the terminal set through SetTerminal. All open
 * client streams sit in one shared list, so Broadcast and TelnetWriter output reach every
 * connected client at once. Echo, port and terminal are static, so every session and any later
 * instance share them.
 */
namespace PRIRORA.Telnet
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using PRIRORA;
    using PRIRORA.Severity;
    using PRIRORA.TermMan;
    using Utils;

    public class TelnetListener
    {
        /// <summary>
        /// A NUL that follows a carriage return is rewritten to this value; Listen also uses this
        /// constant as the number of ports to try.
        /// </summary>
        private const int lineFeed = 10;

        private const int carriageReturn = 13;

        /// <summary>
        /// Streams of all connected clients. Every access locks the list itself, because sessions
        /// add and remove entries from their own threads while Broadcast enumerates it.
        /// </summary>
        private static readonly List<NetworkStream> clientStreams = new List<NetworkStream>();

        /// <summary>
        /// Target for received characters; while it is null, input is still read and negotiated but
        /// then dropped.
        /// </summary>
        private static PageEditorAspectToken terminal;

        /// <summary>
        /// Parse state is per thread, and each session thread serves one client, so each client
        /// tracks its own position inside a command sequence.
        /// </summary>
        [ThreadStatic]
        private static bool inCommand;

        /// <summary>
        /// Verb byte (WILL, WONT, DO or DONT) waiting for its option byte; zero means none is
        /// pending.
        /// </summary>
        [ThreadStatic]
        private static byte pendingVerb;

        /// <summary>
        /// When true, suppress-go-ahead is accepted in negotiation and every received data byte is
        /// sent back to all clients.
        /// </summary>
        private static bool echo;

        /// <summary>
        /// Base port; Listen moves on to the following ports if binding to this one fails.
        /// </summary>
        private static int port = 23;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("Telnet", true);

        /// <summary>
        /// Telnet command byte values; IAC (255) introduces every command.
        /// </summary>
        private const int will = 251;

        private const int wont = 252;

        private const int doCommand = 253;

        private const int dont = 254;

        private const int interpretAsCommand = 255;

        /// <summary>
        /// Option codes used in negotiation replies.
        /// </summary>
        private const int optionSuppressGoAhead = 3;

        private const int optionEcho = 1;

        private const int commandLength = 3;

        /// <summary>
        /// Returns as soon as the listener thread starts, so binding and accepting happen
        /// asynchronously and a bind failure is only traced, never thrown. The thread is a
        /// background thread, so it does not keep the process alive.
        /// </summary>
        public TelnetListener(bool echo, int port = 23)
        {
            trace.TraceEvent(
                TraceEventType.Information,
                0,
                "TelnetListener called with echo {0}",
                echo ? "true" : "false");

            // Stored statically so Listen and every session thread read the same settings; a
            // second instance overwrites them.
            Telnet.TelnetListener.echo = echo;

            Telnet.TelnetListener.port = port;

            Thread telnetSessionThread = new Thread(new ThreadStart(Listen));
            telnetSessionThread.IsBackground = true;
            telnetSessionThread.Name = "Telnet Listener";
            Thread telnetListenerThread = telnetSessionThread;
            telnetListenerThread.Start();
            CommandTableAspectToken.ExitXmlFile(telnetListenerThread);
        }

        /// <summary>
        /// Sends characters to every connected client as ASCII, where non-ASCII characters become
        /// '?'. Write errors are swallowed so one broken connection does not stop delivery to the
        /// others; a stream leaves the list only when its own session ends.
        /// </summary>
        public static void Broadcast(
            char[] buffer,
            int index,
            int count)
        {
            // The lock is held across the writes, so no session can add or remove its stream
            // mid-enumeration.
            lock (Telnet.TelnetListener.clientStreams)
            {
                foreach (NetworkStream currentStream in Telnet.TelnetListener.clientStreams)
                {
                    byte[] bytes = Encoding.ASCII.GetBytes(buffer, index, count);

                    try
                    {
                        currentStream.Write(bytes, 0, bytes.Length);
                    }
                    catch
                    {
                        // ignore
                    }
                }
            }
        }

        public static void Broadcast(char character)
        {
            Telnet.TelnetListener.Broadcast(new char[] { character }, 0, 1);
        }

        /// <summary>
        /// Called by a session after its read loop ends, so Broadcast stops writing to that stream.
        /// </summary>
        private static void RemoveStream(NetworkStream stream)
        {
            lock (Telnet.TelnetListener.clientStreams)
            {
                foreach (NetworkStream currentStream in Telnet.TelnetListener.clientStreams)
                {
                    if (currentStream == stream)
                    {
                        Telnet.TelnetListener.trace.
                            TraceEvent(
                            TraceEventType.Information,
                            0,
                            "Remove stream as Telnet client goes...");

                        // Leaving the loop right after Remove is required, because continuing to
                        // enumerate a modified List throws InvalidOperationException.
                        Telnet.TelnetListener.clientStreams.Remove(currentStream);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sessions read this field on every received block, so setting it before or after clients
        /// connect takes effect at the next read.
        /// </summary>
        public static void SetTerminal(PageEditorAspectToken terminal)
        {
            Telnet.TelnetListener.terminal = terminal;
        }

        /// <summary>
        /// Feeds one byte of an IAC sequence through a small state machine. Example: the client
        /// sends 255 251 3 (IAC WILL suppress-go-ahead). 255 sets inCommand, 251 is stored as
        /// pendingVerb, and 3 triggers the reply 255 253 3 with echo on, or 255 254 3 with echo
        /// off; the state then resets. DO 3 is answered with WILL 3 or WONT 3; WONT and DONT are
        /// only traced.
        /// </summary>
        private static void ProcessCommandByte(byte value, NetworkStream stream)
        {
            // A pending verb means this byte is the option code that verb refers to.
            if (Telnet.TelnetListener.pendingVerb != 0)
            {
                if (Telnet.TelnetListener.pendingVerb == Telnet.TelnetListener.will)
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0, "Will {0}", value);
                    byte[] responseBytes = new byte[3];

                    // Only suppress-go-ahead is accepted, and only in echo mode; every other
                    // offered option is refused with DONT.
                    if (Telnet.TelnetListener.echo && value == Telnet.TelnetListener.optionSuppressGoAhead)
                    {
                        responseBytes[0] = Telnet.TelnetListener.interpretAsCommand;
                        responseBytes[1] = Telnet.TelnetListener.doCommand;
                        responseBytes[2] = Telnet.TelnetListener.optionSuppressGoAhead;
                    }
                    else
                    {
                        responseBytes[0] = Telnet.TelnetListener.interpretAsCommand;
                        responseBytes[1] = Telnet.TelnetListener.dont;
                        responseBytes[2] = value;
                    }

                    try
                    {
                        stream.Write(responseBytes, 0, 3);
                    }
                    catch
                    {
                        // ignore
                    }
                }
                else if (Telnet.TelnetListener.pendingVerb == Telnet.TelnetListener.wont)
                {
                    Telnet.TelnetListener.trace.
                        TraceEvent(
                            TraceEventType.Verbose,
                            0,
                            "Won't {0}",
                            value);
                }
                else if (Telnet.TelnetListener.pendingVerb == Telnet.TelnetListener.doCommand)
                {
                    Telnet.TelnetListener.trace.
                        TraceEvent(
                            TraceEventType.Verbose,
                            0,
                            "Do {0}",
                            value);

                    byte[] responseBytes = new byte[3];

                    // Same rule for requests: agree to suppress-go-ahead in echo mode and refuse
                    // every other option with WONT.
                    if (Telnet.TelnetListener.echo && value == 3)
                    {
                        responseBytes[0] = Telnet.TelnetListener.interpretAsCommand;
                        responseBytes[1] = Telnet.TelnetListener.will;
                        responseBytes[2] = 3;
                    }
                    else
                    {
                        responseBytes[0] = Telnet.TelnetListener.interpretAsCommand;
                        responseBytes[1] = Telnet.TelnetListener.wont;
                        responseBytes[2] = value;
                    }

                    try
                    {
                        stream.Write(responseBytes, 0, 3);
                    }
                    catch
                    {
                        // ignore
                    }
                }
                else if (Telnet.TelnetListener.pendingVerb == Telnet.TelnetListener.dont)
                {
                    Telnet.TelnetListener.trace.
                        TraceEvent(
                            TraceEventType.Verbose,
                            0,
                            "Don't {0}",
                            value);
                }
                else
                {
                    Telnet.TelnetListener.trace.
                        TraceEvent(
                            TraceEventType.Error,
                            0,
                            "Error processing options!");
                }

                // Reset after a single option byte, so the next byte is treated as data unless it
                // is another IAC.
                Telnet.TelnetListener.inCommand = false;
                Telnet.TelnetListener.pendingVerb = 0;
            }
            else
            {
                // IAC on its own only marks the start of a command; the verb arrives in a later
                // byte, possibly in the next read.
                if (value == Telnet.TelnetListener.interpretAsCommand)
                {
                    Telnet.TelnetListener.inCommand = true;
                }
                else if (value == Telnet.TelnetListener.will ||
                    value == Telnet.TelnetListener.wont ||
                    value == Telnet.TelnetListener.doCommand ||
                    value == Telnet.TelnetListener.dont)
                {
                    Telnet.TelnetListener.inCommand = true;
                    Telnet.TelnetListener.pendingVerb = value;
                }
                else
                {
                    // Any other byte after IAC ends the sequence here without a reply.
                    inCommand = false;
                    pendingVerb = 0;
                }
            }
        }

        /// <summary>
        /// Serves one client until Read returns zero because the client closed, or until Read
        /// throws. Both paths fall through to removing the stream and closing the client.
        /// </summary>
        private static void RunSession(TcpClient client)
        {
            CommandTableAspectToken.ExitXmlFile();
            Telnet.TelnetListener.trace.TraceEvent(TraceEventType.Information, 0, "Telnet loop starts");

            const int maxBuffer = 256;

            byte[] bytes = new byte[maxBuffer];

            // tells whether to replace the upcoming key value if it's equal to '\0'
            bool echoCharacter = false;

            NetworkStream ns = client.GetStream();

            // Registered before negotiation, so this client receives broadcasts from the moment it
            // connects.
            lock (Telnet.TelnetListener.clientStreams)
            {
                Telnet.TelnetListener.clientStreams.Add(ns);
            }

            // Sends IAC DO ECHO (255 253 1) once at connect; the client's replies come back
            // through ProcessCommandByte.
            if (Telnet.TelnetListener.echo)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Asking for echo mode...");
                byte[] responseBytes = new byte[3];
                responseBytes[0] = Telnet.TelnetListener.interpretAsCommand;
                responseBytes[1] = Telnet.TelnetListener.doCommand;
                responseBytes[2] = Telnet.TelnetListener.optionEcho;
                try
                {
                    ns.Write(responseBytes, 0, 3);
                }
                catch
                {
                    // ignore
                }
            }

            try
            {
                int numberBytesRead;
                // Each Read returns 1 to 256 bytes, and userBytes has the same size, so the data
                // bytes of one read always fit.
                while ((numberBytesRead = ns.Read(bytes, 0, maxBuffer)) != 0)
                {
                    byte[] userBytes = new byte[256];
                    int userCount = 0;
                    for (int readCount = 0; readCount < numberBytesRead;
                        readCount++)
                    {
                        // inCommand carries across reads, so a sequence split between two reads
                        // still completes.
                        if (bytes[readCount] == Telnet.TelnetListener.interpretAsCommand ||
                            Telnet.TelnetListener.inCommand)
                        {
                            Telnet.TelnetListener.trace.TraceEvent(TraceEventType.Verbose, 0, "Telnet gets [{0}]", bytes[readCount]);
                            ProcessCommandByte(bytes[readCount], ns);
                        }
                        else
                        {
                            // CR sets echoCharacter, which lasts for the whole session, so a CR at
                            // the end of one read and a NUL at the start of the next still pair
                            // up. Example: bytes 'a' 13 0 become 'a' 13 10 in userBytes.
                            if (bytes[readCount] == Telnet.TelnetListener.carriageReturn)
                            {
                                echoCharacter = true;
                            }
                            else if (bytes[readCount] == 0)
                            {
                                if (echoCharacter)
                                {
                                    bytes[readCount] = Telnet.TelnetListener.lineFeed;
                                    echoCharacter = false;
                                }
                            }

                            Telnet.TelnetListener.trace.TraceEvent(TraceEventType.Verbose, 0, "Userbytes gets [{0}]", bytes[readCount]);
                            userBytes[userCount++] = bytes[readCount];
                            // The echo goes to every connected client, not only to the sender.
                            if (Telnet.TelnetListener.echo)
                            {
                                Broadcast((char)bytes[readCount]);
                            }
                        }
                    }

                    if (userCount > 0)
                    {
                        // ASCII decoding yields one char per byte, so str indices line up with
                        // userBytes for the trace below. Bytes above 127 appear as '?' in the
                        // trace, while the terminal receives the raw value.
                        string str = Encoding.ASCII.GetString(userBytes, 0, userCount);
                        Telnet.TelnetListener.trace.TraceEvent(TraceEventType.Verbose, 0, "Received: {0}", str);

                        if (Telnet.TelnetListener.terminal != null)
                        {
                            Telnet.TelnetListener.trace.TraceEvent(TraceEventType.Verbose, 0, "Push data");
                            for (int count = 0; count < userCount; count++)
                            {
                                Telnet.TelnetListener.trace.TraceEvent(TraceEventType.Verbose, 0, "Push {0}", str[count]);
                                // Bytes reach the terminal one by one, in arrival order.
                                Telnet.TelnetListener.terminal.SortPlugin((char)userBytes[count]);
                            }
                        }
                    }
                }
            }
            catch
            {
                // ignore
            }

            // Reached both on normal close and after exceptions. The stream is removed first, so
            // Broadcast stops writing to it before it is closed.
            RemoveStream(ns);

            client.Close();
            Telnet.TelnetListener.trace.TraceEvent(TraceEventType.Information, 0, "Telnet loop terminates");
        }

        /// <summary>
        /// Binds a listener on any interface and accepts clients until the application reports it
        /// is shutting down.
        /// </summary>
        private static void Listen()
        {
            CommandTableAspectToken.ExitXmlFile();

            TcpListener tcpListener = null;

            try
            {
                IPAddress ip = IPAddress.Any;

                // Tries up to ten consecutive ports, the count coming from the lineFeed value 10;
                // with the default 23 that is 23 through 32, and the first port that starts is
                // kept.
                for (int index = 0; index < Telnet.TelnetListener.lineFeed; index++)
                {
                    try
                    {
                        tcpListener = new TcpListener(ip, Telnet.TelnetListener.port + index);
                        tcpListener.Start();
                        Telnet.TelnetListener.trace.
                            TraceEvent(
                                TraceEventType.Information,
                                0,
                                "Telnet listener created on port " +
                                (Telnet.TelnetListener.port + index));
                        break;
                    }
                    catch
                    {
                        // Cleared so that if all ten attempts fail, the accept loop below is
                        // skipped and the thread ends.
                        tcpListener = null;
                        Telnet.TelnetListener.trace.
                            TraceEvent(
                                TraceEventType.Error,
                                0,
                                "Failed creating telnet listener on port " +
                                (Telnet.TelnetListener.port + index));

                        // Announces the next attempt for every port except the last.
                        if (index < 9)
                        {
                            Telnet.TelnetListener.trace.
                                TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    "Try creating telnet listener on port " +
                                    (Telnet.TelnetListener.port + index + 1));
                        }
                    }
                }

                if (tcpListener != null)
                {
                    // The shutdown flag is checked only between connections, because
                    // AcceptTcpClient blocks until a client arrives.
                    while (PRIRORA.UtilsLib.ProcessUtil.ApplicationIsShuttingDown == false)
                    {
                        // SessionState carries the TcpClient into the new thread, since
                        // ThreadStart takes no arguments.
                        SessionState sessionState =
                            new Telnet.TelnetListener.SessionState();
                        Telnet.TelnetListener.trace.TraceEvent(TraceEventType.Information, 0, "Telnet server waiting for telnet connections... ");
                        sessionState.client = tcpListener.AcceptTcpClient();
                        Telnet.TelnetListener.trace.TraceEvent(TraceEventType.Information, 0, "Telnet connection accepted");
                        Thread telnetSessionThread = new Thread(new ThreadStart(sessionState.Run));
                        telnetSessionThread.IsBackground = true;
                        telnetSessionThread.Name = "Telenet Session";
                        Thread sessionThread = telnetSessionThread;
                        sessionThread.Start();
                        CommandTableAspectToken.ExitXmlFile(sessionThread);
                    }
                }
            }
            catch (SocketException e)
            {
                // Any exception, including one from AcceptTcpClient, ends the accept loop for
                // good; sessions already running continue on their own threads.
                Telnet.TelnetListener.trace.TraceEvent(TraceEventType.Error, 0, "SocketException accepting telnet connection: {0}", e);
            }
            catch (Exception e)
            {
                Telnet.TelnetListener.trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", e);
            }
            finally
            {
                // Stop listening for new clients.
                if (tcpListener != null)
                {
                    // Stops accepting new clients; connections already accepted are unaffected.
                    tcpListener.Stop();
                }
            }
        }

        private sealed class SessionState
        {
            public TcpClient client;

            public void Run()
            {
                TelnetListener.RunSession(this.client);
            }
        }
    }
}
