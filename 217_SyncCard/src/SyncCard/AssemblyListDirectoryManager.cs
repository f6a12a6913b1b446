/*
 * Exposes a "SYNCcard" command group on the interpreter whose handlers act on the sync card
 * currently held by the shared SyncCardManager. The constructor registers the commands, so they
 * are live as soon as an instance exists. Each card handler first calls GetSyncCard, which reads
 * the manager's CloneMenu and prints a notice when it is null; in that case the handler does
 * nothing more. Otherwise the handler forwards to the card object or its ConnectConfig, and many
 * of them echo the returned value to the console. OPEN and CLOSE do not need a card: they start or
 * stop the Discovery singleton.
 */
namespace SyncCard
{
    using PRIRORA.CmdInterp;
    using PRIRORA.NetworkTypes.GpioLib;
    using PRIRORA.SyncCard;
    using PRIRORA.UtilsLib;
    using System;
    using System.Globalization;

    internal class AssemblyListDirectoryManager
    {
        /// <summary>
        /// Supplies the current card on every lookup and receives GPO output requests directly. It
        /// is never replaced after construction.
        /// </summary>
        private readonly SyncCardManager syncCardManager;

        public AssemblyListDirectoryManager(SyncCardManager syncCardManager)
        {
            this.syncCardManager = syncCardManager;
            // Registration happens here, so the commands reach the interpreter as soon as the
            // manager is constructed. Every handler is an instance method bound to this object.
            this.RegisterCommands();
        }

