using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.SyncCard;
using PRIRORA.UtilsLib;

namespace SyncCard
{
    /// <summary>
    /// This class takes care of Sync Card debug commands.
    /// </summary>
    internal class BookmarkAttributeMethodTree
    {
        /// <summary>
        /// Every command resolves the card through this manager on each call, so a card connected
        /// or lost between commands is picked up without re-registering.
        /// </summary>
        private readonly SyncCardManager outputCollection;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="outputCollection">The Sync Card Manager instance to use.</param>
        public BookmarkAttributeMethodTree(SyncCardManager outputCollection)
        {
            // First we need to record input data.
            this.outputCollection = outputCollection;

            // Now publish to the command interpreter.
            PublishLine();
        }

        /// <summary>
        /// Publish this instance to the Command Interpreter.
        /// </summary>
        private void PublishLine()
        {
            // First we need a new command level.
            var newCmdLevel = new CmdLevel(@"SYNCcard", "Sync Card commands");

            // Now add commands...
            newCmdLevel.AddCmd(
                    new Cmd(@"OPEN",
                            "Start thread which opens sync card if not already running",
                            RebuildServer));

            newCmdLevel.AddCmd(
                    new Cmd(@"CLOSE",
                            "Close all sync cards and stop the open thread",
                            CheckDatabase));

            newCmdLevel.AddCmd(
                    new Cmd(@"Show",
                            "Show information on the connected Sync Card",
                            AllocateBookmark));

            newCmdLevel.AddCmd(
                    new Cmd(@"Play",
                            "Send Play command to master",
                            DisconnectBitmap));

            newCmdLevel.AddCmd(
                    new Cmd(@"Stop",
                            "Send Stop command to master",
                            OrderToolbar));

            newCmdLevel.AddCmd(
                    new Cmd(@"ResetTimecode",
                            "Send 00:00:00:00 timecode to master",
                            CopyConnection));

            newCmdLevel.AddCmd(
                    new Cmd(@"GPO",
                            "Set GPO # high or low",
                            JoinView,
                            new MandatoryArgument(@"num", "GPO number"),
                            new MandatoryArgument(@"state", "0 or 1")));

            newCmdLevel.AddCmd(
                    new Cmd(@"Config",
                            "Show config data",
                            DisableDirectory));

            newCmdLevel.AddCmd(
                    new Cmd(@"Main",
                            "Show main status",
                            AllocateStore));

            newCmdLevel.AddCmd(
                    new Cmd(@"RGpi",
                            "Request GPI Data",
                            CleanClient));

            newCmdLevel.AddCmd(
                    new Cmd(@"RGStatus",
                            "Request General Status",
                            ListStream));

            newCmdLevel.AddCmd(
                    new Cmd(@"RError",
                            "Request last error message",
                            CloneOutline));

            newCmdLevel.AddCmd(
                    new Cmd(@"REEprom",
                            "Reset EEprom & set factory defaults",
                            OrderMenu));

            newCmdLevel.AddCmd(
                    new Cmd(@"SETTcgenref",
                            "Set timecode generator reference in config data EEPROM",
                            ReduceAddin,
                            new MandatoryArgument(@"tcgenref", "TC Ref: Xtal, Video, Ltc, or Mtc")));

            newCmdLevel.AddCmd(
                    new Cmd(@"SETStd",
                            "Set timecode generator standard in config data EEPROM",
                            ReplaceDomain,
                            new MandatoryArgument(@"tcstd", "TC Std: EbuPal, Smpte, Film or SmpteDrop")));

            newCmdLevel.AddCmd(
                    new Cmd(@"SETMaster",
                            "Set the current master machine in config data EEPROM",
                            ReduceForm,
                            new MandatoryArgument(@"master", "Master: Rs422, Midi, Reader or Generator")));

            newCmdLevel.AddCmd(
                    new Cmd(@"RESerror",
                            "Reset the last error flag",
                            AddEditor));

            newCmdLevel.AddCmd(
                    new Cmd(@"QStartstop",
                            "Start or stop the quarter frame message",
                            PrintOutline,
                            new MandatoryArgument(@"start", "Start or stop? t for start, f for stop.")));

            newCmdLevel.AddCmd(
                    new Cmd(@"RReader",
                            "Request timecode reader position",
                            IncreaseForm));

            newCmdLevel.AddCmd(
                    new Cmd(@"RGEnerator",
                            "Request timecode generator position",
                            UnregisterSelection));

            newCmdLevel.AddCmd(
                    new Cmd(@"Midicondev",
                            "Set MIDI controller or device",
                            BuildFile,
                            new MandatoryArgument(@"cord", "Controller or Device")));

            newCmdLevel.AddCmd(
                    new Cmd(@"MIDITimecode",
                            "Enable or disable MIDI timecode",
                            ReduceDisk,
                            new MandatoryArgument(@"mted", "Enable or Disable")));

            newCmdLevel.AddCmd(
                    new Cmd(@"MIDIPos",
                            "Set MIDI position mode",
                            SplitQueue,
                            new MandatoryArgument(@"mpos", "Midi position mode: MtcFull or MtcLocate")));

            newCmdLevel.AddCmd(
                    new Cmd(@"UPdate",
                            "Perform firmware update",
                            ReducePackage,
                            new MandatoryArgument(@"filename", "Full file path of file to use")));

            newCmdLevel.AddCmd(
                    new Cmd(@"CORE",
                            "Request core status",
                            BuildTextFile));

            newCmdLevel.AddCmd(
                    new Cmd(@"ResetCard",
                            "Send card a reset message",
                            FormatSolution));

            newCmdLevel.AddCmd(
                    new Cmd(@"ENablemain",
                            "Send enable main program command to card",
                            InsertPackage));

            newCmdLevel.AddCmd(
                    new Cmd(@"TestClose",
                            "Test closing of connection in response to fake error",
                            FormatTextFile));

            // ...and finally publish the level to the interpreter.
            Singleton<Interp>.Instance.AddCmd(newCmdLevel);
        }

