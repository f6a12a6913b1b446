/*
 * Exposes a sync card to an interactive command interpreter. The constructor builds a SYNCcard
 * command level and adds it to the shared Interp singleton, and each command then runs one of the
 * handler methods below. Every handler except OPEN and CLOSE first calls GetCard. GetCard reads
 * the manager's current card, and when there is none it prints a notice and returns null, so the
 * command stops there. Handlers that take arguments read their values from UserArgumentValues by
 * the names declared at registration, then call the card or its ReplaceAddin and print the
 * returned value. OPEN and CLOSE drive the Discovery singleton instead.
 */
using System;
using System.Globalization;

using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;

namespace SyncCard {
    class ResourceHelperActivityQueue {
        /// <summary>
        /// GetCard reads the current card from this manager on every command rather than caching
        /// one, so a card that appears or disappears between commands is seen by the next command.
        /// </summary>
        readonly PRIRORA.SyncCard.SyncCardManager syncCardManager;
        /// <summary>
        /// Registration runs in the constructor, so the SYNCcard commands exist in the interpreter
        /// as soon as an instance has been built.
        /// </summary>
        public ResourceHelperActivityQueue(PRIRORA.SyncCard.SyncCardManager syncCardManager) {
            this.syncCardManager = syncCardManager;
            RegisterCommands();
        }

        void RegisterCommands() {

			// Each Cmd pairs a name and help text with a handler. Handlers with no declared
			// argument take no parameters. Those declared with MandatoryArgument take
			// UserArgumentValues and read each value back by the same name string given here, so
			// both sides must use identical names.
			CmdLevel lvl = new CmdLevel("SYNCcard", "Sync Card commands");
			lvl.AddCmd(new Cmd("OPEN", "Start thread which opens sync card if not already running",
                               StartDiscovery));
			lvl.AddCmd(new Cmd("CLOSE", "Close all sync cards and stop the open thread", StopDiscovery));
            lvl.AddCmd(new Cmd("Show", "Show information on the connected Sync Card", ShowCard));
            lvl.AddCmd(new Cmd("Play", "Send Play command to master", Play));
            lvl.AddCmd(new Cmd("Stop", "Send Stop command to master", Stop));
            lvl.AddCmd(new Cmd("ResetTimecode", "Send 00:00:00:00 timecode to master", ResetTimecode));
            // The argument names num and state here are the exact strings SetGpo passes to
            // GetValueForArgument.
            lvl.AddCmd(new Cmd(
                "GPO", 
                "Set GPO # high or low", SetGpo,
                new MandatoryArgument("num", "GPO number"),
                new MandatoryArgument("state", "0 or 1")));
            lvl.AddCmd(new Cmd("Config", "Show config data", ShowConfig));
            lvl.AddCmd(new Cmd("Main", "Show main status", ShowMainStatus));
            lvl.AddCmd(new Cmd("RGpi", "Request GPI Data", RequestGpiData));
            lvl.AddCmd(new Cmd("RGStatus", "Request General Status", RequestGeneralStatus));
            lvl.AddCmd(new Cmd("RError", "Request last error message", RequestLastError));
            lvl.AddCmd(new Cmd("REEprom", "Reset EEprom & set factory defaults", ResetEeprom));
            // The words typed for tcgenref, tcstd and master are parsed by GetEnumValueForArgument
            // into the TimecodeGeneratorReference, TimecodeGeneratorStandard and MasterMachine
            // types in the matching handlers.
            lvl.AddCmd(new Cmd(
                "SETTcgenref",
                "Set timecode generator reference in config data EEPROM", SetTimecodeGeneratorReference,
                new MandatoryArgument("tcgenref", "TC Ref: Xtal, Video, Ltc, or Mtc")));
            lvl.AddCmd(new Cmd(
                "SETStd",
                "Set timecode generator standard in config data EEPROM", SetTimecodeGeneratorStandard,
                new MandatoryArgument("tcstd", "TC Std: EbuPal, Smpte, Film or SmpteDrop")));
            lvl.AddCmd(new Cmd(
                "SETMaster",
                "Set the current master machine in config data EEPROM", SetMasterMachine,
                new MandatoryArgument("master", "Master: Rs422, Midi, Reader or Generator")));
            lvl.AddCmd(new Cmd("RESerror", "Reset the last error flag", ResetLastError));
            // Unlike the other arguments, start is read as a bool, with GetBoolValueForArgument in
            // StartStopQuarterFrame.
            lvl.AddCmd(new Cmd(
                "QStartstop", 
                "Start or stop the quarter frame message", StartStopQuarterFrame,
                new MandatoryArgument("start", "Start or stop? t for start, f for stop.")));
            lvl.AddCmd(new Cmd("RReader", "Request timecode reader position", RequestReaderPosition));
            lvl.AddCmd(new Cmd("RGEnerator", "Request timecode generator position", RequestGeneratorPosition));
            lvl.AddCmd(new Cmd(
                "Midicondev", 
                "Set MIDI controller or device", SetMidiControllerOrDevice,
                new MandatoryArgument("cord", "Controller or Device")));
            lvl.AddCmd(new Cmd(
                "MIDITimecode", 
                "Enable or disable MIDI timecode", SetMidiTimecode,
                new MandatoryArgument("mted", "Enable or Disable")));
            lvl.AddCmd(new Cmd(
                "MIDIPos", 
                "Set MIDI position mode", SetMidiPosition,
                new MandatoryArgument("mpos", "Midi position mode: MtcFull or MtcLocate")));
            lvl.AddCmd(new Cmd(
                "UPdate", 
                "Perform firmware update", UpdateFirmware,
                new MandatoryArgument("filename", "Full file path of file to use")));
            lvl.AddCmd(new Cmd("CORE", "Request core status", RequestCoreStatus));
            lvl.AddCmd(new Cmd("ResetCard", "Send card a reset message", ResetCard));
            lvl.AddCmd(new Cmd("ENablemain", "Send enable main program command to card", EnableMainProgram));
            lvl.AddCmd(new Cmd("TestClose", "Test closing of connection in response to fake error", TestClose));

			// The level is added to the interpreter only after every command has been attached to
			// it.
			Singleton<Interp>.Instance.AddCmd(lvl);
        }
        /// <summary>
        /// OPEN and CLOSE act on the Discovery singleton directly and never consult GetCard, so
        /// they work before any card has been found.
        /// </summary>
        void StartDiscovery() {
            Singleton<PRIRORA.SyncCard.Discovery>.Instance.Start();
        }

