/*
 * Registers a "SYNCcard" command level with the singleton interpreter as soon as an instance is
 * constructed, mapping each command name to a private handler. OpenCmd and CloseCmd drive the
 * Discovery singleton directly. The other handlers fetch the current card through GetSyncCard,
 * which reads the manager's CopyToolbar and prints a notice when it is null. They then forward to
 * the card, or to its CloseActivator, and most print the returned result. Only the GPO command
 * goes back through the manager, after range-checking both of its arguments.
 */
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.UtilsLib;
using PRIRORA.SyncCard;
using SyncCard;
using System;
using PRIRORA.SerialFramework;
using System.Globalization;

namespace SyncCard
{
    internal class PluginServiceEditorSerializer
    {
        #region Constructor

        /// <summary>
        /// The manager is stored before ReplaceBuilder runs. It is not checked for null, and every
        /// card command reads it through GetSyncCard.
        /// </summary>
        public PluginServiceEditorSerializer(PRIRORA.SyncCard.SyncCardManager parentUri)
        {
            this.syncCardManager = parentUri;

            // Set up Sync Card commands
            ReplaceBuilder();
        }

        #endregion

        #region Private variables

        /// <summary>
        /// This is the only source of the card object and the target for GPO output. It is set
        /// once, in the constructor.
        /// </summary>
        private readonly PRIRORA.SyncCard.SyncCardManager syncCardManager;

        #endregion

        #region Interpreter commands

        /// <summary>
        /// Set up all the commands</summary>
        private void ReplaceBuilder()
        {
            // Create command level
            CmdLevel cmdLevel = new CmdLevel("SYNCcard", "Sync Card commands");
            // Each Cmd pairs a name and help text with a handler. Commands declared with
            // MandatoryArgument entries take a UserArgumentValues handler, and the others take a
            // parameterless one.
            cmdLevel.AddCmd(new Cmd("OPEN", "Start thread which opens sync card if not already running",
                OpenCmd));
            cmdLevel.AddCmd(new Cmd("CLOSE", "Close all sync cards and stop the open thread",
                CloseCmd));
            cmdLevel.AddCmd(new Cmd("Show", "Show information on the connected Sync Card",
                ShowCmd));
            cmdLevel.AddCmd(new Cmd("Play", "Send Play command to master",
                PlayCmd));
            cmdLevel.AddCmd(new Cmd("Stop", "Send Stop command to master",
                StopCmd));
            cmdLevel.AddCmd(new Cmd("ResetTimecode", "Send 00:00:00:00 timecode to master",
                ResetTimecodeCmd));
            cmdLevel.AddCmd(new Cmd("GPO", "Set GPO # high or low", SetGpoCmd,
                new MandatoryArgument("num", "GPO number"),
                new MandatoryArgument("state", "0 or 1")));
            cmdLevel.AddCmd(new Cmd("Config", "Show config data", ShowConfigCmd));
            cmdLevel.AddCmd(new Cmd("Main", "Show main status", ShowMainCmd));
            cmdLevel.AddCmd(new Cmd("RGpi", "Request GPI Data", RequestGpiCmd));
            cmdLevel.AddCmd(new Cmd("RGStatus", "Request General Status", RequestGeneralStatusCmd));
            cmdLevel.AddCmd(new Cmd("RError", "Request last error message", RequestErrorCmd));
            cmdLevel.AddCmd(new Cmd("REEprom", "Reset EEprom & set factory defaults", ResetEepromCmd));
            cmdLevel.AddCmd(new Cmd("SETTcgenref", "Set timecode generator reference in config data EEPROM", SetTcGenRefCmd,
                new MandatoryArgument("tcgenref", "TC Ref: Xtal, Video, Ltc, or Mtc")));
            cmdLevel.AddCmd(new Cmd("SETStd", "Set timecode generator standard in config data EEPROM", SetTcStdCmd,
                new MandatoryArgument("tcstd", "TC Std: EbuPal, Smpte, Film or SmpteDrop")));
            cmdLevel.AddCmd(new Cmd("SETMaster", "Set the current master machine in config data EEPROM", SetMasterCmd,
                new MandatoryArgument("master", "Master: Rs422, Midi, Reader or Generator")));
            cmdLevel.AddCmd(new Cmd("RESerror", "Reset the last error flag", ResetErrorCmd));
            cmdLevel.AddCmd(new Cmd("QStartstop", "Start or stop the quarter frame message", QuarterFrameStartStopCmd,
                new MandatoryArgument("start", "Start or stop? t for start, f for stop.")));
            cmdLevel.AddCmd(new Cmd("RReader", "Request timecode reader position", RequestReaderCmd));
            cmdLevel.AddCmd(new Cmd("RGEnerator", "Request timecode generator position", RequestGeneratorCmd));
            cmdLevel.AddCmd(new Cmd("Midicondev", "Set MIDI controller or device", MidiControllerOrDeviceCmd,
                new MandatoryArgument("cord", "Controller or Device")));
            cmdLevel.AddCmd(new Cmd("MIDITimecode", "Enable or disable MIDI timecode", MidiTimecodeCmd,
                new MandatoryArgument("mted", "Enable or Disable")));
            cmdLevel.AddCmd(new Cmd("MIDIPos", "Set MIDI position mode", MidiPositionCmd,
                new MandatoryArgument("mpos", "Midi position mode: MtcFull or MtcLocate")));
            cmdLevel.AddCmd(new Cmd("UPdate", "Perform firmware update", UpdateFirmwareCmd,
                new MandatoryArgument("filename", "Full file path of file to use")));
            cmdLevel.AddCmd(new Cmd("CORE", "Request core status", CoreStatusCmd));
            cmdLevel.AddCmd(new Cmd("ResetCard", "Send card a reset message", ResetCardCmd));
            cmdLevel.AddCmd(new Cmd("ENablemain", "Send enable main program command to card", EnableMainCmd));
            cmdLevel.AddCmd(new Cmd("TestClose", "Test closing of connection in response to fake error", TestCloseCmd));
            
            // Add to interpreter
            Singleton<Interp>.Instance.AddCmd(cmdLevel);
        }

