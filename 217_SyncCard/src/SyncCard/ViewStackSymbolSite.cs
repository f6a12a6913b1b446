using System;
using PRIRORA.CmdInterp;
using PRIRORA.SyncCard;
using PRIRORA.UtilsLib;

namespace SyncCard
{
    /// <summary>
    /// Adds the Sync Card debug commands to the command interpreter so that they can be used
    /// from the debug console.
    /// </summary>
    internal class ViewStackSymbolSite
    {
        /// <summary>
        /// Reference to the sync card manager.
        /// </summary>
        readonly SyncCardManager activeSession;


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="activeSession">A reference to the sync card manager.</param>
        public ViewStackSymbolSite(SyncCardManager activeSession)
        {
            this.activeSession = activeSession;

            // The commands are registered with the interpreter as soon as the object is built, so
            // creating a second instance would register the "SYNCcard" level a second time.
            SaveStream();
        }


        /// <summary>
        /// Add the commands to the command interpreter.
        /// </summary>
        void SaveStream()
        {
            // Every handler below depends on the manager passed to the constructor, which must be
            // set before this runs.
            CmdLevel displayCmd = new CmdLevel("SYNCcard", "Sync Card commands");
            displayCmd.AddCmd(new Cmd("OPEN", "Start thread which opens sync card if not already running", ChangeMemory));
            displayCmd.AddCmd(new Cmd("CLOSE", "Close all sync cards and stop the open thread", RebuildPath));
            displayCmd.AddCmd(new Cmd("Show", "Show information on the connected Sync Card", DisposeFunction));
            displayCmd.AddCmd(new Cmd("Play", "Send Play command to master", ConnectNode));
            displayCmd.AddCmd(new Cmd("Stop", "Send Stop command to master", ChangeCommand));
            displayCmd.AddCmd(new Cmd("ResetTimecode", "Send 00:00:00:00 timecode to master", UncheckAssembly));
            displayCmd.AddCmd(new Cmd("GPO", "Set GPO # high or low", IncreaseSolution,
                new MandatoryArgument("num", "GPO number"),
                new MandatoryArgument("state", "0 or 1")));
            displayCmd.AddCmd(new Cmd("Config", "Show config data", ConnectPane));
            displayCmd.AddCmd(new Cmd("Main", "Show main status", ProcessDrive));
            displayCmd.AddCmd(new Cmd("RGpi", "Request GPI Data", ReduceAction));
            displayCmd.AddCmd(new Cmd("RGStatus", "Request General Status", UnregisterXmlFile));
            displayCmd.AddCmd(new Cmd("RError", "Request last error message", IncreaseDeployment));
            displayCmd.AddCmd(new Cmd("REEprom", "Reset EEprom & set factory defaults", RegisterAssistant));
            displayCmd.AddCmd(new Cmd("SETTcgenref", "Set timecode generator reference in config data EEPROM", CleanProcess,
                new MandatoryArgument("tcgenref", "TC Ref: Xtal, Video, Ltc, or Mtc")));
            displayCmd.AddCmd(new Cmd("SETStd", "Set timecode generator standard in config data EEPROM", CloseProject,
                new MandatoryArgument("tcstd", "TC Std: EbuPal, Smpte, Film or SmpteDrop")));
            displayCmd.AddCmd(new Cmd("SETMaster", "Set the current master machine in config data EEPROM", NavigateDomain,
                new MandatoryArgument("master", "Master: Rs422, Midi, Reader or Generator")));
            displayCmd.AddCmd(new Cmd("RESerror", "Reset the last error flag", RebuildPartition));
            displayCmd.AddCmd(new Cmd("QStartstop", "Start or stop the quarter frame message", BatchBuildComponent,
                new MandatoryArgument("start", "Start or stop? t for start, f for stop.")));
            displayCmd.AddCmd(new Cmd("RReader", "Request timecode reader position", JoinEditor));
            displayCmd.AddCmd(new Cmd("RGEnerator", "Request timecode generator position", FormatAssistant));
            displayCmd.AddCmd(new Cmd("Midicondev", "Set MIDI controller or device", ChangeBuilder,
                new MandatoryArgument("cord", "Controller or Device")));
            displayCmd.AddCmd(new Cmd("MIDITimecode", "Enable or disable MIDI timecode", FindDockingPane,
                new MandatoryArgument("mted", "Enable or Disable")));
            displayCmd.AddCmd(new Cmd("MIDIPos", "Set MIDI position mode", UncheckSelection,
                new MandatoryArgument("mpos", "Midi position mode: MtcFull or MtcLocate")));
            displayCmd.AddCmd(new Cmd("UPdate", "Perform firmware update", SortPackage,
                new MandatoryArgument("filename", "Full file path of file to use")));
            displayCmd.AddCmd(new Cmd("CORE", "Request core status", IncreaseProject));
            displayCmd.AddCmd(new Cmd("ResetCard", "Send card a reset message", RemoveProcess));
            displayCmd.AddCmd(new Cmd("ENablemain", "Send enable main program command to card", DisableActivator));
            displayCmd.AddCmd(new Cmd("TestClose", "Test closing of connection in response to fake error", DisconnectContext));

            // The level is added to the interpreter only once all of its commands are attached.
            Singleton<Interp>.Instance.AddCmd(displayCmd);
        }


