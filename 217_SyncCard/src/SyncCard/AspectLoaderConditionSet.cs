/*
 * Builds the "SYNCcard" command level for the console interpreter and routes each command to the
 * sync card that is current when the command runs. Every handler except OPEN, CLOSE and GPO
 * fetches the card through GetSyncCard, which reads syncCardManager.LoadPage and prints a
 * not-found message when it is null. The handler then calls the card, often through its
 * AttachResource member, and many of them print the returned value. OPEN and CLOSE only start and
 * stop the Discovery singleton. Handlers that take arguments read them by the same names that were
 * declared in RegisterCommands.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.SyncCard;
using PRIRORA.UtilsLib;

namespace SyncCard
{
    /// <summary>
    /// Its only state is the manager reference, so every handler looks up the card again at call
    /// time. A card that appears or goes away between two commands is therefore seen by the next
    /// command.
    /// </summary>
    internal class AspectLoaderConditionSet
    {
        /// <summary>
        /// Supplies the current card through LoadPage and carries the GPO send path. It is assigned
        /// before RegisterCommands runs, so no handler can run while it is still unset.
        /// </summary>
        private readonly SyncCardManager syncCardManager;


        public AspectLoaderConditionSet(SyncCardManager syncCardManager)
        {
            this.syncCardManager = syncCardManager;
            // Registration happens inside the constructor, so each new instance calls the
            // interpreter's AddCmd again with another SYNCcard level.
            RegisterCommands();
        }


        /// <summary>
        /// Adds every command to a single CmdLevel and then hands that level to the interpreter in
        /// one call. The names given to MandatoryArgument here, such as "num", "state", "tcgenref"
        /// or "filename", must match exactly the strings the handlers pass to the argument getters,
        /// or those lookups find nothing.
        /// </summary>
        private void RegisterCommands()
        {
            var syncCardLevel = new CmdLevel("SYNCcard", "Sync Card commands");
            syncCardLevel.AddCmd(new Cmd("OPEN", "Start thread which opens sync card if not already running",
                OpenCmd));
            syncCardLevel.AddCmd(new Cmd("CLOSE", "Close all sync cards and stop the open thread", CloseCmd));
            syncCardLevel.AddCmd(new Cmd("Show", "Show information on the connected Sync Card", ShowCmd));
            syncCardLevel.AddCmd(new Cmd("Play", "Send Play command to master", PlayCmd));
            syncCardLevel.AddCmd(new Cmd("Stop", "Send Stop command to master", StopCmd));
            syncCardLevel.AddCmd(new Cmd("ResetTimecode", "Send 00:00:00:00 timecode to master", ResetTimecodeCmd));
            syncCardLevel.AddCmd(new Cmd("GPO", "Set GPO # high or low", SetGpoCmd, new Argument[]
            {
                new MandatoryArgument("num", "GPO number"), new MandatoryArgument("state", "0 or 1")
            }));
            syncCardLevel.AddCmd(new Cmd("Config", "Show config data", ShowConfigCmd));
            syncCardLevel.AddCmd(new Cmd("Main", "Show main status", ShowMainStatusCmd));
            syncCardLevel.AddCmd(new Cmd("RGpi", "Request GPI Data", RequestGpiDataCmd));
            syncCardLevel.AddCmd(new Cmd("RGStatus", "Request General Status", RequestGeneralStatusCmd));
            syncCardLevel.AddCmd(new Cmd("RError", "Request last error message", RequestLastErrorCmd));
            syncCardLevel.AddCmd(new Cmd("REEprom", "Reset EEprom & set factory defaults", ResetEepromCmd));
            syncCardLevel.AddCmd(new Cmd("SETTcgenref", "Set timecode generator reference in config data EEPROM",
                SetGeneratorReferenceCmd,
                new Argument[] {new MandatoryArgument("tcgenref", "TC Ref: Xtal, Video, Ltc, or Mtc")}));
            syncCardLevel.AddCmd(new Cmd("SETStd", "Set timecode generator standard in config data EEPROM",
                SetGeneratorStandardCmd,
                new Argument[] {new MandatoryArgument("tcstd", "TC Std: EbuPal, Smpte, Film or SmpteDrop")}));
            syncCardLevel.AddCmd(new Cmd("SETMaster", "Set the current master machine in config data EEPROM",
                SetMasterMachineCmd,
                new Argument[] {new MandatoryArgument("master", "Master: Rs422, Midi, Reader or Generator")}));
            syncCardLevel.AddCmd(new Cmd("RESerror", "Reset the last error flag", ResetLastErrorCmd));
            syncCardLevel.AddCmd(new Cmd("QStartstop", "Start or stop the quarter frame message", QuarterFrameCmd,
                new Argument[] {new MandatoryArgument("start", "Start or stop? t for start, f for stop.")}));
            syncCardLevel.AddCmd(new Cmd("RReader", "Request timecode reader position", RequestReaderPositionCmd));
            syncCardLevel.AddCmd(new Cmd("RGEnerator", "Request timecode generator position", RequestGeneratorPositionCmd));
            syncCardLevel.AddCmd(new Cmd("Midicondev", "Set MIDI controller or device", SetMidiControllerOrDeviceCmd,
                new Argument[] {new MandatoryArgument("cord", "Controller or Device")}));
            syncCardLevel.AddCmd(new Cmd("MIDITimecode", "Enable or disable MIDI timecode", SetMidiTimecodeCmd,
                new Argument[] {new MandatoryArgument("mted", "Enable or Disable")}));
            syncCardLevel.AddCmd(new Cmd("MIDIPos", "Set MIDI position mode", SetMidiPositionCmd,
                new Argument[] {new MandatoryArgument("mpos", "Midi position mode: MtcFull or MtcLocate")}));
            syncCardLevel.AddCmd(new Cmd("UPdate", "Perform firmware update", UpdateFirmwareCmd,
                new Argument[] {new MandatoryArgument("filename", "Full file path of file to use")}));
            syncCardLevel.AddCmd(new Cmd("CORE", "Request core status", RequestCoreStatusCmd));
            syncCardLevel.AddCmd(new Cmd("ResetCard", "Send card a reset message", ResetCardCmd));
            syncCardLevel.AddCmd(new Cmd("ENablemain", "Send enable main program command to card", EnableMainProgramCmd));
            syncCardLevel.AddCmd(new Cmd("TestClose", "Test closing of connection in response to fake error",
                TestCloseCmd));

            // The level is attached only after all commands have been added to it.
            Singleton<Interp>.Instance.AddCmd(syncCardLevel);
        }


        private void OpenCmd()
        {
            // OPEN and CLOSE never touch syncCardManager. What happens on a repeated Start or Stop
            // is left entirely to Discovery.
            Singleton<Discovery>.Instance.Start();
        }


        private void CloseCmd()
        {
            Singleton<Discovery>.Instance.Stop();
        }


        /// <summary>
        /// Returns the manager's current card or null, so callers need only a null check. When the
        /// card is null it prints the message with the optional prefix in front. A null prefix
        /// formats as nothing, and a prefix of "  " gives "  No Sync Card found.", which lines up
        /// under a heading.
        /// </summary>
        private ConnectionTableConditionSet GetSyncCard(string prefix = null)
        {
            // The card is read fresh on every call and is never cached in a field.
            var syncCard = syncCardManager.LoadPage;

            if (syncCard == null)
            {
                Console.WriteLine("{0}No Sync Card found.", prefix);
                return null;
            }

            return syncCard;
        }


        private void ShowCmd()
        {
            Console.WriteLine("Connected Sync Card:");
            // The same two-space prefix indents the not-found message under the heading and is
            // also passed to DisableClient. The null-conditional skips that call when no card
            // exists.
            GetSyncCard("  ")?.DisableClient("  ");
        }


        private void PlayCmd()
        {
            GetSyncCard()?.AttachResource.Play();
        }


        private void StopCmd()
        {
            GetSyncCard()?.AttachResource.Stop();
        }


        private void ResetTimecodeCmd()
        {
            GetSyncCard()?.AttachResource.ResetTimecode();
        }


        private void SetGpoCmd(UserArgumentValues args)
        {
            // The card is used only as a presence check here. The GPO value itself goes out
            // through syncCardManager, not through the card object.
            if (GetSyncCard() == null) return;

            // something to send so get and validate the arguments
            args.GetValueForArgument("num", out var stringValue);
            args.GetValueForArgument("state", out var stateValue);

            // Non-numeric text such as "a" is mapped to a value outside the allowed range, so the
            // range checks below report it.
            var gpoNum = int.TryParse(stringValue, out var parsedNum) ? parsedNum : 0;
            // -1 is the fallback for state for the same reason as above, because 0 is a valid
            // state and could not serve as a marker.
            var state = int.TryParse(stateValue, out var parsedState) ? parsedState : -1;

            // Worked example: num "12" with state "1" passes both checks and sends GPO 12 high. A
            // num of "13" fails, and so does "abc", which parsed to 0, so nothing is sent and the
            // limit 12 is printed.
            if (gpoNum < 1 || gpoNum > 12)
            {
                Console.WriteLine($"Sorry but \"num\" is out of range - it must be between 1 and {12}");
                return;
            }

            if (state < 0 || state > 1)
            {
                Console.WriteLine("Sorry but \"state\" is out of range - it must be 0 or 1.");
                return;
            }

            // Only a state of 1 maps to High. After the range check the only other possible value
            // is 0, which maps to Low.
            var newGpiValue = new Gpio(gpoNum, state == 1 ? Gpio.State.High : Gpio.State.Low);

            syncCardManager.SendSingleGpiOututState(newGpiValue);
        }

        private void ShowConfigCmd()
        {
            GetSyncCard()?.CloseSymbol();
        }


        private void ShowMainStatusCmd()
        {
            GetSyncCard()?.SplitPackage();
        }

        private void RequestGpiDataCmd()
        {
            GetSyncCard()?.AddAspect.RequestGpiData(true);
        }


        private void RequestGeneralStatusCmd()
        {
            GetSyncCard()?.PublishMenuItem();
        }


        private void RequestLastErrorCmd()
        {
            GetSyncCard()?.RegisterRegistry();
        }


        private void ResetEepromCmd()
        {
            GetSyncCard()?.ConnectPane();
        }


        private void SetGeneratorReferenceCmd(UserArgumentValues args)
        {
            var syncCard = GetSyncCard();

            if (syncCard == null) return;

            // The enum value is printed before the EEPROM write and the write's result is printed
            // after it, so the console shows both what was requested and what the card reported.
            args.GetEnumValueForArgument("tcgenref", out TimecodeGeneratorReference reference);

            Console.WriteLine("Write TC generator reference {0} to EEPROM...", reference);

            var result = syncCard.AttachResource.WriteTimecodeGeneratorReferenceToEeprom(reference);

            Console.WriteLine("WriteTimecodeGeneratorReferenceToEeprom returned {0}", result);
        }


        private void SetGeneratorStandardCmd(UserArgumentValues args)
        {
            var syncCard = GetSyncCard();

            if (syncCard == null) return;

            args.GetEnumValueForArgument("tcstd", out TimecodeGeneratorStandard standard);

            Console.WriteLine("Write TC generator standard {0} to EEPROM...", standard);

            var result = syncCard.AttachResource.WriteGeneratorStandardToEeprom(standard);

            Console.WriteLine("WriteGeneratorStandardToEeprom returns {0}", result);
        }


        private void SetMasterMachineCmd(UserArgumentValues args)
        {
            var syncCard = GetSyncCard();

            if (syncCard == null) return;

            args.GetEnumValueForArgument("master", out MasterMachine master);

            Console.WriteLine("Write master machine {0} to EEPROM...", master);

            var result = syncCard.AttachResource.WriteMasterMachineToEeprom(master);

            Console.WriteLine("WriteCurrentMasterMachineToEeprom returns {0}", result);
        }


        private void ResetLastErrorCmd()
        {
            var syncCard = GetSyncCard();

            if (syncCard == null) return;

            // The result of IncreaseMethod is printed as the outcome of resetting the last error.
            var result = syncCard.IncreaseMethod();

            Console.WriteLine("Reset last error returns {0}", result);
        }


        private void QuarterFrameCmd(UserArgumentValues args)
        {
            var syncCard = GetSyncCard();

            if (syncCard == null) return;

            // The parsed bool is passed to StartStopQuaterFrame unchanged and its result is
            // printed.
            args.GetBoolValueForArgment("start", out var start);

            var result = syncCard.AttachResource.StartStopQuaterFrame(start);

            Console.WriteLine("StartStopQuaterFrame returned success {0}", result);
        }


        private void RequestReaderPositionCmd()
        {
            var syncCard = GetSyncCard();

            if (syncCard == null) return;

            // The position request's return value is printed, which shows the outcome of the
            // request itself.
            var result = syncCard.AttachResource.RequestTimecodeReaderPosition();

            Console.WriteLine("RequestTimecodeReaderPosition returns {0}", result);
        }


        private void RequestGeneratorPositionCmd()
        {
            var syncCard = GetSyncCard();

            if (syncCard == null) return;

            var result = syncCard.AttachResource.RequestTimecodeGeneratorPosition();

            Console.WriteLine("RequestTimecodeGeneratorPosition returns {0}", result);
        }


        private void SetMidiControllerOrDeviceCmd(UserArgumentValues args)
        {
            var syncCard = GetSyncCard();

            if (syncCard == null) return;

            // Unlike the three EEPROM writers above, the MIDI handlers stop when the argument
            // getter returns false. In that case nothing is written and they print nothing of
            // their own.
            if (
                !args.GetEnumValueForArgument("cord",
                    out MidiControllerOrDevice controllerOrDevice)) return;

            Console.WriteLine("Set MIDI to {0}...", controllerOrDevice);

            var result = syncCard.AttachResource.WriteMidiControllerOrDeviceToEeprom(controllerOrDevice);

            Console.WriteLine("WriteMidiControllerOrDeviceToEeprom returns {0}", result);
        }


        private void SetMidiTimecodeCmd(UserArgumentValues args)
        {
            var syncCard = GetSyncCard();

            if (syncCard == null) return;

            if (!args.GetEnumValueForArgument("mted", out MidiTimeCodeEnableDisable enableDisable))
                return;

            Console.WriteLine("Set MIDI timecode to {0}...", enableDisable);

            var result = syncCard.AttachResource.WriteMidiTimecodeEnableToEeprom(enableDisable);

            Console.WriteLine("MidiTimecodeEnableCmd returns {0}", result);
        }


        private void SetMidiPositionCmd(UserArgumentValues args)
        {
            var syncCard = GetSyncCard();

            if (syncCard == null) return;

            if (!args.GetEnumValueForArgument("mpos", out MidiPosition position)) return;

            Console.WriteLine("Write MIDI position to {0}...", position);

            var result = syncCard.AttachResource.WriteMidiPositionToEeprom(position);

            Console.WriteLine("WriteMidiPositionToEeprom returns {0}", result);
        }


        private void UpdateFirmwareCmd(UserArgumentValues args)
        {
            var syncCard = GetSyncCard();

            if (syncCard == null) return;

            // A filename that cannot be read ends the command before any message is printed or any
            // update starts.
            if (!args.GetValueForArgument("filename", out var filename)) return;

            Console.WriteLine("Firmware update for all fitted Sync cards from file \"{0}\"", filename);


            // No result is printed here, unlike most other handlers, so any outcome reporting is
            // left to SortResource. Null is passed as its second argument.
            syncCard.SortResource(filename, null);
        }

        private void RequestCoreStatusCmd()
        {
            GetSyncCard()?.DisposeNode();
        }


        private void ResetCardCmd()
        {
            var syncCard = GetSyncCard();

            if (syncCard == null) return;

            // SelectActivity runs while the WriteLine arguments are evaluated, so its return value
            // appears in the message.
            Console.WriteLine("Reset card returns {0}", syncCard.SelectActivity());
        }


        private void EnableMainProgramCmd()
        {
            var syncCard = GetSyncCard();

            if (syncCard == null) return;

            // AttachDisk runs first and its return value is formatted into the line, in the same
            // way as the reset handler.
            Console.WriteLine("Enable main program returns {0}", syncCard.AttachDisk());
        }


        private void TestCloseCmd()
        {
            var syncCard = GetSyncCard();

            if (syncCard == null) return;

            Console.WriteLine("Testing closing of connection like there's been an error...");

            // The notice is printed before GenerateSymbol runs, so it appears even if that call
            // throws.
            syncCard.GenerateSymbol();
        }
    }
}
