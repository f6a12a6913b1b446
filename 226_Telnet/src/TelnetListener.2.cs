/*
 * Runs a small telnet server on a background thread that accepts TCP clients on the first free
 * port from a starting port and serves each client on its own thread. Each session takes telnet
 * option negotiation out of the incoming bytes, refuses every WILL and DO request except
 * suppress-go-ahead when echo mode is on, and passes the remaining bytes one by one to the hooked
 * terminal emulator. Output goes the other way: ConnectFunction, called directly or through the
 * TextWriter subclass, writes text as ASCII to every connected client stream. The shared list of
 * client streams is guarded by locking on the list itself, while the negotiation parser state is
 * thread-static, so each session thread parses its own connection. Received input reaches the
 * emulator only after UncheckDrive has hooked it.
 */
#define TRACE

namespace PRIRORA.Telnet
{
    using System;
    using System.Diagnostics;
    using System.Net;
    using System.Net.Sockets;
    using PRIRORA;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using System.IO;
    using System.Text;
    using System.Threading;
    using PRIRORA.TermMan;
    using System.Collections.Generic;
    using Utils;

    /// <summary>
    /// TelnetListener represents a server telnet listener.
    /// </summary>
    public class TemplateLayout
    {
        readonly static SeverityTraceSource trace = new SeverityTraceSource("Telnet", true);

        /// <summary>
        /// Number of consecutive ports tried, starting at listenPort. For example, with port 23 in
        /// use, 24 is tried next, and so on up to 32.
        /// </summary>
        const int MaxPortAttempts = 10;
        /// <summary>
        /// Holds one stream per open session; every access locks on this list so that broadcast
        /// writes, adds and removals never overlap.
        /// </summary>
        readonly static List<NetworkStream> clientStreams = new List<NetworkStream>();
        static int listenPort = 23;

        const int CarriageReturn = 13;
        const int Will = 251;
        const int Wont = 252;
        const int Do = 253;
        const int Dont = 254;
        const int Iac = 255;
        const int OptionSuppressGoAhead = 3;
        const int OptionEcho = 1;
        const int DefaultOption = 3;

        /// <summary>
        /// Receiver of client input, set by UncheckDrive; while it is null, received bytes are
        /// traced and then dropped.
        /// </summary>
        static VectorDictionary emulator;
        /// <summary>
        /// Thread-static because each client runs on its own thread, so these hold per-connection
        /// parser state: inCommand marks a pending IAC sequence, and pendingVerb holds a
        /// WILL/WONT/DO/DONT byte that still waits for its option byte, with 0 meaning none.
        /// </summary>
        [ThreadStatic]
        static bool inCommand;
        [ThreadStatic]
        static byte pendingVerb;
        /// <summary>
        /// Shared by all sessions; when true, the server requests ECHO at connect, accepts
        /// suppress-go-ahead and echoes typed bytes back.
        /// </summary>
        static bool echoMode;

        /// <summary>
        /// To create a new telnet server listener on 'port' tcp port
        /// </summary>
        /// <param name="echo">To show echo server data on console or not</param>
        /// <param name="port">Tcp port number for accepting telnet connections</param>
        public TemplateLayout(bool echo, int port = 23)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "TelnetListener called with echo {0}", echo ? "true" : "false");

            // Both fields are static, so a later instance overwrites the echo mode and port used
            // by every session.
            TemplateLayout.echoMode = echo;
            listenPort = port;

            // The listener loop blocks on accept, so it runs on a background thread that will not
            // keep the process alive.
            Thread perfGen = new Thread(new ThreadStart(ListenLoop));

            perfGen.IsBackground = true;
            perfGen.Name = "Telnet Listener";
            perfGen.Start();