        /// <summary>
        /// Demo/Debug command to start the open thread.
        /// </summary>
        void ChangeMemory()
        {
            // This starts the discovery singleton. The card itself is opened later by that thread,
            // not by this call.
            Singleton<Discovery>.Instance.Start();
        }


        void RebuildPath()
        {
            // This stops the discovery singleton. The command help says it also closes all sync
            // cards.
            Singleton<Discovery>.Instance.Stop();
        }


        /// <summary>
        /// Utility function to check the sync card is connected and if so, return it;
        /// if there's no sync card, print a suitable message and return null.
        /// </summary>
        DomainProviderSymbolSite DisconnectBitmap(string activeSession = null)
        {
            // The card is read again on every command, so commands track connects and disconnects
            // between calls.
            DomainProviderSymbolSite column = this.activeSession.IncreaseAssistantAndSaveStream;

            if (column == null)
            {
                // The argument is used as a prefix for the message. It defaults to null, which
                // formats as nothing, so the message starts at the left margin unless an indent
                // such as "  " is passed.
                Console.WriteLine("{0}No Sync Card found.", activeSession);
                return null;
            }

            return column;
        }


        /// <summary>
        /// Print the sync card's details to the console.
        /// </summary>
        void DisposeFunction()
        {
            Console.WriteLine("Connected Sync Card:");
            // The same two-space indent is passed both to the not-found message and to the details
            // printout, so both line up under the heading.
            DisconnectBitmap("  ")?.CleanProcess("  ");
        }


        /// <summary>
        /// Send play command to master
        /// </summary>
        void ConnectNode()
        {
            // The null-conditional means no command is sent when no card is found; the "No Sync
            // Card found" message is the only output.
            DisconnectBitmap()?.JoinEditor.Play();
        }


        /// <summary>
        /// Send stop command to master.
        /// </summary>
        void ChangeCommand()
        {
            DisconnectBitmap()?.JoinEditor.Stop();
        }


        /// <summary>
        /// Reset timecode to 00:00:00:00
        /// </summary>
        void UncheckAssembly()
        {
            DisconnectBitmap()?.JoinEditor.ResetTimecode();
        }


