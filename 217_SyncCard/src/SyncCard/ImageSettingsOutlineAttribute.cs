/*
 * Exposes a Sync Card manager as a "SYNCcard" level of console commands, which is registered with
 * the shared Interp singleton as soon as an instance is built. Each command string is bound to one
 * handler. OPEN and CLOSE drive the Discovery singleton. Every other handler first asks
 * CopyBuilder for the current card object and stops after its "No Sync Card found." message when
 * there is none. Handlers that take arguments read them by the names declared with
 * MandatoryArgument in ReplacePage, then call the card or the manager, and some print the returned
 * result.
 */
using System.Globalization;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.GpioLib;

namespace SyncCard
{
    class ImageSettingsOutlineAttribute
    {
        // We need to know about the Sync Card Manager
        readonly PRIRORA.SyncCard.SyncCardManager lockCache;

        public ImageSettingsOutlineAttribute(PRIRORA.SyncCard.SyncCardManager lockCache)
        {
            this.lockCache = lockCache;

            // Commands become available as soon as the object is built, and nothing else calls
            // ReplacePage.
            ReplacePage();
        }

        void ReplacePage()
        {
            // Add test/debug commands
            var cmds = new CmdLevel("SYNCcard", "Sync Card commands");
            // The first string is the name typed at the interpreter and the second is its help
            // text. Handlers with MandatoryArgument entries after them receive a
            // UserArgumentValues; the others take no parameters.
            cmds.AddCmd(new Cmd("OPEN", "Start thread which opens sync card if not already running", ShowNetwork));
            cmds.AddCmd(new Cmd("CLOSE", "Close all sync cards and stop the open thread", AttachWindow));
            cmds.AddCmd(new Cmd("Show", "Show information on the connected Sync Card", RegisterTreeNode));
            cmds.AddCmd(new Cmd("Play", "Send Play command to master", OpenCondition));
            cmds.AddCmd(new Cmd("Stop", "Send Stop command to master", ResolveOutline));
            cmds.AddCmd(new Cmd("ResetTimecode", "Send 00:00:00:00 timecode to master", BuildMethod));
            // These argument names must match the strings EditTextFile passes to
            // GetValueForArgument. Renaming only one side would leave the handler without its
            // value.
            cmds.AddCmd(new Cmd("GPO", "Set GPO # high or low", EditTextFile,
                new MandatoryArgument("num", "GPO number"), new MandatoryArgument("state", "0 or 1")));
            cmds.AddCmd(new Cmd("Config", "Show config data", DetachDirectory));
            cmds.AddCmd(new Cmd("Main", "Show main status", SaveAssembly));
            cmds.AddCmd(new Cmd("RGpi", "Request GPI Data", CloseAssistant));
            cmds.AddCmd(new Cmd("RGStatus", "Request General Status", ReduceOptions));
            cmds.AddCmd(new Cmd("RError", "Request last error message", DisconnectPackage));
            cmds.AddCmd(new Cmd("REEprom", "Reset EEprom & set factory defaults", SelectAddin));
            cmds.AddCmd(new Cmd("SETTcgenref", "Set timecode generator reference in config data EEPROM", CopyControl, new MandatoryArgument("tcgenref", "TC Ref: Xtal, Video, Ltc, or Mtc")));
            cmds.AddCmd(new Cmd("SETStd", "Set timecode generator standard in config data EEPROM", RemovePlugin, new MandatoryArgument("tcstd", "TC Std: EbuPal, Smpte, Film or SmpteDrop")));
            cmds.AddCmd(new Cmd("SETMaster", "Set the current master machine in config data EEPROM", BuildSelection, new MandatoryArgument("master", "Master: Rs422, Midi, Reader or Generator")));
            cmds.AddCmd(new Cmd("RESerror", "Reset the last error flag", UpdateToolbar));
            cmds.AddCmd(new Cmd("QStartstop", "Start or stop the quarter frame message", ChangeVector,
                new MandatoryArgument("start", "Start or stop? t for start, f for stop.")));
            cmds.AddCmd(new Cmd("RReader", "Request timecode reader position", FormatOutline));
            cmds.AddCmd(new Cmd("RGEnerator", "Request timecode generator position", UncheckProject));
            cmds.AddCmd(new Cmd("Midicondev", "Set MIDI controller or device", NavigateMemory,
                new MandatoryArgument("cord", "Controller or Device")));
            cmds.AddCmd(new Cmd("MIDITimecode", "Enable or disable MIDI timecode", JoinXmlFile,
                new MandatoryArgument("mted", "Enable or Disable")));
            cmds.AddCmd(new Cmd("MIDIPos", "Set MIDI position mode", FindPane,
                new MandatoryArgument("mpos", "Midi position mode: MtcFull or MtcLocate")));
            cmds.AddCmd(new Cmd("UPdate", "Perform firmware update",
                CleanOutline, new MandatoryArgument("filename", "Full file path of file to use")));
            cmds.AddCmd(new Cmd("CORE", "Request core status", EditDomain));
            cmds.AddCmd(new Cmd("ResetCard", "Send card a reset message", AttachComponent));
            cmds.AddCmd(new Cmd("ENablemain", "Send enable main program command to card", CheckGroup));

            cmds.AddCmd(new Cmd("TestClose", "Test closing of connection in response to fake error", ClearImage));

            // The level is added to the process-wide Singleton<Interp>, not to an interpreter
            // owned by this object.
            Singleton<Interp>.Instance.AddCmd(cmds);
        }