            ConfigService.UncheckDomain(perfGen);
        }
        /// <summary>
        /// Encodes the chars as ASCII, which turns any non-ASCII char into '?', and writes them to
        /// every client; a failing stream is skipped silently and stays listed until its session
        /// removes it.
        /// </summary>
        public static void ConnectFunction(char[] buffer, int index, int count)
        {
            lock (clientStreams)
            {
                foreach (NetworkStream stream in clientStreams)
                {
                    byte[] data = System.Text.Encoding.ASCII.GetBytes(buffer, index, count);

                    try
                    {
                        stream.Write(data, 0, data.Length);
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Single-char form used for echoing and by the TextWriter.
        /// </summary>
        public static void ConnectFunction(char chr)
        {
            ConnectFunction(new char[] { chr }, 0, 1);
        }
        /// <summary>
        /// Stops the loop right after Remove, because enumeration must not continue over a list
        /// that has just been changed.
        /// </summary>
        static void RemoveStream(NetworkStream clientStream)
        {
            lock (clientStreams)
            {
                foreach (NetworkStream stream in clientStreams)
                {
                    if (stream == clientStream)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0, "Remove stream as Telnet client goes...");
                        clientStreams.Remove(stream);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// To hook up the terminal emulator to the server listener
        /// </summary>
        /// <param name="terminal">The terminal emulator on which to hook up</param>
        public static void UncheckDrive(VectorDictionary terminal)
        {
            emulator = terminal;
        }

        /// <summary>
        /// Consumes one byte of a telnet command. For example, 255 251 3 arrives as three calls:
        /// IAC sets inCommand, 251 stores WILL in pendingVerb, and 3 produces the reply IAC DO 3 in
        /// echo mode, or IAC DONT 3 otherwise.
        /// </summary>
        static void ProcessOption(byte value, NetworkStream stream)
        {
            // A verb is pending, so this byte is the option it refers to.
            if (pendingVerb != 0)
            {
                byte[] buf;

                if (pendingVerb == Will)
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0, "Will {0}", value);
                    buf = new byte[3];
                        
                    if (echoMode == true && value == OptionSuppressGoAhead)
                    {
                        buf[0] = Iac;
                        buf[1] = Do;
                        buf[2] = OptionSuppressGoAhead;
                    }
                    else
                    {
                        buf[0] = Iac;
                        buf[1] = Dont;
                        buf[2] = value;
                    }
                    
                    try
                    {
                        stream.Write(buf, 0, 3);
                    }
                    catch
                    {
                    }
                }
                else if (pendingVerb == Wont)
                    trace.TraceEvent(TraceEventType.Verbose, 0, "Won't {0}", value);
                else if (pendingVerb == Do)
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0, "Do {0}", value);
                    buf = new byte[3];
                    
                    // Mirrors the WILL branch: suppress-go-ahead is accepted with WILL in echo
                    // mode, and everything else is refused with WONT.
                    if (echoMode == true && value == OptionSuppressGoAhead)
                    {
                        buf[0] = Iac;
                        buf[1] = Will;
                        buf[2] = OptionSuppressGoAhead;
                }
                else
                {
                    buf[0] = Iac;
                    buf[1] = Wont;
                    buf[2] = value;
                }

                    try
                    {
                        stream.Write(buf, 0, 3);
                    }
                    catch
                    {
                    }
                }
                else if (pendingVerb == Dont)
                    trace.TraceEvent(TraceEventType.Verbose, 0, "Don't {0}", value);
                else
                    trace.TraceEvent(TraceEventType.Error, 0, "Error processing options!");

                // Resets the parser once a three-byte command is complete, so the next non-IAC
                // byte counts as user data again.
                inCommand = false;
                pendingVerb = 0;
            }
            else
            {
                if (value == Iac)
                    inCommand = true;
                else
                    if (value == Will || value == Wont || value == Do || value == Dont)
                    {
                        inCommand = true;
                        pendingVerb = value;
                    }
                    else
                    {
                        // Any other byte after IAC, such as a two-byte command code, ends the
                        // sequence and is dropped rather than passed on as data.
                        inCommand = false;
                        pendingVerb = 0;
                    }
        }

        }

        /// <summary>
        /// Serves one connection until the client closes it or a read throws. Each chunk read is
        /// split into command bytes, which go to ProcessOption, and data bytes, which are copied
        /// into buf and then pushed to the emulator.
        /// </summary>
        static void ClientLoop(TcpClient client)
        {
            ConfigService.UncheckDomain();

            trace.TraceEvent(TraceEventType.Information, 0, "Telnet loop starts");

            // The output buf has the same size as this buffer, so toSend can never exceed 256.
            byte[] buffer = new byte[256];
            bool interpretAsCommand = false;
            NetworkStream stream = client.GetStream();

            lock (clientStreams)
            {
                clientStreams.Add(stream);
            }

            // In echo mode, asks the client at once to enable its ECHO option.
            if (echoMode == true)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Asking for echo mode...");
                byte[] buf = new byte[3];

                buf[0] = Iac;
                buf[1] = Do;
                buf[2] = OptionEcho;

                try
                {
                    stream.Write(buf, 0, 3);
                }
                catch
                {
                }
        }

            try
            {
                int read;

                // A read of zero bytes means the client has closed the connection in an orderly
                // way, which ends the loop.
                while ((read = stream.Read(buffer, 0, buffer.Length)) != 0)
        {
                    byte[] buf = new byte[256];
                    int toSend = 0;

                    for (int i = 0; i < read; ++i)
                    {
                        // inCommand carries across reads, so a command split over two chunks is
                        // still parsed correctly.
                        if (buffer[i] == Iac || inCommand)
                        {
                            trace.TraceEvent(TraceEventType.Verbose, 0, "Telnet gets [{0}]", buffer [i]);
                            ProcessOption(buffer[i], stream);
                        }
            else
                        {
                            // Telnet sends Enter as CR NUL; after a CR the next NUL is rewritten
                            // to '\n'. For example, the bytes 'a', 13, 0 are forwarded as 'a', 13,
                            // 10. The flag stays set until a NUL arrives.
                            if (buffer[i] == CarriageReturn)
                                interpretAsCommand = true;
                            else
                                if (buffer[i] == 0)
                                {
                                    if (interpretAsCommand)
                                    {
                                        buffer[i] = (byte)'\n';
                                        interpretAsCommand = false;
                                    }
                                }

                            trace.TraceEvent(TraceEventType.Verbose, 0, "Userbytes gets [{0}]", buffer [i]);
                            // Every data byte is forwarded, including CR and NUL bytes that were
                            // not rewritten.
                            buf[toSend++] = buffer[i];

                            // The echo is broadcast to all connected clients, not only to the
                            // sender.
                            if (echoMode == true)
                            {
                                ConnectFunction((char)buffer[i]);
                            }
                        }
                    }

                    if (toSend > 0)
                    {
                        String data = Encoding.ASCII.GetString(buf, 0, toSend);
                        trace.TraceEvent(TraceEventType.Verbose, 0, "Received: {0}", data);

                        // The emulator reference is read once here, but a call to UncheckDrive
                        // from another thread can still replace it between reads.
                        if (emulator != null)
                        {
                            trace.TraceEvent(TraceEventType.Verbose, 0, "Push data");

                            for (int i = 0; i < toSend; ++i)
                            {
                                trace.TraceEvent(TraceEventType.Verbose, 0, "Push {0}", data[i]);
                                // Each byte is widened to a char unchanged, so values above 127
                                // reach the emulator as Latin-1 code points.
                                emulator.AllocateEmulator((char) buf[i]);
                            }
                }
                }
                }
            }
            catch
            {
                // Client closed connection, exit method
            }

            // Finished. Close everything
            RemoveStream(stream);
            // The stream is taken off the broadcast list before the client is closed, so later
            // broadcasts skip it.
            client.Close();

            trace.TraceEvent(TraceEventType.Information, 0, "Telnet loop terminates");
        }

        /// <summary>
        /// Binds the first free port in the range, then accepts clients until the exit flag is set
        /// or an exception ends the loop.
        /// </summary>
        static void ListenLoop()
        {
            ConfigService.UncheckDomain();

            TcpListener listener = null;

            try
            {
                IPAddress any = IPAddress.Any;

                for (int i = 0; i < MaxPortAttempts; ++i)
                {
                    try
                    {
                        listener = new TcpListener(any, listenPort + i);
                        listener.Start();
                        trace.TraceEvent(TraceEventType.Information, 0, "Telnet listener created on port " + (listenPort + i));
                        break;
                    }
                    catch
                    {
                        if (listener != null)
                            listener.Stop();
                        listener = null;
                        trace.TraceEvent(TraceEventType.Error, 0, "Failed creating telnet listener on port " + (listenPort + i));
                        // 9 is MaxPortAttempts - 1, so the retry message is skipped after the last
                        // attempt.
                        if (i < 9)
                            trace.TraceEvent(TraceEventType.Error, 0, "Try creating telnet listener on port " + (listenPort + i + 1));
                    }
                }

                if (listener != null)
                {
                    // The flag is checked only between connections, because AcceptTcpClient blocks
                    // until a client arrives.
                    while (ProcessUtil.DisconnectPlugin == false)
                    {
                        ClientSession session = new ClientSession();

                        trace.TraceEvent(TraceEventType.Information, 0, "Telnet server waiting for telnet connections... ");

                        session.client = listener.AcceptTcpClient();

                        trace.TraceEvent(TraceEventType.Information, 0, "Telnet connection accepted");

                        // Each client gets a background thread, and ClientSession carries the
                        // TcpClient into the parameterless ThreadStart.
                        Thread t = new Thread(new ThreadStart(session.Run));
                        t.IsBackground = true;
                        t.Name = "Telenet Session";
                        t.Start();
                        ConfigService.UncheckDomain(t);
                    }
                }
            }
            catch (SocketException e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "SocketException accepting telnet connection: {0}", e);
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", e);
            }
            finally
            {
                // Releases the port on every exit path, including after exceptions.
                if (listener != null)
                    listener.Stop();
            }
        }

        #region Nested type: ClientSession

        /// <summary>
        /// Holds one accepted client so that Run can hand it to ClientLoop on the session thread.
        /// </summary>
        private sealed class ClientSession
        {
            public TcpClient client;

            public void Run()
            {
                TemplateLayout.ClientLoop(client);
            }
        }

        #endregion
    }


    #region Telnet TextWriter class

    /// <summary>
    /// A TextWriter that sends everything written to it to every telnet client, for example when it
    /// is set as the console output.
    /// </summary>
    public class ConfigDictionary : TextWriter
    {
        public ConfigDictionary()
        {
        }

        public override void Write(char[] buffer, int index, int count)
        {
            TemplateLayout.ConnectFunction(buffer, index, count);
        }

        public override void Write(char chr)
        {
            TemplateLayout.ConnectFunction(chr);
        }

        /// <summary>
        /// Reports the console's encoding, while ConnectFunction always sends the text as ASCII.
        /// </summary>
        public override Encoding Encoding
        {
            get { return Console.Out.Encoding; }
        }
    }
    #endregion
}