        /// <summary>
        /// Set the GPO.
        /// </summary>
        /// <param name="activeSession"></param>
        void IncreaseSolution(UserArgumentValues activeSession)
        {
            // The card is only checked for presence here. The GPO command is then sent through the
            // manager, not through the card object.
            if (DisconnectBitmap() != null)
            {
                string numStr;
                activeSession.GetValueForArgument("num", out numStr);
                string stateStr;
                activeSession.GetValueForArgument("state", out stateStr);

                // Text that is not a number is given a value outside the accepted range, so a
                // non-numeric argument is rejected by the range checks.
                if (!int.TryParse(numStr, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int numberPortNumber))
                    numberPortNumber = 0;
                if (!int.TryParse(stateStr, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int state))
                    state = -1;

                // Outputs are numbered from 1, not 0. The valid range is 1 to 12 inclusive, so 0
                // and 13 are both rejected.
                if (numberPortNumber < 1 || numberPortNumber > 12)
                {
                    Console.WriteLine(string.Format("Sorry but \"num\" is out of range - it must be between 1 and {0}", 12));
                    return;
                }

                // Only 1 maps to high, so after this check a state of 0 always means low.
                if (state < 0 || state > 1)
                {
                    Console.WriteLine("Sorry but \"state\" is out of range - it must be 0 or 1.");
                    return;
                }

                // This sends one output's state only; the other outputs are not included in the
                // message.
                this.activeSession.SendSingleGpiOututState(new PRIRORA.NetworkTypes.GpioLib.Gpio(numberPortNumber, (state == 1) ? PRIRORA.NetworkTypes.GpioLib.Gpio.State.GpioHigh : PRIRORA.NetworkTypes.GpioLib.Gpio.State.GpioLow));
            }
        }


        /// <summary>
        /// Request and print the config data to the console.
        /// </summary>
        void ConnectPane()
        {
            DisconnectBitmap()?.CheckWindow();
        }


        /// <summary>
        /// Request and print the main data to the console.
        /// </summary>
        void ProcessDrive()
        {
            DisconnectBitmap()?.DetachReference();
        }


        /// <summary>
        /// Request GPI data from card
        /// </summary>
        void ReduceAction()
        {
            // The true argument is passed straight through to RequestGpiData; its meaning is not
            // visible from here.
            DisconnectBitmap()?.RebuildPartition.RequestGpiData(true);
        }


        /// <summary>
        /// Request general status.
        /// </summary>
        void UnregisterXmlFile()
        {
            DisconnectBitmap()?.CleanServer();
        }


        /// <summary>
        /// Request error for when the card is in the error state.
        /// </summary>
        void IncreaseDeployment()
        {
            DisconnectBitmap()?.CleanDisk();
        }


        /// <summary>
        /// Reset the EEPROM and load the card with factory defaults - EEPROM load does not complete
        /// until the card is reset; EEPROM write to a part already restored to defaults will fail.
        /// </summary>
        void RegisterAssistant()
        {
            // The card must be reset after this before the defaults take effect. A later write to
            // a part already set to defaults will fail, as the summary notes.
            DisconnectBitmap()?.HideResource();
        }


        /// <summary>
        /// Write the TC Generator reference to the EEPROM
        /// </summary>
        /// <param name="activeSession">The console command argument values.</param>
        void CleanProcess(UserArgumentValues activeSession)
        {
            DomainProviderSymbolSite column = DisconnectBitmap();

            if (column != null)
            {
                TimecodeGeneratorReference currentTCGeneratorReference;
                // The return value of the enum parse is ignored here. Unlike the MIDI commands, an
                // unrecognised value still leads to an EEPROM write.
                activeSession.GetEnumValueForArgument("tcgenref", out currentTCGeneratorReference);

                Console.WriteLine("Write TC generator reference {0} to EEPROM...", currentTCGeneratorReference);
                // The success flag is printed rather than acted on, so a failed write leaves the
                // console as the only record.
                bool success = column.JoinEditor.WriteTimecodeGeneratorReferenceToEeprom(currentTCGeneratorReference);
                Console.WriteLine("WriteTimecodeGeneratorReferenceToEeprom returned {0}", success);
            }
        }


