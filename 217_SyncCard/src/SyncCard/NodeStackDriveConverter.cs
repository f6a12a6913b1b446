/*
 * Builds the console commands for a sync card and sends each one to the card that the
 * SyncCardManager currently reports. The constructor stores the manager and then registers a
 * "SYNCcard" command level with the Interp singleton. Most handlers start with GetSyncCard, which
 * asks the manager for the card each time and prints a message when there is none. Only OPEN and
 * CLOSE skip this step; they start and stop the Discovery singleton. Each handler runs one call on
 * the card, its TimecodePort or its GpioPort, and prints any success flag or position that comes
 * back.
 */
using System;
using System.Globalization;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;

namespace SyncCard
{
    class NodeStackDriveConverter
    {
        private readonly PRIRORA.SyncCard.SyncCardManager syncCardManager;  // Foundation object for the SyncCard family
        /// <summary>
        /// Commands are registered as soon as the object is built, so building it is enough to
        /// expose the SYNCcard level on the interpreter.
        /// </summary>
        public NodeStackDriveConverter(PRIRORA.SyncCard.SyncCardManager nameToken)
        {
            // The manager is stored before the commands are registered, so it is already in place
            // when any handler runs.
            this.syncCardManager = nameToken;

            AddCommand();
        }

        /// <summary>
        /// Each Cmd pairs a keyword and help text with a handler method, plus any MandatoryArgument
        /// objects. The argument names given here ("num", "state", "tcgenref", "tcstd", "master",
        /// "start", "cord", "mted", "mpos", "filename") are the same strings the handlers pass to
        /// GetValueForArgument and its variants, so a name changed in one place must be changed in
        /// the other.
        /// </summary>
        private void AddCommand()
        {
            CmdLevel cmdLevel = new CmdLevel("SYNCcard", "Sync Card commands");

            cmdLevel.AddCmd(new Cmd("OPEN", "Start thread which opens sync card if not already running",
                OpenSyncCards));
            cmdLevel.AddCmd(new Cmd("CLOSE", "Close all sync cards and stop the open thread",
                CloseSyncCards));

            cmdLevel.AddCmd(new Cmd("Show", "Show information on the connected Sync Card", ShowSyncCard));
            cmdLevel.AddCmd(new Cmd("Play", "Send Play command to master", SendPlay));
            cmdLevel.AddCmd(new Cmd("Stop", "Send Stop command to master", SendStop));
            cmdLevel.AddCmd(new Cmd("ResetTimecode", "Send 00:00:00:00 timecode to master", SendResetTimecode));
            // The help text says "GPO #" and "0 or 1", and SetGpo enforces both: the number must
            // be 1 to 12 and the state must be 0 or 1.
            cmdLevel.AddCmd(new Cmd("GPO", "Set GPO # high or low", SetGpo,
                new MandatoryArgument("num", "GPO number"),
                new MandatoryArgument("state", "0 or 1")));
            cmdLevel.AddCmd(new Cmd("Config", "Show config data", ShowConfig));
            cmdLevel.AddCmd(new Cmd("Main", "Show main status", ShowMainStatus));
            cmdLevel.AddCmd(new Cmd("RGpi", "Request GPI Data", RequestGpiData));
            cmdLevel.AddCmd(new Cmd("RGStatus", "Request General Status", RequestGeneralStatus));
            cmdLevel.AddCmd(new Cmd("RError", "Request last error message", RequestLastError));
            cmdLevel.AddCmd(new Cmd("REEprom", "Reset EEprom & set factory defaults", ResetEeprom));
            cmdLevel.AddCmd(new Cmd("SETTcgenref", "Set timecode generator reference in config data EEPROM",
                SetTimecodeGeneratorReference,
                new MandatoryArgument("tcgenref", "TC Ref: Xtal, Video, Ltc, or Mtc")));
            cmdLevel.AddCmd(new Cmd("SETStd", "Set timecode generator standard in config data EEPROM", SetTimecodeGeneratorStandard,
                new MandatoryArgument("tcstd", "TC Std: EbuPal, Smpte, Film or SmpteDrop")));
            cmdLevel.AddCmd(new Cmd("SETMaster", "Set the current master machine in config data EEPROM",
                SetMasterMachine,
                new MandatoryArgument("master", "Master: Rs422, Midi, Reader or Generator")));
            cmdLevel.AddCmd(new Cmd("RESerror", "Reset the last error flag", ResetLastError));
            cmdLevel.AddCmd(new Cmd("QStartstop", "Start or stop the quarter frame message", StartStopQuarterFrame,
                new MandatoryArgument("start", "Start or stop? t for start, f for stop.")));
            cmdLevel.AddCmd(new Cmd("RReader", "Request timecode reader position", RequestReaderPosition));
            cmdLevel.AddCmd(new Cmd("RGEnerator", "Request timecode generator position", RequestGeneratorPosition));
            cmdLevel.AddCmd(new Cmd("Midicondev", "Set MIDI controller or device", SetMidiControllerOrDevice,
                new MandatoryArgument("cord", "Controller or Device")));
            cmdLevel.AddCmd(new Cmd("MIDITimecode", "Enable or disable MIDI timecode", SetMidiTimecode,
                new MandatoryArgument("mted", "Enable or Disable")));
            cmdLevel.AddCmd(new Cmd("MIDIPos", "Set MIDI position mode", SetMidiPosition,
                new MandatoryArgument("mpos", "Midi position mode: MtcFull or MtcLocate")));
            cmdLevel.AddCmd(new Cmd("UPdate", "Perform firmware update", UpdateFirmware,
                new MandatoryArgument("filename", "Full file path of file to use")));

            cmdLevel.AddCmd(new Cmd("CORE", "Request core status", RequestCoreStatus));
            cmdLevel.AddCmd(new Cmd("ResetCard", "Send card a reset message", ResetCard));
            cmdLevel.AddCmd(new Cmd("ENablemain", "Send enable main program command to card", EnableMainProgram));
            cmdLevel.AddCmd(new Cmd("TestClose", "Test closing of connection in response to fake error", TestClose));

            // The level is handed to the interpreter only after every command has been added to
            // it.
            Singleton<Interp>.Instance.AddCmd(cmdLevel);
        }


