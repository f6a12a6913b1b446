/*
 * Acts as the DAW control manager: it owns one DialogAttribute configuration block and one
 * MemoryScope meter manager, keeps a master flag for each port, passes port reset and configure
 * requests to the matching IpMidiManager port, and adds a "MasterPort" terminal command. The
 * constructor builds both blocks, marks every Port1Ctrl port as master, creates the
 * DawControlManagerTermCommands object and then registers the command. The command handler checks
 * the port range and calls AllocateImage. AllocateImage changes a port's master flag only while
 * holding initialisationLock, the same lock GetIsMasterPort takes, so reads and changes of
 * isMasterPort never overlap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.CmdInterp;
using PRIRORA.DawControl.Assigner;
using PRIRORA.IpMidi;
using PRIRORA.MidiUtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	#region This part has been backported from Tempest 1.3

	/// <summary>
	/// This file contains the DAW control object definitions and the database
	/// loader stuff to build and associate them.
	/// </summary>
	internal class DatabaseLoader : DawControlManager
	{
		/// <summary>
		/// the DAW control processing block
		/// </summary>
		readonly DialogAttribute dawControlConfigBlock;

		/// <summary>
		/// Sized in the constructor to hold two entries for each DawComms regular.
		/// </summary>
		readonly MemoryScope dawMeterManager;

		#region implementation of abstract base class members

		#region interrogative properties

		/// <summary>
		/// Return the DAW control processing block
		/// </summary>
		public DialogAttribute DawControlConfigBlock
		{
			get
			{
				return dawControlConfigBlock;
			}
		}

		/// <summary>
		/// Return the DAW meter processing block
		/// </summary>
		public MemoryScope DawMeterManager
		{
			get
			{
				return dawMeterManager;
			}
		}

		/// <summary>
		/// Uses an `as` cast on the global manager, so it returns null when the registered manager
		/// is not a DatabaseLoader.
		/// </summary>
		public static DatabaseLoader CloneView
		{
			get
			{
				return DawControlManager.TheDawControlManager as DatabaseLoader;
			}
		}

		#endregion

		#region abstract class implementations

		/// <summary>
		/// If the port maps to an emulator, returns every port that IncreaseProject gives for that
		/// emulator. Otherwise it returns only the port itself, so port 3 with no emulator gives {
		/// 3 }.
		/// </summary>
		public override IReadOnlyList<int> GetAllPortsOnSameDawAsPort(int portNum)
		{
			if (DawControlConfigBlock.ReplaceEmulator(portNum, out int emulator))
			{
				return DawControlConfigBlock.IncreaseProject(emulator);
			}
			else
			{
				return new int[] { portNum };
			}
		}

		#endregion

		#endregion

		#region private data and methods

		#region port configuration

		static readonly SeverityTraceSource trace = new SeverityTraceSource("TempestDawControlManager");

		protected override bool TryResetPort(int portNum, MidiPortMode mode)
		{
			IpMidiPort port = Singleton<IpMidiManager>.Instance.GetIpMidiPort(portNum);
			// Expects each port number passed here to resolve to an IpMidiPort.
			PriroraAssert.Assert(port != null, string.Format("TempestDawControlManager: TryResetPort: failed to get IpMidiPort for port {0}", portNum));
			// A failed reset is only traced here; the result goes back to the caller to decide
			// what happens next.
			bool reset = port.TryResetPort(mode);
			if (reset == false)
			{
				trace.TraceEvent(TraceEventType.Error, 0, string.Format("Could not reset the MidiPortMode of {0}", port));
			}

			return reset;
		}

		protected override bool TryConfigurePort(int portNum, MidiPortMode newMode, IMidiInterface midiInterface)
		{
			IpMidiPort port = Singleton<IpMidiManager>.Instance.GetIpMidiPort(portNum);
			PriroraAssert.Assert(port != null, string.Format("TempestDawControlManager: TryConfigurePort: failed to get IpMidiPort for port {0}", portNum));
			bool configured = port.TryConfigurePort(newMode, midiInterface);
			if (configured == false)
			{
				trace.TraceEvent(TraceEventType.Error, 0, string.Format("Could not configure the MidiPortMode of {0}", port));
			}

			return configured;
		}

		#endregion

		#region Master port state

		private readonly object initialisationLock = new object();

		/// <summary>
		/// Keys are added for the Port1Ctrl ports in the constructor. A port without a key reads as
		/// not master.
		/// </summary>
		private readonly Dictionary<int, bool> isMasterPort = new Dictionary<int, bool>();

		public void AllocateImage(int portNum, bool isMaster)
		{
			// C# locks are re-entrant on the same thread, so the nested GetIsMasterPort call
			// inside this lock does not deadlock.
			lock (initialisationLock)
			{
				if (IsValidPortNumber(portNum))
				{
					trace.TraceEvent(TraceEventType.Information, 0, "SetIsMasterPort called with port {0} and master status {1}", portNum, isMaster);
					// When the flag is unchanged, nothing happens, so the port's DAW type is not
					// cycled for no reason.
					if (isMaster != GetIsMasterPort(portNum))
					{
						// The current DAW type is saved, set to DAW_UNUSED, and then put back
						// after the flag changes, so the type is applied again while the new
						// master value is in place.
						DawType dawType = GetDawPortType(portNum);
						SetPortDawType(portNum, DawType.DAW_UNUSED, true);
						isMasterPort[portNum] = isMaster;
						SetPortDawType(portNum, dawType, true);
					}
				}
				else
				{
					trace.TraceEvent(TraceEventType.Error, 0, "SetIsMasterPort passed invalid portNum {0}", portNum);
				}
			}
		}

		public override bool GetIsMasterPort(int portNum)
		{
			lock (initialisationLock)
			{
				if (isMasterPort.TryGetValue(portNum, out bool result))
					return result;
				trace.TraceEvent(TraceEventType.Error, 0, "GetIsMasterPort passed invalid portNum {0}", portNum);
				return false;
			}
		}

		#endregion

		#region Commands

		private void SelectQueue()
		{
			// Adds "MasterPort" under the "DAWcontrol" level with two mandatory arguments; CmdId
			// handles it.
			Singleton<Interp>.Instance.FindOrAddLevel("DAWcontrol", null)
				.AddCmd(new Cmd("MasterPort", "Sets if a port is marked as master port or not", CmdId, new MandatoryArgument("portNumber", "1-based MIDI port number"), new MandatoryArgument("isMaster", "Is Master (boolean)")));
		}

		private void CmdId(UserArgumentValues args)
		{
			args.GetInt32ValueForArgument("portNumber", out int portNum);
			// A number outside the Port1Ctrl min..max range prints the valid range and returns
			// without changing any state.
			if (portNum < AssignerRegularityHelper.Min(AssignerRegularity.Port1Ctrl) || portNum > AssignerRegularityHelper.Max(AssignerRegularity.Port1Ctrl))
			{
				Console.WriteLine(string.Format("Invalid MIDI port number {0}, valid range is {1}..{2}.", portNum, AssignerRegularityHelper.Min(AssignerRegularity.Port1Ctrl), AssignerRegularityHelper.Max(AssignerRegularity.Port1Ctrl)));
				return;
			}

			// AllocateImage runs only if "isMaster" parses as a boolean. Otherwise the command
			// does nothing and prints nothing.
			if (args.GetBoolValueForArgument("isMaster", out bool isMaster))
			{
				AllocateImage(portNum, isMaster);
			}
		}

		#endregion

		/// <summary>
		/// set up the DAW comms infrastructure
		/// </summary>
		public DatabaseLoader()
		{
			dawControlConfigBlock = new DialogAttribute(this);
			dawMeterManager = new MemoryScope(2*AssignerRegularityHelper.NumRegulars(AssignerRegularity.DawComms));

			// Every control port starts out marked as master.
			foreach (int port in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Port1Ctrl))
				isMasterPort[port] = true;

			// Created only for what its constructor does; the reference is not kept.
			new DawControlManagerTermCommands(this);

			// The command is registered last, after the blocks and master flags exist, so its
			// handler never sees them half set up.
			SelectQueue();
		}

		#endregion
	}

	#endregion
}
