using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.TermMan;
using PRIRORA.Severity;

namespace PRIRORA.Telnet {
	public class ConfigProvider {
		// character constants
		const int LF = 10;
		const int CR = 13;

		// number of ports tried when creating the listener
		const int PortAttempts = 10;

		// telnet command constants
		const int WILL = 251;
		const int WONT = 252;
		const int DO = 253;
		const int DONT = 254;
		const int IAC = 255;

		// options
		const int OptionSuppressGoAhead = 3;
		const int OptionEcho = 1;

		// terminal receiving the user input
		static TreeNodeOptions terminal = null;

		// streams of the connected clients
		static readonly List<NetworkStream> streams = new List<NetworkStream>();

		[ThreadStatic]
		static bool negotiating;

		static int basePort = 23;

		[ThreadStatic]
		static byte pendingCommand;

		static bool echo;

		readonly static SeverityTraceSource trace = new SeverityTraceSource("Telnet", true);

		public ConfigProvider(bool echoInput, int port = 23) {
			// trace
			trace.TraceEvent(TraceEventType.Information, 0, "TelnetListener called with echo {0}", echoInput ? "true" : "false");
			
			// copy
			echo = echoInput;

			// copy
			basePort = port;

			// create listener thread
			Thread backgroundTelnetListener = new Thread(ListenLoop);

			// set attributes
			backgroundTelnetListener.IsBackground = true;
			backgroundTelnetListener.Name = "Telnet Listener";

			// start the never ending story
			backgroundTelnetListener.Start();

			// trace
			DatabaseFactory.DetachPane(backgroundTelnetListener);
		}

		public static void ChangeAssembly(char[] data, int index, int count) {
			// declarations
			byte[] newstreamdata;

			// lock when accessing internal memory
			lock (streams) {
				// gather all streams with clients attached
				foreach (NetworkStream stream in streams) {
					// convert data
					newstreamdata = Encoding.ASCII.GetBytes(data, index, count);

					// write with exception guard
					try {
						stream.Write(newstreamdata, 0, newstreamdata.Length);
					}
					catch { }
				}
			}
		}

		// helper method for convenience inter-object manipulation
		public static void ChangeAssembly(char chr) {
			// copy to container
			char[] data = new char[] { chr };

			// send, internal grouping
			ConfigProvider.ChangeAssembly(data, 0, 1);
		}

		static void RemoveStream(NetworkStream clientStream) {
			// lock accessing internal memory
			lock (streams) {
				// walk the list
				foreach (NetworkStream stream in streams) {
					// if this stream is our...
					if (stream == clientStream) {
						// Stop this client
						trace.TraceEvent(TraceEventType.Information, 0, "Remove stream as Telnet client goes...");
						streams.Remove(stream);
						break;
					}
				}
			}	
		}

		public static void DeployBuilder(TreeNodeOptions target) {
			// copy
			terminal = target;
		}

		static void ProcessNegotiation(byte value, NetworkStream stream) {
			// based on state, select options submachine
			if (pendingCommand != 0) {
				// declarations
				byte[] reply,
				       reply2;

				// switch to sub machine state
				if (pendingCommand == WILL) {// Will
					// trace
					trace.TraceEvent(TraceEventType.Verbose, 0, "Will {0}", value);

					// allocate reply container
					reply = new byte[3];

					// enforce command
					if (echo && value == OptionSuppressGoAhead) {
						// telnet options
						reply[0] = IAC; // IAC
						reply[1] = DO; // DO
						// accept suppress go ahead
						reply[2] = OptionSuppressGoAhead;
					}
					else {
						// telnet options
						reply[0] = IAC; // IAC
						reply[1] = DONT; // DONT
						reply[2] = value;
					}
					// write the reply with exception guard
					try { stream.Write(reply, 0, 3); }
					catch { }
				}
				else if (pendingCommand == WONT) {// wont
					// trace
					trace.TraceEvent(TraceEventType.Verbose, 0, "Won't {0}", value);
				}
				else if (pendingCommand == DO) { // Do
					// trace
					trace.TraceEvent(TraceEventType.Verbose, 0, "Do {0}", value);

					// allocate reply container
					reply2 = new byte[3];

					// enforce command
					if (echo && value == OptionSuppressGoAhead) {
						// telnet options
						reply2[0] = IAC;
						// offer suppress go ahead
						reply2[1] = WILL;
						reply2[2] = OptionSuppressGoAhead;
					} else {
						// telnet options
						reply2[0] = IAC;
						reply2[1] = WONT;
						reply2[2] = value;
					}
					// write the reply with exception guard
					try { stream.Write(reply2, 0, 3); }
					catch { }
				}
				else if (pendingCommand == DONT) {// dont
					// trace
					trace.TraceEvent(TraceEventType.Verbose, 0, "Don't {0}", value);
				}
				else {
					// unknown command
					trace.TraceEvent(TraceEventType.Error, 0, "Error processing options!");
				}

				// return to the initial machine
				negotiating = false;
				pendingCommand = 0;
			}
			else if (value == IAC) {
				// start of an option negotiation...
				negotiating = true;
			}
			// ...enter a sub machine with the negotiation command
			else if (value == WILL || value == WONT || value == DO || value == DONT) {
				// option is to follow in the next byte
				negotiating = true;
				// now we know which command
				pendingCommand = value;
			} else {
				// return to the initial machine
				negotiating = false;
				pendingCommand = 0;
			}
		}