        private void RegisterCommands()
        {
            CmdLevel cmd = new CmdLevel("SYNCcard", "Sync Card commands");
            cmd.AddCmd(new Cmd("OPEN", "Start thread which opens sync card if not already running", new CmdDelegate(this.OpenCards), null));
            cmd.AddCmd(new Cmd("CLOSE", "Close all sync cards and stop the open thread", new CmdDelegate(this.CloseCards), null));
            cmd.AddCmd(new Cmd("Show", "Show information on the connected Sync Card", new CmdDelegate(this.ShowCard), null));
            cmd.AddCmd(new Cmd("Play", "Send Play command to master", new CmdDelegate(this.Play), null));
            cmd.AddCmd(new Cmd("Stop", "Send Stop command to master", new CmdDelegate(this.Stop), null));
            cmd.AddCmd(new Cmd("ResetTimecode", "Send 00:00:00:00 timecode to master", new CmdDelegate(this.ResetTimecode), null));
            // Argument names declared with MandatoryArgument must match the strings the handler
            // later asks for, here "num" and "state". A mismatch leaves the handler reading
            // nothing for that argument.
            cmd.AddCmd(new Cmd("GPO", "Set GPO # high or low", new CmdArgsDelegate(this.SetGpo), new Argument[]
            {
                new MandatoryArgument("num", "GPO number", new object[0]),
                new MandatoryArgument("state", "0 or 1", new object[0])
            }));
            cmd.AddCmd(new Cmd("Config", "Show config data", new CmdDelegate(this.ShowConfig), null));
            cmd.AddCmd(new Cmd("Main", "Show main status", new CmdDelegate(this.ShowMainStatus), null));
            cmd.AddCmd(new Cmd("RGpi", "Request GPI Data", new CmdDelegate(this.RequestGpiData), null));
            cmd.AddCmd(new Cmd("RGStatus", "Request General Status", new CmdDelegate(this.RequestGeneralStatus), null));
            cmd.AddCmd(new Cmd("RError", "Request last error message", new CmdDelegate(this.RequestLastError), null));
            cmd.AddCmd(new Cmd("REEprom", "Reset EEprom & set factory defaults", new CmdDelegate(this.ResetEeprom), null));
            // The help text lists the accepted words. The handler converts the argument to
            // TimecodeGeneratorReference with GetEnumValueForArgument, so the enum's member names
            // decide what is accepted.
            cmd.AddCmd(new Cmd("SETTcgenref", "Set timecode generator reference in config data EEPROM", new CmdArgsDelegate(this.SetTimecodeGeneratorReference), new Argument[]
            {
                new MandatoryArgument("tcgenref", "TC Ref: Xtal, Video, Ltc, or Mtc", new object[0])
            }));
            cmd.AddCmd(new Cmd("SETStd", "Set timecode generator standard in config data EEPROM", new CmdArgsDelegate(this.SetTimecodeGeneratorStandard), new Argument[]
            {
                new MandatoryArgument("tcstd", "TC Std: EbuPal, Smpte, Film or SmpteDrop", new object[0])
            }));
            cmd.AddCmd(new Cmd("SETMaster", "Set the current master machine in config data EEPROM", new CmdArgsDelegate(this.SetMasterMachine), new Argument[]
            {
                new MandatoryArgument("master", "Master: Rs422, Midi, Reader or Generator", new object[0])
            }));
            cmd.AddCmd(new Cmd("RESerror", "Reset the last error flag", new CmdDelegate(this.ResetLastError), null));
            // The handler reads this with GetBoolValueForArgument. The help text asks for t or f.
            cmd.AddCmd(new Cmd("QStartstop", "Start or stop the quarter frame message", new CmdArgsDelegate(this.StartStopQuarterFrame), new Argument[]
            {
                new MandatoryArgument("start", "Start or stop? t for start, f for stop.", new object[0])
            }));
            cmd.AddCmd(new Cmd("RReader", "Request timecode reader position", new CmdDelegate(this.RequestReaderPosition), null));
            cmd.AddCmd(new Cmd("RGEnerator", "Request timecode generator position", new CmdDelegate(this.RequestGeneratorPosition), null));
            cmd.AddCmd(new Cmd("Midicondev", "Set MIDI controller or device", new CmdArgsDelegate(this.SetMidiControllerOrDevice), new Argument[]
            {
                new MandatoryArgument("cord", "Controller or Device", new object[0])
            }));
            cmd.AddCmd(new Cmd("MIDITimecode", "Enable or disable MIDI timecode", new CmdArgsDelegate(this.SetMidiTimecode), new Argument[]
            {
                new MandatoryArgument("mted", "Enable or Disable", new object[0])
            }));
            cmd.AddCmd(new Cmd("MIDIPos", "Set MIDI position mode", new CmdArgsDelegate(this.SetMidiPosition), new Argument[]
            {
                new MandatoryArgument("mpos", "Midi position mode: MtcFull or MtcLocate", new object[0])
            }));
            // The path is passed to the card unchanged. No file check happens in this class.
            cmd.AddCmd(new Cmd("UPdate", "Perform firmware update", new CmdArgsDelegate(this.UpdateFirmware), new Argument[]
            {
                new MandatoryArgument("filename", "Full file path of file to use", new object[0])
            }));
            cmd.AddCmd(new Cmd("CORE", "Request core status", new CmdDelegate(this.RequestCoreStatus), null));
            cmd.AddCmd(new Cmd("ResetCard", "Send card a reset message", new CmdDelegate(this.ResetCard), null));
            cmd.AddCmd(new Cmd("ENablemain", "Send enable main program command to card", new CmdDelegate(this.EnableMainProgram), null));
            cmd.AddCmd(new Cmd("TestClose", "Test closing of connection in response to fake error", new CmdDelegate(this.TestClose), null));
            // Added once, after every subcommand has been attached to the level.
            Singleton<Interp>.Instance.AddCmd(cmd);
        }

        private void OpenCards()
        {
            // Acts on the Discovery singleton rather than on syncCardManager, so it runs even when
            // no card is connected.
            Singleton<Discovery>.Instance.Start();
        }
        private void CloseCards()
        {
            // Like OPEN, this does not go through GetSyncCard, so it never prints the no-card
            // notice.
            Singleton<Discovery>.Instance.Stop();
        }
        /// <summary>
        /// Reads CloneMenu on every call instead of caching it, so each command acts on whichever
        /// card the manager holds at that moment. A null indent formats as nothing, so the notice
        /// starts at the margin. ShowCard passes two spaces to nest the notice under its heading.
        /// </summary>
        private ImageDictionaryDirectoryManager GetSyncCard(string indent = null)
        {
            ImageDictionaryDirectoryManager currentMachine = this.syncCardManager.CloneMenu;
            if (currentMachine == null)
            {
                Console.WriteLine("{0}No Sync Card found.", indent);
            }
            return currentMachine;
        }

