/*
 * Exposes Sync Card maintenance as console commands and reports a firmware version value to
 * displays. DirectoryTreeActivityService stores a ushort and, on every assignment, pushes it to
 * displays through a nested assigner function that is registered under a fixed data name.
 * VectorStackActivityService adds a "SYNCcard" command level to the interpreter singleton when it
 * is constructed. Each command handler asks the SyncCardManager for the current card, prints a
 * message and stops if there is none, and otherwise forwards to that card (mostly through
 * ChangeDomain) and prints what comes back. OPEN and CLOSE skip the card and drive the Discovery
 * singleton instead.
 */
using System;
using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;
using PRIRORA.SyncCard;


namespace SyncCard
{
	internal class DirectoryTreeActivityService
	{
		/// <summary>
		/// Backing value for LoadActivity; it reads 0 until the first assignment.
		/// </summary>
		private ushort version;
		/// <summary>
		/// Created once in the constructor so that every assignment reuses the same registered
		/// assigner function.
		/// </summary>
		private readonly FirmwareVersionFunction versionFunction;

		public DirectoryTreeActivityService()
		{
			versionFunction = new FirmwareVersionFunction();
		}

		public ushort LoadActivity
		{
			get { return version; }
			// Every assignment sends, even when the value has not changed. The new version is
			// fixed at 0 and update-available at false, so displays are told "Up to date" with no
			// pending version.
			set
			{
				version = value;
				versionFunction.SendVersion(version,
				                            0,
				                            "Up to date",
				                            false);
			}
		}


		/// <summary>
		/// Assigner function registered under a fixed data name with 60-second regularity; it only
		/// pushes data outward to displays.
		/// </summary>
		private sealed class FirmwareVersionFunction : AssignerFunction
		{
			public FirmwareVersionFunction()
				: base("SyncCardCoreFirmwareVersionData", AssignerRegularity.Repeat60Seconds)
			{ }

			public void SendVersion(ushort version, 
				                    ushort newVersion, 
				                    string status, 
				                    bool updateAvailable)
			{
				// A zero version is shown as blank rather than "0": version 0 gives "" and 512
				// gives "512". The invariant culture keeps the digits free of locale formatting.
				var vu16 = version == 0 ? string.Empty : version.ToString(CultureInfo.InvariantCulture);
				var nru16 = newVersion == 0 ? string.Empty : newVersion.ToString(CultureInfo.InvariantCulture);


				var vData = new VersionData("Sync Card Core", vu16, nru16,
												 status, updateAvailable, 0,0,0);
				// The single record is wrapped in a one-element array because the event carries a
				// version list.
				SendToDisplays(new VersionListValueEventArgs(new[]{vData})); 
			}


			/// <summary>
			/// Values coming back from displays are ignored; this function only sends.
			/// </summary>
			protected override void Input(ValueEventArgs e)
			{ }
		}

	}

	internal class VectorStackActivityService
	{
		/// <summary>
		/// Supplies the current card for every handler and also carries GPO output directly.
		/// </summary>
		private readonly SyncCardManager manager;


		public VectorStackActivityService(SyncCardManager manager)
		{
			this.manager = manager;
			// Registering here means the commands exist as soon as the service is constructed.
			RegisterCommands();
		}


