/*
 * Provides a singleton that exposes sync card operations to code and to a "SYNCcard" console
 * command group. The constructor creates the firmware updater and, only when
 * XmlFileContextServerLayout.LoadPage is true, registers the commands with the PathConverter
 * command tree. Nearly every handler walks ResourceSetServerLayout.DisconnectAspect.UncheckMethod,
 * keeps the ClientAttributeServerLayout entries, calls one member on each and prints any result to
 * the console. GenerateDatabase is the one stateful path: it stores the caller and subscribes the
 * progress handler, runs DetachDrive on the first card with OnCardUpdateProgress as callback, then
 * unsubscribes and clears the caller.
 */
using System;
using System.Diagnostics;
using System.Linq;

using BaseResource = PRIRORA.NetworkTypes.GpioLib.Gpo.State;

using PRIRORA.CmdInterp;
using Singleton = PRIRORA.UtilsLib.Singleton<SyncCard.GroupEditorServerLayout>;
using SeverityTraceSource = PRIRORA.Severity.SeverityTraceSource;
using Timecode = PRIRORA.NetworkTypes.TimecodeLib.Timecode;
using TimecodeFramerate = PRIRORA.NetworkTypes.TimecodeLib.CFrameRate;

namespace SyncCard
{
  public class GroupEditorServerLayout : Singleton      // the singleton sync card manager
    {
    /// <summary>
    /// Shared by the constructor warning and the GenerateDatabase error when no card is found,
    /// under the source name "SyncCardManager".
    /// </summary>
    private static readonly SeverityTraceSource trace =
        new SeverityTraceSource("SyncCardManager", true);

    /// <summary>
    /// Progress payload given to the handler passed to GenerateDatabase; OnCardUpdateProgress fills
    /// Caller from firmwareUpdateCaller and ProgressPercent from the card's progress object.
    /// </summary>
    public class ConfigHelperServerLayout : EventArgs
        {
        private object caller;
        private int progressPercent;
        public ConfigHelperServerLayout()
            { }
        public object Caller
            {
            get { return caller; }
            set { caller = value; }
            }
        public int ProgressPercent
            {
            get { return progressPercent; }
            set { progressPercent = value; }
            }
        }

    /// <summary>
    /// Backing field with a private setter, so it is assigned only inside this class; the
    /// constructor sets it before the LoadPage check, so it exists even when the commands are not
    /// registered.
    /// </summary>
    private TemplateQueueServerLayout syncCardFirmwareUpdater;

    internal TemplateQueueServerLayout SyncCardFirmwareUpdater
      {
      get
        {
            return syncCardFirmwareUpdater;
        }

        private set
        {
            syncCardFirmwareUpdater = value;
        }
      }

    /// <summary>
    /// The updater is created first, the LoadPage check comes next, and RegisterCommands runs last,
    /// only when LoadPage is true.
    /// </summary>
    public GroupEditorServerLayout()
      {
      SyncCardFirmwareUpdater = new TemplateQueueServerLayout();

      // When LoadPage is false the constructor returns without registering any commands, but the
      // public methods still work on whatever the card collection holds.
      if (!XmlFileContextServerLayout.LoadPage)
        {
        trace.TraceEvent(TraceEventType.Warning, 0,
                               "Could not find Sync Card driver {0}", XmlFileContextServerLayout.EnablePane);
        return;                                             // driver not installed?  Just get outa here
        }

      RegisterCommands();
      }