        /// <summary>
        /// Write the TC Generator standard to the EEPROM.
        /// </summary>
        /// <param name="activeSession">The console command argument values.</param>
        void CloseProject(UserArgumentValues activeSession)
        {
            DomainProviderSymbolSite column = DisconnectBitmap();

            if (column != null)
            {
                TimecodeGeneratorStandard currentTCGeneratorId;
                // The parse result is ignored here too, so the write goes ahead whatever the parse
                // returns.
                activeSession.GetEnumValueForArgument("tcstd", out currentTCGeneratorId);

                Console.WriteLine("Write TC generator standard {0} to EEPROM...", currentTCGeneratorId);
                bool success = column.JoinEditor.WriteGeneratorStandardToEeprom(currentTCGeneratorId);
                Console.WriteLine("WriteGeneratorStandardToEeprom returns {0}", success);
            }
        }


        /// <summary>
        /// Write the current master machine to the EEPROM
        /// </summary>
        /// <param name="activeSession">The console command argument values.</param>
        void NavigateDomain(UserArgumentValues activeSession)
        {
            DomainProviderSymbolSite column = DisconnectBitmap();

            if (column != null)
            {
                MasterMachine currentMasterMachine;
                // The parse result is ignored in the same way as for the generator reference and
                // standard.
                activeSession.GetEnumValueForArgument("master", out currentMasterMachine);

                Console.WriteLine("Write master machine {0} to EEPROM...", currentMasterMachine);
                bool success = column.JoinEditor.WriteMasterMachineToEeprom(currentMasterMachine);
                Console.WriteLine("WriteCurrentMasterMachineToEeprom returns {0}", success);
            }
        }


        /// <summary>
        /// Reset the last error flag.
        /// </summary>
        void RebuildPartition()
        {
            DomainProviderSymbolSite column = DisconnectBitmap();

            if (column != null)
            {
                bool success = column.DetachControl();
                Console.WriteLine("Reset last error returns {0}", success);
            }
        }


        /// <summary>
        /// Start/stop auto timecode quarter frame messages.
        /// </summary>
        /// <param name="activeSession">The console command argument values.</param>
        void BatchBuildComponent(UserArgumentValues activeSession)
        {
            DomainProviderSymbolSite column = DisconnectBitmap();

            if (column != null)
            {
                bool start;

                // The help text asks for t or f. The parse result is not checked, so the start
                // flag keeps whatever value the parser leaves in it.
                activeSession.GetBoolValueForArgument("start", out start);

                bool success = column.JoinEditor.StartStopQuarterFrame(start);
                Console.WriteLine("StartStopQuaterFrame returned success {0}", success);
            }
        }


        /// <summary>
        /// Request timecode reader position
        /// </summary>
        void JoinEditor()
        {
            DomainProviderSymbolSite column = DisconnectBitmap();

            if (column != null)
            {
                // The position is read once and printed in the timecode's own string form.
                PRIRORA.NetworkTypes.TimecodeLib.Timecode tc = column.JoinEditor.RequestTimecodeReaderPosition();
                Console.WriteLine("RequestTimecodeReaderPosition returns {0}", tc);
            }
        }


        /// <summary>
        /// Request timecode generator position
        /// </summary>
        void FormatAssistant()
        {
            DomainProviderSymbolSite column = DisconnectBitmap();

            if (column != null)
            {
                PRIRORA.NetworkTypes.TimecodeLib.Timecode tc = column.JoinEditor.RequestTimecodeGeneratorPosition();
                Console.WriteLine("RequestTimecodeGeneratorPosition returns {0}", tc);
            }
        }


        /// <summary>
        /// Set MIDI controller or device
        /// </summary>
        /// <param name="activeSession">The console command argument values.</param>
        void ChangeBuilder(UserArgumentValues activeSession)
        {
            DomainProviderSymbolSite column = DisconnectBitmap();

            if (column != null)
            {
                MidiControllerOrDevice cord;

                // A value that is not one of the enum names skips the write entirely and prints
                // nothing.
                if (activeSession.GetEnumValueForArgument("cord", out cord))
                {
                    Console.WriteLine("Set MIDI to {0}...", cord);
                    bool success = column.JoinEditor.WriteMidiControllerOrDeviceToEeprom(cord);
                    Console.WriteLine("WriteMidiControllerOrDeviceToEeprom returns {0}", success);
                }
            }
        }