		private void RegisterCommands()
		{
			var cmdLevel = new CmdLevel("SYNCcard", "Sync Card commands");

			cmdLevel.AddCmd(new Cmd("OPEN", "Start thread which opens sync card if not already running", Open));
			cmdLevel.AddCmd(new Cmd("CLOSE", "Close all sync cards and stop the open thread", Close));
			cmdLevel.AddCmd(new Cmd("Show", "Show information on the connected Sync Card", Show));
			cmdLevel.AddCmd(new Cmd("Play", "Send Play command to master", Play));
			cmdLevel.AddCmd(new Cmd("Stop", "Send Stop command to master", Stop));
			cmdLevel.AddCmd(new Cmd("ResetTimecode", "Send 00:00:00:00 timecode to master", ResetTimecode));
			cmdLevel.AddCmd(new Cmd("GPO", "Set GPO # high or low", SetGpo, new MandatoryArgument("num", "GPO number"), new MandatoryArgument("state", "0 or 1")));
			cmdLevel.AddCmd(new Cmd("Config", "Show config data", ShowConfig));
			cmdLevel.AddCmd(new Cmd("Main", "Show main status", ShowMainStatus));
			cmdLevel.AddCmd(new Cmd("RGpi", "Request GPI Data", RequestGpiData));
			cmdLevel.AddCmd(new Cmd("RGStatus", "Request General Status", RequestGeneralStatus));
			cmdLevel.AddCmd(new Cmd("RError", "Request last error message", RequestLastError));
			cmdLevel.AddCmd(new Cmd("REEprom", "Reset EEprom & set factory defaults", ResetEeprom));

			cmdLevel.AddCmd(new Cmd("SETTcgenref", "Set timecode generator reference in config data EEPROM",
									SetTimecodeGeneratorReference, new MandatoryArgument("tcgenref", "TC Ref: Xtal, Video, Ltc, or Mtc")));
			cmdLevel.AddCmd(new Cmd("SETStd", "Set timecode generator standard in config data EEPROM",
									SetTimecodeGeneratorStandard, new MandatoryArgument("tcstd", "TC Std: EbuPal, Smpte, Film or SmpteDrop")));
			cmdLevel.AddCmd(new Cmd("SETMaster", "Set the current master machine in config data EEPROM",
									SetMasterMachine, new MandatoryArgument("master", "Master: Rs422, Midi, Reader or Generator")));

			cmdLevel.AddCmd(new Cmd("RESerror", "Reset the last error flag", ResetError));

			cmdLevel.AddCmd(new Cmd("QStartstop", "Start or stop the quarter frame message",
									StartStopQuarterFrame, new MandatoryArgument("start", "Start or stop? t for start, f for stop.")));
			cmdLevel.AddCmd(new Cmd("RReader", "Request timecode reader position", RequestReaderPosition));
			cmdLevel.AddCmd(new Cmd("RGEnerator", "Request timecode generator position", RequestGeneratorPosition));

			cmdLevel.AddCmd(new Cmd("Midicondev", "Set MIDI controller or device",
									SetMidiControllerOrDevice, new MandatoryArgument("cord", "Controller or Device")));
			cmdLevel.AddCmd(new Cmd("MIDITimecode", "Enable or disable MIDI timecode",
									SetMidiTimecode, new MandatoryArgument("mted", "Enable or Disable")));
			cmdLevel.AddCmd(new Cmd("MIDIPos", "Set MIDI position mode",
									SetMidiPosition, new MandatoryArgument("mpos", "Midi position mode: MtcFull or MtcLocate")));

			cmdLevel.AddCmd(new Cmd("UPdate", "Perform firmware update",
									UpdateFirmware,
									new MandatoryArgument("filename", "Full file path of file to use")));
			cmdLevel.AddCmd(new Cmd("CORE", "Request core status", RequestCoreStatus));
			cmdLevel.AddCmd(new Cmd("ResetCard", "Send card a reset message", ResetCard));
			cmdLevel.AddCmd(new Cmd("ENablemain", "Send enable main program command to card", EnableMainProgram));

			cmdLevel.AddCmd(new Cmd("TestClose", "Test closing of connection in response to fake error", TestClose));

			// The level is handed to the interpreter only after all commands have been added to
			// it.
			Singleton<Interp>.Instance.AddCmd(cmdLevel);
		}


		private void Open()
		{
			// Works whether or not a card is connected, because it goes to Discovery rather than
			// through GetSyncCard.
			Discovery.Instance.Start();
		}


		private void Close()
		{
			Discovery.Instance.Stop();
		}


		/// <summary>
		/// Reads the manager's current card on every call instead of caching it, so each command
		/// sees the latest connection. On null it prints "No Sync Card found." after the prefix; a
		/// null prefix formats as nothing, so the message starts at the margin.
		/// </summary>
		private WindowTreeActivityService GetSyncCard(string prefix = null)
		{
			var sc = manager.GenerateIconAndClonePane;

			if (sc == null)
			{
				Console.WriteLine("{0}No Sync Card found.", prefix);
				return null;
			}

			return sc;
		}


		private void Show()
		{
			Console.WriteLine("Connected Sync Card:");

			// The "  " prefix indents the not-found message under the heading printed above.
			var sc = GetSyncCard("  ");

			sc?.PublishContext("  ");
		}


		private void Play()
		{
			var sc = GetSyncCard();

			sc?.ChangeDomain.Play();
		}