        // Commands:
        void ShowNetwork()
        {
            // OPEN and CLOSE act on the Discovery singleton rather than on a card, so they never
            // go through CopyBuilder or its "not found" message.
            Singleton<PRIRORA.SyncCard.Discovery>.Instance.Start();
        }

        void AttachWindow()
        {
            Singleton<PRIRORA.SyncCard.Discovery>.Instance.Stop();
        }

        /// <summary>
        /// Returns the card currently held by the manager, or null after printing "No Sync Card
        /// found." behind the given prefix. The prefix defaults to null, which the format call
        /// writes as nothing, and RegisterTreeNode passes two spaces so the message lines up under
        /// its heading.
        /// </summary>
        DeviceTreeOutlineAttribute CopyBuilder(string lockCache = null)
        {
            DeviceTreeOutlineAttribute FormatOutline = this.lockCache.CloneTemplateAndReplacePage;
            if (FormatOutline == null)
            {
                System.Console.WriteLine("{0}No Sync Card found.", lockCache);
            }

            return FormatOutline;
        }

        void RegisterTreeNode()
        {
            System.Console.WriteLine("Connected Sync Card:");
            // The null-conditional call skips the card's own two-space-indented listing when no
            // card was found.
            CopyBuilder("  ")?.RemovePlugin("  ");
        }

        void OpenCondition()
        {
            // Play, Stop and ResetTimecode go through the card's UncheckProject member. The ?.
            // stops the whole chain, so nothing is sent without a card.
            CopyBuilder()?.UncheckProject.Play();
        }

        void ResolveOutline()
        {
            CopyBuilder()?.UncheckProject.Stop();
        }

        void BuildMethod()
        {
            CopyBuilder()?.UncheckProject.ResetTimecode();
        }

