using System;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.SyncCard;
using PRIRORA.UtilsLib;

namespace SyncCard
{
	/// <summary>
	///     This object allows the Sync Card commands to be added to the PRIRORA command interpreter.
	/// </summary>
	internal class DeploymentOptionsConditionInfo
	{
		private readonly SyncCardManager activeManager; 

		/// <summary>
		/// After construction the use class can be controlled through the command line
		/// </summary>
		/// <param name="activeManager">Instantiated synccard use class object.</param>
		public DeploymentOptionsConditionInfo(SyncCardManager activeManager)
		{
			// The manager must be set before AddCommands, because the registered handlers read it
			// whenever a command runs.
			this.activeManager = activeManager;
			AddCommands();
		}

		/// <summary>
		/// Add the specific command to the sscmd command interpreter.
		/// </summary>
		private void AddCommands()
		{
			CmdLevel syncLevel = new CmdLevel("SYNCcard", "Sync Card commands");

			syncLevel.AddCmd(new Cmd("OPEN", "Start thread which opens sync card if not already running", Open));
			syncLevel.AddCmd(new Cmd("CLOSE", "Close all sync cards and stop the open thread", Close));

			syncLevel.AddCmd(new Cmd("Show", "Show information on the connected Sync Card", Show));
			syncLevel.AddCmd(new Cmd("Play", "Send Play command to master", Play));
			syncLevel.AddCmd(new Cmd("Stop", "Send Stop command to master", Stop));
			syncLevel.AddCmd(new Cmd("ResetTimecode", "Send 00:00:00:00 timecode to master", ResetTimecode));
			syncLevel.AddCmd(new Cmd("GPO", "Set GPO # high or low", SetGpo, new MandatoryArgument("num", "GPO number"), new MandatoryArgument("state", "0 or 1")));

			syncLevel.AddCmd(new Cmd("Config", "Show config data", ShowConfig));
			syncLevel.AddCmd(new Cmd("Main", "Show main status", ShowMainStatus));

			syncLevel.AddCmd(new Cmd("RGpi", "Request GPI Data", RequestGpiData));
			syncLevel.AddCmd(new Cmd("RGStatus", "Request General Status", RequestGeneralStatus));
			syncLevel.AddCmd(new Cmd("RError", "Request last error message", RequestLastError));
			syncLevel.AddCmd(new Cmd("REEprom", "Reset EEprom & set factory defaults", ResetEeprom));
			syncLevel.AddCmd(new Cmd("SETTcgenref", "Set timecode generator reference in config data EEPROM", SetTimecodeGeneratorReference, new MandatoryArgument("tcgenref", "TC Ref: Xtal, Video, Ltc, or Mtc")));
			syncLevel.AddCmd(new Cmd("SETStd", "Set timecode generator standard in config data EEPROM", SetTimecodeGeneratorStandard, new MandatoryArgument("tcstd", "TC Std: EbuPal, Smpte, Film or SmpteDrop")));
			syncLevel.AddCmd(new Cmd("SETMaster", "Set the current master machine in config data EEPROM", SetMasterMachine, new MandatoryArgument("master", "Master: Rs422, Midi, Reader or Generator")));
			syncLevel.AddCmd(new Cmd("RESerror", "Reset the last error flag", ResetLastError));
			syncLevel.AddCmd(new Cmd("QStartstop", "Start or stop the quarter frame message", StartStopQuarterFrame, new MandatoryArgument("start", "Start or stop? t for start, f for stop.")));
			syncLevel.AddCmd(new Cmd("RReader", "Request timecode reader position", RequestReaderPosition));
			syncLevel.AddCmd(new Cmd("RGEnerator", "Request timecode generator position", RequestGeneratorPosition));
			syncLevel.AddCmd(new Cmd("Midicondev", "Set MIDI controller or device", SetMidiControllerOrDevice, new MandatoryArgument("cord", "Controller or Device")));
			syncLevel.AddCmd(new Cmd("MIDITimecode", "Enable or disable MIDI timecode", SetMidiTimecode, new MandatoryArgument("mted", "Enable or Disable")));
			syncLevel.AddCmd(new Cmd("MIDIPos", "Set MIDI position mode", SetMidiPosition, new MandatoryArgument("mpos", "Midi position mode: MtcFull or MtcLocate")));
			syncLevel.AddCmd(new Cmd("UPdate", "Perform firmware update", UpdateFirmware, new MandatoryArgument("filename", "Full file path of file to use")));

			syncLevel.AddCmd(new Cmd("CORE", "Request core status", RequestCoreStatus));
			syncLevel.AddCmd(new Cmd("ResetCard", "Send card a reset message", ResetCard));
			syncLevel.AddCmd(new Cmd("ENablemain", "Send enable main program command to card", EnableMain));

			// Registers the whole level with the shared interpreter. Constructing this class more
			// than once adds the level again.
			Singleton<Interp>.Instance.AddCmd(syncLevel);
		}

