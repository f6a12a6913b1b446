/*
 * Starts, stops and prints per-port recordings of incoming bytes from a console command that takes
 * an ipMIDI port number and a switch. A static map from port to recorder is shared by the command
 * handler and by RecordBytes, which the receive path calls with each batch of bytes. Bytes are
 * kept only after the start switch has created a recorder for that port; the end switch sets the
 * entry to null, so both RecordBytes and print then act as if no recording exists. All access to
 * the map goes through one lock on the dictionary.
 */
namespace IpMidi
{
	using System;
	using System.Collections.Generic;
	
	using PRIRORA.CmdInterp;
	using PRIRORA.NetworkTypes;
	
	/// <summary>
	/// Console command that records the bytes received on an ipMIDI UDP port.
	/// </summary>
	internal sealed class  ByteRecorderCmd
	{
		private const string portNumberArg = "PortNumber";

		private const string startRecordingArg = "StartRecording";

		private const string endRecordingArg = "EndRecordingAndClear";
		
		private const string printArg = "Print";
		
		
		/// <summary>
		/// Static, so every command instance and every RecordBytes caller share the same
		/// port-to-recorder entries; an entry may hold null after recording ends.
		/// </summary>
		private static readonly Dictionary<int,MidiByteRecorder>	recorders = new Dictionary<int, MidiByteRecorder> ();

		/// <summary>
		/// Construct a ByteRecorderCmd instance.
		/// </summary>
		public  ByteRecorderCmd( )
		{

		}

		#region Command

		//=======================================
		public Cmd Command
		{
			get
			{
				return new Cmd ("ByteRecorder", "Print out the latest bytes received by the UDP port" , new CmdArgsDelegate(this.ExecuteCommand),
								new MandatoryArgument ( portNumberArg, "The ipMIDI port number." ),
								new SwitchArgument ('s', startRecordingArg, "Start recording incoming bytes."),
								new SwitchArgument ('e', endRecordingArg, "End recording and clear cached data"),
								new SwitchArgument ('p', printArg, "Print the recorded bytes.")
								);
			}
		}


		#endregion



		public static void RecordBytes(int port, byte[] bytes)
		{
			// Append bytes if we're recording from this port
			var data = GetRecorder(port);
		    // Bytes for a port with no entry, or with a null entry, are dropped.
		    data?.AddBytes(bytes);
		}


		//=======================================	
		private void ExecuteCommand ( UserArgumentValues	args )
		{
			int port;
			// Get our variables
			if (!args.GetInt32ValueForArgument(portNumberArg, out port) ||
				!AssignerRegularityHelper.IsRegularValid(AssignerRegularity.PerIpMidiPort, port))
			{
				Console.WriteLine("Invalid port number.");
				return;
			}

			// The switches are tested in the order start, end, print, and only the first one
			// present runs; for example, passing -s and -p starts a fresh recording and prints
			// nothing.
			if (args.ArgumentIsPresent(startRecordingArg))
			{
				Console.WriteLine("Started caching bytes from UDP.");

				lock (recorders)
				{
					// Overwrites any existing recorder for the port, so bytes recorded earlier are
					// discarded.
					recorders[port] = new MidiByteRecorder(100);
				}
			}
			else if (args.ArgumentIsPresent(endRecordingArg))
			{
				Console.WriteLine("Stopped caching bytes from UDP.");

				lock (recorders)
				{
					// The key is kept with a null value rather than removed; GetRecorder returns
					// null in either case.
					recorders[port] = null;
				}
			}
			else if (args.ArgumentIsPresent(printArg))
			{
				var events = GetRecorder(port);
				if (events == null)
				{
					Console.WriteLine("No bytes have been recorded for port {0}", port);
					return;
				}

				Console.WriteLine("Printing cached bytes from UDP:");

				foreach (byte b in events.GetData())
				{
					// Prints one byte per line as two upper-case hex digits; for example, 144
					// prints as 90 and 7 as 07.
					Console.WriteLine(b.ToString("X2"));
				}
			}
			else
			{
				Console.WriteLine("Provide a switch argument.");
			}
		}

		/// <summary>
		/// Returns null both for a port that was never recorded and for one whose recording was
		/// ended.
		/// </summary>
		private static MidiByteRecorder GetRecorder(int port)
		{
			lock (recorders)
			{
				if (recorders.TryGetValue(port, out var result))
				{
					return result;
				}
				else
				{
					return null;
				}
			}
		}
	}
}