        /// <summary>
        /// OPEN does not look up a card through GetSyncCard, so it works when no card is connected
        /// yet.
        /// </summary>
        private void OpenSyncCards()
        {
            Singleton<PRIRORA.SyncCard.Discovery>.Instance.Start();
        }

        /// <summary>
        /// CLOSE also bypasses GetSyncCard and only stops the Discovery singleton.
        /// </summary>
        private void CloseSyncCards()
        {
            Singleton<PRIRORA.SyncCard.Discovery>.Instance.Stop();
        }

        /// <summary>
        /// The optional prefix indents the "No Sync Card found." message, as ShowSyncCard does with
        /// two spaces. With the default null prefix, the {0} placeholder formats as an empty
        /// string.
        /// </summary>
        private FileTableDriveConverter GetSyncCard(string prefix = null)
        {
            // The card is read from the manager on every call rather than cached, so each command
            // acts on whatever card the manager holds at that moment.
            FileTableDriveConverter response = this.syncCardManager.IncreaseMenuItemAndAddCommand;

            if (response == null)
            {
                Console.WriteLine("{0}No Sync Card found.", prefix);
                return null;
            }

            return response;
        }

        private void ShowSyncCard()
        {
            Console.WriteLine("Connected Sync Card:");
            // When there is no card, the null-conditional stops the call, and only the header and
            // the indented not-found message are printed.
            GetSyncCard("  ")?.InsertControl("  ");        // Show sync card info
        }

        private void SendPlay()
        {
            // Here and in the other one-line handlers, a null from GetSyncCard means the card call
            // never happens.
            GetSyncCard()?.TimecodePort.Play();
        }

        private void SendStop()
        {
            GetSyncCard()?.TimecodePort.Stop();
        }

        private void SendResetTimecode()
        {
            GetSyncCard()?.TimecodePort.ResetTimecode();
        }

        private void SetGpo(UserArgumentValues args)
        {
            // The card is fetched only to check that one exists. The GPO state itself is sent
            // through syncCardManager, not through the returned card.
            if (GetSyncCard() != null)
            {
                args.GetValueForArgument("num", out string numStr);
                args.GetValueForArgument("state", out string stateStr);

                // Text that does not parse as an Int32 is given a value outside the accepted range,
                // so it is rejected by the range checks below.
                if (!int.TryParse(numStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out int gpioNum))
                    gpioNum = 0;
                if (!int.TryParse(stateStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out int gpioState))
                    gpioState = -1;

                // For example, "GPO 3 1" gives gpioNum 3 and gpioState 1, which pass both checks
                // and send Gpio(3, Set). "GPO 13 0" is rejected here before the state is checked.
                if (gpioNum < 1 || gpioNum > 12)
                {
                    Console.WriteLine(
                        $"Sorry but \"num\" is out of range - it must be between 1 and {12}");
                    return;
                }
                // State must be exactly 0 or 1; 1 maps to Gpio.State.Set and 0 to Gpio.State.NotSet,
                // so no other value can reach the card.
                if (gpioState < 0 || gpioState > 1)
                {
                    Console.WriteLine("Sorry but \"state\" is out of range - it must be 0 or 1.");
                    return;
                }

                // The state is turned into the Gpio.State enum only after validation, so the
                // numeric value is never passed on.
                this.syncCardManager.SendSingleGpiOututState( new Gpio( gpioNum,  gpioState==1 ? Gpio.State.Set : Gpio.State.NotSet) );
            }
        }