        /// <summary>
        /// Enable/disable MIDI timecode.
        /// </summary>
        /// <param name="activeSession">The console command argument values.</param>
        void FindDockingPane(UserArgumentValues activeSession)
        {
            DomainProviderSymbolSite column = DisconnectBitmap();

            if (column != null)
            {
                MidiTimeCodeEnableDisable mted;

                // A value that cannot be parsed skips the write silently, matching the other MIDI
                // commands.
                if (activeSession.GetEnumValueForArgument("mted", out mted))
                {
                    Console.WriteLine("Set MIDI timecode to {0}...", mted);

                    bool success = column.JoinEditor.WriteMidiTimecodeEnableToEeprom(mted);
                    Console.WriteLine("MidiTimecodeEnableCmd returns {0}", success);
                }
            }
        }


        /// <summary>
        /// Set MIDI position state.
        /// </summary>
        /// <param name="activeSession">The console command argument values.</param>
        void UncheckSelection(UserArgumentValues activeSession)
        {
            DomainProviderSymbolSite column = DisconnectBitmap();

            if (column != null)
            {
                MidiPosition mpos;

                // The write to the EEPROM happens only when "mpos" parses to a MidiPosition value.
                if (activeSession.GetEnumValueForArgument("mpos", out mpos))
                {
                    Console.WriteLine("Write MIDI position to {0}...", mpos);
                    bool success = column.JoinEditor.WriteMidiPositionToEeprom(mpos);
                    Console.WriteLine("WriteMidiPositionToEeprom returns {0}", success);
                }
            }
        }


        /// <summary>
        /// Update firmware for all sync cards fitted.
        /// </summary>
        /// <param name="activeSession">The console command argument values.</param>
        void SortPackage(UserArgumentValues activeSession)
        {
            // A connected card is required even though the update is applied to all fitted cards.
            // With no card present, nothing is updated.
            DomainProviderSymbolSite column = DisconnectBitmap();

            if (column != null)
            {
                string fileName;

                if (activeSession.GetValueForArgument("filename", out fileName))
                {
                    Console.WriteLine("Firmware update for all fitted Sync cards from file \"{0}\"", fileName);
                    // The path is passed on as typed, with no check that the file exists.
                    column.IncreaseProject(fileName);
                }
            }
        }

        
        /// <summary>
        /// Request the core main status.
        /// </summary>
        void IncreaseProject()
        {
            DisconnectBitmap()?.SelectMemory();
        }


        /// <summary>
        /// Send the card a reset command.
        /// </summary>
        void RemoveProcess()
        {
            DomainProviderSymbolSite column = DisconnectBitmap();
            if (column != null)
            {
                // The result of the reset call is printed directly in the message.
                Console.WriteLine("Reset card returns {0}", column.AttachControl());
            }
        }


        /// <summary>
        /// Send the card the "enable main" command.
        /// </summary>
        void DisableActivator()
        {
            DomainProviderSymbolSite column = DisconnectBitmap();
            if (column != null)
            {
                Console.WriteLine("Enable main program returns {0}", column.ReduceDatabase());
            }
        }


        /// <summary>
        /// Cause the connection test to close in response to a test error state.
        /// </summary>
        void DisconnectContext()
        {
            DomainProviderSymbolSite column = DisconnectBitmap();
            if (column != null)
            {
                Console.WriteLine("Testing closing of connection like there's been an error...");
                // This closes the connection the same way an error would. Later commands then
                // report "No Sync Card found" until the card is open again.
                column.FormatAssistant();
            }
        }
    }
}