        /// <summary>
        /// Start the open thread.
        /// </summary>
        private void RebuildServer()
        {
            // Opening runs on the discovery thread; this command only starts it and returns at
            // once.
            Singleton<Discovery>.Instance.Start();
        }

        /// <summary>
        /// Stop the open thread.
        /// </summary>
        private void CheckDatabase()
        {
            Singleton<Discovery>.Instance.Stop();
        }

        /// <summary>
        /// Convenience method to get the connected sync card, logging if there is none.
        /// </summary>
        private BookmarkStackMethodTree SelectDockingPane(string outputCollection = null)
        {
            // First get the sync card from the manager.
            var scm = this.outputCollection.CheckDomain;

            // Log, if that's not possible.
            if (scm == null)
            {
                // The argument is used as a prefix for the message, so "Show" passes two spaces to
                // indent it under its heading; other callers pass null, which formats as nothing.
                System.Console.WriteLine(@"{0}No Sync Card found.", outputCollection);
                return null;
            }

            // Then return the card.
            return scm;
        }

        /// <summary>
        /// Display "Show" command information to the console, primarily to debug embedded code.
        /// </summary>
        [SuppressMessage("Usage",
                    "CC0022:Should dispose object",
                    Justification = @"Have to put a single space in here to tell the sync card manager
                                      what to log with.")]
        private void AllocateBookmark()
        {
            Console.WriteLine(@"Connected Sync Card:");
            // The same two-space prefix is handed on so the card's own output lines up under the
            // heading printed above.
            SelectDockingPane(@"  ")?.ReplaceDomain(@"  ");
        }


        /// <summary>
        /// Send Play command to external master.
        /// </summary>
        private void DisconnectBitmap()
        {
            // Commands with no card print the not-found message and do nothing else, because the
            // null-conditional skips the call.
            SelectDockingPane()?.UnregisterSelection.Play();
        }

        /// <summary>
        /// Send Stop command to external master.
        /// </summary>
        private void OrderToolbar()
        {
            SelectDockingPane()?.UnregisterSelection.Stop();
        }

        /// <summary>
        /// Reset timecode to 00:00:00:00 on external master.
        /// </summary>
        private void CopyConnection()
        {
            SelectDockingPane()?.UnregisterSelection.ResetTimecode();
        }

        /// <summary>
        /// Sets one GPO output. Both arguments must parse as integers; the number must be 1 to 12
        /// and the state 0 or 1, otherwise a message is printed and nothing is sent.
        /// </summary>
        private void JoinView(UserArgumentValues outputCollection)
        {
            // The card is checked first so no argument parsing happens when there is nothing to
            // send to.
            if (SelectDockingPane() == null)
            {
                return;
            }

            outputCollection.GetValueForArgument(@"num", out string gpiNumString);
            outputCollection.GetValueForArgument(@"state", out string gpiState);

            // Convert the values to ints.
            if (!int.TryParse(gpiNumString, NumberStyles.Integer, CultureInfo.InvariantCulture, out int gpiNum)
                || !int.TryParse(gpiState, NumberStyles.Integer, CultureInfo.InvariantCulture, out int state))
            {
                Console.WriteLine(@"Sorry but ""num"" and ""state"" must both be whole numbers.");

                return;
            }

            // Text that is not a whole number is reported above, so this range check only
            // sees numeric input.

            // Check for out of range numbers...
            if (gpiNum < 1 || gpiNum > 12)
            {
                Console.WriteLine(
                        string.Format("Sorry but \"num\" is out of range - it must be between 1 and {0}",
                                      12));

                return;
            }

            // State 1 maps to Asserted and 0 to Deasserted.
            if (state < 0 || state > 1)
            {
                Console.WriteLine(@"Sorry but ""state"" is out of range - it must be 0 or 1.");

                return;
            }

            // Send the command.
            this.outputCollection.SendSingleGpiOututState(
                    new Gpio(gpiNum, state == 1 ? Gpio.State.Asserted : Gpio.State.Deasserted));
        }

        /// <summary>
        /// Show config data result.
        /// </summary>
        private void DisableDirectory()
        {
            SelectDockingPane()?.FormatXmlFile();
        }

        /// <summary>
        /// Show main run state.
        /// </summary>
        private void AllocateStore()
        {
            SelectDockingPane()?.OrderFunction();
        }

        /// <summary>
        /// Request GPI data from card.
        /// </summary>
        private void CleanClient()
        {
            SelectDockingPane()?.PrintOutline.RequestGpiData(true);
        }

        /// <summary>
        /// Request general status from card.
        /// </summary>
        private void ListStream()
        {
            SelectDockingPane()?.BatchBuildCommand();
        }

        /// <summary>
        /// Request last error from card.
        /// </summary>
        private void CloneOutline()
        {
            SelectDockingPane()?.ToggleClient();
        }

        /// <summary>
        /// Reset EEPROM & set factory defaults.
        /// </summary>
        private void OrderMenu()
        {
            SelectDockingPane()?.ShowEmulator();
        }

        /// <summary>
        /// Set the timecode generator reference.
        /// </summary>
        /// <param name="outputCollection">arguments from the command line.</param>
        private void ReduceAddin(UserArgumentValues outputCollection)
        {
            // First validate all the arguments we need...
            var service = SelectDockingPane();
            if (service == null)
            {
                return;
            }

            // The parse result is not checked here, so an unrecognised reference name leaves tcref
            // at its default value and that is written.
            outputCollection.GetEnumValueForArgument("tcgenref", out TimecodeGeneratorReference tcref);

            // Then send the command & log the results...
            System.Console.WriteLine(@"Write TC generator reference {0} to EEPROM...", tcref);
            // This write goes to the card's stored configuration, so it outlasts the current
            // session.
            var response = service.UnregisterSelection.WriteTimecodeGeneratorReferenceToEeprom(tcref);
            System.Console.WriteLine(@"WriteTimecodeGeneratorReferenceToEeprom returned {0}", response);
        }

        /// <summary>
        /// Set the timecode generator standard.
        /// </summary>
        /// <param name="outputCollection">command line arguments.</param>
        private void ReplaceDomain(UserArgumentValues outputCollection)
        {
            // First validate all the arguments we need...
            var service = SelectDockingPane();
            if (service == null)
            {
                return;
            }

            // As with the reference, a failed parse is not checked and the default standard would
            // be written.
            outputCollection.GetEnumValueForArgument("tcstd", out TimecodeGeneratorStandard tcstd);

            // Then send the command & log the results...
            System.Console.WriteLine(@"Write TC generator standard {0} to EEPROM...", tcstd);
            var response = service.UnregisterSelection.WriteGeneratorStandardToEeprom(tcstd);
            System.Console.WriteLine(@"WriteGeneratorStandardToEeprom returns {0}", response);
        }

        /// <summary>
        /// Set the new master machine.
        /// </summary>
        /// <param name="outputCollection">command line arguments.</param>
        private void ReduceForm(UserArgumentValues outputCollection)
        {
            // First validate all the arguments we need...
            var service = SelectDockingPane();
            if (service == null)
            {
                return;
            }

            // A failed parse is not checked here either, so the default master would be written.
            outputCollection.GetEnumValueForArgument("master", out MasterMachine master);

            // Then send the command & log the results...
            System.Console.WriteLine(@"Write master machine {0} to EEPROM...", master);
            var response = service.UnregisterSelection.WriteMasterMachineToEeprom(master);
            System.Console.WriteLine(@"WriteCurrentMasterMachineToEeprom returns {0}", response);
        }

        /// <summary>
        /// Reset the last error flag.
        /// </summary>
        private void AddEditor()
        {
            var service = SelectDockingPane();
            if (service == null)
            {
                return;
            }

            var response = service.AttachFile();
            System.Console.WriteLine(@"Reset last error returns {0}", response);
        }

        /// <summary>
        /// Start or Stop the quarter frame timecode stream.
        /// </summary>
        /// <param name="outputCollection">command line arguments.</param>
        private void PrintOutline(UserArgumentValues outputCollection)
        {
            var service = SelectDockingPane();
            if (service == null)
            {
                return;
            }

            // The "start" argument is read as a boolean, so t starts and f stops the quarter frame
            // stream.
            outputCollection.GetBoolValueForArgument("start", out bool start);

            var response = service.UnregisterSelection.StartStopQuarterFrame(start);
            System.Console.WriteLine(@"StartStopQuaterFrame returned success {0}", response);
        }

        /// <summary>
        /// Request timecode reader position.
        /// </summary>
        private void IncreaseForm()
        {
            var service = SelectDockingPane();
            if (service == null)
            {
                return;
            }

            var response = service.UnregisterSelection.RequestTimecodeReaderPosition();
            System.Console.WriteLine(@"RequestTimecodeReaderPosition returns {0}", response);
        }

        /// <summary>
        /// Request timecode generator position.
        /// </summary>
        private void UnregisterSelection()
        {
            var service = SelectDockingPane();
            if (service == null)
            {
                return;
            }

            var response = service.UnregisterSelection.RequestTimecodeGeneratorPosition();
            System.Console.WriteLine(@"RequestTimecodeGeneratorPosition returns {0}", response);
        }

        /// <summary>
        /// Set MIDI master or device.
        /// </summary>
        /// <param name="outputCollection">command line arguments.</param>
        private void BuildFile(UserArgumentValues outputCollection)
        {
            // First validate all the arguments we need...
            var service = SelectDockingPane();
            // Here a failed enum parse stops the command, so nothing is written for an
            // unrecognised value.
            if (service == null
                || !outputCollection.GetEnumValueForArgument("cord", out MidiControllerOrDevice cord))
            {
                return;
            }

            // Then send the command & log the results...
            System.Console.WriteLine(@"Set MIDI to {0}...", cord);
            var response = service.UnregisterSelection.WriteMidiControllerOrDeviceToEeprom(cord);
            System.Console.WriteLine(@"WriteMidiControllerOrDeviceToEeprom returns {0}", response);
        }

        /// <summary>
        /// Enable or disable the use of MIDI timecode.
        /// </summary>
        /// <param name="outputCollection">command line arguments.</param>
        private void ReduceDisk(UserArgumentValues outputCollection)
        {
            // First validate all the arguments we need...
            var service = SelectDockingPane();
            if (service == null
                || !outputCollection.GetEnumValueForArgument("mted", out MidiTimeCodeEnableDisable mted))
            {
                return;
            }

            // Then send the command & log the results...
            System.Console.WriteLine(@"Set MIDI timecode to {0}...", mted);
            var response = service.UnregisterSelection.WriteMidiTimecodeEnableToEeprom(mted);
            System.Console.WriteLine(@"MidiTimecodeEnableCmd returns {0}", response);
        }

        /// <summary>
        /// Set the type of MIDI position source to be used.
        /// </summary>
        /// <param name="outputCollection">command line arguments.</param>
        private void SplitQueue(UserArgumentValues outputCollection)
        {
            // First validate all the arguments we need...
            var service = SelectDockingPane();
            if (service == null
                || !outputCollection.GetEnumValueForArgument("mpos", out MidiPosition mpos))
            {
                return;
            }

            // Then send the command & log the results...
            System.Console.WriteLine(@"Write MIDI position to {0}...", mpos);
            var response = service.UnregisterSelection.WriteMidiPositionToEeprom(mpos);
            System.Console.WriteLine(@"WriteMidiPositionToEeprom returns {0}", response);
        }

        /// <summary>
        /// Update firmware for all fitted sync cards from the specified file.
        /// </summary>
        /// <param name="outputCollection">command line arguments.</param>
        private void ReducePackage(UserArgumentValues outputCollection)
        {
            var service = SelectDockingPane();
            if (service == null
                || !outputCollection.GetValueForArgument("filename", out string filename))
            {
                return;
            }

            // Do it...
            System.Console.WriteLine(
                    @"Firmware update for all fitted Sync cards from file ""{0}""",
                    filename);
            // Update runs through the connected card's service, yet the console text describes all
            // fitted cards, so one connected card is needed to start it.
            service.FormatSolution(filename, null);
        }

        /// <summary>
        /// Request core firmware data.
        /// </summary>
        private void BuildTextFile()
        {
            SelectDockingPane()?.ExitServer();
        }

        /// <summary>
        /// Reset (restart) the sync card.
        /// </summary>
        private void FormatSolution()
        {
            var service = SelectDockingPane();
            if (service == null)
            {
                return;
            }

            var retVal = service.GenerateControl();
            System.Console.WriteLine(@"Reset card returns {0}", retVal);
        }

        /// <summary>
        /// Send an Enable Main program command to the sync card.
        /// </summary>
        private void InsertPackage()
        {
            var service = SelectDockingPane();
            if (service == null)
            {
                return;
            }

            var retVal = service.CleanDatabase();
            System.Console.WriteLine(@"Enable main program returns {0}", retVal);
        }

        /// <summary>
        /// Fake close of connection in response to error because this is a pain to get happening otherwise!
        /// </summary>
        private void FormatTextFile()
        {
            // Lets the error-driven close path be exercised from the console without producing a
            // real error on the card.
            var service = SelectDockingPane();
            if (service == null)
            {
                return;
            }

            System.Console.WriteLine(@"Testing closing of connection like there's been an error...");
            service.BuildFile();
        }
    }
}