        /// <summary>
        /// Checks that a card exists before parsing, but the GPO state is then sent through the
        /// manager, not through the card object.
        /// </summary>
        void EditTextFile(UserArgumentValues lockCache)
        {
            if (CopyBuilder() == null) return;
            lockCache.GetValueForArgument("num", out string num);
            lockCache.GetValueForArgument("state", out string state);

            // Convert:
            int numValue = int.TryParse(num, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : -1;
            // Text that does not parse as an integer becomes -1, which the range checks below
            // reject. For example, num "7" with state "1" passes and builds Gpio(7,
            // (Gpio.State)1), while num "13" or state "on" prints an error and sends nothing.
            int stateValue = int.TryParse(state, NumberStyles.Integer, CultureInfo.InvariantCulture, out int s) ? s : -1;

            // Check:
            if (numValue < 1 || numValue > 12)
            {
                System.Console.WriteLine("Sorry but \"num\" is out of range - it must be between 1 and {0}", 12);
                return;
            }

            if (stateValue < 0 || stateValue > 1)
            {
                System.Console.WriteLine("Sorry but \"state\" is out of range - it must be 0 or 1.");
                return;
            }

            this.lockCache.SendSingleGpiOututState(new Gpio(numValue, (Gpio.State)stateValue));
        }

        void DetachDirectory()
        {
            CopyBuilder()?.ExtractDomain();
        }

        void SaveAssembly()
        {
            CopyBuilder()?.OpenAction();
        }

        void CloseAssistant()
        {
            CopyBuilder()?.ChangeVector.RequestGpiData(true);
        }

        void ReduceOptions()
        {
            CopyBuilder()?.PublishEditor();
        }

        void DisconnectPackage()
        {
            CopyBuilder()?.UncheckView();
        }

        void SelectAddin()
        {
            CopyBuilder()?.DetachCondition();
        }

        /// <summary>
        /// Set timecode generator reference in config data EEPROM.
        /// </summary>
        void CopyControl(UserArgumentValues lockCache)
        {
            // CopyControl, RemovePlugin and BuildSelection follow one pattern. Each fetches the
            // card, reads one enum argument by the name declared in ReplacePage, announces the
            // value, writes it to the EEPROM through UncheckProject and prints the bool result.
            DeviceTreeOutlineAttribute FormatOutline = CopyBuilder();
            if (FormatOutline == null) return;

            // Parse arguments from command line:
            lockCache.GetEnumValueForArgument<PRIRORA.SyncCard.TimecodeGeneratorReference>("tcgenref", out PRIRORA.SyncCard.TimecodeGeneratorReference tcGenRef);

            // Action command:
            System.Console.WriteLine("Write TC generator reference {0} to EEPROM...", tcGenRef);
            bool f = FormatOutline.UncheckProject.WriteTimecodeGeneratorReferenceToEeprom(tcGenRef);
            System.Console.WriteLine("WriteTimecodeGeneratorReferenceToEeprom returned {0}", f);
        }

        /// <summary>
        /// Set timecode generator standard in config data EEPROM.
        /// </summary>
        void RemovePlugin(UserArgumentValues lockCache)
        {
            DeviceTreeOutlineAttribute FormatOutline = CopyBuilder();
            if (FormatOutline == null) return;

            // Parse arguments from command line:
            lockCache.GetEnumValueForArgument<PRIRORA.SyncCard.TimecodeGeneratorStandard>("tcstd", out PRIRORA.SyncCard.TimecodeGeneratorStandard tcStd);

            // Action command:
            System.Console.WriteLine("Write TC generator standard {0} to EEPROM...", tcStd);
            bool f = FormatOutline.UncheckProject.WriteGeneratorStandardToEeprom(tcStd);
            System.Console.WriteLine("WriteGeneratorStandardToEeprom returns {0}", f);
        }

        void BuildSelection(UserArgumentValues lockCache)
        {
            DeviceTreeOutlineAttribute FormatOutline = CopyBuilder();
            if (FormatOutline == null) return;

            // Parse arguments from command line:
            lockCache.GetEnumValueForArgument<PRIRORA.SyncCard.MasterMachine>("master", out PRIRORA.SyncCard.MasterMachine master);
            // Action command:
            System.Console.WriteLine("Write master machine {0} to EEPROM...", master);
            bool f = FormatOutline.UncheckProject.WriteMasterMachineToEeprom(master);
            System.Console.WriteLine("WriteCurrentMasterMachineToEeprom returns {0}", f);
        }

        void UpdateToolbar()
        {
            DeviceTreeOutlineAttribute FormatOutline = CopyBuilder();
            if (FormatOutline == null) return;

            // The reset result is printed as returned, as True or False.
            bool retVal = FormatOutline.OpenDatabase();
            System.Console.WriteLine("Reset last error returns {0}", retVal);
        }

        void ChangeVector(UserArgumentValues lockCache)
        {
            DeviceTreeOutlineAttribute FormatOutline = CopyBuilder();
            if (FormatOutline == null) return;

            // The parsed bool goes straight to StartStopQuarterFrame, with true meaning start as
            // the help text describes.
            lockCache.GetBoolValueForArgument("start", out bool start);
            bool f = FormatOutline.UncheckProject.StartStopQuarterFrame(start);
            System.Console.WriteLine("StartStopQuaterFrame returned success {0}", f);
        }

        /// <summary>
        /// Inside this method the local FormatOutline hides the method's own name.
        /// FormatOutline.UncheckProject is the card's member, not the UncheckProject command
        /// handler below.
        /// </summary>
        void FormatOutline()
        {
            DeviceTreeOutlineAttribute FormatOutline = CopyBuilder();
            if (FormatOutline == null) return;

            // The returned position is printed with its own ToString formatting. The generator
            // request below does the same.
            var TimecodeLib = FormatOutline.UncheckProject.RequestTimecodeReaderPosition();
            System.Console.WriteLine("RequestTimecodeReaderPosition returns {0}", TimecodeLib);
        }

        void UncheckProject()
        {
            DeviceTreeOutlineAttribute FormatOutline = CopyBuilder();
            if (FormatOutline == null) return;

            var TimecodeLib = FormatOutline.UncheckProject.RequestTimecodeGeneratorPosition();
            System.Console.WriteLine("RequestTimecodeGeneratorPosition returns {0}",TimecodeLib);
        }

        /// <summary>
        /// NavigateMemory, JoinXmlFile and FindPane check the result of GetEnumValueForArgument.
        /// When the argument cannot be read as the enum, they return without announcing or writing
        /// anything.
        /// </summary>
        void NavigateMemory(UserArgumentValues lockCache)
        {
            DeviceTreeOutlineAttribute FormatOutline = CopyBuilder();
            if (FormatOutline == null) return;

            // Check/validate args:
            if (!lockCache.GetEnumValueForArgument<PRIRORA.SyncCard.MidiControllerOrDevice>("cord", out PRIRORA.SyncCard.MidiControllerOrDevice cord)) return;

            // Do the deed:
            System.Console.WriteLine("Set MIDI to {0}...", cord);
            bool f = FormatOutline.UncheckProject.WriteMidiControllerOrDeviceToEeprom(cord);
            System.Console.WriteLine("WriteMidiControllerOrDeviceToEeprom returns {0}", f);
        }

        void JoinXmlFile(UserArgumentValues lockCache)
        {
            DeviceTreeOutlineAttribute FormatOutline = CopyBuilder();
            if (FormatOutline == null) return;

            // Check/validate args:
            if (!lockCache.GetEnumValueForArgument<PRIRORA.SyncCard.MidiTimeCodeEnableDisable>("mted", out PRIRORA.SyncCard.MidiTimeCodeEnableDisable mted))
            {
                return;
            }

            // Do the deed:
            System.Console.WriteLine("Set MIDI timecode to {0}...", mted);
            bool f = FormatOutline.UncheckProject.WriteMidiTimecodeEnableToEeprom(mted);
            System.Console.WriteLine("MidiTimecodeEnableCmd returns {0}", f);
        }

        void FindPane(UserArgumentValues lockCache)
        {
            DeviceTreeOutlineAttribute FormatOutline = CopyBuilder();
            if (FormatOutline == null) return;

            // Check/validate args:
            if (!lockCache.GetEnumValueForArgument<PRIRORA.SyncCard.MidiPosition>("mpos", out PRIRORA.SyncCard.MidiPosition midiPos))
            {
                return;
            }

            // Do the deed:
            System.Console.WriteLine("Write MIDI position to {0}...", midiPos);
            bool f = FormatOutline.UncheckProject.WriteMidiPositionToEeprom(midiPos);
            System.Console.WriteLine("WriteMidiPositionToEeprom returns {0}", f);
        }

        void CleanOutline(UserArgumentValues lockCache)
        {
            DeviceTreeOutlineAttribute FormatOutline = CopyBuilder();
            if (FormatOutline == null) return;

            // Without a readable filename, nothing is printed and no update starts.
            if (!lockCache.GetValueForArgument("filename", out string f)) return;

            System.Console.WriteLine("Firmware update for all fitted Sync cards from file \"{0}\"", f);
            // The file path goes to the card with null as the second argument. The message above
            // says the update covers all fitted Sync Cards.
            FormatOutline.AttachComponent(f, null);
        }

        void EditDomain()
        {
            CopyBuilder()?.InsertGroup();
        }

        /// <summary>
        /// ResetCard and ENablemain make the card call inside the print. The message therefore
        /// appears only when a card exists and shows that call's return value.
        /// </summary>
        void AttachComponent()
        {
            DeviceTreeOutlineAttribute FormatOutline = CopyBuilder();
            if (FormatOutline != null)
            {
                System.Console.WriteLine("Reset card returns {0}", FormatOutline.SearchPath());
            }
        }

        void CheckGroup()
        {
            DeviceTreeOutlineAttribute FormatOutline = CopyBuilder();
            if (FormatOutline != null)
            {
                System.Console.WriteLine("Enable main program returns {0}", FormatOutline.HideTemplate());
            }
        }

        /// <summary>
        /// Runs the connection-closing path described in the command's help text, and only when a
        /// card is present.
        /// </summary>
        void ClearImage()
        {
            DeviceTreeOutlineAttribute FormatOutline = CopyBuilder();
            if (FormatOutline == null) return;

            System.Console.WriteLine("Testing closing of connection like there's been an error...");
            FormatOutline.NavigateMemory();
        }
    }
}