		/// <summary>
		/// Starts the discovery of the sync card connected to this computer via USB
		/// </summary>
		private void Open()
		{
			// Discovery is a process-wide singleton, so OPEN and CLOSE act on the same instance
			// whichever card is connected.
			Discovery.Instance.Start();
		}

		/// <summary>
		/// Closes any connected Sync Cards and stops the discovery process
		/// </summary>
		private void Close()
		{
			Discovery.Instance.Stop();
		}

		/// <summary>
		/// Gets the connected Sync Card for the command.
		/// </summary>
		/// <returns>The Sync Card, or null when none is connected.</returns>
		/// <param name="prefix">Prefix for the message printed when no card is found.</param>
		private ActivityManagerConditionInfo GetSyncCard(string prefix = null)
		{
			// The card is read again on every command, so a card that connects or disconnects
			// between commands is picked up without re-registering.
			ActivityManagerConditionInfo syncCardUse = activeManager.SortActivityAndDisconnectNetwork;

			if (syncCardUse == null)
			{
				// Prefix lets callers indent this message to match their own output. A null prefix
				// prints nothing before the text.
				Console.WriteLine("{0}No Sync Card found.", prefix);
				return null;
			}
			else
			{
				return syncCardUse;
			}
		}

		/// <summary>
		/// Prints details of connected Sync Card to the console.
		/// </summary>
		private void Show()
		{
			Console.WriteLine("Connected Sync Card:");
			// The heading prints even when no card is connected; the "not found" line then appears
			// indented beneath it.
			GetSyncCard("  ")?.ToggleContext("  ");
		}

		/// <summary>
		/// Sends a play command to the master machine
		/// </summary>
		private void Play()
		{
			GetSyncCard()?.FindDrive.Play();
		}

		/// <summary>
		/// Sends a stop command to the master machine
		/// </summary>
		private void Stop()
		{
			GetSyncCard()?.FindDrive.Stop();
		}

		/// <summary>
		/// Sends the timecode reset to 0 command to the master machine
		/// </summary>
		private void ResetTimecode()
		{
			GetSyncCard()?.FindDrive.ResetTimecode();
		}

		/// <summary>
		/// Sets the state of a GPO
		/// </summary>
		/// <param name="args">Arguments from the command line</param>
		private void SetGpo(UserArgumentValues args)
		{
			// The card is only checked here for presence. The output itself goes through the
			// manager, not through the card object.
			if (GetSyncCard() != null)
			{
				string numStr;
				args.GetValueForArgument("num", out numStr);
				string stateStr;
				args.GetValueForArgument("state", out stateStr);
	
				// Convert.ToInt32 throws FormatException on non-numeric text and returns 0 for a
				// null string, so a missing argument reads as 0.
				int num = Convert.ToInt32(numStr);
				int state = Convert.ToInt32(stateStr);

				// A single GPO is sent per command. The state argument maps 0 to Low and any
				// other number to High.
				activeManager.SendGpiOutputStates(new GpioCollection(new Gpio(num, state == 0 ? Gpio.State.Low : Gpio.State.High)));
			}
		}

		/// <summary>
		/// Dumps the config data to the console
		/// </summary>
		private void ShowConfig()
		{
			GetSyncCard()?.CheckStore();
		}

		/// <summary>
		/// Dumps the main status to the console
		/// </summary>
		private void ShowMainStatus()
		{
			GetSyncCard()?.ReduceIcon();
		}

		/// <summary>
		/// Polls the SyncCard for contacts status
		/// </summary>
		private void RequestGpiData()
		{
			// Get latest contacts info
			GetSyncCard()?.CloseDisk.RequestGpiData(true);
		}

		/// <summary>
		/// Gets the sync card to poll for the general card status and prints the result
		/// </summary>
		private void RequestGeneralStatus()
		{
			// Get the card general status to get polled errors
			GetSyncCard()?.ConnectMenu();
		}

		/// <summary>
		/// Polls the Sync Card for the last error message
		/// </summary>
		private void RequestLastError()
		{
			GetSyncCard()?.DisableSymbol();
		}

