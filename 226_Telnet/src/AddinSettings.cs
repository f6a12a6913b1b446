/*
 * A minimal telnet server that lets remote TCP clients type input for the program and receive its
 * text output. The constructor stores the echo flag and starting port in static fields and starts
 * ListenLoop on a background thread. ListenLoop tries up to ten consecutive ports, then accepts
 * clients and runs SessionLoop on a new thread for each one. Each session adds its stream to the
 * shared locked list, answers telnet option requests through ProcessOption, and passes the
 * remaining bytes one character at a time to the queue registered with ResolveMethod. EditImage
 * sends ASCII text to every listed stream, and XmlFileLoader routes TextWriter output through it.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using System.IO;
using PRIRORA.TermMan;
using PRIRORA.Severity;

namespace PRIRORA.Telnet
{
    /// <summary>
    /// Used for listening for TCP clients, and
    /// passing their input to a registered queue.
    /// </summary>
    public class AddinSettings
    {
        /// <summary>
        /// Written in place of a NUL that follows a carriage return, so CR NUL reaches the queue as
        /// CR LF.
        /// </summary>
        private const int LineFeed = 10;

        /// <summary>
        /// Telnet command codes from RFC 854: IAC starts a command, and WILL, WONT, DO and DONT are
        /// followed by one option byte.
        /// </summary>
        private const int CarriageReturn = 13;
        private const int Will = 251;
        private const int Wont = 252;
        private const int Do = 253;
        private const int Dont = 254;
        private const int Iac = 255;

        /// <summary>
        /// Telnet option numbers; suppress-go-ahead is the only option this server ever accepts.
        /// </summary>
        private const int OptionSuppressGoAhead = 3;
        private const int OptionEcho = 1;
        private const int CommandLength = 3;
        /// <summary>
        /// Shared by all sessions; while it is null, typed characters are read and then dropped.
        /// </summary>
        private static QueueManager receiver;
        /// <summary>
        /// Per-thread, so each session thread keeps its own negotiation state, starting at false
        /// and 0, and a command split across two reads on one connection still continues correctly.
        /// </summary>
        [ThreadStatic]
        private static bool inNegotiation;
        [ThreadStatic]
        private static byte pendingCommand;
        /// <summary>
        /// Static and overwritten by each constructor call, so the most recent value applies to
        /// every session.
        /// </summary>
        private static bool echoMode;
        /// <summary>
        /// Also the lock object that guards every add, remove and broadcast.
        /// </summary>
        private static readonly List<NetworkStream> streamsList = new List<NetworkStream>();
        private static int listenPort = 23;

        static readonly SeverityTraceSource categoryInstance = new SeverityTraceSource("Telnet", true);
        #region Construction

        /// <summary>
        /// Create and start a TCP listener on a background thread.
        /// Remote TCP clients can connect, and each connection
        /// is handled by its own session thread.
        /// </summary>
        /// <param name="echo">Whether the server supports echo mode.</param>
        /// <param name="port">First port to try listening on.</param>
        public AddinSettings(bool echo, int port = 23)
        {
            categoryInstance.TraceEvent(TraceEventType.Information, 0, "TelnetListener called with echo {0}", echo ? "true" : "false");
            // Both values are stored before the thread starts, so ListenLoop reads the values
            // passed here.
            echoMode = echo;
            listenPort = port;
            Thread thread = new Thread(ListenLoop);
            thread.IsBackground = true;
            thread.Name = "Telnet Listener";
            thread.Start();
            Utils.ProjectStack.QuoteCondition(thread);
        }
        #endregion

        #region Public API

        /// <summary>
        /// Write characters to all connected telnet clients.
        /// Write errors on a client stream are ignored.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        static public void EditImage(char[] buffer, int index, int count)
        {
            // lockTaken records whether Monitor.Enter succeeded, so the finally block releases the
            // lock only if it was acquired.
            bool lockTaken = false;
            try
            {
                Monitor.Enter(streamsList, ref lockTaken);
                foreach (NetworkStream networkStream in streamsList)
                {
                    // Encoding.ASCII replaces characters above 127 with '?'.
                    byte[] bytes = System.Text.Encoding.ASCII.GetBytes(buffer, index, count);
                    try
                    {
                        // The lock is held while writing, so a slow client delays other broadcasts
                        // and any session that is adding or removing its stream.
                        networkStream.Write(bytes, 0, bytes.Length);
                    }
                    catch
                    {
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(streamsList);
                }
            }
        }

        /// <summary>
        /// Write a single character to all connected telnet clients.
        /// Write errors on a client stream are ignored.
        /// </summary>
        /// <param name="buffer"></param>
        static public void EditImage(char buffer)
        {
            // Wraps the character in a one-element array so both overloads share one send path.
            char[] buffer2 = new char[1] { buffer };
            EditImage(buffer2, 0, 1);
        }

        private static void RemoveStream(NetworkStream stream)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(streamsList, ref lockTaken);
                // Streams are compared by reference; if the stream is not listed, nothing happens.
                foreach (NetworkStream networkStream in streamsList)
                {
                    if (networkStream == stream)
                    {
                        categoryInstance.TraceEvent(TraceEventType.Information, 0, "Remove stream as Telnet client goes...");
                        // The break must follow Remove, because moving on through a List after
                        // changing it in a foreach throws InvalidOperationException.
                        streamsList.Remove(networkStream);
                        break;
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(streamsList);
                }
            }
        }

        /// <summary>
        /// Register the queue that receives the
        /// characters typed by the telnet clients.
        /// </summary>
        /// <param name="light"></param>
        static public void ResolveMethod(QueueManager light)
        {
            receiver = light;
        }

        /// <summary>
        /// Handle one byte of a telnet option negotiation
        /// (IAC followed by WILL, WONT, DO or DONT and an option).
        /// </summary>
        private static void ProcessOption(byte x, NetworkStream stream)
        {
            // Byte-at-a-time state machine. With no verb pending, this byte is either IAC or the
            // verb. Example: IAC, DO, 3 sets inNegotiation on IAC, stores 253 on DO, and on 3
            // sends the reply and resets.
            if (pendingCommand == 0)
            {
                if (x == Iac)
                {
                    inNegotiation = true;
                    return;
                }
                if (x == Will || x == Wont || x == Do || x == Dont)
                {
                    inNegotiation = true;
                    pendingCommand = x;
                    return;
                }
                // Any byte after IAC that is not a verb ends the negotiation without reaching the
                // queue.
                inNegotiation = false;
                pendingCommand = 0;
                return;
            }
            // From here x is the option byte that follows the stored verb.
            if (pendingCommand == Will)
            {
                categoryInstance.TraceEvent(TraceEventType.Verbose, 0, "Will {0}", x);
                byte[] array = new byte[3];
                // In echo mode only suppress-go-ahead is accepted. Every other offer is refused,
                // so IAC WILL 24 gets the reply IAC DONT 24.
                if (echoMode && x == OptionSuppressGoAhead)
                {
                    array[0] = Iac;
                    array[1] = Do;
                    array[2] = OptionSuppressGoAhead;
                }
                else
                {
                    array[0] = Iac;
                    array[1] = Dont;
                    array[2] = x;
                }
                try
                {
                    // Write errors are ignored, as they are for every write to a client in this
                    // class.
                    stream.Write(array, 0, 3);
                }
                catch
                {
                }
            }
            else if (pendingCommand == Wont)
            {
                // WONT and DONT are only logged and get no reply.
                categoryInstance.TraceEvent(TraceEventType.Verbose, 0, "Won't {0}", x);
            }
            else if (pendingCommand == Do)
            {
                categoryInstance.TraceEvent(TraceEventType.Verbose, 0, "Do {0}", x);
                byte[] array2 = new byte[3];
                // Agrees with WILL only to suppress-go-ahead in echo mode; anything else,
                // including DO ECHO from the client, gets WONT for that option.
                if (echoMode && x == OptionSuppressGoAhead)
                {
                    array2[0] = Iac;
                    array2[1] = Will;
                    array2[2] = OptionSuppressGoAhead;
                }
                else
                {
                    array2[0] = Iac;
                    array2[1] = Wont;
                    array2[2] = x;
                }
                try
                {
                    stream.Write(array2, 0, 3);
                }
                catch
                {
                }
            }
            else if (pendingCommand == Dont)
            {
                categoryInstance.TraceEvent(TraceEventType.Verbose, 0, "Don't {0}", x);
            }
            else
            {
                categoryInstance.TraceEvent(TraceEventType.Error, 0, "Error processing options!");
            }

            // Resets after the option byte, so the next byte is read as user data unless it is
            // IAC.
            inNegotiation = false;
            pendingCommand = 0;
        }

        private static void SessionLoop(TcpClient client)
        {
            Utils.ProjectStack.QuoteCondition();
            categoryInstance.TraceEvent(TraceEventType.Information, 0, "Telnet loop starts");
            byte[] buffer = new byte[256];
            // Kept outside the read loop, so a CR at the end of one read still pairs with a NUL at
            // the start of the next.
            bool crSeen = false;
            NetworkStream networkStream = client.GetStream();
            bool lockTaken = false;
            try
            {
                // The stream must be listed before input is read so that broadcasts and echoes
                // reach this client too.
                Monitor.Enter(streamsList, ref lockTaken);
                streamsList.Add(networkStream);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(streamsList);
                }
            }
            if (echoMode)
            {
                categoryInstance.TraceEvent(TraceEventType.Information, 0, "Asking for echo mode...");
                // Sends IAC DO ECHO to the client once, before any input is read.
                byte[] request = new byte[3]
                {
                    Iac,
                    Do,
                    OptionEcho
                };
                try
                {
                    networkStream.Write(request, 0, 3);
                }
                catch
                {
                }
            }
            try
            {
                int bytesRead;
                // Read returns 0 when the client closes the connection, which ends the loop; an
                // exception also ends it through the catch below.
                while ((bytesRead = networkStream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    // Same size as buffer, so userCount can never go past 256.
                    byte[] userBytes = new byte[256];
                    int userCount = 0;
                    for (int i = 0; i < bytesRead; i++)
                    {
                        // IAC bytes and every byte of a negotiation still in progress go to
                        // ProcessOption and never reach the queue.
                        if (buffer[i] == Iac || inNegotiation)
                        {
                            categoryInstance.TraceEvent(TraceEventType.Verbose, 0, "Telnet gets [{0}]", buffer[i]);
                            ProcessOption(buffer[i], networkStream);
                            continue;
                        }
                        // The CR itself is passed on. crSeen is cleared only by a NUL, so in CR
                        // 'a' NUL the NUL still becomes LF.
                        if (buffer[i] == CarriageReturn)
                        {
                            crSeen = true;
                        }
                        else if (buffer[i] == 0 && crSeen)
                        {
                            buffer[i] = LineFeed;
                            crSeen = false;
                        }
                        categoryInstance.TraceEvent(TraceEventType.Verbose, 0, "Userbytes gets [{0}]", buffer[i]);
                        userBytes[userCount++] = buffer[i];
                        // The echo goes to all connected clients, not only the one that typed the
                        // character.
                        if (echoMode)
                        {
                            EditImage((char)buffer[i]);
                        }
                    }
                    if (userCount > 0)
                    {
                        string received = System.Text.Encoding.ASCII.GetString(userBytes, 0, userCount);
                        categoryInstance.TraceEvent(TraceEventType.Verbose, 0, "Received: {0}", received);
                        // receiver is read again for each batch, so a queue registered later
                        // starts receiving from the next read.
                        if (receiver != null)
                        {
                            categoryInstance.TraceEvent(TraceEventType.Verbose, 0, "Push data");
                            for (int j = 0; j < userCount; j++)
                            {
                                categoryInstance.TraceEvent(TraceEventType.Verbose, 0, "Push {0}", received[j]);
                                // Characters come from userBytes rather than the string, so each
                                // byte is passed as its raw value.
                                receiver.DisposeAction((char)userBytes[j]);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            // The stream is removed before the client is closed, so later broadcasts no longer
            // write to it.
            RemoveStream(networkStream);
            client.Close();
            categoryInstance.TraceEvent(TraceEventType.Information, 0, "Telnet loop terminates");

        }

        /// <summary>
        /// Listen for new connections.
        /// Starts a session thread for each one.
        /// </summary>
        private static void ListenLoop()
        {
            Utils.ProjectStack.QuoteCondition();
            TcpListener listener = null;
            try
            {
                System.Net.IPAddress any = System.Net.IPAddress.Any;
                // Tries listenPort through listenPort + 9; with port 23 that is 23 to 32. If all
                // ten fail, listener stays null and the thread ends without accepting.
                for (int i = 0; i < 10; i++)
                {
                    try
                    {
                        listener = new TcpListener(any, listenPort + i);
                        listener.Start();
                        categoryInstance.TraceEvent(TraceEventType.Information, 0, "Telnet listener created on port " + (listenPort + i));
                        break;
                    }
                    catch
                    {
                        listener = null;
                        categoryInstance.TraceEvent(TraceEventType.Error, 0, "Failed creating telnet listener on port " + (listenPort + i));
                        // No further port is announced after the tenth attempt.
                        if (i < 9)
                        {
                            categoryInstance.TraceEvent(TraceEventType.Error, 0, "Try creating telnet listener on port " + (listenPort + i + 1));
                        }
                    }
                }
                if (listener != null)
                {
                    // AcceptTcpClient blocks, so this flag is checked only after each new
                    // connection.
                    while (!PRIRORA.UtilsLib.ProcessUtil.IncreaseLine)
                    {
                        categoryInstance.TraceEvent(TraceEventType.Information, 0, "Telnet server waiting for telnet connections... ");
                        TcpClient client = listener.AcceptTcpClient();
                        categoryInstance.TraceEvent(TraceEventType.Information, 0, "Telnet connection accepted");
                        // client is declared inside the loop, so each lambda captures its own
                        // connection.
                        Thread thread = new Thread((() => SessionLoop(client)));
                        thread.IsBackground = true;
                        thread.Name = "Telenet Session";
                        thread.Start();
                        Utils.ProjectStack.QuoteCondition(thread);
                    }
                }
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                // An exception here ends listening for good, but session threads already running
                // keep going.
                categoryInstance.TraceEvent(TraceEventType.Error, 0, "SocketException accepting telnet connection: {0}", ex);
            }
            catch (Exception ex2)
            {
                categoryInstance.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex2);
            }
            finally
            {
                if (listener != null)
                {
                    listener.Stop();
                }
            }
        }
        #endregion
    }
    /// <summary>
    /// A TextWriter whose output goes to every connected telnet client; the base TextWriter
    /// overloads, such as Write(string), end up in these two overrides.
    /// </summary>
    public class XmlFileLoader : System.IO.TextWriter
    {
        public override void Write(char[] buffer, int index, int count)
        {
            AddinSettings.EditImage(buffer, index, count);
        }
        public override void Write(char chr)
        {
            AddinSettings.EditImage(chr);
        }

        /// <summary>
        /// Reports the console's encoding, while the bytes actually sent are produced with ASCII in
        /// EditImage.
        /// </summary>
        public override System.Text.Encoding Encoding
        {
            get { return System.Console.Out.Encoding; }
        }
    }
}
