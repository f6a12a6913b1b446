/*
 * Registers a "SYNCcard" command menu whose items each run a handler against the sync cards held
 * by PathDesignerAspectToken.UncheckAction, and offers a firmware update entry point that reports
 * progress. The constructor registers the menu only when FormAttributeAspectToken.AttachFile is
 * true. Most handlers loop over the SearchComponent array, make one card call each and print any
 * result to the console; handlers with arguments first read them by name from a PluginTable.
 * ExitPlugin stores a caller object and a progress handler in instance state for the length of one
 * update on the first card, relays the card's progress through OnCardProgress, and then clears
 * both.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.CmdInterp;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.AssignerLib;


namespace SyncCard
{
    public class DeviceTypeAspectToken : Singleton<DeviceTypeAspectToken>
    {
        #region Fields
        /// <summary>
        /// Caller object passed to ExitPlugin; copied into every progress event raised during that
        /// call so the subscriber can tell which object started the update, and reset to null when
        /// the call ends.
        /// </summary>
        object progressCaller;
        #endregion

        #region Construction
        /// <summary>
        /// When AttachFile is false, the warning is logged and the method returns before
        /// DefineCommands, so no SYNCcard menu or command is registered for the life of this
        /// singleton.
        /// </summary>
        public DeviceTypeAspectToken()
        {
            if (!FormAttributeAspectToken.AttachFile)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, @"Could not find Sync Card driver {0}", FormAttributeAspectToken.DeployCommand);
                return;
            }
            this.DefineCommands();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Shared by every instance; used for the driver warning in the constructor and the no-card
        /// error in ExitPlugin.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource(@"SyncCardManager", true); 	// Singelton name must match dll name.
 
        #endregion

        #region Methods

        /// <summary>
        /// Builds one DatabaseSite with a ToolbarOptions entry per command, each pairing a name and
        /// help text with a handler; StubInfo entries declare the named arguments that the handler
        /// later reads from its PluginTable. The site is handed to DatabaseScope only after every
        /// item has been added.
        /// </summary>
        void DefineCommands()
        {
            // Define top level menu.
            DatabaseSite plugin = new DatabaseSite(@"SYNCcard", @"Sync Card commands");

            // +++ Define menu items +++
            plugin.SelectIcon(new ToolbarOptions(@"OPEN", @"Start thread which opens sync card if not already running", OpenCards));
            plugin.SelectIcon(new ToolbarOptions(@"CLOSE", @"Close all sync cards and stop the open thread", CloseCards));
            plugin.SelectIcon(new ToolbarOptions(@"LIVElist", @"List currently connected sync cards", ListLiveCards));
            plugin.SelectIcon(new ToolbarOptions(@"LIST", @"List sync card info for all cards we have seen", ListAllCards));

            plugin.SelectIcon(new ToolbarOptions(@"Play", @"Send Play command to master", Play));
            plugin.SelectIcon(new ToolbarOptions(@"Stop", @"Send Stop command to master", Stop));
            plugin.SelectIcon(new ToolbarOptions(@"ResetTimecode", @"Send 00:00:00:00 timecode to master", ResetTimecode));

            // The names num and state here must match the keys SetGpo passes to ExitXmlFile; the
            // same pairing of StubInfo name and lookup key holds for every command with arguments
            // below.
            plugin.SelectIcon(new ToolbarOptions(@"GPO", @"Set GPO # high or low", SetGpo, new StubInfo(@"num", @"GPO number"), new StubInfo(@"state", @"0 or 1")));

            plugin.SelectIcon(new ToolbarOptions(@"Config", @"Show config data", ShowConfig));
            plugin.SelectIcon(new ToolbarOptions(@"Main", @"Show main staus", ShowMainStatus));
            plugin.SelectIcon(new ToolbarOptions(@"RGpi", @"Request Gpi Data", RequestGpiData));
            plugin.SelectIcon(new ToolbarOptions(@"RGStatus", @"Request General Status", RequestGeneralStatus));
            plugin.SelectIcon(new ToolbarOptions(@"RError", @"Request last errir message", RequestLastError));

            plugin.SelectIcon(new ToolbarOptions(@"REEprom", @"Reset EEprom & set factory defaults", ResetEeprom));
            plugin.SelectIcon(new ToolbarOptions(@"SETTcgenref", @"Set timecode generator reference in config data EEPROM",
                                                 SetTimecodeGeneratorReference, new StubInfo(@"tcgenref", @"TC Ref: Xtal, Video, Ltc, or Mtc")));
            plugin.SelectIcon(new ToolbarOptions(@"SETStd", @"Set timecode generator standard in config data EEPROM",
                                                 SetTimecodeStandard, new StubInfo(@"tcstd", @"TC Std: EbuPal, Smpte, Film or SmpteDrop")));
            plugin.SelectIcon(new ToolbarOptions(@"SETMaster", @"Set the current master machine in config data EEPROM",
                                                 SetMasterMachine, new StubInfo(@"master", @"Master: Rs422, Midi, Reader or Generator")));

            plugin.SelectIcon(new ToolbarOptions(@"RESerror", @"Reset the last error flag", ResetLastError));
            plugin.SelectIcon(new ToolbarOptions(@"QStartstop", @"Start or stop the quater frame message",
                                                 StartStopQuarterFrame, new StubInfo(@"start", @"Start or stop? t for start, f for stop.")));
            plugin.SelectIcon(new ToolbarOptions(@"RReader", @"Request timecode reader position", RequestReaderPosition));
            plugin.SelectIcon(new ToolbarOptions(@"RGEnerator", @"Request timecode generator position", RequestGeneratorPosition));

            plugin.SelectIcon(new ToolbarOptions(@"Midicondev", @"Set MIDI controller or device",
                                                 SetMidiControllerOrDevice, new StubInfo(@"cord", @"Contoller or Device")));
            plugin.SelectIcon(new ToolbarOptions(@"MIDITimecode", @"Enable or disable MIDI timecode",
                                                 SetMidiTimecode, new StubInfo(@"mted", @"Enable or Disable")));
            plugin.SelectIcon(new ToolbarOptions(@"MIDIPos", @"Set MIDI position mode",
                                                 SetMidiPosition, new StubInfo(@"mpos", @"Midi position mode: MtcFull or MtcLocate")));

            plugin.SelectIcon(new ToolbarOptions(@"UPdate", @"Perform firmware update",
                                                 UpdateFirmware, new StubInfo(@"filename", @"Full file path of file to use")));

            plugin.SelectIcon(new ToolbarOptions(@"CORE", @"Request core status", RequestCoreStatus));
            plugin.SelectIcon(new ToolbarOptions(@"ResetCard", @"Send card a reset message", ResetCard));
            plugin.SelectIcon(new ToolbarOptions(@"ENablemain", @"Send enable main program command to card", EnableMainProgram));
            // +++ End of menu items +++
            // Expose top level menu to the command device.
            Singleton<DatabaseScope>.Instance.ConnectStore(plugin);
        }

        // Allow other plugins to check for drive.
        public bool ReplaceMenuItem()
        {
            // True when at least one card is in SearchComponent; an empty array gives false.
            return PathDesignerAspectToken.UncheckAction.SearchComponent.Length > 0;
        }

        // Perform firmware update.
        public bool ExitPlugin(object queryID, EventHandler<DockingPaneAttributeAspectToken> activeFont, string sessionCache)
        {
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, @"SyncCardManager: Sync card firmware update requested using file ""{0}""",
                                                            sessionCache);
            // Stays false when no card is present, so the caller sees failure without receiving
            // any progress events.
            bool returnValue = false;

            // Need to store the progress handler and the caller for the events raised by our members.
            this.progressCaller = queryID;
            // Subscribing before the card call lets progress raised during CloneTreeNode reach
            // activeFont; the matching removal after the call stops later progress from reaching
            // this subscriber.
            this.progressChanged += activeFont;

            CommandServiceAspectToken[] syncCards = PathDesignerAspectToken.UncheckAction.SearchComponent;
            // Only syncCards[0] is passed to CloneTreeNode; further cards are not touched here,
            // unlike the UPdate console command, which walks every card.
            if (syncCards.Length > 0)
            {
                // +++ Currently works with one sync card.                 
                returnValue = syncCards[0].CloneTreeNode(sessionCache, this.OnCardProgress);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, @"UpdateFirmware: No sync card to update");
            }

            // Remove the progress handler and the caller.
            this.progressChanged -= activeFont;
            // Both stored values are cleared only after CloneTreeNode returns, so the next call
            // starts with no handler and no caller left over from this one.
            this.progressCaller = null;

            return returnValue;
        }

        public void CloneDeployment()
        {
            // Calls UncheckLine on each current card; with no cards the loop does nothing.
            foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
            {
                card.UncheckLine();
            }
        }
        #endregion

        #region Event Handling

        /// <summary>
        /// Private event whose subscribers are added and removed only inside ExitPlugin.
        /// </summary>
        private event EventHandler<DockingPaneAttributeAspectToken> progressChanged;

        /// <summary>
        /// Event data handed to ExitPlugin's progress handler; ToolbarManagerAspectToken casts
        /// Caller back to the UpdateAssigner that began the update.
        /// </summary>
        public class DockingPaneAttributeAspectToken : EventArgs
        {
            public object Caller { get; set; }		// The caller

            public int ProgressPercent { get; set; }
        }

        // Propagate progress info.
        private void OnCardProgress(object sender, CommandServiceAspectToken.DeviceManagerAspectToken progress)
        {
            // Copying the delegate to a local before the null check keeps the call from failing if
            // the last subscriber is removed between the check and the invocation. ProgressPercent
            // is passed through unchanged from the card event, and Caller comes from the stored
            // progressCaller.
            EventHandler<DockingPaneAttributeAspectToken> handler = this.progressChanged;
            if (handler != null)
                handler(this, new DockingPaneAttributeAspectToken { Caller = this.progressCaller, ProgressPercent = progress.ProgressPercent });
        }

        #endregion

        #region Command methods

        /// <summary>
        /// Handler for OPEN; together with CloseCards below, these are the only commands that do
        /// not iterate the card list but call OutlineInfoAspectToken.SortVector directly.
        /// </summary>
        private void OpenCards()
        {
            OutlineInfoAspectToken.SortVector.QuoteStub();
        }

        private void CloseCards()
        {
            OutlineInfoAspectToken.SortVector.ShowDatabase();
        }

        /// <summary>
        /// Prints only cards in SearchComponent, one header per card followed by FreeDatabase
        /// output indented by four spaces; ListAllCards prints the ExitXmlFile collection instead,
        /// labelled by each card's QuoteAddin.
        /// </summary>
        private void ListLiveCards()
        {
            Console.WriteLine("Connected Sync Cards:");
            foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
            {
                Console.WriteLine("  Card:");
                card.FreeDatabase("    ");
            }
        }

        private void ListAllCards()
        {
            Console.WriteLine("Sync cards we have ever seen:");
            foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.ExitXmlFile)
            {
                Console.WriteLine("  Card Serial {0}:", card.QuoteAddin);
                card.FreeDatabase("    ");
            }
        }

        /// <summary>
        /// Play, Stop and ResetTimecode each send one call through every card's CloseLine; no
        /// result is read or printed.
        /// </summary>
        private void Play()
        {
            foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
            {
                card.CloseLine.ClearPath();
            }
        }

        private void Stop()
        {
            foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
            {
                card.CloseLine.ViewCondition();
            }
        }

        private void ResetTimecode()
        {
            foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
            {
                card.CloseLine.SearchMenu();
            }
        }

        /// <summary>
        /// Reads both arguments as strings and converts them with Convert.ToInt32; a null string
        /// converts to 0, while text such as "x" throws FormatException, which is printed and
        /// rethrown so the command layer still sees the failure.
        /// </summary>
        private void SetGpo(PluginTable parameters)
        {
            try
            {
                string numStr;
                parameters.ExitXmlFile(@"num", out numStr);
                string stateStr;
                parameters.ExitXmlFile(@"state", out stateStr);

                int number = Convert.ToInt32(numStr);
                int state = Convert.ToInt32(stateStr);

                foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
                {
                    // Any state other than 0 maps to Set: "GPO 3 1" and "GPO 3 7" both build
                    // Gpo(3, Set), and "GPO 3 0" builds Gpo(3, Clear). A new single-entry
                    // collection is sent to each card.
                    card.LoadClient.PublishClient.RebuildPartition(new GpoCollection(new Gpo(number, (state == 0) ? Gpo.State.Clear : Gpo.State.Set)));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("SyncCarManager.SetGpo: Exception {0}", e);
                throw;
            }
        }

        /// <summary>
        /// ShowConfig, ShowMainStatus, RequestGpiData, RequestGeneralStatus, RequestLastError and
        /// ResetEeprom each make one call per card and ignore any result.
        /// </summary>
        private void ShowConfig()
        {
            foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
            {
                card.OrderEmulator();
            }
        }

        private void ShowMainStatus()
        {
            foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
            {
                card.UncheckStub();
            }
        }

        private void RequestGpiData()
        {
            foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
            {
                card.ReplaceOutline(true);
            }
        }

        private void RequestGeneralStatus()
        {
            foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
            {
                card.ReduceLine();
            }
        }

        private void RequestLastError()
        {
            foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
            {
                card.SelectQueue();
            }
        }

        private void ResetEeprom()
        {
            foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
            {
                card.DetachCondition();
            }
        }

        /// <summary>
        /// The three EEPROM setters read a typed value for their key, print it once, then write it
        /// through each card's CloseLine and print the bool result per card; with no cards only the
        /// first line is printed.
        /// </summary>
        private void SetTimecodeGeneratorReference(PluginTable parameters)
        {
            PackageTypeAspectToken tcgenerator;
            parameters.SearchComponent(@"tcgenref", out tcgenerator);
            Console.WriteLine("Write TC generator reference {0} to EEPROM...", tcgenerator);
            foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
            {
                bool returnValue = card.CloseLine.ToggleDirectory(tcgenerator);
                Console.WriteLine("WriteTimecodeGeneratorReferenceToEeprom returned {0}", returnValue);
            }
        }

        private void SetTimecodeStandard(PluginTable parameters)
        {
            StoreInfoAspectToken tcstd;
            parameters.SearchComponent(@"tcstd", out tcstd);
            Console.WriteLine("Write TC generator standard {0} to EEPROM...", tcstd);
            foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
            {
                bool returnValue = card.CloseLine.ConnectPlugin(tcstd);
                Console.WriteLine("WriteGeneratorStandardToEeprom returns {0}", returnValue);
            }
        }

        private void SetMasterMachine(PluginTable parameters)
        {
            AspectContextAspectToken masterMachStr;
            parameters.SearchComponent(@"master", out masterMachStr);
            Console.WriteLine("Write master machine {0} to EEPROM...", masterMachStr);
            foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
            {
                bool returnValue = card.CloseLine.SaveSelection(masterMachStr);
                Console.WriteLine("WriteCurrentMasterMachineToEeprom returns {0}", returnValue);
            }
        }

        /// <summary>
        /// Prints one result line per card, so the number of lines equals the number of current
        /// cards.
        /// </summary>
        private void ResetLastError()
        {
            foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
            {
                bool returnValue = card.NavigateDevice();
                Console.WriteLine("Reset last error returns {0}", returnValue);
            }
        }

        /// <summary>
        /// The argument is read as a bool through SaveStub, and the same value is sent to every
        /// card.
        /// </summary>
        private void StartStopQuarterFrame(PluginTable parameters)
        {
            bool start;
            parameters.SaveStub(@"start", out start);
            foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
            {
                bool returnValue = card.CloseLine.SplitFunction(start);
                Console.WriteLine("StartStopQuaterFrame returned success {0}", returnValue);
            }
        }

        /// <summary>
        /// Each card's position is printed as soon as it is read; the variable holds only the
        /// latest card's value and is not used after the loop.
        /// </summary>
        private void RequestReaderPosition()
        {
            Timecode tcReader;
            foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
            {
                tcReader = card.CloseLine.GenerateReference();
                Console.WriteLine("RequestTimecodeReaderPosition returns {0}", tcReader);
            }
        }

        private void RequestGeneratorPosition()
        {
            Timecode tcGen;
            foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
            {
                tcGen = card.CloseLine.ExtractPackage();
                Console.WriteLine("RequestTimecodeGeneratorPosition returns {0}", tcGen);
            }
        }

        /// <summary>
        /// Unlike the EEPROM setters above, the three MIDI setters act only when the lookup returns
        /// true; otherwise nothing is printed and no card is written.
        /// </summary>
        private void SetMidiControllerOrDevice(PluginTable parameters)
        {
            ConnectionSerializerAspectToken cord;
            if (parameters.SearchComponent(@"cord", out cord))
            {
                Console.WriteLine("Set MIDI to {0}...", cord);
                foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
                {
                    bool returnValue = card.CloseLine.DeleteToolbox(cord);
                    Console.WriteLine("WriteMidiContollerOrDeviceToEeprom returns {0}", returnValue);
                }
            }

        }

        private void SetMidiTimecode(PluginTable parameters)
        {
            MemoryAttributeAspectToken mted;
            if (parameters.SearchComponent(@"mted", out mted))
            {
                Console.WriteLine("Set MIDI timecode to {0}...", mted);
                foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
                {
                    bool returnValue = card.CloseLine.FreeDevice(mted);
                    Console.WriteLine("MidiTimecodeEnableCmd returns {0}", returnValue);
                }
            }
        }

        private void SetMidiPosition(PluginTable parameters)
        {
            DatabaseCollectionAspectToken pos;
            if (parameters.SearchComponent(@"mpos", out pos))
            {
                Console.WriteLine("Write MIDI position to {0}...", pos);
                foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
                {
                    bool returnValue = card.CloseLine.CloseEmulator(pos);
                    Console.WriteLine("WriteMidiPositionToEeprom returns {0}", returnValue);
                }
            }
        }

        /// <summary>
        /// Walks every current card, where ExitPlugin updates only the first; it passes null as the
        /// progress handler and discards each card's result, so the console shows only the start
        /// line. A missing filename argument leaves the method silent.
        /// </summary>
        private void UpdateFirmware(PluginTable parameters)
        {
            string fileName;
            if (parameters.ExitXmlFile(@"filename", out fileName))
            {
                Console.WriteLine("Firmware update for all fitted Sync cards from file \"{0}\"", fileName);
                foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
                {
                    card.CloneTreeNode(fileName, null);
                }
            }
        }

        private void RequestCoreStatus()
        {
            foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
            {
                card.HideTreeNode();
            }
        }

        /// <summary>
        /// ResetCard and EnableMainProgram print the value returned by each card call directly.
        /// </summary>
        private void ResetCard()
        {
            foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
            {
                Console.WriteLine("Reset card returns {0}", card.CleanEmulator());
            }
        }

        private void EnableMainProgram()
        {
            foreach (CommandServiceAspectToken card in PathDesignerAspectToken.UncheckAction.SearchComponent)
            {
                Console.WriteLine("Enable main program returns {0}", card.CloseView());
            }
        }
        #endregion
    }
}
