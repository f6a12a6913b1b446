/*
 * Provides a console diagnostic menu for the sync card. The constructor builds one "SYNCcard"
 * command level, attaches a callback to each command name, and hands the level to the shared
 * interpreter singleton. OPEN and CLOSE only start and stop the shared discovery singleton. Every
 * other callback first asks GetSelectedSyncCard for the card the manager currently selects, and
 * stops when none is found; that helper has already printed the reason. Results of card calls are
 * echoed to the console, often as the boolean the call returned.
 */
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
    /// This class implements the diagnostic user interface,
    /// allowing me to test the sync card.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    internal class ServerConverterGroupAttribute
    {
        /// <summary>
        /// The manager is the only state this class keeps. It is asked for the selected card on
        /// every command, and for GPO it sends the output state itself.
        /// </summary>
        private readonly SyncCardManager _manager;

        public ServerConverterGroupAttribute(SyncCardManager manager)
        {
            this._manager = manager;

            // Registration happens in the constructor, so the commands exist as soon as one
            // instance is created; no other call is needed first.
            AddCommands();
        }

        private void AddCommands()
        {
            // Each Cmd below pairs a command name and help text with its callback. Each
            // MandatoryArgument name must match the string its callback passes to
            // GetValueForArgument or the enum and bool readers, or the lookup will not find the
            // value the user typed.
            var cmdScReplayUpdater = new CmdLevel("SYNCcard", "Sync Card commands");

            cmdScReplayUpdater.AddCmd(new Cmd("OPEN", "Start thread which opens sync card if not already running", OpenSyncCard));
            cmdScReplayUpdater.AddCmd(new Cmd("CLOSE", "Close all sync cards and stop the open thread", CloseSyncCards));
            cmdScReplayUpdater.AddCmd(new Cmd("Show", "Show information on the connected Sync Card", ShowSyncCard));
            cmdScReplayUpdater.AddCmd(new Cmd("Play", "Send Play command to master", Play));
            cmdScReplayUpdater.AddCmd(new Cmd("Stop", "Send Stop command to master", Stop));
            cmdScReplayUpdater.AddCmd(new Cmd("ResetTimecode", "Send 00:00:00:00 timecode to master", ResetTimecode));
            cmdScReplayUpdater.AddCmd(new Cmd("GPO", "Set GPO # high or low", SetGpo, new MandatoryArgument("num", "GPO number"), new MandatoryArgument("state", "0 or 1")));
            cmdScReplayUpdater.AddCmd(new Cmd("Config", "Show config data", ShowConfig));
            cmdScReplayUpdater.AddCmd(new Cmd("Main", "Show main status", ShowMainStatus));
            cmdScReplayUpdater.AddCmd(new Cmd("RGpi", "Request GPI Data", RequestGpiData));
            cmdScReplayUpdater.AddCmd(new Cmd("RGStatus", "Request General Status", RequestGeneralStatus));
            cmdScReplayUpdater.AddCmd(new Cmd("RError", "Request last error message", RequestLastError));
            cmdScReplayUpdater.AddCmd(new Cmd("REEprom", "Reset EEprom & set factory defaults", ResetEeprom));
            cmdScReplayUpdater.AddCmd(new Cmd("SETTcgenref", "Set timecode generator reference in config data EEPROM", SetTimecodeGeneratorReference, new MandatoryArgument("tcgenref", "TC Ref: Xtal, Video, Ltc, or Mtc")));
            cmdScReplayUpdater.AddCmd(new Cmd("SETStd", "Set timecode generator standard in config data EEPROM", SetTimecodeGeneratorStandard, new MandatoryArgument("tcstd", "TC Std: EbuPal, Smpte, Film or SmpteDrop")));
            cmdScReplayUpdater.AddCmd(new Cmd("SETMaster", "Set the current master machine in config data EEPROM", SetMasterMachine, new MandatoryArgument("master", "Master: Rs422, Midi, Reader or Generator")));
            cmdScReplayUpdater.AddCmd(new Cmd("RESerror", "Reset the last error flag", ResetLastError));
            cmdScReplayUpdater.AddCmd(new Cmd("QStartstop", "Start or stop the quarter frame message", StartStopQuarterFrame, new MandatoryArgument("start", "Start or stop? t for start, f for stop.")));
            cmdScReplayUpdater.AddCmd(new Cmd("RReader", "Request timecode reader position", RequestReaderPosition));
            cmdScReplayUpdater.AddCmd(new Cmd("RGEnerator", "Request timecode generator position", RequestGeneratorPosition));
            cmdScReplayUpdater.AddCmd(new Cmd("Midicondev", "Set MIDI controller or device", SetMidiControllerOrDevice, new MandatoryArgument("cord", "Controller or Device")));
            cmdScReplayUpdater.AddCmd(new Cmd("MIDITimecode", "Enable or disable MIDI timecode", SetMidiTimecode, new MandatoryArgument("mted", "Enable or Disable")));
            cmdScReplayUpdater.AddCmd(new Cmd("MIDIPos", "Set MIDI position mode", SetMidiPosition, new MandatoryArgument("mpos", "Midi position mode: MtcFull or MtcLocate")));
            cmdScReplayUpdater.AddCmd(new Cmd("UPdate", "Perform firmware update", UpdateFirmware, new MandatoryArgument("filename", "Full file path of file to use")));
            cmdScReplayUpdater.AddCmd(new Cmd("CORE", "Request core status", RequestCoreStatus));
            cmdScReplayUpdater.AddCmd(new Cmd("ResetCard", "Send card a reset message", ResetCard));
            cmdScReplayUpdater.AddCmd(new Cmd("ENablemain", "Send enable main program command to card", EnableMainProgram));
            cmdScReplayUpdater.AddCmd(new Cmd("TestClose", "Test closing of connection in response to fake error", TestClose));

            // The level is handed to the interpreter once, after every command has been added to
            // it.
            Singleton<Interp>.Instance.AddCmd(cmdScReplayUpdater);

        }

        #region "Sync card commands and their callbacks"

        #region "No arguments"

        private void OpenSyncCard ()
        {
            // Unlike most commands, this one and CLOSE need no selected card, since they only act
            // on the discovery singleton.
            Singleton<Discovery>.Instance.Start();
        }

        private void CloseSyncCards ()
        {
            Singleton<Discovery>.Instance.Stop();
        }

        /// <summary>
        /// Reads the manager's selected card afresh on each call, so a card that appears or goes
        /// away between commands is picked up. The optional prefix is written before the failure
        /// message to indent it; with the default null it adds nothing. Example: ShowSyncCard
        /// passes two spaces, so with no card the console shows "Connected Sync Card:" followed by
        /// "  No Sync Card found."
        /// </summary>
        private TeltanexSettingsGroupAttribute GetSelectedSyncCard (string prefix = null)
        {
            TeltanexSettingsGroupAttribute vector = _manager.SelectVectorAndAttachConnection;
            if (vector == null)
            {
                Console.WriteLine("{0}No Sync Card found.", prefix);
                return null;
            }
            return vector;
        }

        private void ShowSyncCard ()
        {
            Console.WriteLine("Connected Sync Card:");

            TeltanexSettingsGroupAttribute selected = GetSelectedSyncCard("  ");

            // The same two-space prefix is passed on so the card's lines sit under the heading;
            // the null-conditional call skips this when no card was found.
            selected?.ChangeDevice ("  ");
        }

        private void Play()
        {
            TeltanexSettingsGroupAttribute selectedSyncCard = GetSelectedSyncCard();

            // Play, Stop and ResetTimecode share this pattern: with no card nothing is sent, and
            // only the helper's message appears.
            selectedSyncCard?.RebuildDisk.Play();
        }

        private void Stop()
        {
            TeltanexSettingsGroupAttribute selectedSyncCard = GetSelectedSyncCard();

            selectedSyncCard?.RebuildDisk.Stop();
        }

        private void ResetTimecode()
        {
            TeltanexSettingsGroupAttribute selectedSyncCard = GetSelectedSyncCard();

            selectedSyncCard?.RebuildDisk.ResetTimecode();
        }

        /// <summary>
        /// Sets one GPO output from the console. Both arguments must be whole numbers:
        /// text such as "a", or a missing value, is treated as out of range and fails the
        /// range check.
        /// </summary>
        private void SetGpo(UserArgumentValues args)
        {
            // The card is fetched only to confirm that one is present. The GPO itself is sent
            // through the manager below, not through this card object.
            TeltanexSettingsGroupAttribute selectedSyncCard = GetSelectedSyncCard();

            if (selectedSyncCard == null)
                return;

            string numStr;
            args.GetValueForArgument("num", out numStr);

            string stateStr;
            args.GetValueForArgument("state", out stateStr);

            int num;
            if (!int.TryParse(numStr, out num))
                num = -1;
            int state;
            if (!int.TryParse(stateStr, out state))
                state = -1;

            // num is checked before state, so with num "0" and state "5" only the num message
            // appears. Example of a valid call: num "3" and state "1" pass both checks and send
            // Gpio(3, On), while state "0" would send Off.
            if ((num < 1) || (num > 12))
            {
                Console.WriteLine(string.Format("Sorry but \"num\" is out of range - it must be between 1 and {0}",
                                                12));
                return;
            }

            if ((state < 0) || (state > 1))
            {
                Console.WriteLine("Sorry but \"state\" is out of range - it must be 0 or 1.");
                return;
            }

            // By this point state is 0 or 1, so any value other than 1 here means Off.
            _manager.SendSingleGpiOututState(new Gpio(num, state == 1 ? Gpio.State.On : Gpio.State.Off));

        }

        private void ShowConfig ()
        {
            TeltanexSettingsGroupAttribute selected = GetSelectedSyncCard();

            selected?.CloseAssembly ();
        }

        private void ShowMainStatus ()
        {
            TeltanexSettingsGroupAttribute selected = GetSelectedSyncCard ();

            selected?.AllocateTreeNode ();
        }

        private void RequestGpiData()
        {
            TeltanexSettingsGroupAttribute selectedSyncCard = GetSelectedSyncCard();

            selectedSyncCard?.SelectToolbox.RequestGpiData(true);
        }

        private void RequestGeneralStatus ()
        {
            TeltanexSettingsGroupAttribute selectedSyncCard = GetSelectedSyncCard ();

            selectedSyncCard?.CloseReference ();
        }

        private void RequestLastError()
        {
            TeltanexSettingsGroupAttribute selected = GetSelectedSyncCard();

            selected?.LoadDomain();
        }

        private void ResetEeprom()
        {
            TeltanexSettingsGroupAttribute selected = GetSelectedSyncCard();

            selected?.OpenIcon();
        }

        private void SetTimecodeGeneratorReference(UserArgumentValues args)
        {
            TeltanexSettingsGroupAttribute selected = GetSelectedSyncCard();
            TimecodeGeneratorReference tcGenRef;

            // The && order means the argument is only read once a card exists. When
            // GetEnumValueForArgument returns false, no write is attempted and this method prints
            // nothing. Example: "SETTcgenref Video" with a card present prints the write line,
            // then the boolean the EEPROM write returned.
            if (selected != null && args.GetEnumValueForArgument("tcgenref", out tcGenRef))
            {
                Console.WriteLine("Write TC generator reference {0} to EEPROM...", tcGenRef);
                bool result = selected.RebuildDisk.WriteTimecodeGeneratorReferenceToEeprom(tcGenRef);
                Console.WriteLine("WriteTimecodeGeneratorReferenceToEeprom returned {0}", result);
            }

        }

        private void SetTimecodeGeneratorStandard(UserArgumentValues args)
        {
            TeltanexSettingsGroupAttribute selected = GetSelectedSyncCard();
            TimecodeGeneratorStandard tcStd;

            // Same guard as the reference command: with a missing card or a value the enum reader
            // rejects, no EEPROM write is attempted.
            if (selected != null && args.GetEnumValueForArgument("tcstd", out tcStd))
            {
                Console.WriteLine("Write TC generator standard {0} to EEPROM...", tcStd);
                bool result = selected.RebuildDisk.WriteGeneratorStandardToEeprom(tcStd);
                Console.WriteLine("WriteGeneratorStandardToEeprom returns {0}", result);
            }

        }

        private void SetMasterMachine (UserArgumentValues args)
        {
            TeltanexSettingsGroupAttribute selected = GetSelectedSyncCard ();
            MasterMachine device;

            if (selected != null &&
                args.GetEnumValueForArgument("master", out device))
            {
                Console.WriteLine("Write master machine {0} to EEPROM...", device);
                bool result = selected.RebuildDisk.WriteMasterMachineToEeprom(device);
                Console.WriteLine("WriteCurrentMasterMachineToEeprom returns {0}", result);
            }
        }

        private void ResetLastError()
        {
            TeltanexSettingsGroupAttribute selected = GetSelectedSyncCard();

            if (selected != null)
            {
                // Unlike the EEPROM writes, this goes straight to the card object, and only its
                // boolean result is printed.
                bool result = selected.PrintSolution ();
                Console.WriteLine ("Reset last error returns {0}", result);
            }

        }

        private void StartStopQuarterFrame(UserArgumentValues args)
        {
            TeltanexSettingsGroupAttribute selected = GetSelectedSyncCard();
            bool start;

            // The help text asks for t or f, but the bool reader decides what it accepts. If it
            // returns false, no request is sent and nothing is printed here.
            if (selected != null && args.GetBoolValueForArgment("start", out start))
            {
                bool result = selected.RebuildDisk.StartStopQuaterFrame(start);
                Console.WriteLine("StartStopQuaterFrame returned success {0}", result);
            }

        }

        private void RequestReaderPosition()
        {
            TeltanexSettingsGroupAttribute selected = GetSelectedSyncCard();

            if (selected != null)
            {
                // The returned timecode is printed using its own string formatting; this method
                // adds only the label.
                Timecode tc = selected.RebuildDisk.RequestTimecodeReaderPosition();

                Console.WriteLine("RequestTimecodeReaderPosition returns {0}", tc);
            }

        }

        private void RequestGeneratorPosition()
        {
            TeltanexSettingsGroupAttribute selected = GetSelectedSyncCard();

            if (selected != null)
            {
                Timecode tc = selected.RebuildDisk.RequestTimecodeGeneratorPosition();

                Console.WriteLine("RequestTimecodeGeneratorPosition returns {0}", tc);
            }

        }

        #endregion


        #region "One argument"

        private void SetMidiControllerOrDevice (UserArgumentValues args)
        {
            TeltanexSettingsGroupAttribute selected = GetSelectedSyncCard ();
            MidiControllerOrDevice cord;

            // As with the other enum commands, an unreadable "cord" value or a missing card means
            // no write and no output from this method.
            if (selected != null &&
                args.GetEnumValueForArgument("cord", out cord))
            {
                Console.WriteLine("Set MIDI to {0}...", cord);
                bool result = selected.RebuildDisk.WriteMidiContollerOrDeviceToEeprom(cord);
                Console.WriteLine("WriteMidiContollerOrDeviceToEeprom returns {0}", result);
            }


        }

        private void SetMidiTimecode(UserArgumentValues args)
        {
            TeltanexSettingsGroupAttribute selected = GetSelectedSyncCard();
            MidiTimeCodeEnableDisable midi;

            if (selected != null && args.GetEnumValueForArgument("mted", out midi))
            {
                Console.WriteLine("Set MIDI timecode to {0}...", midi);
                bool result = selected.RebuildDisk.WriteMidiTimecodeEnableToEeprom(midi);
                Console.WriteLine("MidiTimecodeEnableCmd returns {0}", result);
            }

        }

        private void SetMidiPosition(UserArgumentValues args)
        {
            TeltanexSettingsGroupAttribute selected = GetSelectedSyncCard();
            MidiPosition pos;

            if (selected!=null && args.GetEnumValueForArgument("mpos", out pos))
            {
                Console.WriteLine("Write MIDI position to {0}...", pos);
                bool result = selected.RebuildDisk.WriteMidiPositionToEeprom(pos);
                Console.WriteLine("WriteMidiPositionToEeprom returns {0}", result);
            }
        }

        private void UpdateFirmware(UserArgumentValues args)
        {
            TeltanexSettingsGroupAttribute selected = GetSelectedSyncCard();
            string filename;

            // This method does not check that the file exists before passing the path on, and the
            // second argument is always null from this command.
            if (selected!=null && args.GetValueForArgument("filename", out filename))
            {
                Console.WriteLine("Firmware update for all fitted Sync cards from file \"{0}\"", filename);
                selected.CleanPath(filename, null);
            }
        }

        private void RequestCoreStatus()
        {
            TeltanexSettingsGroupAttribute selected = GetSelectedSyncCard();

            selected?.QuoteComponent();
        }

        private void ResetCard()
        {
            TeltanexSettingsGroupAttribute selected = GetSelectedSyncCard();

            if (selected != null)
            {
                // The card call runs while the console line is being built, and its return value
                // is printed straight into the message.
                Console.WriteLine("Reset card returns {0}", selected.PublishDialog());
            }
        }

        private void EnableMainProgram()
        {
            TeltanexSettingsGroupAttribute selectedSyncCard = GetSelectedSyncCard();

            if (selectedSyncCard != null)
            {
                Console.WriteLine("Enable main program returns {0}", selectedSyncCard.ListDisk ());
            }

        }

        #endregion


        #region "Last error dialog

        private void TestClose()
        {
            TeltanexSettingsGroupAttribute selected = GetSelectedSyncCard();
            if (selected != null)
            {
                // The notice is printed before the card call, so it appears ahead of any output
                // that call produces.
                Console.WriteLine("Testing closing of connection like there's been an error...");
                selected.ConnectForm ();
            }
        }

        #endregion

        #endregion

    }
}
