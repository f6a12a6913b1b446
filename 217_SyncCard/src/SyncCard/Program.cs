/*
 * Registers a "SYNCcard" command level with the interpreter singleton so that console commands can
 * drive a sync card. The constructor registers all commands at once, so the interpreter must be
 * usable when this object is built. Nearly every handler first fetches the current card from the
 * manager through GetSyncCard, which prints a notice and returns null when there is none. The
 * handler then does nothing more. Handlers that take arguments read them by the names given at
 * registration, and most print the card call's result to the console. OPEN and CLOSE act on the
 * Discovery singleton instead and need no card.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.SyncCard;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.UtilsLib;

namespace SyncCard
{
    internal class QueueSetMemoryResolver
    {
        /// <summary>
        /// Not cached as a card: each command asks the manager again, so it acts on whichever card
        /// the manager reports at that moment.
        /// </summary>
        private readonly SyncCardManager syncCardManager;


		public QueueSetMemoryResolver(SyncCardManager syncCardManager)
		{
            this.syncCardManager = syncCardManager;
            // Registration runs once per instance, as the last step of construction, after the
            // manager field is set that the handlers depend on.
            SetupCommands();
        }



        #region Command setup
        /// <summary>
        /// Each Cmd pairs a name and help text with a handler. The names passed to
        /// MandatoryArgument here are the keys the handlers later read with GetValueForArgument,
        /// GetEnumValueForArgument or GetBoolValueForArgment, so renaming one side means renaming
        /// the other.
        /// </summary>
        private void SetupCommands()
        {
            // Create the command level for Sync Card testing:
            CmdLevel syncCardCmdLevel = new CmdLevel("SYNCcard", "Sync Card commands");
            syncCardCmdLevel.AddCmd(new Cmd("OPEN", "Start thread which opens sync card if not already running", OpenSyncCard));
            syncCardCmdLevel.AddCmd(new Cmd("CLOSE", "Close all sync cards and stop the open thread", CloseSyncCards));
            syncCardCmdLevel.AddCmd(new Cmd("Show", "Show information on the connected Sync Card", ShowSyncCard));
            syncCardCmdLevel.AddCmd(new Cmd("Play", "Send Play command to master", Play));
            syncCardCmdLevel.AddCmd(new Cmd("Stop", "Send Stop command to master", Stop));
            syncCardCmdLevel.AddCmd(new Cmd("ResetTimecode", "Send 00:00:00:00 timecode to master", ResetTimecode));
            syncCardCmdLevel.AddCmd(new Cmd("GPO", "Set GPO # high or low", SetGpo, new MandatoryArgument("num", "GPO number"), new MandatoryArgument("state", "0 or 1")));
            syncCardCmdLevel.AddCmd(new Cmd("Config", "Show config data", ShowConfig));
            syncCardCmdLevel.AddCmd(new Cmd("Main", "Show main status", ShowMainStatus));
            syncCardCmdLevel.AddCmd(new Cmd("RGpi", "Request GPI Data", RequestGpiData));
            syncCardCmdLevel.AddCmd(new Cmd("RGStatus", "Request General Status", RequestGeneralStatus));
            syncCardCmdLevel.AddCmd(new Cmd("RError", "Request last error message", RequestLastError));
            syncCardCmdLevel.AddCmd(new Cmd("REEprom", "Reset EEprom & set factory defaults", ResetEeprom));
            syncCardCmdLevel.AddCmd(new Cmd("SETTcgenref", "Set timecode generator reference in config data EEPROM", SetTimecodeGeneratorReference, new MandatoryArgument("tcgenref", "TC Ref: Xtal, Video, Ltc, or Mtc")));
            syncCardCmdLevel.AddCmd(new Cmd("SETStd", "Set timecode generator standard in config data EEPROM", SetTimecodeGeneratorStandard, new MandatoryArgument("tcstd", "TC Std: EbuPal, Smpte, Film or SmpteDrop")));
            syncCardCmdLevel.AddCmd(new Cmd("SETMaster", "Set the current master machine in config data EEPROM", SetMasterMachine, new MandatoryArgument("master", "Master: Rs422, Midi, Reader or Generator")));
            syncCardCmdLevel.AddCmd(new Cmd("RESerror", "Reset the last error flag", ResetLastError));
            syncCardCmdLevel.AddCmd(new Cmd("QStartstop", "Start or stop the quarter frame message", StartStopQuarterFrame, new MandatoryArgument("start", "Start or stop? t for start, f for stop.")));
            syncCardCmdLevel.AddCmd(new Cmd("RReader", "Request timecode reader position", RequestReaderPosition));
            syncCardCmdLevel.AddCmd(new Cmd("RGEnerator", "Request timecode generator position", RequestGeneratorPosition));
            syncCardCmdLevel.AddCmd(new Cmd("Midicondev", "Set MIDI controller or device", SetMidiControllerOrDevice, new MandatoryArgument("cord", "Controller or Device")));
            syncCardCmdLevel.AddCmd(new Cmd("MIDITimecode", "Enable or disable MIDI timecode", SetMidiTimecode, new MandatoryArgument("mted", "Enable or Disable")));
            syncCardCmdLevel.AddCmd(new Cmd("MIDIPos", "Set MIDI position mode", SetMidiPosition, new MandatoryArgument("mpos", "Midi position mode: MtcFull or MtcLocate")));
            syncCardCmdLevel.AddCmd(new Cmd("UPdate", "Perform firmware update", UpdateFirmware, new MandatoryArgument("filename", "Full file path of file to use")));
            syncCardCmdLevel.AddCmd(new Cmd("CORE", "Request core status", RequestCoreStatus));
            syncCardCmdLevel.AddCmd(new Cmd("ResetCard", "Send card a reset message", ResetCard));
            syncCardCmdLevel.AddCmd(new Cmd("ENablemain", "Send enable main program command to card", EnableMainProgram));
            syncCardCmdLevel.AddCmd(new Cmd("TestClose", "Test closing of connection in response to fake error", TestClose));
            // The level becomes reachable from the console only once it is added here, after every
            // command has been attached to it.
            Singleton<Interp>.Instance.AddCmd(syncCardCmdLevel);
            
        }
        #endregion



        #region Command methods
        // --------------------------------------------
        // Command methods
        private void OpenSyncCard()
        {
            // Goes straight to the Discovery singleton, so it works even when the manager
            // currently has no card.
            Discovery.Instance.Start();
        }

        private void CloseSyncCards()
        {
            Discovery.Instance.Stop();
        }

        /// <returns>null if there's no sync card</returns>
        private ViewSerializerMemoryResolver GetSyncCard(string prefix = null)
        {
            // Read fresh on every call. The optional prefix only indents the not-found message:
            // ShowSyncCard passes two spaces so the message lines up under its heading, and other
            // callers pass nothing.
            var syncCard = this.syncCardManager.ExitMenuAndJoinDirectory;
            if (syncCard == null)
            {
                Console.WriteLine("{0}No Sync Card found.", prefix);
            }
            return syncCard; 
        }

        private void ShowSyncCard()
        {
            Console.WriteLine("Connected Sync Card:");
            var syncCard = GetSyncCard("  ");
            if (syncCard != null)
            {
                // The same two-space indent is passed on so the card's details line up under the
                // heading.
                syncCard.FindCondition("  ");
            }
        }

        private void Play()
        {
            var syncCard = GetSyncCard();
            // With no card the null-conditional skips the call, and GetSyncCard has already
            // printed the not-found message. Stop and ResetTimecode follow the same pattern.
            syncCard?.ResolveDomain.Play();
        }

        private void Stop()
        {
            var syncCard = GetSyncCard();
            syncCard?.ResolveDomain.Stop();
        }

        private void ResetTimecode()
        {
            var syncCard = GetSyncCard();
            syncCard?.ResolveDomain.ResetTimecode();
        }

        private void SetGpo(UserArgumentValues args)
        {
            var syncCard = GetSyncCard();
            if (syncCard != null)
            {
                String num, state;
                args.GetValueForArgument("num", out num);
                args.GetValueForArgument("state", out state);
                // Convert.ToInt32 throws FormatException for text that is not an integer, such as
                // "x". Nothing in this method catches it, so it propagates to the caller. The
                // value named gpi is the GPO number from the "num" argument.
                int gpi = Convert.ToInt32(num);
                int sta = Convert.ToInt32(state);
                // A state argument of 0 maps to LowOrOff and any other number maps to HighOrOn.
                // Only the manager is called here; the card found above only gates the call.
                this.syncCardManager.SendGpiOutputStates(new GpioCollection(new Gpio(gpi, sta != 0 ? Gpio.State.HighOrOn : Gpio.State.LowOrOff)));
            }
        }

        private void ShowConfig()
        {
            var syncCard = GetSyncCard();
            syncCard?.RemoveBuilder();
        }

        private void ShowMainStatus()
        {
            var syncCard = GetSyncCard();
            syncCard?.FreeEmulator();
        }

        private void RequestGpiData()
        {
            var syncCard = GetSyncCard();
            // Goes through a different member of the card than the play and EEPROM commands, and
            // passes true.
            syncCard?.OpenWindow.RequestGpiData(true);
        }

        private void RequestGeneralStatus()
        {
            var syncCard = GetSyncCard();
            syncCard?.DisconnectTextFile();
        }

        private void RequestLastError()
        {
            var syncCard = GetSyncCard();
            syncCard?.FreeNetwork();
        }

        private void ResetEeprom()
        {
            var syncCard = GetSyncCard();
            syncCard?.HideEmulator();
        }

		private void SetTimecodeGeneratorReference(UserArgumentValues args)
		{
            var syncCard = GetSyncCard();

            // Returning here means the argument is never read when there is no card, so no EEPROM
            // write is attempted.
            if (syncCard == null) return;

			// Get the Enum provided as an argument
			TimecodeGeneratorReference tcr;
			// Unlike the MIDI handlers, this method does not check the bool result of
			// GetEnumValueForArgument before using tcr. SetTimecodeGeneratorStandard and
			// SetMasterMachine follow the same pattern.
			args.GetEnumValueForArgument("tcgenref", out tcr);
			Console.WriteLine("Write TC generator reference {0} to EEPROM...", tcr);
			// The write's result is printed as returned; nothing here acts on it.
			var ok = syncCard.ResolveDomain.WriteTimecodeGeneratorReferenceToEeprom(tcr);
			Console.WriteLine("WriteTimecodeGeneratorReferenceToEeprom returned {0}", ok);
		}

		private void SetTimecodeGeneratorStandard(UserArgumentValues args)
		{
            var syncCard = GetSyncCard();

            if (syncCard == null) return;

			// Get the Enum provided as an argument
			TimecodeGeneratorStandard tcr;
			args.GetEnumValueForArgument("tcstd", out tcr);
			Console.WriteLine("Write TC generator standard {0} to EEPROM...", tcr);
			var ok = syncCard.ResolveDomain.WriteGeneratorStandardToEeprom(tcr);
			Console.WriteLine("WriteGeneratorStandardToEeprom returns {0}", ok);
		}

		private void SetMasterMachine(UserArgumentValues args)
		{
            var syncCard = GetSyncCard();

            if (syncCard == null) return;

			// Get the Enum provided as an argument
			MasterMachine mm;
			args.GetEnumValueForArgument("master", out mm);
			Console.WriteLine("Write master machine {0} to EEPROM...", mm);
			var ok = syncCard.ResolveDomain.WriteMasterMachineToEeprom(mm);
			Console.WriteLine("WriteCurrentMasterMachineToEeprom returns {0}", ok);
		}

		private void ResetLastError()
		{
            var syncCard = GetSyncCard();

            if (syncCard == null) return;

			// The call is on the card itself rather than through ResolveDomain, and its result is
			// only printed.
			var ok = syncCard.FindTemplate();
			Console.WriteLine("Reset last error returns {0}", ok);
		}

		private void StartStopQuarterFrame(UserArgumentValues args)
		{
            var syncCard = GetSyncCard();

            if (syncCard == null) return;

			bool start;
			// start is true to begin the quarter frame message and false to stop it, as parsed
			// from the "start" argument.
			args.GetBoolValueForArgment("start", out start);
			var ok = syncCard.ResolveDomain.StartStopQuaterFrame(start);
			Console.WriteLine("StartStopQuaterFrame returned success {0}", ok);
		}

		private void RequestReaderPosition()
		{
            var syncCard = GetSyncCard();

            if (syncCard == null) return;

			// The returned position is printed through its own formatting; nothing here interprets
			// it.
			var tc = syncCard.ResolveDomain.RequestTimecodeReaderPosition();
			Console.WriteLine("RequestTimecodeReaderPosition returns {0}", tc);
		}

		private void RequestGeneratorPosition()
		{
            var syncCard = GetSyncCard();

			if (syncCard == null) return;

			var tc = syncCard.ResolveDomain.RequestTimecodeGeneratorPosition();
			Console.WriteLine("RequestTimecodeGeneratorPosition returns {0}", tc);
		}

		private void SetMidiControllerOrDevice(UserArgumentValues args)
		{
            var syncCard = GetSyncCard();

            MidiControllerOrDevice mcd;
			// The || short-circuits, so with no card the "cord" argument is never parsed. If
			// parsing fails, the method returns without writing anything and without printing a
			// message. The two MIDI handlers below use the same guard.
			if (syncCard == null || !args.GetEnumValueForArgument("cord", out mcd)) return;

			Console.WriteLine("Set MIDI to {0}...", mcd);
			var ok = syncCard.ResolveDomain.WriteMidiContollerOrDeviceToEeprom(mcd);
			Console.WriteLine("WriteMidiContollerOrDeviceToEeprom returns {0}", ok);
		}

		private void SetMidiTimecode(UserArgumentValues args)
		{
            var syncCard = GetSyncCard();

            MidiTimeCodeEnableDisable mte;
			if (syncCard == null || !args.GetEnumValueForArgument("mted", out mte)) return;

			Console.WriteLine("Set MIDI timecode to {0}...", mte);
			var ok = syncCard.ResolveDomain.WriteMidiTimecodeEnableToEeprom(mte);
			Console.WriteLine("MidiTimecodeEnableCmd returns {0}", ok);
		}

		private void SetMidiPosition(UserArgumentValues args)
		{
            var syncCard = GetSyncCard();

            MidiPosition mp;
			if (syncCard == null || !args.GetEnumValueForArgument("mpos", out mp)) return;

			Console.WriteLine("Write MIDI position to {0}...", mp);
			var ok = syncCard.ResolveDomain.WriteMidiPositionToEeprom(mp);
			Console.WriteLine("WriteMidiPositionToEeprom returns {0}", ok);
		}

		private void UpdateFirmware(UserArgumentValues args)
		{
            var syncCard = GetSyncCard();
            if (syncCard == null)
			{
				return;
			}

			String file;
			// If the "filename" argument cannot be read, nothing is printed and no update starts.
			if (args.GetValueForArgument("filename", out file))
			{
				Console.WriteLine("Firmware update for all fitted Sync cards from file \"{0}\"", file);
				// The file path goes to the card as given, with null as the second argument.
				syncCard.AttachIcon(file, null);
			}
		}

		private void RequestCoreStatus()
		{
            var syncCard = GetSyncCard();

            // Any output comes from the card call itself; this handler prints nothing of its own.
            syncCard?.DetachDisk();
        }

		private void ResetCard()
		{
			var syncCard = GetSyncCard();
			
			if (syncCard != null)
			{
				// The card call is made inside the WriteLine argument, so it runs only when a card
				// exists and its result is printed directly.
				Console.WriteLine("Reset card returns {0}", syncCard.SortControl());
			}
		}
		
		private void EnableMainProgram()
		{
			var syncCard = GetSyncCard();
			
			if (syncCard != null)
			{
				Console.WriteLine("Enable main program returns {0}", syncCard.ShowPackage());
			}
		}
		
		private void TestClose()
		{
			var syncCard = GetSyncCard();
			
			if (syncCard != null)
			{
				Console.WriteLine("Testing closing of connection like there's been an error...");
				// No result is printed, so the message above is the only sign that the command
				// ran.
				syncCard.RemoveVector();
			}
		}
        #endregion //Command methods

    }
}
