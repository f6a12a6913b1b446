/*
 * Runs a small telnet server that lets remote clients type lines into the application and receive
 * its text output. The constructor stores the port and starts ExecuteTask on a background thread.
 * ExecuteTask binds a listener and starts a TestServer thread for each accepted client. Each
 * session adds its stream to the shared telnetStreams list, which ProcessDirectory writes to so
 * output reaches every client. Incoming telnet commands go to SortPage; other bytes are edited
 * into a line with echo, backspace and arrow-key history from SymbolDesigner. Finished lines are
 * pushed to the ToolbarEventArgs set by FreeActivity, and SearchPartition and ConnectTreeNode shut
 * things down.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using PRIRORA.Severity;
using System.Diagnostics;
using System.Threading;
using System.Text;
using PRIRORA.UtilsLib;
using PRIRORA.TermMan;

namespace PRIRORA.Telnet
{
   /// <summary/>
   public class ToolbarTable
   {
      #region CONST

      /// <summary/>
      const Byte BACKSPACE = 8;
      /// <summary/>
      const Byte LF = 10;
      /// <summary/>
      const Byte CR = 13;
      /// <summary/>
      const Byte ESC = 27;
      /// <summary/>
      const Byte SPACE = 32;
      /// <summary/>
      const Byte DEL = 127;
      /// <summary/>
      const Byte WILL = 251;
      /// <summary/>
      const Byte WONT = 252;
      /// <summary/>
      const Byte DO = 253;
      /// <summary/>
      const Byte DONT = 254;
      /// <summary/>
      const Byte IAC = 255;
      /// <summary/>
      const Byte SUPPRESS_GO_AHEAD = 3;
      /// <summary/>
      const Byte ECHO = 1;
      /// <summary/>
      const Byte SUGOW = 3;
      /// <summary/>
      const Byte LINEMODE = 34;

      #endregion

      #region vars
      /// <summary/>
      private static ToolbarEventArgs eventArgs;
        /// <summary/>
        [ThreadStatic]
        private static bool sucessfulPropStore;
      /// <summary/>
      [ThreadStatic]
      private static byte operation;
      /// <summary/>
      private static bool echoAvailable;
      /// <summary/>
      private static bool charMode;
      /// <summary/>
      private static int port;
      /// <summary/>
      private static readonly object locker = new object();
      /// <summary/>
      private static readonly List<NetworkStream> telnetStreams = new List<NetworkStream>();

      /// <summary/>
      private static TcpListener server;
      /// <summary/>
      private static readonly byte[] up = Encoding.ASCII.GetBytes("\x001B[A");
        /// <summary/>
      private static readonly byte[] down = Encoding.ASCII.GetBytes("\x001B[B");
        /// <summary/>
      private static readonly byte[] delete = Encoding.ASCII.GetBytes("\x001B[80D\x001B[K");
        /// <summary/>
      private static readonly byte[] backspace = new byte[] {8, 32, 8};
      #endregion

      /// <summary/>
      private static readonly SeverityTraceSource trace = new SeverityTraceSource("Telnet");

      /// <summary>
      /// Constructor
      /// </summary>
      public ToolbarTable(int port = 23)
      {
         // These fields are static and shared by all sessions, and they are set before the thread
         // starts so ExecuteTask reads the chosen port.
         ToolbarTable.port = port;
         echoAvailable = true;
         charMode = false;

         // The thread is a background thread because ExecuteTask blocks in AcceptTcpClient for the
         // life of the listener.
         Thread tt = new Thread(ExecuteTask) {IsBackground = true, Name = "Telnet Listener"};
         tt.Start();
         TextFileContext.ExitContext(tt);
      }

        /// <summary/>
      public static void ProcessDirectory(char[] buffer, int index, int count)
      {
         // Sessions add and remove their streams under this same lock, so the list cannot change
         // while it is being enumerated here.
         lock (telnetStreams)
            foreach (NetworkStream stream in telnetStreams)
            {
               byte[] chars = Encoding.ASCII.GetBytes(buffer, index, count);
               // Write errors are ignored so one dead client does not stop the others from getting
               // the text. Its stream stays listed until its own session removes it.
               try
               {
                  stream.Write(chars, 0, chars.Length);
               }
               catch
               {
               }
            }
      }

        /// <summary/>
      public static void ProcessDirectory(char chr)
      {
         // Wraps the single char in a one-element array and uses the array overload.
         ProcessDirectory(new[] {chr}, 0, 1);
      }

      #region Methods

      /// <summary/>
      private static void UncheckSymbol(NetworkStream nwStream, params byte[] buffer)
      {
         // Because of params, callers can pass bytes directly, such as IAC, DO, ECHO. An empty
         // array returns without writing.
         if (buffer.Length == 0) return;
         try
         {
            nwStream.Write(buffer, 0, buffer.Length);
         }
         catch
         {
         }
      }

      /// <summary/>
      private static void NavigateEmulator(NetworkStream nwStream, int count)
      {
         if (count > 0)
         {
            // ESC[nD moves the cursor n columns left and ESC[K clears to the end of the line. For
            // example, a count of 5 sends "\x1B[5D\x1B[K", which wipes five echoed characters. A
            // count of zero or less sends nothing.
            string symbol = string.Format("\x001B[{0}D" + "\x001B[K", count);
            byte[] buffer = Encoding.ASCII.GetBytes(symbol);
            UncheckSymbol(nwStream, buffer);
         }
      }

      /// <summary/>
      private static void AllocateView(byte[] buffer, int length)
      {
         // Holding locker stops FreeActivity from replacing eventArgs partway through a line. When
         // no target is set, the line is dropped. Each byte is passed on as a char, one call per
         // byte.
         lock (locker) // if we attach during push
         {
            if (eventArgs != null)
            {
               trace.TraceEvent(TraceEventType.Verbose, 0, "Push data");
               for (int i = 0; i < length; i++)
               {
                  trace.TraceEvent(TraceEventType.Verbose, 0, "Push {0}", buffer[i]);
                  eventArgs.CloseDirectory((char) buffer[i]);
               }
            }
         }
      }

      /// <summary/>
      private static void CloseAssistant(NetworkStream nwStream)
      {
         // Only the first match is removed. The break is needed because changing the list and then
         // continuing the foreach would throw.
         lock (telnetStreams)
            foreach (NetworkStream n in telnetStreams)
               if (n == nwStream)
               {
                  trace.TraceEvent(TraceEventType.Information, 0, "Remove stream as Telnet client goes...");
                  telnetStreams.Remove(n);
                  break;
               }
      }

      /// <summary/>
      public static void FreeActivity(ToolbarEventArgs args)
      {
         // Uses the same lock as AllocateView, so a swap never happens while a line is being
         // pushed. Passing null makes later lines get dropped.
         lock (locker)
         {
            eventArgs = args;
         }
      }

      /// <summary/>
      private static void SortPage(byte b, NetworkStream nwStream)
      {
         // A nonzero operation means the previous byte was WILL, WONT, DO or DONT, so b is the
         // option code. Both flags are thread-static, so each session parses separately. Example:
         // for IAC WILL 3, IAC sets the flag, WILL is stored, and 3 gets the reply IAC DO 3.
         if (operation != 0)
         {
            // the b is the subject now
            if (operation == WILL)
            {
               trace.TraceEvent(TraceEventType.Verbose, 0, "Will {0}", b);
               byte[] buffer = new byte[3];
               // Suppress-go-ahead is accepted only while echo is enabled. Every other offered
               // option, ECHO included, is answered with DONT.
               if (echoAvailable && b == SUPPRESS_GO_AHEAD)
               {
                  buffer[0] = IAC;
                  buffer[1] = DO;
                  buffer[2] = SUPPRESS_GO_AHEAD;
               }
               else
               {
                  buffer[0] = IAC;
                  buffer[1] = DONT;
                  buffer[2] = b;
               }
               try
               {
                  nwStream.Write(buffer, 0, buffer.Length);
               }
               catch
               {
               }
            }
            else if (operation == WONT)
            {
               trace.TraceEvent(TraceEventType.Verbose, 0, "Won't {0}", b);
            }
            else if (operation == DO)
            {
               trace.TraceEvent(TraceEventType.Verbose, 0, "Do {0}", b);
               byte[] buffer = new byte[3];
               // This mirrors the WILL case. The server agrees to suppress-go-ahead with WILL and
               // refuses any other option with WONT.
               if (echoAvailable && b == SUPPRESS_GO_AHEAD)
               {
                  buffer[0] = IAC;
                  buffer[1] = WILL;
                  buffer[2] = SUPPRESS_GO_AHEAD;
               }
               else
               {
                  buffer[0] = IAC;
                  buffer[1] = WONT;
                  buffer[2] = b;
               }

               try
               {
                  nwStream.Write(buffer, 0, buffer.Length);
               }
               catch
               {
               }
            }
            else if (operation == DONT)
            {
               trace.TraceEvent(TraceEventType.Verbose, 0, "Don't {0}", b);
            }
            else
            {
               // This is reached only when operation holds a value other than the four verbs.
               trace.TraceEvent(TraceEventType.Error, 0, "Error processing options!");
            }
            // Clearing both flags after the option byte sends the next byte back to the normal
            // routing in TestServer.
            sucessfulPropStore = false;
            operation = 0;
            return;
         }
         // IAC only sets the flag and leaves operation at zero, so the next byte is read as a
         // verb. If that byte is not a verb, the else branch clears the state and the byte is
         // consumed without reaching the line editor.
         if (b == IAC)
         {
            // next char is the operation
            sucessfulPropStore = true;
         }
         else if (b == WILL || b == WONT || b == DO || b == DONT)
         {
            sucessfulPropStore = true;
            operation = b;
         }
         else
         {
            sucessfulPropStore = false;
            operation = 0;
         }
      }

        /// <summary/>
      private static bool Check(byte[] a, byte[] b)
      {
         // Does a prefix test: true when a begins with every byte of b. The 8-byte telnetKey is
         // compared against the 3-byte arrow sequences, so only its first three bytes count.
         if (a.Length < b.Length) return false;
         for (int i = 0; i < b.Length; i++)
         {
            if (a[i] != b[i]) return false;
         }
         return true;
      }

      #endregion

      /// <summary/>
      private static void TestServer(TcpClient client)
      {
         TextFileContext.ExitContext();

         trace.TraceEvent(TraceEventType.Information, 0, "Telnet loop starts");
         // The stream is listed before negotiation, so output produced from this point on reaches
         // this client.
         NetworkStream nwStream = client.GetStream();
         lock (telnetStreams)
         {
            telnetStreams.Add(nwStream);
         }

         // asking for char mode
         if (!charMode)
         {
            trace.TraceEvent(TraceEventType.Information, 0, "Asking for char mode...");
            // charMode and echoAvailable are only set in the constructor, to false and true, so
            // both requests are sent in every session.
            UncheckSymbol(nwStream, IAC, DONT, LINEMODE);
         }

         // asking for echo mode
         if (echoAvailable)
         {
            trace.TraceEvent(TraceEventType.Information, 0, "Asking for echo mode...");
            UncheckSymbol(nwStream, IAC, DO, ECHO);
         }

         try
         {
            // store holds the line being typed plus CR LF, and telnetKey collects an escape
            // sequence. previous keeps the last user byte so CR LF and CR NUL can be detected.
            byte[] buffer = new byte[256];
            int count;

            byte previous = 0;
            int backspacesAvailable = 0; // used to delete characters from the user's console after backspace/delete  was pressed

            byte[] store = new byte[256];
            int storei = 0;

            byte[] telnetKey = new byte[8];
            int telnetKeyi = 0;
            bool processingOptions = false;

            SymbolDesigner history = new SymbolDesigner();

            // Read returns 0 when the client closes, which ends the loop. A reset connection
            // throws instead and is caught below.
            while ((count = nwStream.Read(buffer, 0, buffer.Length)) != 0)
            {
               for (int i = 0; i < count; i++)
               {
                  // EXAMINE THIS BYTE
                  if (buffer[i] == IAC || sucessfulPropStore)
                  {
                     trace.TraceEvent(TraceEventType.Verbose, 0, "Telnet gets [{0}]", buffer[i]);
                     SortPage(buffer[i], nwStream);
                  }
                  else // console data (bye bye the wheat from the chaff)
                  {
                     trace.TraceEvent(TraceEventType.Verbose, 0, "Userbytes gets [{0:X}]", buffer[i]);

                     char c = (char) buffer[i];

                     // CR is a control byte, so it is not stored, but it sets previous. Example:
                     // for "ls\r\n", 'l' and 's' are stored and echoed. When LF arrives, the echo
                     // is erased with ESC[2D ESC[K, then "ls\r\n" is pushed.
                     if ((buffer[i] == 0 || buffer[i] == 10) && previous == 13)
                     {
                        // During a Telnet session, a single character 000 means a carriage-return character; use the two characters
                        //  <CR><null> (13/000) ...also sent by the Windows Telnet client!
                        if (!processingOptions)
                        {
                           // The history gets the line before CR LF is added, so recalled entries
                           // carry no terminator. FormatFile ignores empty lines.
                           history.FormatFile(store, storei);
                           // delete to end of line
                           if (storei > 0) NavigateEmulator(nwStream, storei);
                           // enter
                           store[storei++] = 13;
                           store[storei++] = 10;
                           AllocateView(store, storei);
                           backspacesAvailable = 0;
                        }
                        history.ViewAction();

                        // Resetting previous to 0 keeps a following NUL or LF from ending another
                        // line. If an escape sequence was in progress, the line is discarded
                        // instead of pushed.
                        storei = 0;
                        previous = 0;
                        telnetKeyi = 0;
                        processingOptions = false;
                        continue;
                     }
                     // BS or DEL removes the last stored byte. The on-screen erase (BS, space, BS)
                     // is sent only when echo is on and at least one echoed character is still
                     // counted.
                     if (buffer[i] == 8 || buffer[i] == 127)
                     {
                        if (storei > 0) storei--;
                        history.ViewAction();

                        telnetKeyi = 0;
                        processingOptions = false;
                        if (echoAvailable && backspacesAvailable > 0)
                        {
                           UncheckSymbol(nwStream, backspace);
                           if (backspacesAvailable > 0) backspacesAvailable--;
                        }
                     }
                     else if (buffer[i] == 27)
                     {
                        // ESC starts a sequence. The next two bytes are collected instead of
                        // stored, and after three bytes the sequence is matched against up and
                        // down.
                        telnetKeyi = 0;
                        processingOptions = true;
                        telnetKey[telnetKeyi++] = buffer[i];
                     }
                     else
                     {
                        // cc accepts printable characters other than whitespace, plus space. Tabs
                        // and other control bytes are dropped.
                        bool cc = !char.IsControl(c) && !char.IsWhiteSpace(c) || buffer[i] == 32;
                        if (processingOptions)
                        {
                           telnetKey[telnetKeyi++] = buffer[i];
                           if (telnetKeyi == 3)
                           {
                              if (Check(telnetKey, up))
                              {
                                 // Up arrow swaps the stored line for an older history entry. It
                                 // erases the characters echoed so far, writes the entry, and
                                 // records its length so a later backspace or recall can erase it.
                                 // A null result on empty history leaves the line as it was.
                                 byte[] symbol = history.ExitMethod();
                                 if (symbol != null)
                                 {
                                    storei = symbol.Length;
                                    Array.Copy(symbol, store, storei);
                                    NavigateEmulator(nwStream, backspacesAvailable);
                                    UncheckSymbol(nwStream, symbol);
                                    backspacesAvailable = storei;
                                 }
                                 telnetKeyi = 0;
                                 processingOptions = false;
                              }
                              else if (Check(telnetKey, down))
                              {
                                 byte[] symbol = history.SortForm();
                                 if (symbol != null)
                                 {
                                    storei = symbol.Length;
                                    Array.Copy(symbol, store, storei);
                                    NavigateEmulator(nwStream, backspacesAvailable);
                                    UncheckSymbol(nwStream, symbol);
                                    backspacesAvailable = storei;
                                 }
                                 telnetKeyi = 0;
                                 processingOptions = false;
                              }
                              else
                              {
                                 // Any other three-byte sequence is discarded without effect.
                                 telnetKeyi = 0;
                                 processingOptions = false;
                              }
                           }
                        }
                        else if (cc && storei < store.Length - 2)
                        {
                           store[storei++] = buffer[i];

                           backspacesAvailable++;
                           if (echoAvailable)
                           {
                              UncheckSymbol(nwStream, buffer[i]);
                           }
                        }
                     }
                     // previous is updated for every user byte, including bytes inside escape
                     // sequences.
                     previous = buffer[i];
                  }
               }
            }
         }
         catch (Exception ex)
         {
            trace.TraceEvent(TraceEventType.Error, 0, "Telnet session exception: {0}", ex);
         }
         // Whether the loop ended on close or on an exception, the stream leaves the broadcast
         // list before the client is closed.
         CloseAssistant(nwStream);
         client.Close();
         trace.TraceEvent(TraceEventType.Information, 0, "Telnet loop terminates");
      }

        /// <summary/>
      private static void ExecuteTask()
      {
         TextFileContext.ExitContext();
         try
         {
            IPAddress localAddr = IPAddress.Any;

            // Tries port through port+9; for example, if 23 is taken, 24 is tried next. The first
            // success breaks out of the loop. If all ten fail, server stays null and the thread
            // ends.
            for (int i = 0; i < 10; i++)
            {
               try
               {
                  server = new TcpListener(localAddr, port + i);

                  // Start listening for client requests.
                  server.Start();
                  trace.TraceEvent(TraceEventType.Information, 0, "Telnet listener created on port " + (port + i));
                  break;
               }
               catch
               {
                  server = null;
                  trace.TraceEvent(TraceEventType.Error, 0, "Failed creating telnet listener on port " + (port + i));
                  if (i < 9)
                  {
                     trace.TraceEvent(TraceEventType.Error, 0, "Try creating telnet listener on port " + (port + i + 1));
                  }
               }
            }

            if (server != null)
            {
               // Enter the listening loop.
               while (!DeviceSite.ApplicationHasBegunShuttingDown)
               {
                  // Perform a blocking call to accept requests.
                  trace.TraceEvent(TraceEventType.Information, 0, "Telnet server waiting for telnet connections... ");
                  TcpClient client = server.AcceptTcpClient();
                  trace.TraceEvent(TraceEventType.Information, 0, "Telnet connection accepted");

                  // client is declared inside the loop, so each lambda captures its own
                  // connection.
                  Thread tt = new Thread(() => TestServer(client)) {IsBackground = true, Name = "Telnet Session"};
                  tt.Start();
                  TextFileContext.ExitContext(tt);
               }
            }
         }
         catch (SocketException ex)
         {
            // Interrupted is the error a blocking accept gets when the listener is stopped, so it
            // is not logged.
            if (ex.SocketErrorCode != SocketError.Interrupted)
            {
               trace.TraceEvent(TraceEventType.Error, 0, "SocketException accepting telnet connection: {0}", ex);
            }
         }
         catch (Exception ex)
         {
            trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
         }
         finally
         {
            // The listener is stopped even after an error. It may already have been stopped by
            // ConnectTreeNode.
            if (server != null)
            {
               server.Stop();
            }
         }
      }

        /// <summary/>
      public static void SearchPartition()
      {
         trace.TraceEvent(TraceEventType.Information, 0, "RemoveAllClients - closing all streams");
         lock (telnetStreams)
         {
            foreach (NetworkStream n in telnetStreams)
            {
               // Close(100) allows up to 100 ms for pending data to be sent. Each session then
               // ends its read loop and calls CloseAssistant, which waits on this lock, so the
               // list does not change during this loop.
               n.Close(100);
            }
         }
      }

        /// <summary/>
      public static void ConnectTreeNode()
      {
         // Stop listening for new clients.
         if (server != null)
         {
            try
            {
               // Stopping can throw, and the error is only logged at information level.
               server.Stop();
            }
            catch (SocketException ex)
            {
               trace.TraceEvent(TraceEventType.Information, 0, "telnet server stopped with {0}", ex.Message);
            }
         }
      }
   }
}
