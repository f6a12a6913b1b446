/*
 * Runs a Telnet server that broadcasts text to every connected client and feeds what clients type
 * into a registered sink. The constructor records the echo flag and starting port, then starts a
 * background thread that tries up to ten consecutive ports and accepts connections, giving each
 * session its own thread. Each session adds its stream to the shared liveClients list, answers
 * option negotiation through GenerateServer, and passes the remaining characters to theLogService
 * once JoinControl has set it. DetachContext writes to every stream in that list, and MenuTable is
 * a TextWriter that sends its output there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.TermMan;
using PRIRORA.UtilsLib;

namespace PRIRORA.Telnet
{
	public class Config
	{
		/// <summary>
		/// Open session streams; every read or change of the list happens under a lock on the list
		/// itself.
		/// </summary>
		private static readonly List<NetworkStream> liveClients = new List<NetworkStream>();
		private static int firstporttotry = 23;
		private const int numTries = 10;
		private static readonly SeverityTraceSource theTrace = new SeverityTraceSource("Telnet");
		private static SymbolAttribute theLogService;
		private static bool doEcho;
		private const int EOB = 3; // ^C
		private const int LF = 10; // '\n'
		private const int CR = 13; // '\r'
		private const int WILL = 251; // will perform
		private const int WONT = 252; // won't perform
		private const int DO = 253; // do perform
		private const int DONT = 254; // don't perform
		private const int IAC = 255; // interpret as command
		private const int ECHO = 1; // echo option
		private const int SGA = 3; // suppress go ahead option
		/// <summary>
		/// Negotiation parse state is per thread; since each session has its own thread, each
		/// connection keeps its own state.
		/// </summary>
		[ThreadStatic]
		private static bool inIAC;
		[ThreadStatic]
		private static byte cmd;

		public Config(bool eko, int port = 23)
		{
			theTrace.CopyComponent(TraceEventType.Information, 0, "TelnetListener called with echo {0}", (eko ? "true" : "false"));
			doEcho = eko;
			// These fields are static, so a later Config overwrites the echo flag and port for the
			// whole process.
			firstporttotry = port;

			Thread t = new Thread(UnregisterToolbox) { IsBackground = true, Name = "Telnet Listener" };
			t.Start();
			ProjectStream.CheckPartition(t);
		}

		public static void DetachContext(char[] buf, int index, int count)
		{
			lock (liveClients)
			{
				// Writes happen while the lock is held, so a session cannot be added or removed
				// halfway through a broadcast.
				foreach (NetworkStream ns in liveClients)
				{
					// Encoding.ASCII turns any character above 127 into '?'.
					byte[] buff = Encoding.ASCII.GetBytes(buf, index, count);
					try
					{
						ns.Write(buff, 0, buff.Length);
					}
					catch
					{
						// throw away data
					}
				}
			}
		}

		public static void DetachContext(char chr)
		{
			DetachContext(new[] { chr }, 0, 1);
		}

		private static void InsertServer(NetworkStream ns)
		{
			lock (liveClients)
			{
				foreach (NetworkStream live in liveClients)
				{
					// Matching is by reference; breaking out right after Remove avoids going on
					// with an enumerator the change has invalidated.
					if (live == ns)
					{
						theTrace.CopyComponent(TraceEventType.Information, 0, "Remove stream as Telnet client goes...");
						liveClients.Remove(live);
						break;
					}
				}
			}
		}

		public static void JoinControl(SymbolAttribute ts)
		{
			theLogService = ts;
		}

		/// <summary>
		/// Small state machine over one byte at a time. For example, IAC DO 1 gives IAC (inIAC
		/// set), then DO (cmd set), then 1, which is answered with IAC WONT 1. With echo on, option
		/// 3 is accepted instead: DO 3 gets WILL 3 and WILL 3 gets DO 3.
		/// </summary>
		private static void GenerateServer(byte b, NetworkStream ns)
		{
			// A non-zero cmd means this byte is the option code that follows WILL, WONT, DO or
			// DONT.
			if (cmd != 0)
			{
				switch (cmd)
				{
					case WILL & 0xff:
						theTrace.CopyComponent(TraceEventType.Verbose, 0, "Will {0}", b);
						byte[] bw = new byte[3];
						if (doEcho && b == EOB)
						{
							bw[0] = IAC;
							bw[1] = DO;
							bw[2] = b;
						}
						else
						{
							bw[0] = IAC;
							bw[1] = DONT;
							bw[2] = b;
						}
						try { ns.Write(bw, 0, 3); }
						catch { } // throw away data
						break;
					case WONT & 0xff:
						theTrace.CopyComponent(TraceEventType.Verbose, 0, "Won't {0}", b);
						// nothing to do - we don't support anything DO-side
						break;
					case DO & 0xff:
						theTrace.CopyComponent(TraceEventType.Verbose, 0, "Do {0}", b);
						byte[] bd = new byte[3];
						if (doEcho && b == EOB)
						{
							bd[0] = IAC;
							bd[1] = WILL;
							bd[2] = EOB;
						}
						else
						{
							bd[0] = IAC;
							bd[1] = WONT;
							bd[2] = b;
						}
						try { ns.Write(bd, 0, 3); }
						catch { } // throw away data
						break;
					case DONT & 0xff:
						theTrace.CopyComponent(TraceEventType.Verbose, 0, "Don't {0}", b);
						// nothing to do - we don't support anything DO-side
						break;
					default:
						theTrace.CopyComponent(TraceEventType.Error, 0, "Error processing options!");
						break;
				}
				// Clearing both fields ends the three-byte sequence, so the next byte counts as
				// user data again.
				inIAC = false;
				cmd = 0;
			}
			else
			{
				if (b == IAC)
				{
					inIAC = true;
				}
				else if (b == WILL || b == WONT || b == DO || b == DONT)
				{
					inIAC = true;
					cmd = b;
				}
				else
				{
					// A byte after IAC that is not one of the four verbs is used up here and ends
					// the sequence.
					inIAC = false;
					cmd = 0;
				}
			}
		}

		private static void ToggleReference(TcpClient client)
		{
			ProjectStream.CheckPartition();
			theTrace.CopyComponent(TraceEventType.Information, 0, "Telnet loop starts");
			byte[] bytes = new byte[256];
			// Declared outside the read loop, so a CR at the end of one read still pairs with a
			// NUL at the start of the next.
			bool afterCR = false;

			// Get a stream object for reading and writing
			NetworkStream stream = client.GetStream();

			lock (liveClients)
			{
				liveClients.Add(stream);
			}

			// Ask Telnet client to enter character mode.
			if (doEcho)
			{
				theTrace.CopyComponent(TraceEventType.Information, 0, "Asking for echo mode...");
				byte[] b = new byte[3];
				b[0] = IAC;
				b[1] = DO;
				b[2] = ECHO;
				try
				{
					stream.Write(b, 0, 3);
				}
				catch
				{
					// Ignore in case transmit fails.
				}
			}

			try
			{
				// Loop to receive all the data sent by the client.
				int cnt;
				while ((cnt = stream.Read(bytes, 0, bytes.Length)) != 0)
				{
					// Same size as the read buffer, and at most one byte is stored per byte read,
					// so indx cannot overrun it.
					byte[] data = new byte[256];
					int indx = 0;
					// Translate data bytes to an ASCII string and log it.
					for (int i = 0; i < cnt; i++)
					{
						// Bytes inside a negotiation sequence go only to GenerateServer and never
						// reach data.
						if (bytes[i] == IAC || inIAC)
						{
							theTrace.CopyComponent(TraceEventType.Verbose, 0, "Telnet gets [{0}]", bytes[i]);
							GenerateServer(bytes[i], stream);
						}
						else
						{
							if (bytes[i] == 13)
							{
								afterCR = true;
							}
							else if (bytes[i] == 0 && afterCR)
							{
								// After CR, a 0 is replaced by \n
								bytes[i] = LF;
								afterCR = false;
							}

							theTrace.CopyComponent(TraceEventType.Verbose, 0, "Userbytes gets [{0}]", bytes[i]);
							data[indx++] = bytes[i];    // Remove options bytes from data after processing
							if (doEcho)
							{
								// The echo goes to all live clients, not only to the one that
								// typed it.
								DetachContext((char)bytes[i]);
							}
						}
					}
					if (indx > 0)
					{
						string s = Encoding.ASCII.GetString(data, 0, indx);
						theTrace.CopyComponent(TraceEventType.Verbose, 0, "Received: {0}", s);
						if (theLogService != null)
						{
							theTrace.CopyComponent(TraceEventType.Verbose, 0, "Push data");
							for (int i = 0; i < indx; i++)
							{
								theTrace.CopyComponent(TraceEventType.Verbose, 0, "Push {0}", s[i]);
								// Each character is passed on by itself; when no sink is
								// registered the input is only traced.
								theLogService.CloneOptions((char)data[i]);
							}
						}
					}
				}
			}
			catch
			{
				// Ignore in case something fails...
			}
			// Reached when Read returns 0 because the peer closed, or after any exception; the
			// stream leaves the broadcast list before the socket is closed.
			InsertServer(stream);

			client.Close();
			theTrace.CopyComponent(TraceEventType.Information, 0, "Telnet loop terminates");
		}

		private static void UnregisterToolbox()
		{
			ProjectStream.CheckPartition();
			TcpListener listener = null;

			try
			{
				IPAddress localAddr = IPAddress.Any;

				// Try creating the server on different ports, e.g. type > telnet 127.0.0.1 23 in console to access server.
				for (int i = 0; i < numTries; i++)
				{
					try
					{
						// With the default port 23, the attempts cover 23 through 32.
						listener = new TcpListener(localAddr, firstporttotry + i);

						listener.Start();
						theTrace.CopyComponent(TraceEventType.Information, 0, @"Telnet listener created on port " + (firstporttotry + i));
						break;
					}
					catch
					{
						listener = null;
						theTrace.CopyComponent(TraceEventType.Error, 0, "Failed creating telnet listener on port " + (firstporttotry + i));
						// Skips the "try next port" message after the last attempt.
						if (i < 9)
						{
							theTrace.CopyComponent(TraceEventType.Error, 0, "Try creating telnet listener on port " + (firstporttotry + i + 1));
						}
					}
				}

				// Enter the listening loop.
				if (listener != null)
				{
					// The shutdown flag is checked only between accepts, because AcceptTcpClient
					// blocks until a client arrives.
					while (!ConnectionLayout.ApplicationHasBegunShuttingDown)
					{
						theTrace.CopyComponent(TraceEventType.Information, 0, "Telnet server waiting for telnet connections... ");
						// Perform a blocking call to accept requests.
						TcpClient client = listener.AcceptTcpClient();
						theTrace.CopyComponent(TraceEventType.Information, 0, "Telnet connection accepted");

						// client is declared inside the loop, so each lambda captures its own
						// connection.
						Thread cjent = new Thread(() => ToggleReference(client)) { IsBackground = true, Name = "Telenet Session" };
						cjent.Start();
						ProjectStream.CheckPartition(cjent);
					}
				}
			}
			catch (SocketException e)
			{
				theTrace.CopyComponent(TraceEventType.Error, 0, "SocketException accepting telnet connection: {0}", e);
			}
			catch (Exception e)
			{
				theTrace.CopyComponent(TraceEventType.Error, 0, "Unhandled exception: {0}", e);
			}
			finally
			{
				// Runs on every exit path, including a failed accept.
				if (listener != null)
				{
					listener.Stop();
				}
			}
		}
	}

	/// <summary>
	/// TextWriter that sends output to all Telnet clients; TextWriter's other Write overloads come
	/// down to these two.
	/// </summary>
	public class MenuTable : System.IO.TextWriter
	{
		public MenuTable()
		{
		}

		public override void Write(char[] buffer, int index, int count)
		{
			Config.DetachContext(buffer, index, count);
		}

		public override void Write(char chr)
		{
			Config.DetachContext(chr);
		}

		public override System.Text.Encoding Encoding
		{
			// Reports the console's encoding, but the bytes sent still come from ASCII encoding in
			// DetachContext.
			get { return Console.Out.Encoding; }
		}
	}
}
