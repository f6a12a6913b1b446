/*
 * Runs a small telnet server. A background listener accepts clients, answers option negotiation,
 * and forwards received text to a terminal screen object, while output can be broadcast to every
 * connected client. The constructor stores echo mode and base port in static fields and starts the
 * listener, which spawns one background thread per accepted client. Each session thread registers
 * its stream in the shared list, scans incoming bytes through a per-thread negotiation state
 * machine, and hands plain bytes to the screen set by ProcessOptions. SortOptions writes to all
 * registered streams under a lock on that list, and a session removes its stream when its
 * connection ends.
 */
namespace PRIRORA.Telnet
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using PRIRORA.TermMan;
    using Utils;

    public class PackageConverter
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("Telnet", true);

        /// <summary>
        /// Streams of all live sessions. Every access locks this list, which both guards membership
        /// and serializes broadcast writes.
        /// </summary>
        private static readonly List<NetworkStream> streams = new List<NetworkStream>();

        /// <summary>
        /// Receiver of incoming text. It stays null until ProcessOptions is called, and bytes read
        /// while it is null are discarded, not queued.
        /// </summary>
        private static BuilderFactory screen;

        /// <summary>
        /// Echo mode from the constructor. When true, sessions request option PreviousDo on
        /// connect, accept option PreviousOption in negotiation, and echo each data byte to all
        /// clients.
        /// </summary>
        private static bool sendSignal;

        /// <summary>
        /// Base port. The listener tries this port and then the next MaxListenerRetries - 1 ports.
        /// </summary>
        private static int port = 23;

        private const int MaxListenerRetries = 10;

        private const byte DataMark = 0xFF;

        private const byte Will = 251;

        private const byte Wont = 252;

        private const byte Do = 253;

        private const byte Dont = 254;

        /// <summary>
        /// Serves both as the length of every three-byte negotiation reply and as the only option
        /// code accepted when echo is on.
        /// </summary>
        private const byte PreviousOption = 3;

        private const byte PreviousDo = 1;

        private const byte PreviousWill = 3;

        /// <summary>
        /// Per-thread because each session runs on its own thread, so one client's negotiation
        /// state never mixes with another's. True while bytes of a command sequence are still
        /// expected.
        /// </summary>
        [ThreadStatic]
        private static bool processKey;

        /// <summary>
        /// The negotiation verb (Will, Wont, Do or Dont) waiting for its option byte; zero when
        /// none is pending.
        /// </summary>
        [ThreadStatic]
        private static byte processCharKey;

        private const byte CR = 0x0D;

        private const byte TERM = 0;

        /// <summary>
        /// Because the settings are static, each new instance replaces echo mode and port for the
        /// whole class and starts one more listener thread.
        /// </summary>
        public PackageConverter(bool echo, int port = 23)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "TelnetListener called with echo {0}", echo ? "true" : "false");
            PackageConverter.sendSignal = echo;
            PackageConverter.port = port;

            Thread thrListener = new Thread(CopySolution)
            {
                IsBackground = true, 
                Name = "Telnet Listener"
            };

            thrListener.Start();

            ActivityHelper.DisconnectXmlFile(thrListener);
        }
        
        /// <summary>
        /// Encodes the characters as ASCII and writes them to every connected client. A failed
        /// write to one client is ignored so the others still receive the data, and with no clients
        /// the call does nothing.
        /// </summary>
        public static void SortOptions(char[] chr, int offset, int count)
        {
            Byte[] buf;

            lock (streams)
            {
                foreach (NetworkStream stream in streams)
                {
                    buf = System.Text.Encoding.ASCII.GetBytes(chr, offset, count);

                    try
                    {
                        stream.Write(buf, 0, buf.Length);
                    }
                    catch
                    {
                    }
                }
            }
        }

        public static void SortOptions(char chr)
        {
            SortOptions(new char[] { chr }, 0, 1);
        }

        /// <summary>
        /// Finds the stream by reference and removes it. The break is required because continuing
        /// the foreach after changing the list would throw.
        /// </summary>
        private static void ProcessMenuItem(NetworkStream ns)
        {
            lock (streams)
            {
                foreach (NetworkStream stream in streams)
                {
                    if (ReferenceEquals(stream, ns))
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0, "Remove stream as Telnet client goes...");
                        streams.Remove(stream);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sessions read this field on each received chunk, so a later assignment takes effect from
        /// the next read onward.
        /// </summary>
        public static void ProcessOptions(BuilderFactory termscreen)
        {
            PackageConverter.screen = termscreen;
        }

        /// <summary>
        /// Handles one byte of a telnet command as a small state machine. DataMark arms it, a verb
        /// byte is then remembered, and the next byte is the option, which completes the sequence
        /// and resets state. For example, with echo on, 255, 253, 3 stores Do and then replies 255,
        /// Will, 3, while the same sequence for option 5 replies 255, Wont, 5. Wont and Dont are
        /// only traced, and a non-verb byte after DataMark resets state and is dropped.
        /// </summary>
        private static void ListReference(byte input, NetworkStream ns)
        {
            if (processCharKey != 0)
            {
                Byte[] buf;

                if (processCharKey == Will)
                {
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "Will {0}", input);

                    buf = new byte[PreviousOption];

                    // Accept option PreviousOption only when echo mode is on, and refuse every
                    // other option with Dont.
                    if (sendSignal && input == PreviousOption)
                    {
                        buf[0] = DataMark;
                        buf[1] = Do;
                        buf[2] = PreviousOption;
                    }
                    else
                    {
                        buf[0] = DataMark;
                        buf[1] = Dont;
                        buf[2] = input;
                    }
                    try
                    {
                        ns.Write(buf, 0, PreviousOption);
                    }
                    catch
                    {
                    }
                }
                else if (processCharKey == Wont)
                {
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "Won't {0}", input);
                }
                else if (processCharKey == Do)
                {
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "Do {0}", input);
                    buf = new byte[PreviousOption];

                    if (sendSignal && input == PreviousOption)
                    {
                        buf[0] = DataMark;
                        buf[1] = Will;
                        buf[2] = PreviousOption;
                    }
                    else
                    {
                        buf[0] = DataMark;
                        buf[1] = Wont;
                        buf[2] = input;
                    }
                    try
                    {
                        ns.Write(buf, 0, PreviousOption);
                    }
                    catch
                    {
                    }
                }
                else if (processCharKey == Dont)
                {
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "Don't {0}", input);
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Error processing options!");
                }

                // Reset after the option byte so the next byte is treated as data unless it starts
                // a new command.
                processKey = false;
                processCharKey = 0;
            }
            else
            {
                if (input == DataMark)
                {
                    processKey = true;
                }
                else if (input == Will || input == Wont || input == Do || input == Dont)
                {
                    processKey = true;
                    processCharKey = input;
                }
                else
                {
                    processKey = false;
                    processCharKey = 0;
                }
            }
        }

        /// <summary>
        /// Runs one client session until the peer closes or an I/O error occurs, then deregisters
        /// the stream and closes the connection.
        /// </summary>
        private static void EnableIcon(TcpClient tcpip)
        {
            ActivityHelper.DisconnectXmlFile();

            traceSource.TraceEvent(TraceEventType.Information, 0, "Telnet loop starts");

            byte[] buf = new byte[256];  
            // Remembers that the previous data byte was CR. It lives outside the read loop so a CR
            // at the end of one read still pairs with a 0 at the start of the next.
            bool slash = false;

            Byte[] wrt;
            Int32 count, i;
            NetworkStream ns = tcpip.GetStream();
            Byte[] strm;

            // Registered before any reads so this client receives broadcasts, including echoes of
            // its own input.
            lock (streams)
            {
                streams.Add(ns);
            }

            if (sendSignal)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "Asking for echo mode...");

                // Sends DataMark, Do, PreviousDo to ask the client to change mode; the client's
                // answer arrives later through ListReference.
                wrt = new Byte[PreviousOption];  
                wrt[0] = DataMark;
                wrt[1] = Do;
                wrt[2] = PreviousDo;
                
                try
                {
                    ns.Write(wrt, 0, PreviousOption);
                }
                catch
                {
                }
            }

            try
            {
                // Read returns 0 when the client closes the connection, which ends the loop.
                while ((count = ns.Read(buf, 0, buf.Length)) != 0)
                {
                    // could be option, but could be text as well
                    strm = new Byte[256];  
                    // strm has the same size as buf, so cnt can never run past the array even when
                    // every byte is data.
                    Int32 cnt = 0;

                    // each byte will be scanned
                    for (i = 0; i < count; i++)
                    {
                        // check if byte belongs to an option
                        if (buf[i] == DataMark || processKey)
                        {
                            // process option
                            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Telnet gets [{0}]", buf[i]);
                            // The arming DataMark byte itself also goes through ListReference, so
                            // the state machine sees every command byte.
                            ListReference(buf[i], ns);
                        }
                        else
                        {
                            // fix ascii letters that needs additional term character 0
                            if (buf[i] == CR)
                            {
                                slash = true;
                            }
                            else if (buf[i] == TERM)
                            {
                                if (slash)
                                {
                                    // A CR followed by 0 becomes CR, LF, so bytes 0x0D 0x00 are
                                    // pushed as 0x0D 0x0A. A 0 that does not follow a CR passes
                                    // through unchanged.
                                    buf[i] = (byte)'\n';
                                    slash = false;
                                }
                            }

                            // transfer data 
                            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Userbytes gets [{0}]", buf[i]);
                            strm[cnt++] = buf[i];
                            
                            // if enabled echo the byte back to the clients
                            if (sendSignal)
                            {
                                // The echo goes to every connected client, not only the sender.
                                SortOptions((char)buf[i]);
                            }
                        }
                    }

                    // push received telnet data to TermScreen
                    if (cnt > 0)
                    {
                        var str = System.Text.Encoding.ASCII.GetString(strm, 0, cnt);
                        traceSource.TraceEvent(TraceEventType.Verbose, 0, "Received: {0}", str);

                        if (screen != null)
                        {
                            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Push data");
                            // Each data byte is passed on separately as a char.
                            for (var j = 0; j < cnt; j++)
                            {
                                traceSource.TraceEvent(TraceEventType.Verbose, 0, "Push {0}", str[j]);
                                screen.FreeControl((char)strm[j]);
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // Reached both on a normal close and after any read or write exception, because the
            // catch swallows them.
            ProcessMenuItem(ns);

            // Shutdown and end connection
            tcpip.Close();

            traceSource.TraceEvent(TraceEventType.Information, 0, "Telnet loop terminates");
        }

        /// <summary>
        /// Holds the accepted client so the session thread's start method can reach it.
        /// </summary>
        private sealed class PluginQueue
        {
            public TcpClient tcpip;

            public void DisposeAspect()
            {
                EnableIcon(tcpip);
            }
        }

        /// <summary>
        /// Binds a listener on the first free port from port to port + 9 (for example, if 23 is
        /// busy, 24 is used). It then accepts clients until ProcessUtil.FreeSelection is true,
        /// giving each client its own background session thread. If every bind fails, nothing is
        /// accepted.
        /// </summary>
        private static void CopySolution()
        {
            ActivityHelper.DisconnectXmlFile();

            TcpListener tcpListener = null;

            try
            {
                var anyAddress = IPAddress.Any;
                for (var Count = 0; Count < MaxListenerRetries; Count++)
                {
                    try
                    {
                        tcpListener = new TcpListener(anyAddress, port + Count);
                        tcpListener.Start();
                        traceSource.TraceEvent(TraceEventType.Information, 0, "Telnet listener created on port " + (port + Count));
                        break;
                    }
                    catch
                    {
                        tcpListener = null;
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                            "Failed creating telnet listener on port " + (port + Count));
                        if (Count < MaxListenerRetries - 1)
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0,
                                "Try creating telnet listener on port " + (port + Count + 1));
                        }
                    }
                }

                if (tcpListener != null)
                {
                    // AcceptTcpClient blocks, so the flag is only checked between connections.
                    while (!ProcessUtil.FreeSelection)
                    {
                        var cp = new PluginQueue();
                        traceSource.TraceEvent(TraceEventType.Information, 0,
                            "Telnet server waiting for telnet connections... ");
                        cp.tcpip = tcpListener.AcceptTcpClient();
                        traceSource.TraceEvent(TraceEventType.Information, 0, "Telnet connection accepted");

                        // start thread for Telnet hosting
                        var thrActvity = new Thread(cp.DisposeAspect)
                        {
                            IsBackground = true,
                            Name = "Telenet Session",
                        };

                        thrActvity.Start();

                        ActivityHelper.DisconnectXmlFile(thrActvity);
                    }
                }
            }
            catch (SocketException ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "SocketException accepting telnet connection: {0}", ex);
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
            }
            finally
            {
                // Stopping the listener ends accepting, while clients already accepted keep their
                // own connections.
                if (tcpListener != null) tcpListener.Stop();
            }
        }
    }
}