        void StopDiscovery() {
            Singleton<PRIRORA.SyncCard.Discovery>.Instance.Stop();
        }

        /// <summary>
        /// Returns the manager's current card, or null after printing a notice. The prefix is
        /// written before the notice so ShowCard can indent it. A null prefix prints nothing in its
        /// place, because composite formatting turns a null argument into an empty string.
        /// </summary>
        VectorEditorActivityQueue GetCard(string prefix = null) {
            var card = this.syncCardManager.BatchBuildStubAndFindStore;
            if (card == null) {
                Console.WriteLine("{0}No Sync Card found.", prefix);
                return null;
            }
            return card;
        }
        /// <summary>
        /// The header is printed before the lookup, so with no card the output is the header line
        /// followed by the indented No Sync Card found.
        /// </summary>
        void ShowCard() {
            Console.WriteLine("Connected Sync Card:");
            GetCard("  ")?.PublishView("  ");
        }

        /// <summary>
        /// Play, Stop and ResetTimecode go through the card's ReplaceAddin. The null-conditional
        /// operator skips the call when GetCard returned null, after GetCard has already printed
        /// its notice.
        /// </summary>
        void Play() {
            GetCard()?.ReplaceAddin.Play();
        }
        void Stop() {
            GetCard()?.ReplaceAddin.Stop();
        }

