/*
 * Runs a small Telnet server: a background thread listens on a port and starts a background
 * session thread for each accepted client. Each session registers its stream in a shared list,
 * negotiates options, strips option sequences from the input and hands the remaining characters to
 * one shared receiver. Output goes the other way through PublishResource, which writes to every
 * registered stream. The list, receiver, echo flag and port are static and shared by all sessions,
 * while option parsing state is kept per thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using PRIRORA.Severity;
using PRIRORA.TermMan;
using PRIRORA.UtilsLib;

namespace PRIRORA.Telnet
{
	[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
	public class AssistantConverter
	{
		/// <summary>
		/// Ten is used both as the newline byte that replaces a NUL after a carriage return and as
		/// the number of ports tried when opening the listener.
		/// </summary>
		private const int currentCategory = 10;
		private const int generatorHeader = 13;
		/// <summary>
		/// 251 to 254 are the negotiation verbs handled in NavigateTemplate, matched to will,
		/// won't, do and don't by its trace messages; 255 is the byte that starts an option
		/// sequence.
		/// </summary>
		private const int filterInitialized = 251;
		private const int firstUserData = 252;
		private const int pathDisposed = 253;
		private const int optionsCache = 254;
		private const int fontEnabled = 255;
		/// <summary>
		/// Option 3 is the only option accepted, and only in echo mode; option 1 is what a new
		/// session asks the client to do in echo mode.
		/// </summary>
		private const int categoryEnabled = 3;
		private const int activeName = 1;
		private const int currentVersion = 3;
		/// <summary>
		/// Single receiver for client input, guarded by lastFont; while it is null, parsed input is
		/// dropped.
		/// </summary>
		private static TeltanexEventArgs lastData;
		private static readonly object lastFont = new object();
		/// <summary>
		/// Streams of open sessions; it is locked for every add, remove, broadcast and close so it
		/// never changes during iteration.
		/// </summary>
		private static readonly List<NetworkStream> managerInitialized = new List<NetworkStream>();
		/// <summary>
		/// Base port, 23 unless the constructor passes another.
		/// </summary>
		private static int lastOptions = 23;
		/// <summary>
		/// Option parser state for each session thread: nodeHeader is set while inside an option
		/// sequence, and lastReason holds the pending verb, or 0 when there is none.
		/// </summary>
		[ThreadStatic]
		private static bool nodeHeader;
		[ThreadStatic]
		private static byte lastReason;
		/// <summary>
		/// Echo mode, set by the constructor: when true, the server negotiates echo and suppress go
		/// ahead and copies every input byte back to all clients.
		/// </summary>
		private static bool currentOptions;
		private static TcpListener optionsToken;

		private static readonly SeverityTraceSource parentData = new SeverityTraceSource("Telnet");

		/// <summary>
		/// Overwrites the shared echo flag and base port, then starts a listener thread; every call
		/// starts another one.
		/// </summary>
		public AssistantConverter(bool currentCategory,int generatorHeader = 23)
		{
			currentOptions = currentCategory;
			lastOptions = generatorHeader;
			var severityTraceSource = new Thread(SplitPlugin)
			{
				IsBackground = true, 
				Name = "Telnet Listener"
			};
			severityTraceSource.Start();
			Utils.StoreCollection.ResolveCommand(severityTraceSource);
		}

		/// <summary>
		/// Encodes count chars from index as ASCII and writes them to every registered client under
		/// the list lock; a failed write is ignored so that one lost client does not stop the rest.
		/// </summary>
		public static void PublishResource(char[] currentCategory, int generatorHeader, int filterInitialized)
		{
			lock (managerInitialized)
			{
				foreach (var networkStream in managerInitialized)
				{
					var totalPreview = Encoding.ASCII.GetBytes(currentCategory, generatorHeader, filterInitialized);
					try
					{
						networkStream.Write(totalPreview, 0, totalPreview.Length);
					}
					catch
					{
						// the write failed so most likely the client gone. nothing to do here
					}
				}
			}
		}

		public static void PublishResource(char currentCategory)
		{
			PublishResource(new[] { currentCategory }, 0, 1);
		}

		/// <summary>
		/// Removes the given stream, matched by reference, and does nothing if it is absent;
		/// returning right after Remove keeps the foreach from continuing over the changed list.
		/// </summary>
		private static void ReduceXmlFile(NetworkStream currentCategory)
		{
			lock (managerInitialized)
			{
				foreach (var networkStream in managerInitialized)
				{
					if (networkStream != currentCategory)
					{
						continue;
					}

					parentData.TraceEvent(TraceEventType.Information, 0, "Remove stream as Telnet client goes...");
					managerInitialized.Remove(networkStream);
					return;
				}
			}
		}

		/// <summary>
		/// Swaps the receiver under the same lock a session holds while pushing a batch, so each
		/// batch goes wholly to either the old or the new receiver.
		/// </summary>
		public static void IncreaseActivity(TeltanexEventArgs currentCategory)
		{
			lock (lastFont)
			{
				lastData = currentCategory;
			}
		}

		/// <summary>
		/// Byte-at-a-time option parser, fed by ReduceCommand with each 255 byte and every byte
		/// after it while nodeHeader is set. Example: 255 253 1 sets nodeHeader, then stores 253 as
		/// the verb, then on 1 replies 255 252 1 and clears both fields. With echo mode on, 255 251
		/// 3 gets the reply 255 253 3 and 255 253 3 gets 255 251 3.
		/// </summary>
		private static void NavigateTemplate(byte currentCategory, NetworkStream generatorHeader)
		{
			// A pending verb means this byte is the option code, so the reply is built from it.
			if (lastReason != 0)
			{
				// we can have some remaining bytes of an ongoing option here.  handle this.
				if (lastReason == filterInitialized)
				{
					// remote will
					parentData.TraceEvent(TraceEventType.Verbose, 0, "Will {0}", currentCategory);
					var reply = new byte[3];

					if (currentOptions && currentCategory == categoryEnabled)
					{
						// add suppress go ahead
						reply[0] = fontEnabled;
						reply[1] = pathDisposed;
						reply[2] = categoryEnabled;
					}
					else
					{
						reply[0] = fontEnabled;
						reply[1] = optionsCache;
						reply[2] = currentCategory;
					}

					try
					{
						generatorHeader.Write(reply, 0, 3);
					}
					catch
					{
						// the write failed so most likely the client gone. nothing to do here
					}
				}
				else if (lastReason == firstUserData)
				{
					// remote wont
					parentData.TraceEvent(TraceEventType.Verbose, 0, "Won't {0}", currentCategory);
				}
				else if (lastReason == pathDisposed)
				{
					parentData.TraceEvent(TraceEventType.Verbose, 0, "Do {0}", currentCategory);

					var reply = new byte[3];
					if (currentOptions && currentCategory == categoryEnabled)
					{
						// add suppress go ahead
						reply[0] = fontEnabled;
						reply[1] = filterInitialized;
						reply[2] = categoryEnabled;
					}
					else
					{
						reply[0] = fontEnabled;
						reply[1] = firstUserData;
						reply[2] = currentCategory;
					}

					try
					{
						generatorHeader.Write(reply, 0, 3);
					}
					catch
					{
						// the write failed so most likely the client gone. nothing to do here
					}
				}
				else if (lastReason == optionsCache)
				{
					// remote dont
					parentData.TraceEvent(TraceEventType.Verbose, 0, "Don't {0}", currentCategory);
				}
				else
				{
					parentData.TraceEvent(TraceEventType.Error, 0, "Error processing options!");
				}

				// State is reset after every verb, including unknown ones, so the next byte counts
				// as data unless it is 255.
				nodeHeader = false;
				lastReason = 0;
			}
			else
			{
				// 255 only marks the start and the verb comes in the next byte; any other byte
				// here ends the sequence without a reply.
				if (currentCategory == fontEnabled)
				{
					nodeHeader = true;
				}
				else if (currentCategory == filterInitialized || currentCategory == firstUserData || currentCategory == pathDisposed || currentCategory == optionsCache)
				{
					nodeHeader = true;
					lastReason = currentCategory;
				}
				else
				{
					nodeHeader = false;
					lastReason = 0;
				}
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private static void ReduceCommand(TcpClient currentCategory)
		{
			Utils.StoreCollection.ResolveCommand();

			parentData.TraceEvent(TraceEventType.Information, 0, "Telnet loop starts");

			var containsDays = new byte[256];
			var currentRepository = false;

			var lastNeeded = currentCategory.GetStream();

			lock (managerInitialized)
			{
				managerInitialized.Add(lastNeeded);
			}

			// request echo mode
			if (currentOptions)
			{
				parentData.TraceEvent(TraceEventType.Information, 0, "Asking for echo mode...");
				var optionsCache = new byte[3];
				optionsCache[0] = fontEnabled;
				optionsCache[1] = pathDisposed;
				optionsCache[2] = activeName;

				try
				{
					lastNeeded.Write(optionsCache, 0, 3);
				}
				catch
				{
					// most likely write failed because the client has left
				}
			}

			try
			{
				int activeIdentifier;
				// Read returns 0 when the client closes its side, which ends the loop.
				while ((activeIdentifier = lastNeeded.Read(containsDays, 0, containsDays.Length)) != 0)
				{
					// Holds the user bytes of one read; it is the same size as the read buffer, so
					// it cannot overflow.
					var currentFields = new byte[256];
					var templatePath = 0;
					for (var defaultUrlAddress = 0; defaultUrlAddress < activeIdentifier; defaultUrlAddress++)
					{
						if (containsDays[defaultUrlAddress] == fontEnabled || nodeHeader)
						{
							parentData.TraceEvent(TraceEventType.Verbose, 0, "Telnet gets [{0}]", containsDays[defaultUrlAddress]);
							NavigateTemplate(containsDays[defaultUrlAddress], lastNeeded);
						}
						else
						{
							// All '\r' characters are followed either 
							// by NUL (\0). or a <newline> (\n) (* when secure/raw/unformatted). 
							// This means that a carriage return is invalid unless followed by one of these two characters.
							if (containsDays[defaultUrlAddress] == generatorHeader)
							{
								currentRepository = true;
							}
							else if (containsDays[defaultUrlAddress] == 0 & currentRepository)
							{
								// A NUL that follows a carriage return becomes 10, so the receiver
								// sees CR LF instead of CR NUL.
								containsDays[defaultUrlAddress] = AssistantConverter.currentCategory;
								currentRepository = false;
							}

							parentData.TraceEvent(TraceEventType.Verbose, 0, "Userbytes gets [{0}]", containsDays[defaultUrlAddress]);
							currentFields[templatePath++] = containsDays[defaultUrlAddress];
							if (currentOptions)
							{
								// In echo mode the byte is written back to every client, not only
								// the sender.
								PublishResource((char)containsDays[defaultUrlAddress]);
							}
						}
					}

					if (templatePath > 0)
					{
						// The decoded string is used only for tracing; the receiver gets each raw
						// byte cast to char.
						var templateIntern = Encoding.ASCII.GetString(currentFields, 0, templatePath);
						parentData.TraceEvent(TraceEventType.Verbose, 0, "Received: {0}", templateIntern);
						lock (lastFont)
						{
							if (lastData != null)
							{
								parentData.TraceEvent(TraceEventType.Verbose, 0, "Push data");
								for (var defaultUrlAddress = 0; defaultUrlAddress < templatePath; defaultUrlAddress++)
								{
									parentData.TraceEvent(TraceEventType.Verbose, 0, "Push {0}", templateIntern[defaultUrlAddress]);
									lastData.CloseAction((char)currentFields[defaultUrlAddress]);
								}
							}
						}
					}
				}
			}
			catch
			{
				// unable to read the data from the stream. the stream is most likely closed
			}

			// Cleanup runs after both a normal close and a read failure; the stream leaves the
			// registry before the client is closed, so broadcasts stop writing to it.
			ReduceXmlFile(lastNeeded);
			currentCategory.Close();
			parentData.TraceEvent(TraceEventType.Information, 0, "Telnet loop terminates");
		}

		/// <summary>
		/// Listener thread: it opens the listener, then accepts clients until shutdown begins,
		/// starting one session thread per client. AcceptTcpClient blocks, so the shutdown flag is
		/// checked only between connections; stopping the listener ends the wait through an
		/// exception.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private static void SplitPlugin()
		{
			Utils.StoreCollection.ResolveCommand();
			try
			{
				var propertyStructure = IPAddress.Any;

				// increment the telnet server port if the default port is already in use
				for (var j = 0; j < currentCategory; j++)
				{
					// Tries ten ports from the base upward and keeps the first that starts; with
					// base 23 that is 23 to 32. If none start, optionsToken stays null and no
					// client is accepted.
					try
					{
						optionsToken = new TcpListener(propertyStructure, lastOptions + j);
						optionsToken.Start();
						parentData.TraceEvent(TraceEventType.Information, 0, "Telnet listener created on port "+(lastOptions +j));
						break;
					}
					catch
					{
						optionsToken = null;
						parentData.TraceEvent(TraceEventType.Error, 0, "Failed creating telnet listener on port "+ (lastOptions + j));
						// The next port is announced only while another try remains, for j from 0
						// to 8.
						if (j < 9)
						{
							parentData.TraceEvent(TraceEventType.Error, 0, "Try creating telnet listener on port " + (lastOptions + j + 1));
						}
					}
				}

				if (optionsToken != null)
				{
					while (!Utils.ProjectToken.ApplicationHasBegunShuttingDown)
					{
						var entityOptions = new MethodInfo();
						parentData.TraceEvent(TraceEventType.Information, 0, "Telnet server waiting for telnet connections... ");
						entityOptions.connectInfo = optionsToken.AcceptTcpClient();
						parentData.TraceEvent(TraceEventType.Information, 0, "Telnet connection accepted");
						var network = new Thread(entityOptions.ConnectStream)
						{
							IsBackground = true, 
							Name = "Telnet Session"
						};
						network.Start();
						Utils.StoreCollection.ResolveCommand(network);
					}
				}
			}
			catch (SocketException ex)
			{
				// Interrupted errors are not logged; any other socket error is.
				if (ex.SocketErrorCode != SocketError.Interrupted)
				{
					parentData.TraceEvent(TraceEventType.Error, 0, "SocketException accepting telnet connection: {0}", ex);
				}
			}
			catch (Exception ex)
			{
				parentData.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
			}
			finally
			{
				// Stops the listener however the thread ends, if one was opened.
				optionsToken?.Stop();
			}
		}

		/// <summary>
		/// Closes every client stream, waiting up to 100 ms each for pending data; each session's
		/// read loop then ends and the session removes its own stream once this lock is released.
		/// The listener keeps running.
		/// </summary>
		public static void AddEditor()
		{
			parentData.TraceEvent(TraceEventType.Information, 0, "RemoveAllClients - closing all streams");
			lock (managerInitialized)
			{
				foreach (var networkStream in managerInitialized)
				{
					networkStream.Close(100);
				}
			}
		}

		/// <summary>
		/// Does nothing if no listener was opened; open sessions are left running.
		/// </summary>
		public static void AttachTeltanex()
		{
			if (optionsToken == null)
			{
				return;
			}

			try
			{
				optionsToken.Stop();
			}
			catch (SocketException e)
			{
				parentData.TraceEvent(TraceEventType.Information, 0, "telnet server stopped with {0}", e.Message);
			}
		}

		/// <summary>
		/// Carries the accepted client to its session thread, because the thread start delegate
		/// takes no argument.
		/// </summary>
		private sealed class MethodInfo
		{
			public TcpClient connectInfo;

			public MethodInfo()
			{
			}

			internal void ConnectStream()
			{
				ReduceCommand(connectInfo);
			}
		}
	}
}