        private void OpenCmd()
        {
            // This uses the Discovery singleton rather than the manager, so it works even when no
            // card has been found yet.
            Singleton<Discovery>.Instance.Start();
        }

        private void CloseCmd()
        {
            // This also goes through Discovery only, so it needs no connected card.
            Singleton<Discovery>.Instance.Stop();
        }

        private IconOptionsEditorSerializer GetSyncCard(string prefix = null)
        {
            // A null CopyToolbar means there is no card to act on. Callers must handle the null
            // return, which they do with null-conditional calls or early returns.
            var syncCard = this.syncCardManager.CopyToolbar;
            if (syncCard == null)
            {
                // A null prefix formats as an empty string, so callers that pass no prefix get the
                // message unindented.
                Console.WriteLine("{0}No Sync Card found.", prefix);
                return null;
            }
            return syncCard;
        }

        private void ShowCmd()
        {
            Console.WriteLine("Connected Sync Card:");
            // The two-space prefix nests the "No Sync Card found." line under the header, and
            // OrderAssistant gets the same indent for its output.
            IconOptionsEditorSerializer syncCard = GetSyncCard("  ");
            syncCard?.OrderAssistant("  ");
        }

        private void ResetTimecodeCmd()
        {
            // With no card, the null-conditional call skips the action, and only GetSyncCard's
            // notice is printed.
            GetSyncCard()?.CloseActivator.ResetTimecode();
        }

        private void PlayCmd()
        {
            GetSyncCard()?.CloseActivator.Play();
        }

        private void StopCmd()
        {
            GetSyncCard()?.CloseActivator.Stop();
        }

        /// <summary>
        /// Set GPO
        /// </summary>
        /// <param name="args">User arguments passed with command.</param>
        private void SetGpoCmd(UserArgumentValues args)
        {
            // The early return means the arguments are not read at all when no card is present.
            var syncCard = GetSyncCard();
            if (syncCard == null)
                return;

            // Get user values
            args.GetValueForArgument("num", out string strNum);
            args.GetValueForArgument("state", out string strState);

            // Convert to numbers
            if (!int.TryParse(strNum, NumberStyles.Integer, CultureInfo.InvariantCulture, out int num))
                num = 0;
            // An unparseable state becomes -1, so text such as "on" fails the 0-or-1 check rather
            // than being treated as low.
            if (!int.TryParse(strState, NumberStyles.Integer, CultureInfo.InvariantCulture, out int state))
                state = -1;
            
            // Range check
            if (num < 1 || num > 12)
            {
                Console.WriteLine(string.Format("Sorry but \"num\" is out of range - it must be between 1 and {0}", 12));
                return;
            }
            // Only 0 and 1 are accepted, so a value such as 2 is reported and nothing is sent.
            if (state < 0 || state > 1)
            {
                Console.WriteLine("Sorry but \"state\" is out of range - it must be 0 or 1.");
                return;
            }
            
            // Set tally
            syncCardManager.SendSingleGpiOututState(new Gpio(num, state == 1 ? Gpio.State.True : Gpio.State.False));
        }

