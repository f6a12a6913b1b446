/*
 * Runs a small Telnet server: the constructor starts a background listener thread, which binds the
 * first free port from the base port upward and starts one background session thread for each
 * accepted client. Each session adds its network stream to the shared client list. It strips
 * Telnet option negotiation from incoming bytes through ProcessOption and passes the remaining
 * characters one at a time to the terminal set by IncreasePane. Output goes the other way:
 * ToggleConnection writes text to every registered stream, and this is also how incoming
 * characters are echoed when echo is on. Input that arrives while no terminal is set is only
 * traced.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TermMan;

namespace PRIRORA.Telnet
{
    public class PathTablePaneSite
    {
        //Commands
        const int LineFeed = 10;
        const int CarriageReturn = 13;
        /// <summary>
        /// Will through Dont are the four negotiation verbs, and each is followed by one option
        /// byte; Iac (255) starts every command sequence.
        /// </summary>
        const int Will = 251;
        const int Wont = 252;
        const int Do = 253;
        const int Dont = 254;
        const int Iac = 255;

        //Constants 
        const int ReplyLength = 3;
        /// <summary>
        /// These are Telnet option codes: 1 is echo and 3 is suppress go-ahead. ReplyLength is the
        /// size of an IAC, verb, option reply.
        /// </summary>
        const int OptionEcho = 1;
        const int OptionSuppressGoAhead = 3;
        /// <summary>
        /// This is the number of consecutive ports Listen tries, so with a base port of 23 it tries
        /// 23 through 32.
        /// </summary>
        const int PortAttempts = 10;

        /// <summary>
        /// Holds the stream of every connected session; it is shared by all session threads and is
        /// only touched under a lock on the list itself.
        /// </summary>
        static readonly List<System.Net.Sockets.NetworkStream> clientStreams = new List<NetworkStream>();
        static int basePort = 23;
        static readonly SeverityTraceSource traceSource = new SeverityTraceSource("Telnet", true);
        /// <summary>
        /// Receives decoded input characters; it is set by IncreasePane and shared by all sessions.
        /// </summary>
        static OptionsDictionaryPaneSite terminal;
        /// <summary>
        /// Holds the option parser state per thread, so each session thread parses its own byte
        /// stream. inOption is true inside an IAC sequence, and pendingCommand holds the verb
        /// waiting for its option byte, or 0.
        /// </summary>
        [ThreadStatic]
        static bool inOption;
        [ThreadStatic]
        static byte pendingCommand;
        /// <summary>
        /// Shared by every session; it decides whether the server sends DO ECHO, echoes input back
        /// and accepts suppress go-ahead.
        /// </summary>
        static bool echoEnabled;

        /// <summary>
        /// Stores echo and port in static fields that every session reads, then starts the listener
        /// on a background thread, so the call returns at once and the thread does not keep the
        /// process alive.
        /// </summary>
        public PathTablePaneSite (bool echo, int port=23)
        {
            //Listen for a connection
            traceSource.TraceEvent(TraceEventType.Information, 0, "TelnetListener called with echo {0}", echo?"true":"false");

            echoEnabled = echo;
            basePort = port;
            Thread listenerThread = new Thread(Listen);
            listenerThread.IsBackground = true;
            listenerThread.Name = "Telnet Listener";
            listenerThread.Start();
            ControlProviderPaneSite.DisconnectServer(listenerThread);              
        }
        /// <summary>
        /// Sends ASCII text to every connected client. A write failure on one stream is swallowed
        /// so that the other clients still receive the text. Holding the lock keeps sessions from
        /// being added or removed during the loop.
        /// </summary>
        public static void ToggleConnection(char[] buffer, int index, int count)
        {
            byte[] userBytes;
            lock (clientStreams)
            { 
                foreach (NetworkStream client in clientStreams)
                {
                    userBytes = Encoding.ASCII.GetBytes(buffer, index, count);
                    try
                    { 
                       client.Write(userBytes, 0, userBytes.Length);
                    }  
                    catch 
                    {
                    }                     
                }
            }
        }
        /// <summary>
        /// Single-character form, used for echo and by the TextWriter adapter.
        /// </summary>
        public static void ToggleConnection(char chr)
        {
            ToggleConnection(new char[] { (char) chr }, 0, 1);
        }
        /// <summary>
        /// The break right after Remove is needed, because continuing the foreach over a modified
        /// List would throw.
        /// </summary>
        static void RemoveClient(NetworkStream stream)
        {
            lock (clientStreams)
            {
                foreach (NetworkStream client in clientStreams)
                {
                    if (ReferenceEquals(client, stream))
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0, "Remove stream as Telnet client goes...");
                        clientStreams.Remove(client);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Sets the terminal that receives input from all sessions, including sessions that are
        /// already connected.
        /// </summary>
        public static void IncreasePane (OptionsDictionaryPaneSite target)
        {
            terminal = target;
        }
        /// <summary>
        /// Works as a state machine fed one byte at a time while a command is in progress: IAC sets
        /// inOption, a following verb is stored in pendingCommand, and the next byte is taken as
        /// the option code and answered. Example: IAC DO ECHO (255, 253, 1) gets the reply 255,
        /// 252, 1 (IAC WONT 1). With echo on, 255, 253, 3 gets 255, 251, 3. Any other byte after
        /// IAC resets the state and is dropped.
        /// </summary>
        static void ProcessOption (byte value,NetworkStream stream)
        {
            //if this isn't a reply to a earlier option processed, we're finished
            if (pendingCommand != 0)
            {
                byte[] userBytes;
                //Perform reply
                if (pendingCommand == Will)
                { // will
                    // The client offers to enable an option. With echo on, only option 3 is
                    // accepted with DO; every other option is refused with DONT.
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "Will {0}",value);
                    userBytes = new byte[ReplyLength];
                    // if we don't support this one, display it and say don't
                    if ((echoEnabled) && (value == 3))
                    {
                        //Hack for suppressing, we need to refuse BUT telnet expects this combination in order to
                        //switch to character mode. Many telnet servers expect this to be in sync
                        userBytes[0] = Iac;
                        userBytes[1] = Do;
                        userBytes[2] = 3;
                    }
                    else
                    {
                        userBytes[0] = Iac;
                        userBytes[1] = Dont;
						userBytes[2] = value;
					}
                    try
                    {
                       stream.Write(userBytes, 0, ReplyLength); // tell the client to chill out.
                    }
                    catch
                    {
                    }

                }
                else if (pendingCommand == Wont)
                { // wont
                    // A refusal needs no answer and is only traced.
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "Won't {0}",value);
                }
                else if (pendingCommand == Do)
                { // Do
                    // The client asks the server to enable an option. The server agrees only to
                    // option 3 when echo is on and answers WONT to everything else.
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "Do {0}",value);
                    userBytes = new byte[ReplyLength];
                    // if we don't support this one, display it and say don't
                    if ((echoEnabled)&&(value==3)){
                        userBytes[0] = Iac;
                        userBytes[1] = Will;
                        userBytes[2] = 3; // tell the client to start I support this!
                    }
                    else{
                        userBytes[0] = Iac;
                        userBytes[1] = Wont;
                        userBytes[2] = value;
                    }

                    try
                    {
                        stream.Write(userBytes, 0, ReplyLength); // tell the client to chill out.
                    }
                    catch
                    {
                    }

                }
                else if (pendingCommand == Dont)
                { // Don't
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "Don't {0}",value);
                }
                else
                {
                    //This should not be
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Error processing options!");
                }

                //Clear out variables.
                inOption = false;
                // Resetting both fields ends the sequence, so the next byte is treated as data
                // again.
                pendingCommand = 0;

                //Finish
                return;
            }
            //Handle options
            if (value == Iac)
            { //if it's an option, then deal with it.
                // IAC on its own only opens a command; the verb comes in the next byte.
                inOption = true;
                return;
            }
            //if we're beggining a option, reply
            else if (value == Will || value == Wont || value== Do || value== Dont)
            {
                inOption = true;
                pendingCommand = value;
                return;
            }
            // Any other byte after IAC ends the command without a reply.
            inOption = false;
            pendingCommand = 0;
        }
        /// <summary>
        /// Runs one session until the client closes or a read throws, then takes the stream out of
        /// the list and closes the client.
        /// </summary>
        static void HandleClient(TcpClient client)
        {
            ControlProviderPaneSite.DisconnectServer(); 
            traceSource.TraceEvent(TraceEventType.Information, 0, "Telnet loop starts");
            byte[] buffer = new Byte[256];
            bool escapeCommands = false;
            //Obtain network stream 
            NetworkStream tcpStream = client.GetStream();
            lock (clientStreams)
            { 
                // The stream is registered before negotiation starts, so this client also receives
                // broadcast output and echo.
                clientStreams.Add(tcpStream);
            }
            //Send commands to set up terminal (must be sent after creation of network stream)
            if (echoEnabled)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "Asking for echo mode...");
                byte[] userBytes = new byte[ReplyLength];
                userBytes [0]= Iac;
                userBytes [1]= Do;
                // With echo on, the server opens by sending IAC DO 1, using option 1 (echo).
                userBytes [2]= 1;
                try
                {
                    tcpStream.Write(userBytes, 0, ReplyLength); // DO ECHO
                }
                catch (Exception)
                {
                }
            }
            int i;
            try
            {
                 // A read that returns 0 means the client closed the connection, and it ends the
                 // loop.
                 while ((i = tcpStream.Read(buffer, 0, buffer.Length)) != 0)
                 {
                     // Holds only the data bytes of this read; the count k can never exceed the
                     // 256 bytes that one read fills.
                     byte[] transRead = new byte[256];
                     int k = 0;
                     for (int j = 0; j < i; j++)
                     {
                         // The bytes of a negotiation sequence, including the IAC itself, go to
                         // the option parser and never reach the terminal.
                         if ((buffer[j] == Iac) || (inOption))
                         {
                             traceSource.TraceEvent(TraceEventType.Verbose, 0, "Telnet gets [{0}]", buffer[j]);
                             ProcessOption(buffer[j], tcpStream);
                             continue;
                         }
                         else
                         {
                             // Telnet sends CR NUL for a bare carriage return, so the CR passes
                             // through and the NUL after it becomes a line feed. Example: 'a', 13,
                             // 0 is delivered as 'a', 13, 10. escapeCommands lives outside the
                             // read loop, so a pair split across two reads is still converted.
                             if (buffer[j] == CarriageReturn)
                             {
                                 //Let next byte through without processing it.
                                 escapeCommands = true;
                             }
                             else if (((int)buffer[j] == 0) && (escapeCommands))
                             {
                                 //Replace NUL after carriage return with line feed.
                                 buffer[j] = LineFeed;
                                 escapeCommands = false;
                             }
                             else
                             {
                                 escapeCommands = false;
                             }
                             traceSource.TraceEvent(TraceEventType.Verbose, 0, "Userbytes gets [{0}]", buffer[j]);
                             transRead[k++] = buffer[j];

                             if (echoEnabled)
                             {
                                 // The echo goes to every connected client, not only to the
                                 // sender.
                                 ToggleConnection((char) buffer[j]);
                             }
                         }
                     }
                    // Decode subset of telnet characters    
                     if (k > 0)
                     {
                         string decodedStringmm = System.Text.Encoding.ASCII.GetString(transRead, 0, k);
                         traceSource.TraceEvent(TraceEventType.Verbose, 0, "Received: {0}",decodedStringmm);
                         // When no terminal is set, decoded input is traced and then discarded.
                         if (terminal != null)
                         {
                             traceSource.TraceEvent(TraceEventType.Verbose, 0, "Push data");
                             for (int w = 0; w < k; w++)
                             {
                                traceSource.TraceEvent(TraceEventType.Verbose, 0, "Push {0}",decodedStringmm[w]);
                                 // Characters are pushed one at a time from the raw bytes; the
                                 // decoded string is only used for tracing.
                                 terminal.RebuildStore((char)transRead[w]);
                             }
                         }
                     }
                }
            }
            catch (Exception)
            {
                //Probably client closed connection
            }
            // This runs after a normal close and after any exception, so the stream stops
            // receiving broadcasts.
            RemoveClient(tcpStream);
            client.Close();
            traceSource.TraceEvent(TraceEventType.Information, 0, "Telnet loop terminates");
        }
        
        /// <summary>
        /// Carries the accepted client into the thread start delegate.
        /// </summary>
        private sealed class ClientSession
        {
            public TcpClient client;
            public void Run(){
                HandleClient(client);
            }
        }

        /// <summary>
        /// Binds the first port that starts, then accepts clients in a loop until the application
        /// reports that it is shutting down. Each client gets its own background thread.
        /// </summary>
        static void Listen()
        {
           ControlProviderPaneSite.DisconnectServer();
           TcpListener telnetServer = null;

           try
           {
               IPAddress any = IPAddress.Any;
               for (int i = 0; i < PortAttempts; i++)
               {
                   try
                   {
                       // Example: with base port 23 already in use, 23 fails and 24 is tried next.
                       // After 10 failures telnetServer stays null and nothing listens.
                       telnetServer = new TcpListener(any, basePort + i);
                        telnetServer.Start();
                        traceSource.TraceEvent(TraceEventType.Information, 0, "Telnet listener created on port " + (basePort + i));
                       break;
                   }
                   catch
                   {
                        telnetServer = null;
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Failed creating telnet listener on port " + (basePort + i));
                        if (i<PortAttempts -1)
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "Try creating telnet listener on port " + (basePort + i + 1));
                        }
                   }
               }
               //Start listening for client requests.
               if (telnetServer != null)
               {
                   // Enter the listening loop.
                   while (!ProcessUtil.ApplicationIsShuttingDown)
                   {
                       // A new session object is made for each client, so each thread gets its own
                       // TcpClient.
                       ClientSession serverClient = new ClientSession();                   
                       traceSource.TraceEvent(TraceEventType.Information, 0, "Telnet server waiting for telnet connections... ");
                       // Perform a blocking call to accept requests.
                       serverClient.client = telnetServer.AcceptTcpClient();
                        traceSource.TraceEvent(TraceEventType.Information, 0, "Telnet connection accepted");            
                        Thread clientThread = new Thread(serverClient.Run);
                        clientThread.IsBackground = true;
                        clientThread.Name = "Telenet Session";
                        clientThread.Start();
                        ControlProviderPaneSite.DisconnectServer(clientThread);
                   }
               }
           }
           catch (SocketException e)
           {
                traceSource.TraceEvent(TraceEventType.Error, 0, "SocketException accepting telnet connection: {0}", e);
           }
           catch (Exception e)
           {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", e);
           }
           finally
           {
                // The listener is stopped on every exit, including when AcceptTcpClient throws,
                // which frees the port.
                if (telnetServer != null)
                {
                    telnetServer.Stop();
                }
           }
        }
    }
}