		private void Stop()
		{
			var sc = GetSyncCard();

			sc?.ChangeDomain.Stop();
		}


		private void ResetTimecode()
		{
			var sc = GetSyncCard();

			sc?.ChangeDomain.ResetTimecode();
		}


		private void SetGpo(UserArgumentValues args)
		{
			var sc = GetSyncCard();

			// The card is only checked for presence here; the GPO change itself goes through the
			// manager, not the card.
			if (sc == null) return;

			string num;
			args.GetValueForArgument("num", out num);

			string state;
			args.GetValueForArgument("state", out state);

			// Convert.ToInt32 returns 0 for a null string and throws FormatException for
			// non-numeric text.
			var g = Convert.ToInt32(num);
			var s = Convert.ToInt32(state);

			// Any nonzero state means High. For example, "GPO 3 0" drives GPO 3 low, while "GPO 3
			// 1" or "GPO 3 5" drives it high.
			manager.SendGpiOutputStates(new GpioCollection(new Gpio(g,
												  s == 0
													  ? Gpio.State.Low
													  : Gpio.State.High)));
		}


		private void ShowConfig()
		{
			var sc = GetSyncCard();

			sc?.DisposeOutline();
		}


		private void ShowMainStatus()
		{
			var sc = GetSyncCard();

			sc?.AllocateTemplate();
		}


		private void RequestGpiData()
		{
			var sc = GetSyncCard();

			sc?.UnregisterReference.RequestGpiData(true);
		}


		private void RequestGeneralStatus()
		{
			var sc = GetSyncCard();

			sc?.ToggleCommand();
		}


		private void RequestLastError()
		{
			var sc = GetSyncCard();

			sc?.TestOptions();
		}


		private void ResetEeprom()
		{
			var sc = GetSyncCard();

			sc?.ResolveDatabase();
		}


		/// <summary>
		/// Writes the timecode generator reference into EEPROM
		/// </summary>
		/// <param name="args">Command arguments</param>
		private void SetTimecodeGeneratorReference(UserArgumentValues args)
		{
			var sc = GetSyncCard();

			if (sc == null) return;

			TimecodeGeneratorReference tcgenref;
			// The argument text is parsed into the TimecodeGeneratorReference enum named in the
			// argument help.
			bool retVal = args.GetEnumValueForArgument("tcgenref", out tcgenref);

			Console.WriteLine("Write TC generator reference {0} to EEPROM...", tcgenref);

			// The value printed afterwards is the EEPROM write result, which replaces the parse
			// result held in retVal.
			retVal = sc.ChangeDomain.WriteTimecodeGeneratorReferenceToEeprom(tcgenref);

			Console.WriteLine("WriteTimecodeGeneratorReferenceToEeprom returned {0}", retVal);
		}

		private void SetTimecodeGeneratorStandard(UserArgumentValues args)
		{
			var sc = GetSyncCard();

			if (sc == null) return;
			TimecodeGeneratorStandard tcstd;
			bool retVal = args.GetEnumValueForArgument("tcstd", out tcstd);

			Console.WriteLine("Write TC generator standard {0} to EEPROM...", tcstd);

			// As with the reference command, the printed retVal is the write result, not the parse
			// result.
			retVal = sc.ChangeDomain.WriteGeneratorStandardToEeprom(tcstd);

			Console.WriteLine("WriteGeneratorStandardToEeprom returns {0}", retVal);
		}

		private void SetMasterMachine(UserArgumentValues args)
		{
			var sc = GetSyncCard();

			if (sc == null) return;
			MasterMachine master;
			bool retVal = args.GetEnumValueForArgument("master", out master);

			Console.WriteLine("Write master machine {0} to EEPROM...", master);

			// The printed retVal comes from the EEPROM write that replaces the earlier parse
			// result.
			retVal = sc.ChangeDomain.WriteMasterMachineToEeprom(master);

			Console.WriteLine("WriteCurrentMasterMachineToEeprom returns {0}", retVal);
		}


		private void ResetError()
		{
			var sc = GetSyncCard();

			if (sc != null)
			{
				// The returned flag is printed as-is so the operator can see whether the reset
				// succeeded.
				bool retVal = sc.HideStream();

				Console.WriteLine("Reset last error returns {0}", retVal);
			}
		}