        private void ShowConfigCmd()
        {
            GetSyncCard()?.InsertFunction();
        }

        private void ShowMainCmd()
        {
            GetSyncCard()?.UncheckReference();
        }

        private void RequestGpiCmd()
        {
            // The GPI request goes through the card's CheckWindow member rather than
            // CloseActivator.
            GetSyncCard()?.CheckWindow.RequestGpiData(true);
        }

        private void RequestGeneralStatusCmd()
        {
            GetSyncCard()?.ReplacePath();
        }
        
        private void RequestErrorCmd()
        {
            GetSyncCard()?.OpenActivity();
        }

        private void ResetEepromCmd()
        {
            GetSyncCard()?.UpdateActivity();
        }

        /// <summary>
        /// Set timecode generator reference
        /// </summary>
        /// <param name="args">User arguments passed with command.</param>
        private void SetTcGenRefCmd(UserArgumentValues args)
        {
            var syncCard = GetSyncCard();
            if (syncCard == null)
                return;
            
            // Get timecode generator reference to set
            args.GetEnumValueForArgument<TimecodeGeneratorReference>("tcgenref", out var reference);

            // Call the function to write the reference to EEPROM
            Console.WriteLine("Write TC generator reference {0} to EEPROM...", reference);
            // The EEPROM write is made through CloseActivator, and its returned value is printed
            // unchanged on the next line.
            var success = syncCard.CloseActivator.WriteTimecodeGeneratorReferenceToEeprom(reference);
            Console.WriteLine("WriteTimecodeGeneratorReferenceToEeprom returned {0}", success);
        }
        
        /// <summary>
        /// Set timecode generator standard
        /// </summary>
        /// <param name="args">User arguments passed with command.</param>
        private void SetTcStdCmd(UserArgumentValues args)
        {
            var syncCard = GetSyncCard();
            if (syncCard == null)
                return;

            // Get timecode generator standard to use
            args.GetEnumValueForArgument<TimecodeGeneratorStandard>("tcstd", out var standard);

            // Call the function to write the standard to EEPROM
            Console.WriteLine("Write TC generator standard {0} to EEPROM...", standard);
            // This follows the same pattern as the reference write: the parsed standard goes to
            // CloseActivator and the result is echoed.
            var success = syncCard.CloseActivator.WriteGeneratorStandardToEeprom(standard);
            Console.WriteLine("WriteGeneratorStandardToEeprom returns {0}", success);
        }

        /// <summary>
        /// Set master machine
        /// </summary>
        /// <param name="args">User arguments passed with command.</param>
        private void SetMasterCmd(UserArgumentValues args)
        {
            var syncCard = GetSyncCard();
            if (syncCard == null)
                return;

            // Get master to use
            args.GetEnumValueForArgument<MasterMachine>("master", out MasterMachine type);

            // Call the function to write the master machine to EEPROM
            Console.WriteLine("Write master machine {0} to EEPROM...", type);
            // The printed label names WriteCurrentMasterMachineToEeprom, but the call made is
            // WriteMasterMachineToEeprom.
            var success = syncCard.CloseActivator.WriteMasterMachineToEeprom(type);
            Console.WriteLine("WriteCurrentMasterMachineToEeprom returns {0}", success);
        }
        
        /// <summary>
        /// Reset last error
        /// </summary>
        private void ResetErrorCmd()
        {
            var syncCard = GetSyncCard();
            if (syncCard == null)
                return;

            // The error reset is called on the card itself, not on CloseActivator, and its bool
            // result is printed.
            bool success = syncCard.RemovePartition();
            Console.WriteLine("Reset last error returns {0}", success);     
        }

        /// <summary>
        /// Start or stop the quarter frame message
        /// </summary>
        /// <param name="args">User argument: do we start or stop QF message?</param>
        private void QuarterFrameStartStopCmd(UserArgumentValues args)
        {
            var syncCard = GetSyncCard();
            if (syncCard == null)
                return;

            // Get start or stop argument
            args.GetBoolValueForArgument("start", out var start);

            // Call function to start or stop quarter frame message
            var success = syncCard.CloseActivator.StartStopQuarterFrame(start);
            Console.WriteLine("StartStopQuaterFrame returned success {0}", success);
        }