        private void ShowConfig()
        {
            // The Config command calls BatchBuildGroup on the current card and prints nothing
            // itself.
            GetSyncCard()?.BatchBuildGroup();
        }

        private void ShowMainStatus()
        {
            // The Main command calls EditProject on the current card.
            GetSyncCard()?.EditProject();
        }

        private void RequestGpiData()
        {
            // The GPI request goes through the card's GpioPort with the argument true.
            GetSyncCard()?.GpioPort.RequestGpiData(true);
        }

        private void RequestGeneralStatus()
        {
            // The RGStatus command calls ReduceProcess on the card.
            GetSyncCard()?.ReduceProcess();
        }

        private void RequestLastError()
        {
            // The RError command calls RemoveXmlFile on the card.
            GetSyncCard()?.RemoveXmlFile();
        }

        private void ResetEeprom()
        {
            // The REEprom command calls ShowBitmap on the card.
            GetSyncCard()?.ShowBitmap();
        }

        private void SetTimecodeGeneratorReference(UserArgumentValues args)
        {
            FileTableDriveConverter card = GetSyncCard();
            if (card != null)
            {
                // The parsed enum value is printed and then written to EEPROM. The bool returned
                // by GetEnumValueForArgument is not used here, unlike in the MIDI handlers.
                args.GetEnumValueForArgument("tcgenref", out PRIRORA.SyncCard.TimecodeGeneratorReference tcGenRef);
                Console.WriteLine("Write TC generator reference {0} to EEPROM...", tcGenRef);
                bool success = card.TimecodePort.WriteTimecodeGeneratorReferenceToEeprom(tcGenRef);
                Console.WriteLine("WriteTimecodeGeneratorReferenceToEeprom returned {0}", success);
            }
        }

        private void SetTimecodeGeneratorStandard(UserArgumentValues args)
        {
            FileTableDriveConverter card = GetSyncCard();
            if (card != null)
            {
                // The "tcstd" text is parsed into TimecodeGeneratorStandard and passed to
                // WriteGeneratorStandardToEeprom.
                args.GetEnumValueForArgument("tcstd", out PRIRORA.SyncCard.TimecodeGeneratorStandard tcGenStd);
                Console.WriteLine("Write TC generator standard {0} to EEPROM...", tcGenStd);
                bool success = card.TimecodePort.WriteGeneratorStandardToEeprom(tcGenStd);
                Console.WriteLine("WriteGeneratorStandardToEeprom returns {0}", success);
            }
        }

        private void SetMasterMachine(UserArgumentValues args)
        {
            FileTableDriveConverter card = GetSyncCard();
            if (card != null)
            {
                // The "master" text is parsed into MasterMachine. The printed label names
                // WriteCurrentMasterMachineToEeprom, while the method called is
                // WriteMasterMachineToEeprom.
                args.GetEnumValueForArgument("master", out PRIRORA.SyncCard.MasterMachine masterMachine);
                Console.WriteLine("Write master machine {0} to EEPROM...", masterMachine);
                bool success = card.TimecodePort.WriteMasterMachineToEeprom(masterMachine);
                Console.WriteLine("WriteCurrentMasterMachineToEeprom returns {0}", success);
            }
        }

        private void ResetLastError()
        {
            FileTableDriveConverter card = GetSyncCard();
            if (card != null)
            {
                // The RESerror command calls SearchPath on the card and prints its bool result.
                bool success = card.SearchPath();
                Console.WriteLine("Reset last error returns {0}", success);
            }
        }

        private void StartStopQuarterFrame(UserArgumentValues args)
        {
            FileTableDriveConverter card = GetSyncCard();
            if (card != null)
            {
                // The "start" argument is read as a bool. The help text asks for t for start and f
                // for stop.
                args.GetBoolValueForArgument("start", out bool start);
                bool success = card.TimecodePort.StartStopQuarterFrame(start);
                Console.WriteLine("StartStopQuaterFrame returned success {0}", success);
            }
        }