		private void StartStopQuarterFrame(UserArgumentValues args)
		{
			var sc = GetSyncCard();

			if (sc == null) return;
			bool start;
			// According to the argument help, "t" starts the quarter frame message and "f" stops
			// it.
			args.GetBoolValueForArgment("start", out start);
			var retVal = sc.ChangeDomain.StartStopQuaterFrame(start);
			Console.WriteLine("StartStopQuaterFrame returned success {0}", retVal);
		}


		private void RequestReaderPosition()
		{
			var sc = GetSyncCard();

			if (sc != null)
			{
				// The position is requested from the card and printed using its default string
				// form.
				var timecode = sc.ChangeDomain.RequestTimecodeReaderPosition();
				Console.WriteLine("RequestTimecodeReaderPosition returns {0}", timecode);
			}
		}
		private void RequestGeneratorPosition()
		{
			var sc = GetSyncCard();

			if (sc != null)
			{
				var timecode = sc.ChangeDomain.RequestTimecodeGeneratorPosition();
				Console.WriteLine("RequestTimecodeGeneratorPosition returns {0}", timecode);
			}
		}

		private void SetMidiControllerOrDevice(UserArgumentValues args)
		{
			var sc = GetSyncCard();
			MidiControllerOrDevice controllerOrDevice;
			// Nothing is written or printed unless a card exists and the argument parses to a
			// MidiControllerOrDevice value.
			if (sc != null && args.GetEnumValueForArgument("cord", out controllerOrDevice))
			{
				Console.WriteLine("Set MIDI to {0}...", controllerOrDevice);

				var retVal = sc.ChangeDomain.WriteMidiContollerOrDeviceToEeprom(controllerOrDevice);

				Console.WriteLine("WriteMidiContollerOrDeviceToEeprom returns {0}", retVal);
			}
		}


		private void SetMidiTimecode(UserArgumentValues args)
		{
			var sc = GetSyncCard();
			MidiTimeCodeEnableDisable enableDisable;
			// The EEPROM write happens only when a card is present and "mted" parses to an
			// enable/disable value.
			if (sc != null && args.GetEnumValueForArgument("mted", out enableDisable))
			{
				Console.WriteLine("Set MIDI timecode to {0}...", enableDisable);

				var retVal = sc.ChangeDomain.WriteMidiTimecodeEnableToEeprom(enableDisable);

				Console.WriteLine("MidiTimecodeEnableCmd returns {0}", retVal);
			}
		}

		private void SetMidiPosition(UserArgumentValues args)
		{
			var sc = GetSyncCard();
			MidiPosition position;
			// The EEPROM write happens only when a card is present and "mpos" parses to a
			// MidiPosition value.
			if (sc != null && args.GetEnumValueForArgument("mpos", out position))
			{
				Console.WriteLine("Write MIDI position to {0}...", position);

				var retVal = sc.ChangeDomain.WriteMidiPositionToEeprom(position);

				Console.WriteLine("WriteMidiPositionToEeprom returns {0}", retVal);
			}
		}


		private void UpdateFirmware(UserArgumentValues args)
		{
			var sc = GetSyncCard();
			string filename;
			// The update starts only when a card is present and a filename argument was supplied.
			if (sc != null && args.GetValueForArgument("filename", out filename))
			{
				Console.WriteLine("Firmware update for all fitted Sync cards from file \"{0}\"", filename);
				// The file path is passed through unchecked; the second argument is null.
				sc.NavigatePane(filename, null);
			}
		}


		private void RequestCoreStatus()
		{
			var sc = GetSyncCard();

			sc?.DeleteReference();
		}


		private void ResetCard()
		{
			var sc = GetSyncCard();

			if (sc != null)
			{
				// The card call runs inside the print, so its result is shown right away.
				Console.WriteLine("Reset card returns {0}", sc.DeployComponent());
			}
		}


		private void EnableMainProgram()
		{
			var sc = GetSyncCard();

			if (sc != null)
			{
				// The card's return value is printed directly as the command result.
				Console.WriteLine("Enable main program returns {0}", sc.UnregisterResource());
			}
		}


		private void TestClose()
		{
			var sc = GetSyncCard();

			if (sc != null)
			{
				Console.WriteLine("Testing closing of connection like there's been an error...");
				// Acts on the live connection; the line printed before it tells the operator that
				// this close imitates an error.
				sc.RemoveAspect();
			}
		}
	}
}