        private void RequestReaderCmd()
        {
            var syncCard = GetSyncCard();
            if (syncCard == null)
                return;

            // Get reader position
            Timecode tc = syncCard.CloseActivator.RequestTimecodeReaderPosition();
            Console.WriteLine("RequestTimecodeReaderPosition returns {0}", tc);
        }

        private void RequestGeneratorCmd()
        {
            var syncCard = GetSyncCard();
            if (syncCard == null)
                return;

            // Get generator position
            Timecode tc = syncCard.CloseActivator.RequestTimecodeGeneratorPosition();
            Console.WriteLine("RequestTimecodeGeneratorPosition returns {0}", tc);
        }

        private void MidiControllerOrDeviceCmd(UserArgumentValues args)
        {
            var syncCard = GetSyncCard();
            // Because && short-circuits, the argument is parsed only when a card exists. If
            // parsing fails, nothing is printed and nothing is written.
            if (syncCard != null && args.GetEnumValueForArgument("cord", out MidiControllerOrDevice type))
            {
                Console.WriteLine("Set MIDI to {0}...", type);
                bool success = syncCard.CloseActivator.WriteMidiControllerOrDeviceToEeprom(type);
                Console.WriteLine("WriteMidiControllerOrDeviceToEeprom returns {0}", success);
            }
        }

        /// <summary>
        /// Enable/disable midi timecode
        /// </summary>
        /// <param name="args">User arguments passed with command.</param>
        private void MidiTimecodeCmd(UserArgumentValues args)
        {
            var syncCard = GetSyncCard();
            // As with the controller or device command, the write happens only when a card is
            // present and "mted" parses to the enum.
            if (syncCard != null && args.GetEnumValueForArgument<MidiTimeCodeEnableDisable>("mted", out var enable))
            {
                Console.WriteLine("Set MIDI timecode to {0}...", enable);
                bool success = syncCard.CloseActivator.WriteMidiTimecodeEnableToEeprom(enable);
                Console.WriteLine("MidiTimecodeEnableCmd returns {0}", success);
            }
        }

        private void MidiPositionCmd(UserArgumentValues args)
        {
            var syncCard = GetSyncCard();
            // The "mpos" argument must parse as a MidiPosition before anything is printed or
            // written.
            if (syncCard != null && args.GetEnumValueForArgument<MidiPosition>("mpos", out var position))
            {
                Console.WriteLine("Write MIDI position to {0}...", position);
                bool success = syncCard.CloseActivator.WriteMidiPositionToEeprom(position);
                Console.WriteLine("WriteMidiPositionToEeprom returns {0}", success);
            }
        }

        /// <summary>
        /// Update firmware on sync cards
        /// </summary>
        /// <param name="args">User arguments passed with command.</param>
        private void UpdateFirmwareCmd(UserArgumentValues args)
        {
            var syncCard = GetSyncCard();
            // The file name is read only when a card exists, and a failed read skips the update
            // and its message.
            if (syncCard != null && args.GetValueForArgument("filename", out var sFileName))
            {
                Console.WriteLine("Firmware update for all fitted Sync cards from file \"{0}\"", sFileName);
                // The full path from the argument is handed to the card's SearchBookmark as given.
                syncCard.SearchBookmark(sFileName);
            }
        }

        private void CoreStatusCmd()
        {
            // This prints nothing itself; any output comes from the card's FreeServer.
            GetSyncCard()?.FreeServer();
        }

        private void ResetCardCmd()
        {
            var syncCard = GetSyncCard();
            if (syncCard != null)
            {
                // The card's SortGroup is called inside the format call, so its return value is
                // what gets printed.
                Console.WriteLine("Reset card returns {0}", syncCard.SortGroup());
            }
        }
        
        private void EnableMainCmd()
        {
            var syncCard = GetSyncCard();
            if (syncCard != null)
            {
                // ClosePackage runs as part of building the message, and its result is printed.
                Console.WriteLine("Enable main program returns {0}", syncCard.ClosePackage());
            }
        }
        
        /// <summary>
        /// Do a trivial operation which will test the code that closes the connection in response to an error being present in the
        /// data read back.
        /// </summary>
        private void TestCloseCmd()
        {
            var syncCard = GetSyncCard();
            if (syncCard != null)
            {
                Console.WriteLine("Testing closing of connection like there's been an error...");
                // The header line is printed before AddSelection runs, so it appears even if the
                // call does nothing visible.
                syncCard.AddSelection();
            }
        }

        #endregion
    }
}