        private void RequestReaderPosition()
        {
            FileTableDriveConverter card = GetSyncCard();
            if (card != null)
            {
                // The position is printed through its ToString via the format string.
                PRIRORA.NetworkTypes.TimecodeLib.Timecode position = card.TimecodePort.RequestTimecodeReaderPosition();
                Console.WriteLine("RequestTimecodeReaderPosition returns {0}", position);
            }
        }

        private void RequestGeneratorPosition()
        {
            FileTableDriveConverter card = GetSyncCard();
            if (card != null)
            {
                // This mirrors RequestReaderPosition, but asks TimecodePort for the generator
                // position.
                PRIRORA.NetworkTypes.TimecodeLib.Timecode position = card.TimecodePort.RequestTimecodeGeneratorPosition();
                Console.WriteLine("RequestTimecodeGeneratorPosition returns {0}", position);
            }
        }

        private void SetMidiControllerOrDevice(UserArgumentValues args)
        {
            FileTableDriveConverter card = GetSyncCard();
            // Both conditions must hold: a card must exist and "cord" must parse as
            // MidiControllerOrDevice. Otherwise nothing is printed or written, and && skips
            // parsing when there is no card.
            if (card != null && 
                args.GetEnumValueForArgument<PRIRORA.SyncCard.MidiControllerOrDevice>("cord",
                    out PRIRORA.SyncCard.MidiControllerOrDevice deviceNum))
            {
                Console.WriteLine("Set MIDI to {0}...", deviceNum);
                bool success = card.TimecodePort.WriteMidiControllerOrDeviceToEeprom(deviceNum);
                Console.WriteLine("WriteMidiControllerOrDeviceToEeprom returns {0}", success);
            }
        }

        private void SetMidiTimecode(UserArgumentValues args)
        {
            FileTableDriveConverter card = GetSyncCard();
            // If the "mted" text fails to parse, the EEPROM write is skipped without a message.
            if (card != null &&
                args.GetEnumValueForArgument("mted", out PRIRORA.SyncCard.MidiTimeCodeEnableDisable midiTCenable))
            {
                Console.WriteLine("Set MIDI timecode to {0}...", midiTCenable);
                bool success = card.TimecodePort.WriteMidiTimecodeEnableToEeprom(midiTCenable);
                Console.WriteLine("MidiTimecodeEnableCmd returns {0}", success);
            }
        }

        private void SetMidiPosition(UserArgumentValues args)
        {
            FileTableDriveConverter card = GetSyncCard();
            // The write happens only when "mpos" parses as MidiPosition.
            if (card != null &&
                args.GetEnumValueForArgument("mpos", out PRIRORA.SyncCard.MidiPosition midiMode))
            {
                Console.WriteLine("Write MIDI position to {0}...", midiMode);
                bool success = card.TimecodePort.WriteMidiPositionToEeprom(midiMode);
                Console.WriteLine("WriteMidiPositionToEeprom returns {0}", success);
            }
        }

        private void UpdateFirmware(UserArgumentValues args)
        {
            FileTableDriveConverter card = GetSyncCard();
            // The file name is passed on only when GetValueForArgument reports it was found.
            if (card != null &&
                args.GetValueForArgument("filename", out string fname))
            {
                Console.WriteLine("Firmware update for all fitted Sync cards from file \"{0}\"", fname);
                // ExtractSolution is called on the one card from GetSyncCard, with the file name
                // and null as its two arguments.
                card.ExtractSolution(fname, null);
            }
        }

        private void RequestCoreStatus()
        {
            // The CORE command calls HideTreeNode on the card.
            GetSyncCard()?.HideTreeNode();
        }

        private void ResetCard()
        {
            FileTableDriveConverter card = GetSyncCard();
            if (card != null)
                Console.WriteLine("Reset card returns {0}", card.CloseBookmark());
        }

        private void EnableMainProgram()
        {
            FileTableDriveConverter card = GetSyncCard();
            if (card != null)
                Console.WriteLine("Enable main program returns {0}", card.RemoveResource());
        }

        private void TestClose()
        {
            FileTableDriveConverter card = GetSyncCard();
            if (card != null)
            {
                Console.WriteLine("Testing closing of connection like there's been an error...");
                // The explanatory message is printed before CheckEmulator is called, so it appears
                // even if that call does not return normally.
                card.CheckEmulator();
            }
        }
    }
}