		/// <summary>
		/// Sends a message to the Sync Card to reset the EEPROM to factory defaults
		/// </summary>
		private void ResetEeprom()
		{
			// Reset the sync card EEPROM to defaults.
			GetSyncCard()?.ListDirectory();
		}

		/// <summary>
		/// Writes the defined value to the Sync Card EEPROM for how this Sync Card will operate
		/// </summary>
		/// <param name="args">Arguments from the command interpreter</param>
		private void SetTimecodeGeneratorReference(UserArgumentValues args)
		{
			TimecodeGeneratorReference tcGenRef;
			// The card is looked up before the argument is parsed, so with no card the argument is
			// never read.
			ActivityManagerConditionInfo syncCardUse = GetSyncCard();
			if (syncCardUse != null)
			{
				// The parse result is ignored here. On a failed parse, tcGenRef keeps whatever
				// value the out call leaves, and that value is still written.
				args.GetEnumValueForArgument("tcgenref", out tcGenRef);
				Console.WriteLine("Write TC generator reference {0} to EEPROM...", tcGenRef);
				bool success = syncCardUse.FindDrive.WriteTimecodeGeneratorReferenceToEeprom(tcGenRef);
				Console.WriteLine("WriteTimecodeGeneratorReferenceToEeprom returned {0}", success);
			}
		}

		/// <summary>
		/// Writes the defined value to the Sync Card EEPROM for how this Sync Card will operate
		/// </summary>
		/// <param name="args">Arguments from the command interpreter</param>
		private void SetTimecodeGeneratorStandard(UserArgumentValues args)
		{
			TimecodeGeneratorStandard tcgStd;
			ActivityManagerConditionInfo syncCardUse = GetSyncCard();
			if (syncCardUse != null)
			{
				// As above, the parse result is not checked before writing to EEPROM.
				args.GetEnumValueForArgument("tcstd", out tcgStd);
				Console.WriteLine("Write TC generator standard {0} to EEPROM...", tcgStd);
				bool success = syncCardUse.FindDrive.WriteGeneratorStandardToEeprom(tcgStd);
				Console.WriteLine("WriteGeneratorStandardToEeprom returns {0}", success);
			}
		}

		/// <summary>
		/// Writes the defined value to the Sync Card EEPROM for how this Sync Card will operate
		/// </summary>
		/// <param name="args">Arguments from the command interpreter</param>
		private void SetMasterMachine(UserArgumentValues args)
		{
			MasterMachine mastMac;
			ActivityManagerConditionInfo synCrdUze = GetSyncCard();
			if (synCrdUze != null)
			{
				// As above, the parse result is not checked before writing to EEPROM.
				args.GetEnumValueForArgument("master", out mastMac);
				Console.WriteLine("Write master machine {0} to EEPROM...", mastMac);
				bool success = synCrdUze.FindDrive.WriteMasterMachineToEeprom(mastMac);
				Console.WriteLine("WriteCurrentMasterMachineToEeprom returns {0}", success);
			}
		}

		/// <summary>
		/// Resets the last error reported by the Sync Card
		/// </summary>
		private void ResetLastError()
		{
			ActivityManagerConditionInfo synCrdUze = GetSyncCard();
			if (synCrdUze != null)
			{
				bool success = synCrdUze.JoinIcon();
				Console.WriteLine("Reset last error returns {0}", success);
			}
		}

		/// <summary>
		/// Starts or stops the quarter frame message
		/// </summary>
		/// <param name="args">Arguments from the command line</param>
		private void StartStopQuarterFrame(UserArgumentValues args)
		{
			ActivityManagerConditionInfo syncCardUse = GetSyncCard();
			if (syncCardUse != null)
			{
				bool command;

				// The bool parse result is not checked; per the argument help, "t" means start and
				// "f" means stop.
				args.GetBoolValueForArgment("start", out command);

				bool success = syncCardUse.FindDrive.StartStopQuaterFrame(command);
				Console.WriteLine("StartStopQuaterFrame returned success {0}", success);
			}
		}

		/// <summary>
		/// Gets the polled timecode value from the chosen input source.
		/// </summary>
		private void RequestReaderPosition()
		{
			ActivityManagerConditionInfo syncCardUse = GetSyncCard();
			if (syncCardUse != null)
			{
				Timecode readTimecode = syncCardUse.FindDrive.RequestTimecodeReaderPosition();
				Console.WriteLine("RequestTimecodeReaderPosition returns {0}", readTimecode);
			}
		}