		static void RunSession(TcpClient client) {
			// trace
			DatabaseFactory.DetachPane();

			// trace
			trace.TraceEvent(TraceEventType.Information, 0, "Telnet loop starts");

			// alloc
			byte[] readBuffer = new byte[256];
			bool afterCarriageReturn = false;
			byte[] sendCode;
			int bytesRead;
			byte[] userData;
			int userLength, counter, pushIndex;

			// no need to lock
			NetworkStream clientStream = client.GetStream();

			// lock when accessing internal memory
			lock (streams) {
				// add the socket to the list
				streams.Add(clientStream);
			} // end lock

			// negotiate ECHO option, if desired
			if (echo) {
				// trace
				trace.TraceEvent(TraceEventType.Information, 0, "Asking for echo mode...");

				// assemble
				sendCode = new byte[3];
				sendCode[0] = IAC;
				sendCode[1] = DO;
				sendCode[2] = OptionEcho;

				// write
				try { clientStream.Write(sendCode, 0, 3); }
				catch { }
			}

			// while the client is connected
			try {
				while (true) {
					// get data
					if ((bytesRead = clientStream.Read(readBuffer, 0, readBuffer.Length)) == 0) {
						break;
					}

					// internal entities
					userData = new byte[256];
					userLength = 0;

					// buffer copy phase
					for (counter = 0; counter < bytesRead; counter++) {
						// check state
						if (readBuffer[counter] == IAC || negotiating) {// char is iac or negotiation is in progress
							// debug
							trace.TraceEvent(TraceEventType.Verbose, 0, "Telnet gets [{0}]", readBuffer[counter]);

							// state machine call
							ConfigProvider.ProcessNegotiation(readBuffer[counter], clientStream);
						}
						else {
							// check for carriage return
							if (readBuffer[counter] == CR) {
								// mark state
								afterCarriageReturn = true;
							}
							// carriage return followed by null becomes line feed
							else if (readBuffer[counter] == 0) {
								// check state
								if (afterCarriageReturn) {
									// overwrite
									readBuffer[counter] = LF;

									// mark state
									afterCarriageReturn = false;
								}
							}

							// debug
							trace.TraceEvent(TraceEventType.Verbose, 0, "Userbytes gets [{0}]", readBuffer[counter]);

							// copy
							userData[userLength++] = readBuffer[counter];

							// check echo delegation
							if (echo) {
								// echo
								ConfigProvider.ChangeAssembly((char)readBuffer[counter]);
							}
						}
					}

					// check there is anything to push
					if (userLength > 0) {
						// decode
						string decoded = Encoding.ASCII.GetString(userData, 0, userLength);

						// message
						trace.TraceEvent(TraceEventType.Verbose, 0, "Received: {0}", decoded);

						// check sanity
						if (ConfigProvider.terminal != null) {
							// message
							trace.TraceEvent(TraceEventType.Verbose, 0, "Push data");

							// loop
							for (pushIndex = 0; pushIndex < userLength; pushIndex++) {
								// debug
								trace.TraceEvent(TraceEventType.Verbose, 0, "Push {0}", decoded[pushIndex]);

								// store
								ConfigProvider.terminal.SearchMenuItem((char)userData[pushIndex]);
							}
						}
					}
				}
			}
			catch { }

			// This client won't bother us no more
			ConfigProvider.RemoveStream(clientStream);

			// call it a day
			client.Close();

			// debug
			trace.TraceEvent(TraceEventType.Information, 0, "Telnet loop terminates");
		}

		static void ListenLoop() {
			// trace
			DatabaseFactory.DetachPane();

			// listener
			TcpListener listener = null;

			// attempt manipulation
			try {
				// listen on all interfaces
				IPAddress address = IPAddress.Any;

				// try a couple of ports with exception guard
				for (int counter = 0; counter < ConfigProvider.PortAttempts; counter++) {
					// try create server listener with exception guard
					try {
						// allocate listener
						listener = new TcpListener(address, ConfigProvider.basePort + counter);

						// start listening
						listener.Start();

						// message
						trace.TraceEvent(TraceEventType.Information, 0, "Telnet listener created on port " + (ConfigProvider.basePort + counter));

						// done with loop
						break;
					}
					catch {
						// trace
						trace.TraceEvent(TraceEventType.Error, 0, "Failed creating telnet listener on port " + (ConfigProvider.basePort + counter));

						// forget the unstarted listener
						listener = null;

						// check port attemps
						if (counter < 9) {
							// trace
							trace.TraceEvent(TraceEventType.Error, 0, "Try creating telnet listener on port " + (ConfigProvider.basePort + counter + 1));
						}
					}
				}

				// only if listener creation was ok
				if (listener != null) {
					// until the application shuts down
					while (ServerList.ApplicationHasBegunShuttingDown == false) {
						// allocate data transfer container
						SessionStarter starter = new SessionStarter();

						// message
						trace.TraceEvent(TraceEventType.Information, 0, "Telnet server waiting for telnet connections... ");

						// wait
						starter.Client = listener.AcceptTcpClient();

						// trace incoming
						trace.TraceEvent(TraceEventType.Information, 0, "Telnet connection accepted");

						// spawn a new task for this client
						Thread telnetThread = new Thread(starter.Run);

						// clone settings options
						telnetThread.IsBackground = true;
						telnetThread.Name = "Telenet Session";

						// let him go to work for us...
						telnetThread.Start();

						// trace
						DatabaseFactory.DetachPane(telnetThread);
					}
				}
			}
			catch (SocketException e) {
				// log
				trace.TraceEvent(TraceEventType.Error, 0, "SocketException accepting telnet connection: {0}", e);
			}
			catch (Exception e) {
				// log
				trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", e);
			}
			finally {
				// Stop listening for new clients
				if (listener != null) {
					// stop
					listener.Stop();
				}
			}
		}
		sealed class SessionStarter {
			public TcpClient Client;
            public void Run() { RunSession(Client); }
		}
	}
}