        private void ShowCard()
        {
            // The heading is printed before the lookup, so it appears even with no card, followed
            // by the indented "No Sync Card found." line.
            Console.WriteLine("Connected Sync Card:");
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard("  ");
            if (imageDictionaryDirectoryManager != null)
            {
                imageDictionaryDirectoryManager.RebuildAssembly("  ");
                return;
            }
        }
        private void Play()
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            if (imageDictionaryDirectoryManager != null)
            {
                // Play, Stop and ResetTimecode go through ConnectConfig rather than the card
                // object itself, and print no result.
                imageDictionaryDirectoryManager.ConnectConfig.Play();
                return;
            }
        }
        private void Stop()
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            if (imageDictionaryDirectoryManager != null)
            {
                imageDictionaryDirectoryManager.ConnectConfig.Stop();
                return;
            }
        }
        private void ResetTimecode()
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            if (imageDictionaryDirectoryManager != null)
            {
                imageDictionaryDirectoryManager.ConnectConfig.ResetTimecode();
                return;
            }
        }

        /// <summary>
        /// Both arguments are parsed before validation; a non-numeric value is given a value
        /// outside the accepted range, so it reaches the range messages.
        /// </summary>
        private void SetGpo(UserArgumentValues args)
        {
            // The card is only checked for presence here. The GPO change is sent through
            // syncCardManager, not through the returned object.
            if (this.GetSyncCard(null) != null)
            {
                string value;
                args.GetValueForArgument("num", out value);
                string value2;
                args.GetValueForArgument("state", out value2);
                // Example: num "abc" becomes 0 and fails the 1..12 check. State "2" parses to 2
                // and fails the 0..1 check. Num "5" with state "1" sends GPO 5 as Activated. A
                // null value also fails TryParse and takes the same fallback.
                if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int num))
                    num = 0;
                if (!int.TryParse(value2, NumberStyles.Integer, CultureInfo.InvariantCulture, out int num2))
                    num2 = -1;

                // The limit 12 appears both in the test and in the message argument, so the two
                // must change together.
                if (num < 1 || num > 12)
                {
                    Console.WriteLine(string.Format("Sorry but \"num\" is out of range - it must be between 1 and {0}", 12));
                    return;
                }
                if (num2 < 0 || num2 > 1)
                {
                    Console.WriteLine("Sorry but \"state\" is out of range - it must be 0 or 1.");
                    return;
                }
                // State 1 maps to Activated and 0 to Deactivated. The check above lets no other
                // value reach this line.
                this.syncCardManager.SendSingleGpiOututState(new Gpio(num, (num2 == 1) ? Gpio.State.Activated : Gpio.State.Deactivated));
            }
        }
        private void ShowConfig()
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            if (imageDictionaryDirectoryManager != null)
            {
                imageDictionaryDirectoryManager.ExtractMemory();
                return;
            }
        }
        private void ShowMainStatus()
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            if (imageDictionaryDirectoryManager != null)
            {
                imageDictionaryDirectoryManager.ListNode();
                return;
            }
        }
        private void RequestGpiData()
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            if (imageDictionaryDirectoryManager != null)
            {
                // This is the only request here that goes through CleanForm, and it passes true.
                imageDictionaryDirectoryManager.CleanForm.RequestGpiData(true);
                return;
            }
        }
        private void RequestGeneralStatus()
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            if (imageDictionaryDirectoryManager != null)
            {
                imageDictionaryDirectoryManager.SplitIcon();
                return;
            }
        }
        private void RequestLastError()
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            if (imageDictionaryDirectoryManager != null)
            {
                imageDictionaryDirectoryManager.EditSelection();
                return;
            }
        }
        private void ResetEeprom()
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            if (imageDictionaryDirectoryManager != null)
            {
                imageDictionaryDirectoryManager.UpdateView();
                return;
            }
        }

        private void SetTimecodeGeneratorReference(UserArgumentValues args)
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            if (imageDictionaryDirectoryManager != null)
            {
                // The parse result is not checked, so the EEPROM write runs with whatever value
                // the call produced. The MIDI setters further down skip the write when parsing
                // fails.
                args.GetEnumValueForArgument("tcgenref", out TimecodeGeneratorReference timecodeGeneratorReference);
                Console.WriteLine("Write TC generator reference {0} to EEPROM...", timecodeGeneratorReference);
                bool value = imageDictionaryDirectoryManager.ConnectConfig.WriteTimecodeGeneratorReferenceToEeprom(timecodeGeneratorReference);
                // The bool result of the write is printed as True or False.
                Console.WriteLine("WriteTimecodeGeneratorReferenceToEeprom returned {0}", value);
            }
        }

        private void SetTimecodeGeneratorStandard(UserArgumentValues args)
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            if (imageDictionaryDirectoryManager != null)
            {
                // Same pattern as the reference setter: the parse result is unchecked, the value
                // is echoed, then the write's bool result is printed.
                args.GetEnumValueForArgument("tcstd", out TimecodeGeneratorStandard timecodeGeneratorStandard);
                Console.WriteLine("Write TC generator standard {0} to EEPROM...", timecodeGeneratorStandard);
                bool value = imageDictionaryDirectoryManager.ConnectConfig.WriteGeneratorStandardToEeprom(timecodeGeneratorStandard);
                Console.WriteLine("WriteGeneratorStandardToEeprom returns {0}", value);
            }
        }

        private void SetMasterMachine(UserArgumentValues args)
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            if (imageDictionaryDirectoryManager != null)
            {
                // Again the parse result is unchecked before the EEPROM write.
                args.GetEnumValueForArgument("master", out MasterMachine masterMachine);
                Console.WriteLine("Write master machine {0} to EEPROM...", masterMachine);
                bool value = imageDictionaryDirectoryManager.ConnectConfig.WriteMasterMachineToEeprom(masterMachine);
                Console.WriteLine("WriteCurrentMasterMachineToEeprom returns {0}", value);
            }
        }

        private void ResetLastError()
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            if (imageDictionaryDirectoryManager != null)
            {
                // The bool returned by CleanDeployment is printed as the outcome of the reset.
                bool flag = imageDictionaryDirectoryManager.CleanDeployment();
                Console.WriteLine("Reset last error returns {0}", flag);
            }
        }
        private void StartStopQuarterFrame(UserArgumentValues args)
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            if (imageDictionaryDirectoryManager != null)
            {
                // The parse result is not checked. The value goes straight to
                // StartStopQuarterFrame, and per the command help true starts the message and
                // false stops it.
                args.GetBoolValueForArgument("start", out bool value);
                bool value2 = imageDictionaryDirectoryManager.ConnectConfig.StartStopQuarterFrame(value);
                Console.WriteLine("StartStopQuaterFrame returned success {0}", value2);
            }
        }
        private void RequestReaderPosition()
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            if (imageDictionaryDirectoryManager != null)
            {
                // The returned Timecode is printed through its own string formatting in
                // Console.WriteLine.
                PRIRORA.NetworkTypes.TimecodeLib.Timecode value = imageDictionaryDirectoryManager.ConnectConfig.RequestTimecodeReaderPosition();
                Console.WriteLine("RequestTimecodeReaderPosition returns {0}", value);
            }
        }
        private void RequestGeneratorPosition()
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            if (imageDictionaryDirectoryManager != null)
            {
                PRIRORA.NetworkTypes.TimecodeLib.Timecode value = imageDictionaryDirectoryManager.ConnectConfig.RequestTimecodeGeneratorPosition();
                Console.WriteLine("RequestTimecodeGeneratorPosition returns {0}", value);
            }
        }
        private void SetMidiControllerOrDevice(UserArgumentValues args)
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            // The && short-circuits: with no card the argument is never parsed. With a card but an
            // unparsable value, nothing is written or printed.
            if (imageDictionaryDirectoryManager != null && args.GetEnumValueForArgument("cord", out MidiControllerOrDevice midiControllerOrDevice))
            {
                Console.WriteLine("Set MIDI to {0}...", midiControllerOrDevice);
                bool value = imageDictionaryDirectoryManager.ConnectConfig.WriteMidiControllerOrDeviceToEeprom(midiControllerOrDevice);
                Console.WriteLine("WriteMidiControllerOrDeviceToEeprom returns {0}", value);
            }
        }
        private void SetMidiTimecode(UserArgumentValues args)
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            // The same gate as the controller-or-device setter: the EEPROM write happens only when
            // a card exists and the argument converts to MidiTimeCodeEnableDisable.
            if (imageDictionaryDirectoryManager != null && args.GetEnumValueForArgument("mted", out MidiTimeCodeEnableDisable midiTimeCodeEnableDisable))
            {
                Console.WriteLine("Set MIDI timecode to {0}...", midiTimeCodeEnableDisable);
                bool value = imageDictionaryDirectoryManager.ConnectConfig.WriteMidiTimecodeEnableToEeprom(midiTimeCodeEnableDisable);
                Console.WriteLine("MidiTimecodeEnableCmd returns {0}", value);
            }
        }
        private void SetMidiPosition(UserArgumentValues args)
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            // The write happens only when the argument converts to MidiPosition, whose names the
            // help gives as MtcFull or MtcLocate.
            if (imageDictionaryDirectoryManager != null && args.GetEnumValueForArgument("mpos", out MidiPosition midiPosition))
            {
                Console.WriteLine("Write MIDI position to {0}...", midiPosition);
                bool value = imageDictionaryDirectoryManager.ConnectConfig.WriteMidiPositionToEeprom(midiPosition);
                Console.WriteLine("WriteMidiPositionToEeprom returns {0}", value);
            }
        }
        private void UpdateFirmware(UserArgumentValues args)
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            string text;
            // The filename is passed on only when GetValueForArgument reports success. Its
            // existence is not checked here, so a bad path is left to DisableEditor.
            if (imageDictionaryDirectoryManager != null && args.GetValueForArgument("filename", out text))
            {
                Console.WriteLine("Firmware update for all fitted Sync cards from file \"{0}\"", text);
                imageDictionaryDirectoryManager.DisableEditor(text, null);
            }
        }
        private void RequestCoreStatus()
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            if (imageDictionaryDirectoryManager != null)
            {
                imageDictionaryDirectoryManager.ReduceView();
                return;
            }
        }
        private void ResetCard()
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            if (imageDictionaryDirectoryManager != null)
            {
                // Whatever EnableFunction returns is printed as the reset result.
                Console.WriteLine("Reset card returns {0}", imageDictionaryDirectoryManager.EnableFunction());
            }
        }
        private void EnableMainProgram()
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            if (imageDictionaryDirectoryManager != null)
            {
                // The return value of ToggleImage is reported as the enable-main-program result.
                Console.WriteLine("Enable main program returns {0}", imageDictionaryDirectoryManager.ToggleImage());
            }
        }
        private void TestClose()
        {
            ImageDictionaryDirectoryManager imageDictionaryDirectoryManager = this.GetSyncCard(null);
            if (imageDictionaryDirectoryManager != null)
            {
                Console.WriteLine("Testing closing of connection like there's been an error...");
                // DeploySolution is called directly with no real error present, as the command
                // help describes.
                imageDictionaryDirectoryManager.DeploySolution();
                return;
            }
        }
    }
}
