/*
 * Sets up a console command level for the connected sync card and adds it to the interpreter
 * singleton while the object is being constructed. Each command is bound to a private handler
 * here. OPEN and CLOSE start and stop the Discovery singleton directly. Every other handler first
 * calls GetHelper, which reads the manager's HideEmulator and prints a warning when there is none.
 * The handler then either stops, or forwards to that helper or its ReducePlugin and usually prints
 * what the call returned. GPO checks its arguments and sends through the manager itself. Handlers
 * read their arguments by the names given to MandatoryArgument at registration.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.SyncCard;
using PRIRORA.UtilsLib;

namespace SyncCard
{
    /// <summary>
    /// Instance of this class is permanently linked to a SyncCardManager.
    /// It registers the console commands that operate on the connected sync card.
    /// </summary>
    class ClientHelperDatabaseEditor
    {
        /// <summary>
        /// The manager passed in at construction. GetHelper takes the current helper from it on
        /// every command, so a card that appears or disappears after registration is picked up by
        /// the next command.
        /// </summary>
        private readonly SyncCardManager syncCardManager;


        public ClientHelperDatabaseEditor(SyncCardManager syncCardManager)
        {
            this.syncCardManager = syncCardManager;

            // Registration happens in the constructor, so the commands become available as soon as
            // this object is created.
            this.RegisterCommands();
        }

        private void RegisterCommands()
        {
            // The argument names passed to MandatoryArgument below must match the strings the
            // handlers later look up. For example, "num" and "state" here are what GpoCommand
            // reads back.
            var cmdLevel = new CmdLevel("SYNCcard", "Sync Card commands");
            cmdLevel.AddCmd(new Cmd("OPEN", "Start thread which opens sync card if not already running", this.OpenCommand));
            cmdLevel.AddCmd(new Cmd("CLOSE", "Close all sync cards and stop the open thread", this.CloseCommand));
            cmdLevel.AddCmd(new Cmd("Show", "Show information on the connected Sync Card", this.ShowCommand));
            cmdLevel.AddCmd(new Cmd("Play", "Send Play command to master", this.PlayCommand));
            cmdLevel.AddCmd(new Cmd("Stop", "Send Stop command to master", this.StopCommand));
            cmdLevel.AddCmd(new Cmd("ResetTimecode", "Send 00:00:00:00 timecode to master", this.ResetTimecodeCommand));
            cmdLevel.AddCmd(new Cmd(
                               "GPO",
                               "Set GPO # high or low",
                               this.GpoCommand,
                               new MandatoryArgument("num", "GPO number"),
                               new MandatoryArgument("state", "0 or 1")));
            cmdLevel.AddCmd(new Cmd("Config", "Show config data", this.ConfigCommand));
            cmdLevel.AddCmd(new Cmd("Main", "Show main status", this.MainStatusCommand));
            cmdLevel.AddCmd(new Cmd("RGpi", "Request GPI Data", this.RequestGpiCommand));
            cmdLevel.AddCmd(new Cmd("RGStatus", "Request General Status", this.RequestGeneralStatusCommand));
            cmdLevel.AddCmd(new Cmd("RError", "Request last error message", this.RequestErrorCommand));
            cmdLevel.AddCmd(new Cmd("REEprom", "Reset EEprom & set factory defaults", this.ResetEepromCommand));
            cmdLevel.AddCmd(new Cmd(
                               "SETTcgenref",
                               "Set timecode generator reference in config data EEPROM",
                               this.SetGeneratorReferenceCommand, new MandatoryArgument("tcgenref", "TC Ref: Xtal, Video, Ltc, or Mtc")));
            cmdLevel.AddCmd(new Cmd(
                               "SETStd",
                               "Set timecode generator standard in config data EEPROM",
                               this.SetGeneratorStandardCommand, new MandatoryArgument("tcstd", "TC Std: EbuPal, Smpte, Film or SmpteDrop")));
            cmdLevel.AddCmd(new Cmd(
                               "SETMaster",
                               "Set the current master machine in config data EEPROM",
                               this.SetMasterCommand, new MandatoryArgument("master", "Master: Rs422, Midi, Reader or Generator")));
            cmdLevel.AddCmd(new Cmd("RESerror", "Reset the last error flag", this.ResetErrorCommand));
            cmdLevel.AddCmd(new Cmd(
                               "QStartstop",
                               "Start or stop the quarter frame message",
                               this.QuarterFrameCommand, new MandatoryArgument("start", "Start or stop? t for start, f for stop.")));
            cmdLevel.AddCmd(new Cmd("RReader", "Request timecode reader position", this.RequestReaderPositionCommand));
            cmdLevel.AddCmd(new Cmd("RGEnerator", "Request timecode generator position", this.RequestGeneratorPositionCommand));
            cmdLevel.AddCmd(new Cmd("Midicondev", "Set MIDI controller or device", this.MidiControllerOrDeviceCommand,
                                    new MandatoryArgument("cord", "Controller or Device")));
            cmdLevel.AddCmd(new Cmd("MIDITimecode", "Enable or disable MIDI timecode", this.MidiTimecodeCommand,
                                    new MandatoryArgument("mted", "Enable or Disable")));
            cmdLevel.AddCmd(new Cmd("MIDIPos", "Set MIDI position mode", this.MidiPositionCommand,
                                    new MandatoryArgument("mpos", "Midi position mode: MtcFull or MtcLocate")));
            cmdLevel.AddCmd(new Cmd(
                               "UPdate",
                               "Perform firmware update",
                               this.UpdateCommand, new MandatoryArgument("filename", "Full file path of file to use")));

            cmdLevel.AddCmd(new Cmd("CORE", "Request core status", this.CoreStatusCommand));
            cmdLevel.AddCmd(new Cmd("ResetCard", "Send card a reset message", this.ResetCardCommand));
            cmdLevel.AddCmd(new Cmd("ENablemain", "Send enable main program command to card", this.EnableMainCommand));

            cmdLevel.AddCmd(new Cmd("TestClose", "Test closing of connection in response to fake error", this.TestCloseCommand));

            // Adds the whole level to the shared interpreter at once. Commands added to cmdLevel
            // after this line would not be part of what was registered here.
            Singleton<Interp>.Instance.AddCmd(cmdLevel);
        }

        /// <summary>
        /// Command function - allow discovery of sync cards to progress
        /// </summary>
        private void OpenCommand()
        {
            // Does not use GetHelper, so it works when no card has been found yet.
            Singleton<Discovery>.Instance.Start();
        }


        /// <summary>
        /// Command function - prevent discovery of sync cards
        /// </summary>
        private void CloseCommand()
        {
            // Like OpenCommand, this needs no connected card and acts on the shared Discovery
            // instance.
            Singleton<Discovery>.Instance.Stop();
        }


        /// <summary>
        /// Helper function intended to be called at top of every command function.
        /// Returns appropriate sync card helper, or null.  Prints a warning to console if null is returned.
        /// </summary>
        /// <param name="cmdName">Prefix string to print to console if null is returned.</param>
        /// <returns>The sync card helper, or null if no sync card was found.</returns>
        private PartitionFactoryDatabaseEditor GetHelper(string cmdName = null)
        {
            // Reads the property once into a local, so the null check and the returned value refer
            // to the same object.
            var emulator = this.syncCardManager.HideEmulator;
            if (emulator == null)
            {
                // cmdName is placed in front of the message. With the default null it formats as
                // nothing, so the plain "No Sync Card found." is printed. ShowCommand passes two
                // spaces so the warning is indented under its header.
                Console.WriteLine("{0}No Sync Card found.", cmdName);
                return null;
            }
            return emulator;
        }


        private void ShowCommand()
        {
            Console.WriteLine("Connected Sync Card:");

            // The header is printed first, so it appears even when no card is connected, followed
            // by the indented warning.
            var helper = this.GetHelper("  ");
            if (helper != null)
            {
                helper.SaveTreeNode("  ");
            }
        }

        private void PlayCommand()
        {
            // The null-conditional operator skips the whole chain, including ReducePlugin, when
            // GetHelper returned null. GetHelper has already printed the warning.
            this.GetHelper()?.ReducePlugin.Play();
        }


        private void StopCommand()
        {
            this.GetHelper()?.ReducePlugin.Stop();
        }


        private void ResetTimecodeCommand()
        {
            this.GetHelper()?.ReducePlugin.ResetTimecode();
        }


        private void GpoCommand(UserArgumentValues arguments)
        {
            var manager = this.GetHelper();
            if (manager != null)
            {
                string numberString;
                // The value is read without checking whether the argument was found. A missing
                // value goes to TryParse and is then handled like non-numeric text.
                arguments.GetValueForArgument("num", out numberString);

                string stateString;
                arguments.GetValueForArgument("state", out stateString);

                // Non-numeric text such as "a" is given a value outside the accepted range, which
                // then fails the range check below.
                if (!int.TryParse(numberString, out var number))
                    number = 0;
                if (!int.TryParse(stateString, out var state))
                    state = -1;
                // The number must be 1 to 12. For example, "num" = "13" prints the range message
                // and returns, while "3" passes on to the state check.
                if (number < 1 || number > 12)
                {
                    Console.WriteLine("Sorry but \"num\" is out of range - it must be between 1 and {0}", 12);
                    return;
                }
                // Only 0 and 1 are accepted. A failed parse gives -1, which lands here.
                if (state < 0 || state > 1)
                {
                    Console.WriteLine("Sorry but \"state\" is out of range - it must be 0 or 1.");
                    return;
                }

                // The helper is used only to confirm that a card is present; the GPO state is sent
                // through the manager. With "num" = "3" and "state" = "1" this sends Gpio(3,
                // High), and "state" = "0" gives Low.
                this.syncCardManager.SendSingleGpiOututState(new Gpio(number, state == 1 ? Gpio.State.High : Gpio.State.Low));
            }
        }

        private void ConfigCommand()
        {
            // Like the other one-line handlers, this does nothing more after GetHelper's warning
            // when no card is connected.
            this.GetHelper()?.PrintPane();
        }


        private void MainStatusCommand()
        {
            this.GetHelper()?.SortXmlFile();
        }


        private void RequestGpiCommand()
        {
            // Passes true to RequestGpiData, a fixed value the console user cannot change.
            this.GetHelper()?.AddEmulator.RequestGpiData(true);
        }


        private void RequestGeneralStatusCommand()
        {
            this.GetHelper()?.RegisterEmulator();
        }

        private void RequestErrorCommand()
        {
            this.GetHelper()?.SortStore();
        }


        private void ResetEepromCommand()
        {
            this.GetHelper()?.ViewForm();
        }


        private void SetGeneratorReferenceCommand(UserArgumentValues arguments)
        {
            var manager = this.GetHelper();
            if (manager != null)
            {
                TimecodeGeneratorReference reference;
                arguments.GetEnumValueForArgument("tcgenref", out reference);

                // The chosen value is printed before the write and the write's return value after
                // it, so the console shows both the request and its outcome.
                Console.WriteLine("Write TC generator reference {0} to EEPROM...", reference);

                var returnValue = manager.ReducePlugin.WriteTimecodeGeneratorReferenceToEeprom(reference);

                Console.WriteLine("WriteTimecodeGeneratorReferenceToEeprom returned {0}", returnValue);
            }
        }


        private void SetGeneratorStandardCommand(UserArgumentValues arguments)
        {
            var manager = this.GetHelper();
            if (manager != null)
            {
                TimecodeGeneratorStandard standard;
                arguments.GetEnumValueForArgument("tcstd", out standard);

                Console.WriteLine("Write TC generator standard {0} to EEPROM...", standard);

                // The same print-write-print pattern as the reference command, here for the
                // standard parsed from "tcstd".
                var returnValue = manager.ReducePlugin.WriteGeneratorStandardToEeprom(standard);

                Console.WriteLine("WriteGeneratorStandardToEeprom returns {0}", returnValue);
            }
        }


        private void SetMasterCommand(UserArgumentValues arguments)
        {
            var helper = this.GetHelper();
            if (helper != null)
            {
                MasterMachine master;
                arguments.GetEnumValueForArgument("master", out master);

                Console.WriteLine("Write master machine {0} to EEPROM...", master);

                // The master parsed from the "master" argument is written through ReducePlugin
                // like the other EEPROM settings.
                var returnValue = helper.ReducePlugin.WriteMasterMachineToEeprom(master);

                Console.WriteLine("WriteCurrentMasterMachineToEeprom returns {0}", returnValue);
            }
        }


        private void ResetErrorCommand()
        {
            var manager = this.GetHelper();
            if (manager != null)
            {
                // CleanLine is called on the helper itself rather than on ReducePlugin, and its
                // result is printed.
                var returnValue = manager.CleanLine();

                Console.WriteLine("Reset last error returns {0}", returnValue);
            }
        }

        private void QuarterFrameCommand(UserArgumentValues arguments)
        {
            var helper = this.GetHelper();
            if (helper != null)
            {
                bool startQuaterFrame;
                // The parsed bool is passed straight through: true starts the quarter frame
                // message and false stops it.
                arguments.GetBoolValueForArgment("start", out startQuaterFrame);

                var success = helper.ReducePlugin.StartStopQuaterFrame(startQuaterFrame);

                Console.WriteLine("StartStopQuaterFrame returned success {0}", success);
            }
        }

        private void RequestReaderPositionCommand()
        {
            var manager = this.GetHelper();
            if (manager != null)
            {
                // The position comes back from the plugin and is printed with its default string
                // formatting.
                var tc = manager.ReducePlugin.RequestTimecodeReaderPosition();
                Console.WriteLine("RequestTimecodeReaderPosition returns {0}", tc);
            }
        }


        private void RequestGeneratorPositionCommand()
        {
            var manager = this.GetHelper();
            if (manager != null)
            {
                var tc = manager.ReducePlugin.RequestTimecodeGeneratorPosition();
                Console.WriteLine("RequestTimecodeGeneratorPosition returns {0}", tc);
            }
        }


        private void MidiControllerOrDeviceCommand(UserArgumentValues arguments)
        {
            var helper = this.GetHelper();
            MidiControllerOrDevice cord;
            // The && short-circuits: with no card the argument is never read. The write runs only
            // when the enum parse reports success, and otherwise nothing beyond GetHelper's
            // warning is printed.
            if (helper != null && arguments.GetEnumValueForArgument("cord", out cord))
            {
                Console.WriteLine("Set MIDI to {0}...", cord);

                var returnValue = helper.ReducePlugin.WriteMidiControllerOrDeviceToEeprom(cord);

                Console.WriteLine("WriteMidiControllerOrDeviceToEeprom returns {0}", returnValue);
            }
        }


        private void MidiTimecodeCommand(UserArgumentValues arguments)
        {
            var helper = this.GetHelper();
            MidiTimeCodeEnableDisable mted;
            // Same gating as the controller/device command. Both the card and a parsed "mted"
            // value are needed before anything is written.
            if (helper != null && arguments.GetEnumValueForArgument("mted", out mted))
            {
                Console.WriteLine("Set MIDI timecode to {0}...", mted);

                var returnValue = helper.ReducePlugin.WriteMidiTimecodeEnableToEeprom(mted);

                Console.WriteLine("MidiTimecodeEnableCmd returns {0}", returnValue);
            }
        }


        private void MidiPositionCommand(UserArgumentValues arguments)
        {
            var helper = this.GetHelper();
            MidiPosition mpos;
            // Same gating pattern, applied to the "mpos" argument.
            if (helper != null && arguments.GetEnumValueForArgument("mpos", out mpos))
            {
                Console.WriteLine("Write MIDI position to {0}...", mpos);

                var returnValue = helper.ReducePlugin.WriteMidiPositionToEeprom(mpos);

                Console.WriteLine("WriteMidiPositionToEeprom returns {0}", returnValue);
            }
        }


        private void UpdateCommand(UserArgumentValues arguments)
        {
            var manager = this.GetHelper();
            string filename;
            // The filename must be found as well as the card. The path is used as typed, with no
            // check that the file exists.
            if (manager != null && arguments.GetValueForArgument("filename", out filename))
            {
                Console.WriteLine("Firmware update for all fitted Sync cards from file \"{0}\"", filename);

                // The second argument is passed as null, and nothing is printed after the call.
                manager.GenerateProject(filename, null);
            }
        }

        private void CoreStatusCommand()
        {
            // The status request goes through the helper's OrderEditor. Any output comes from that
            // call, not from this handler.
            this.GetHelper()?.OrderEditor();
        }

        private void ResetCardCommand()
        {
            var manager = this.GetHelper();
            if (manager != null)
            {
                // The call is made inside the WriteLine arguments, so its result is printed on the
                // same line as the label.
                Console.WriteLine("Reset card returns {0}", manager.EditTeltanex());
            }
        }


        private void EnableMainCommand()
        {
            var manager = this.GetHelper();
            if (manager != null)
            {
                // Same inline call-and-print pattern as ResetCardCommand.
                Console.WriteLine("Enable main program returns {0}", manager.ReplaceDeployment());
            }
        }


        private void TestCloseCommand()
        {
            var manager = this.GetHelper();
            if (manager != null)
            {
                // The message is printed before SortPartition runs, so it appears even if that
                // call does not return normally.
                Console.WriteLine("Testing closing of connection like there's been an error...");

                manager.SortPartition();
            }
        }
    }
}