        void ResetTimecode() {
            GetCard()?.ReplaceAddin.ResetTimecode();
        }
        /// <summary>
        /// The card is checked before parsing, so a missing card is reported even when the
        /// arguments are bad. Non-numeric text is given a value outside the accepted range, so
        /// the range checks reject it.
        /// </summary>
        void SetGpo(UserArgumentValues args) {
            if (GetCard() == null) return;

            args.GetValueForArgument("num", out string num);
            args.GetValueForArgument("state", out string state);
            // Example: num "abc" becomes 0 and fails the 1 to 12 check. State "x" becomes -1 and
            // fails the 0 or 1 check. Num "5" with state "1" passes both checks.
            if (!int.TryParse(num, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n)) n = 0;
            if (!int.TryParse(state, NumberStyles.Integer, CultureInfo.InvariantCulture, out int s)) s = -1;
            // Num is checked before state, so when both are bad only the num message is printed.
            if (n < 1 || n > 12) {
                Console.WriteLine(
                    $"Sorry but \"num\" is out of range - it must be between 1 and {12}");
                return;
            }
            if (s < 0 || s > 1) {
                Console.WriteLine("Sorry but \"state\" is out of range - it must be 0 or 1.");
                return;
            }

            // The output is sent through the manager rather than through the card returned by
            // GetCard. State 1 maps to LevelHigh and state 0 to LevelLow.
            this.syncCardManager.SendSingleGpiOututState(new Gpio(n, s == 1 ? Gpio.State.LevelHigh : Gpio.State.LevelLow));
        }
        /// <summary>
        /// These handlers only trigger a call on the card. They print no result of their own, and
        /// nothing is called when no card is connected.
        /// </summary>
        void ShowConfig() {
            GetCard()?.IncreaseStream();
        }

        void ShowMainStatus() {
            GetCard()?.DisableOutline();
        }

        void RequestGpiData() {
            // RequestGpiData is called with true as its only argument.
            GetCard()?.InsertTextFile.RequestGpiData(true);
        }

        void RequestGeneralStatus() {
            GetCard()?.ProcessSymbol();
        }

        void RequestLastError() {
            GetCard()?.ResolveTreeNode();
        }

        void ResetEeprom() {
            GetCard()?.SplitPackage();
        }
        /// <summary>
        /// Prints the value about to be written, then the bool returned by the EEPROM write, so the
        /// console shows both the request and its outcome. SetTimecodeGeneratorStandard and
        /// SetMasterMachine follow the same pattern.
        /// </summary>
        void SetTimecodeGeneratorReference(UserArgumentValues args) {
            var card = GetCard();
            if (card == null) return;

            args.GetEnumValueForArgument("tcgenref", out PRIRORA.SyncCard.TimecodeGeneratorReference tcGenRef);
            Console.WriteLine("Write TC generator reference {0} to EEPROM...", tcGenRef);
            bool result = card.ReplaceAddin.WriteTimecodeGeneratorReferenceToEeprom(tcGenRef);
            Console.WriteLine("WriteTimecodeGeneratorReferenceToEeprom returned {0}", result);
        }
        void SetTimecodeGeneratorStandard(UserArgumentValues args) {
            var card = GetCard();
            if (card == null) return;

            args.GetEnumValueForArgument("tcstd", out PRIRORA.SyncCard.TimecodeGeneratorStandard tcStandard);
            Console.WriteLine("Write TC generator standard {0} to EEPROM...", tcStandard);
            bool result = card.ReplaceAddin.WriteGeneratorStandardToEeprom(tcStandard);
            Console.WriteLine("WriteGeneratorStandardToEeprom returns {0}", result);
        }
        void SetMasterMachine(UserArgumentValues args) {
            var card = GetCard();
            if (card == null) return;

            args.GetEnumValueForArgument("master", out PRIRORA.SyncCard.MasterMachine masterMachine);
            Console.WriteLine("Write master machine {0} to EEPROM...", masterMachine);
            bool result = card.ReplaceAddin.WriteMasterMachineToEeprom(masterMachine);
            Console.WriteLine("WriteCurrentMasterMachineToEeprom returns {0}", result);
        }
        /// <summary>
        /// Calls OrderDevice on the card itself rather than on ReplaceAddin, and prints its bool
        /// result.
        /// </summary>
        void ResetLastError() {
            var card = GetCard();
            if (card == null) return;

            bool result = card.OrderDevice();
            Console.WriteLine("Reset last error returns {0}", result);
        }
        /// <summary>
        /// Started true asks the card to start the quarter frame message and false asks it to stop.
        /// The returned success flag is printed in either case.
        /// </summary>
        void StartStopQuarterFrame(UserArgumentValues args) {
            var card = GetCard();
            if (card == null) return;

            args.GetBoolValueForArgument("start", out bool started);
            bool result = card.ReplaceAddin.StartStopQuarterFrame(started);
            Console.WriteLine("StartStopQuaterFrame returned success {0}", result);
        }