    /// <summary>
    /// Each TreeNodeSerializer pairs a command name and help text with a handler, plus optional
    /// TextFileManager parameter descriptors. The first argument of each descriptor is the key that
    /// the handler later reads from DriveInfo. For example, "GPO" declares "num" and "state", and
    /// SetGpo reads exactly those keys, so renaming one side without the other breaks the lookup.
    /// </summary>
    private void RegisterCommands()
      {
      try
        {
        //
        // Register the user commands for SYNCcard

        PartitionSerializer syncCardCmds = new PartitionSerializer("SYNCcard", "Sync Card commands");

        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("OPEN", "Start thread which opens sync card if not already running", OpenCards));

        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("CLOSE", "Close all sync cards and stop the open thread", CloseCards));

        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("LIVElist", "List currently connected sync cards", ListLiveCards));

        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("LIST", "List sync card info for all cards we have seen", ListAllCards));

        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("Play", "Send Play command to master", Play));
        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("Stop", "Send Stop command to master", Stop));

        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("ResetTimecode", "Send 00:00:00:00 timecode to master", ResetTimecode));

        // Declares two parameters, so SetGpo takes a DriveInfo, while parameterless commands such
        // as "Play" map to methods that take no arguments.
        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("GPO", "Set GPO # high or low", SetGpo,
          new TextFileManager("num", "GPO number"),
          new TextFileManager("state", "0 or 1")));

        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("Config", "Show config data", ShowConfig));
        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("Main", "Show main staus", ShowMain));
        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("RGpi", "Request Gpi Data", RequestGpi));
        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("RGStatus", "Request General Status", RequestGeneralStatus));
        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("RError", "Request last errir message", RequestLastError));
        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("REEprom", "Reset EEprom & set factory defaults", ResetEeprom));

        // These live in config data EEPROM

        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("SETTcgenref", "Set timecode generator reference in config data EEPROM", SetTcGenRef,
          new TextFileManager("tcgenref", "TC Ref: Xtal, Video, Ltc, or Mtc")));

        // The "tcstd" key must match the name that SetTcStandard passes to GenerateDockingPane.
        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("SETStd", "Set timecode generator standard in config data EEPROM", SetTcStandard,
          new TextFileManager("tcstd", "TC Std: EbuPal, Smpte, Film or SmpteDrop")));

        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("SETMaster", "Set the current master machine in config data EEPROM", SetMaster,
          new TextFileManager("master", "Master: Rs422, Midi, Reader or Generator")));

        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("RESerror", "Reset the last error flag", ResetLastError));

        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("QStartstop", "Start or stop the quater frame message", StartStopQuarterFrame,
          new TextFileManager("start", "Start or stop? t for start, f for stop.")));

        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("RReader", "Request timecode reader position", RequestReaderPosition));
        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("RGEnerator", "Request timecode generator position", RequestGeneratorPosition));

        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("Midicondev", "Set MIDI controller or device", SetMidiControllerOrDevice,
          new TextFileManager("cord", "Contoller or Device")));

        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("MIDITimecode", "Enable or disable MIDI timecode", SetMidiTimecode,
          new TextFileManager("mted", "Enable or Disable")));

        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("MIDIPos", "Set MIDI position mode", SetMidiPosition,
          new TextFileManager("mpos", "Midi position mode: MtcFull or MtcLocate")));

        // Registers the console firmware update, which goes to every card with no progress
        // reporting; GenerateDatabase is the separate path for code callers.
        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("UPdate", "Perform firmware update", UpdateFirmware,
          new TextFileManager("filename", "Full file path of file to use")));

        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("CORE", "Request core status", RequestCoreStatus));

        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("ResetCard", "Send card a reset message", ResetCard));

        syncCardCmds.CheckMenuItem(new TreeNodeSerializer("ENablemain", "Send enable main program command to card", EnableMainProgram));

        //
        // Register the commands with the CmdInterp tree of commands

        PRIRORA.UtilsLib.Singleton<PathConverter>.Instance.AddAddin(syncCardCmds);
        }
      catch (Exception exception)
        {
        // The exception is printed and then rethrown with a bare throw, which keeps the stack
        // trace, so construction of the singleton fails instead of continuing with half the
        // commands registered.
        Console.WriteLine("SyncCarManager constructor: Exception {0}", exception);
        throw;
        }
      }

    /// <summary>
    /// Check whether any sync cards are present
    /// </summary>
    /// <returns>True if at least one sync card is present</returns>
    public bool UpdateAddin()
        {
        // OfType drops nulls and entries of other types, and Any stops at the first
        // ClientAttributeServerLayout, so an empty collection or one holding no cards returns
        // false.
        return ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>().Any();
        }

    /// <summary>
    /// Update the first sync card found with this software update file.
    /// </summary>
    /// <param name="caller">The object calling us, passed back in each progress event</param>
    /// <param name="progressHandler">Event to call for each progress report of the update</param>
    /// <param name="fileName">Full path of the firmware update file</param>
    /// <returns>True if the update succeeded</returns>
    public bool GenerateDatabase(object caller, EventHandler<ConfigHelperServerLayout> progressHandler, string fileName)
        {
        // Logged to the system event trace before any card is looked up, so the request is
        // recorded even when no card is present.
        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
          "SyncCardManager: Sync card firmware update requested using file \"{0}\"", fileName);
        var success = false;

        // The caller and handler must be in place before DetachDrive runs, because
        // OnCardUpdateProgress reads both while the update reports progress.
        firmwareUpdateCaller = caller;                          // Save firmware update initiator for callbacks
        FirmwareUpdateProgress += progressHandler;              // add caller event
        // Only the first card in the collection is updated. If there is none, success stays false
        // and only an error trace is written.
        var sc = ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>().FirstOrDefault();
        if(sc != null) success = sc.DetachDrive(fileName, OnCardUpdateProgress);
        else trace.TraceEvent(TraceEventType.Error, 0, "UpdateFirmware: No sync card to update");

        // Removing the handler and clearing the caller afterwards means later progress callbacks
        // raise nothing and carry no stale caller.
        FirmwareUpdateProgress -= progressHandler;              // remove event  
        firmwareUpdateCaller = null;
        return success;                                         // return success  
        }

    /// <summary>
    /// Non-null only while GenerateDatabase is running; it is copied into each progress event as
    /// Caller.
    /// </summary>
    private object firmwareUpdateCaller;

    /// <summary>
    /// Private event, so subscribers are added and removed only by GenerateDatabase around a single
    /// update.
    /// </summary>
    private event EventHandler<ConfigHelperServerLayout> FirmwareUpdateProgress;      // event to call if firmware update user supplied

    /// <summary>
    /// Callback passed to DetachDrive. The event is copied to a local first, so the null check and
    /// the call use the same delegate even if the handler is removed in between. Events are raised
    /// with this manager as sender, not the card.
    /// </summary>
    private void OnCardUpdateProgress(object sender, ClientAttributeServerLayout.MethodConverterServerLayout progress)
        {
        EventHandler<ConfigHelperServerLayout> handler = FirmwareUpdateProgress;         // get the handler

        if (handler != null)   // call the user if doing a firmware update
      handler(this,
          new ConfigHelperServerLayout { Caller = firmwareUpdateCaller, ProgressPercent = progress.ProgressPercent });
        }

    /// <summary>
    /// Shut down all sync cards.  Must be called from BaseManager ExitFunction
    /// </summary>
    public void ExitFunction()
        {
        // Calls ExitFunction on each card currently in the collection; with no cards it does
        // nothing.
        foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
            {
            sc.ExitFunction();
            }
        }

    //
    // User interface functions...
    //

    private void OpenCards()
    {
        // Handler for "OPEN"; it takes no arguments and delegates to
        // CommandDictionaryServerLayout.ExitActivator.
        CommandDictionaryServerLayout.ExitActivator.CleanAddin();
    }

    private void CloseCards()
    {
        // Handler for "CLOSE"; it delegates to the same ExitActivator object as OpenCards.
        CommandDictionaryServerLayout.ExitActivator.CheckMenuItem();
    }

    private void ListLiveCards()
    {
        // The heading is printed even when no card is in the collection, in which case nothing
        // follows it.
        Console.WriteLine("Connected Sync Cards:");         // report connected sync cards
        foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
        {
            Console.WriteLine("  Card:");
            // The indent string passed to OpenFunction nests each card's output under its "Card:"
            // line.
            sc.OpenFunction("    ");
        }
    }

    private void ListAllCards()
    {
        Console.WriteLine("Sync cards we have ever seen:"); // report all sync cards on record
        foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
        {
            // Differs from ListLiveCards only in labelling each card with its OrderAssembly value;
            // both iterate the same collection.
            Console.WriteLine("  Card Serial {0}:", sc.OrderAssembly);
            sc.OpenFunction("    ");
        }
    }


    private void Play()
    {
        // Sent to each card in the collection, not only one chosen card.
        foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
        {
            sc.UnregisterPath.UnregisterTextFile();
        }
    }

    private void Stop()
    {
        foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
        {
            sc.UnregisterPath.RegisterView();
        }
    }
    
    private void ResetTimecode()
    {
        foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
        {
            sc.UnregisterPath.DeployWindow();
        }
    }
    
    /// <summary>
    /// Reads both values as strings. A non-numeric value makes Convert.ToInt32 throw a
    /// FormatException, which the catch below prints and rethrows.
    /// </summary>
    private void SetGpo(DriveInfo args)                     // parameters in args
    {
        try
        {
            string num, state;
            args.UncheckMethod("num", out num);
            args.UncheckMethod("state", out state);

            int gpoNumber = Convert.ToInt32(num);
            // A state of 0 maps to Low and any other number to High, so "1" and "5" both set the
            // output high.
            int gpoState = Convert.ToInt32(state);
            foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
            {
                // Each card receives a collection holding a single Gpo built from the parsed
                // number and state.
                sc.ToggleMenu.PrintStub.DisposeReference(new PRIRORA.NetworkTypes.GpioLib.GpoCollection(
                    new PRIRORA.NetworkTypes.GpioLib.Gpo(gpoNumber, gpoState == 0 ? BaseResource.Low : BaseResource.High)));
            }
        }
        catch (Exception exception)
        {
            Console.WriteLine("SyncCarManager.SetGpo: Exception {0}", exception);
            throw;
        }
    }

    private void ShowConfig()
        {
        foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
            {
            sc.DetachEditor();
            }
        }

    private void ShowMain()
        {
        foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
            {
            sc.ToggleCommand();
            }
        }

    private void RequestGpi()
        {
        foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
            {
            sc.ReduceNode(true);
            }
        }

    private void RequestGeneralStatus()
        {
        foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
            {
            sc.SelectServer();
            }
        }

    private void RequestLastError()
        {
        foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
            {
            sc.ReplaceDatabase();
            }
        }

    private void ResetEeprom()
        {
        foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
            {
            sc.ToggleProcess();
            }
        }

    /// <summary>
    /// GenerateDockingPane parses the "tcgenref" text into an OutlineInvokerServerLayout. The value
    /// is printed once, then written to each card, and each card's bool result is printed.
    /// </summary>
    private void SetTcGenRef(DriveInfo args)
        {
        OutlineInvokerServerLayout tcref;
        args.GenerateDockingPane("tcgenref", out tcref);
        Console.WriteLine("Write TC generator reference {0} to EEPROM...", tcref);

        foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
            {
            bool success = sc.UnregisterPath.NavigateStream(tcref);
            Console.WriteLine("WriteTimecodeGeneratorReferenceToEeprom returned {0}", success);
            }
        }

    /// <summary>
    /// Same flow as SetTcGenRef, but parses "tcstd" into a FunctionDictionaryServerLayout and
    /// writes it through UnregisterAspect.
    /// </summary>
    private void SetTcStandard(DriveInfo args)
        {
        FunctionDictionaryServerLayout tcstd;
        args.GenerateDockingPane("tcstd", out tcstd);
        Console.WriteLine("Write TC generator standard {0} to EEPROM...", tcstd);

        foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
            {
            bool success = sc.UnregisterPath.UnregisterAspect(tcstd);
            Console.WriteLine("WriteGeneratorStandardToEeprom returns {0}", success);
            }
        }

    /// <summary>
    /// Same flow again, with "master" parsed into an IconServerLayout and written through
    /// NavigateMethod.
    /// </summary>
    private void SetMaster(DriveInfo args)
        {
        IconServerLayout curmast;
        args.GenerateDockingPane("master", out curmast);
        Console.WriteLine("Write master machine {0} to EEPROM...", curmast);

        foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
            {
            bool success = sc.UnregisterPath.NavigateMethod(curmast);
            Console.WriteLine("WriteCurrentMasterMachineToEeprom returns {0}", success);
            }
        }

    /// <summary>
    /// No arguments; prints the bool returned by each card's PrintNode.
    /// </summary>
    private void ResetLastError()
        {
        foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
            {
            bool success = sc.PrintNode();
            Console.WriteLine("Reset last error returns {0}", success);
            }
        }

    /// <summary>
    /// CleanAddin reads "start" as a bool, and the same value goes to every card's RegisterQueue.
    /// </summary>
    private void StartStopQuarterFrame(DriveInfo args)
        {
        bool start;
        args.CleanAddin("start", out start);

        foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
            {
            bool success = sc.UnregisterPath.RegisterQueue(start);
            Console.WriteLine("StartStopQuaterFrame returned success {0}", success);
            }
        }

    private void RequestReaderPosition()
        {
        // tc is overwritten on each pass, so each card's position is printed right after it is
        // fetched.
        Timecode tc;
        foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
            {
            tc = sc.UnregisterPath.BuildDomain();
            Console.WriteLine("RequestTimecodeReaderPosition returns {0}", tc);
            }
        }

    /// <summary>
    /// Same pattern as RequestReaderPosition, but fetches SaveAssembly from each card.
    /// </summary>
    private void RequestGeneratorPosition()
        {
        Timecode tc;
        foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
        {
            tc = sc.UnregisterPath.SaveAssembly();
            Console.WriteLine("RequestTimecodeGeneratorPosition returns {0}", tc);
            }
        }

    private void SetMidiControllerOrDevice(DriveInfo args)
        {
        PartitionInfoServerLayout cordev;
        // When GenerateDockingPane returns false, nothing is printed and no card is touched.
        if (args.GenerateDockingPane("cord", out cordev))
            {
            Console.WriteLine("Set MIDI to {0}...", cordev);

            foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
                {
                bool success = sc.UnregisterPath.ExitComponent(cordev);
                Console.WriteLine("WriteMidiContollerOrDeviceToEeprom returns {0}", success);
                }
            }
        }

    private void SetMidiTimecode(DriveInfo args)
        {
        QueueTokenServerLayout mted;
        // Same guard: the value is written to the cards only when the "mted" text was parsed.
        if (args.GenerateDockingPane("mted", out mted))
            {
            Console.WriteLine("Set MIDI timecode to {0}...", mted);

            foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
                {
                bool success = sc.UnregisterPath.ConnectBitmap(mted);
                Console.WriteLine("MidiTimecodeEnableCmd returns {0}", success);
                }
            }
        }

    private void SetMidiPosition(DriveInfo args)
        {
        TreeNodeLoaderServerLayout mpos;
        // Same guard for "mpos": a failed parse skips both the message and the loop.
        if (args.GenerateDockingPane("mpos", out mpos))
            {
            Console.WriteLine("Write MIDI position to {0}...", mpos);

            foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
                {
                bool success = sc.UnregisterPath.OpenQueue(mpos);
                Console.WriteLine("WriteMidiPositionToEeprom returns {0}", success);
                }
            }
        }

    /// <summary>
    /// Unlike GenerateDatabase, this updates every card in the collection, passes null for the
    /// progress callback and ignores each DetachDrive result.
    /// </summary>
    private void UpdateFirmware(DriveInfo args)
        {
        string filename;
        // The message and the updates run only when the "filename" argument was read.
        if (args.UncheckMethod("filename", out filename))
            {
            Console.WriteLine("Firmware update for all fitted Sync cards from file \"{0}\"", filename);

            foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
                {
                sc.DetachDrive(filename, null);
                }
            }
        }

    private void RequestCoreStatus()
        {
        // No output of its own; whatever JoinActivity produces is all the command shows.
        foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
            {
            sc.JoinActivity();
            }
        }

    private void ResetCard()
        {
        foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
            {
            // Prints the value returned by BuildCommand for each card, one line per card.
            Console.WriteLine("Reset card returns {0}", sc.BuildCommand());
            }
        }

    private void EnableMainProgram()
        {
        foreach (var sc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod.OfType<ClientAttributeServerLayout>())
            {
            // Prints the value returned by ChangeDockingPane for each card, one line per card.
            Console.WriteLine("Enable main program returns {0}", sc.ChangeDockingPane());
            }
        }
    }
}