		/// <summary>
		/// Gets the timecode value from the internal generator.
		/// </summary>
		private void RequestGeneratorPosition()
		{
			ActivityManagerConditionInfo syncCardUse = GetSyncCard();
			if (syncCardUse != null)
			{
				Timecode genTimecode = syncCardUse.FindDrive.RequestTimecodeGeneratorPosition();
				Console.WriteLine("RequestTimecodeGeneratorPosition returns {0}", genTimecode);
			}
		}

		/// <summary>
		/// Sets up the Sync Card for either a MIDI controller or device.
		/// </summary>
		/// <param name="args">Command line arguments.</param>
		private void SetMidiControllerOrDevice(UserArgumentValues args)
		{
			ActivityManagerConditionInfo syncCardUse = GetSyncCard();
			MidiControllerOrDevice mtcCoF;
			// Short-circuit order matters: when no card is found, the argument is never parsed. An
			// unparsable value skips the write silently, with no message.
			if ((syncCardUse != null) && args.GetEnumValueForArgument("cord", out mtcCoF))
			{
				Console.WriteLine("Set MIDI to {0}...", mtcCoF);
				bool success = syncCardUse.FindDrive.WriteMidiContollerOrDeviceToEeprom(mtcCoF);
				Console.WriteLine("WriteMidiContollerOrDeviceToEeprom returns {0}", success);
			}
		}

		/// <summary>
		/// Enables or disables MIDI timecode based on command arguments
		/// </summary>
		/// <param name="args">Command arguments</param>
		private void SetMidiTimecode(UserArgumentValues args)
		{
			ActivityManagerConditionInfo syncCardUse = GetSyncCard();
			MidiTimeCodeEnableDisable tcEnbDis;
			// Same rule: the EEPROM write only happens when a card exists and the text parses to
			// the enum.
			if ((syncCardUse != null) && args.GetEnumValueForArgument("mted", out tcEnbDis))
			{
				Console.WriteLine("Set MIDI timecode to {0}...", tcEnbDis);
				bool success = syncCardUse.FindDrive.WriteMidiTimecodeEnableToEeprom(tcEnbDis);
				Console.WriteLine("MidiTimecodeEnableCmd returns {0}", success);
			}
		}

		/// <summary>
		/// Sets the MIDI position mode.
		/// </summary>
		/// <param name="args">Command arguments.</param>
		private void SetMidiPosition(UserArgumentValues args)
		{
			ActivityManagerConditionInfo syncCardUse = GetSyncCard();
			MidiPosition mtcPos;
			// Same rule: nothing is written, and nothing is printed, when the mode text does not
			// parse.
			if ((syncCardUse != null) && args.GetEnumValueForArgument("mpos", out mtcPos))
			{
				Console.WriteLine("Write MIDI position to {0}...", mtcPos);
				bool success = syncCardUse.FindDrive.WriteMidiPositionToEeprom(mtcPos);
				Console.WriteLine("WriteMidiPositionToEeprom returns {0}", success);
			}
		}

		/// <summary>
		/// Perform firmware update for all fitted Sync Card
		/// </summary>
		/// <param name="args">Command Line Arguments</param>
		private void UpdateFirmware(UserArgumentValues args)
		{
			ActivityManagerConditionInfo syncCardUse = GetSyncCard();
			string fileName;
			// The update is started through the one card returned by the manager, although the
			// message says all fitted cards. A null second argument is passed as is.
			if ((syncCardUse != null) && args.GetValueForArgument("filename", out fileName))
			{
				Console.WriteLine("Firmware update for all fitted Sync cards from file \"{0}\"", fileName);
				syncCardUse.RegisterAddin(fileName, null);
			}
		}

		/// <summary>
		/// Requests the core status from the card.
		/// </summary>
		private void RequestCoreStatus()
		{
			GetSyncCard()?.NavigateSymbol();
		}

		/// <summary>
		/// Sends a reset message to the Sync Card.
		/// </summary>
		private void ResetCard()
		{
			ActivityManagerConditionInfo syncCardUse = GetSyncCard();
			if (syncCardUse != null)
			{
				// The call runs inside the format arguments, so the reset is sent before the line
				// is printed.
				Console.WriteLine("Reset card returns {0}", syncCardUse.HideDisk());
			}
		}

		/// <summary>
		/// Sends the enable main program command to the Sync Card.
		/// </summary>
		private void EnableMain()
		{
			ActivityManagerConditionInfo syncCardUse = GetSyncCard();
			if (syncCardUse != null)
			{
				// Likewise, the command is sent first and its result is then printed.
				Console.WriteLine("Enable main program returns {0}", syncCardUse.ConnectFunction());
			}
		}
	}
}