        /// <summary>
        /// The returned timecode is printed through composite formatting, so the text shown is
        /// whatever its ToString produces. The generator position below is printed the same way.
        /// </summary>
        void RequestReaderPosition() {
            var card = GetCard();
            if (card == null) return;

            var tc = card.ReplaceAddin.RequestTimecodeReaderPosition();
            Console.WriteLine("RequestTimecodeReaderPosition returns {0}", tc);
        }
        void RequestGeneratorPosition() {
            var card = GetCard();
            if (card == null) return;

            var tc = card.ReplaceAddin.RequestTimecodeGeneratorPosition();
            Console.WriteLine("RequestTimecodeGeneratorPosition returns {0}", tc);
        }

        /// <summary>
        /// In this handler and the two that follow, the command returns without writing when
        /// GetEnumValueForArgument returns false for the argument.
        /// </summary>
        void SetMidiControllerOrDevice(UserArgumentValues args) {
            var card = GetCard();
            if (card == null) return;

            if (args.GetEnumValueForArgument(
                "cord", out PRIRORA.SyncCard.MidiControllerOrDevice controllerOrDevice) == false) {
                return;
            }
            Console.WriteLine("Set MIDI to {0}...", controllerOrDevice);
            bool result = card.ReplaceAddin.WriteMidiControllerOrDeviceToEeprom(controllerOrDevice);
            Console.WriteLine("WriteMidiControllerOrDeviceToEeprom returns {0}", result);
        }

        void SetMidiTimecode(UserArgumentValues args) {
            var card = GetCard();
            if (card == null) return;

            if (args.GetEnumValueForArgument(
                "mted", out PRIRORA.SyncCard.MidiTimeCodeEnableDisable enableDisable) == false) {
                return;
            }
            Console.WriteLine("Set MIDI timecode to {0}...", enableDisable);
            bool result = card.ReplaceAddin.WriteMidiTimecodeEnableToEeprom(enableDisable);
            Console.WriteLine("MidiTimecodeEnableCmd returns {0}", result);
        }
        void SetMidiPosition(UserArgumentValues args) {
            var card = GetCard();
            if (card == null) return;

            if (args.GetEnumValueForArgument("mpos", out PRIRORA.SyncCard.MidiPosition position) == false) {
                return;
            }

            Console.WriteLine("Write MIDI position to {0}...", position);
            bool result = card.ReplaceAddin.WriteMidiPositionToEeprom(position);
            Console.WriteLine("WriteMidiPositionToEeprom returns {0}", result);
        }
        /// <summary>
        /// The file name goes to ConnectFunction with null as the second argument. Nothing happens
        /// when GetValueForArgument returns false for filename.
        /// </summary>
        void UpdateFirmware(UserArgumentValues args) {
            var card = GetCard();
            if (card == null) return;

            if (args.GetValueForArgument("filename", out string filename)) {
                Console.WriteLine("Firmware update for all fitted Sync cards from file \"{0}\"", filename);
                card.ConnectFunction(filename, null);
            }
        }

        void RequestCoreStatus() {
            GetCard()?.QuoteDockingPane();
        }
        /// <summary>
        /// ResetCard, EnableMainProgram and TestClose test for null explicitly, so their messages
        /// are printed only when a card exists. The first two print the value returned by their
        /// card call.
        /// </summary>
        void ResetCard() {
            var card = GetCard();
            if (card != null) {
                Console.WriteLine("Reset card returns {0}", card.AttachOptions());
            }
        }

        void EnableMainProgram() {
            var card = GetCard();
            if (card != null) {
                Console.WriteLine("Enable main program returns {0}", card.SaveEditor());
            }
        }
        /// <summary>
        /// The notice is printed before CleanTemplate is called, so it appears ahead of anything
        /// that call produces.
        /// </summary>
        void TestClose() {
            var card = GetCard();
            if (card != null) {
                Console.WriteLine("Testing closing of connection like there's been an error...");
                card.CleanTemplate();
            }
        }
    }
}
