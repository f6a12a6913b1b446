using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.SyncCard;

namespace SyncCard
{
  /// <summary>
  /// Upgrade the firmware on the sync card.
  /// </summary>
  /// <remarks>
  /// Reads the firmware version the card is required to have, publishes the
  /// current and required versions to the displays and offers an assigner
  /// function that updates the card with the firmware file on request.
  /// </remarks>
  internal sealed class StubSerializerDirectoryManager
  {
    // Traces changes to the card version.
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("SyncCardFirmwareUpdater", SourceLevels.Information);

    // Relative path to the file containing the firmware version we require the card to have.
    private const string RequiredVersionFile = @"SyncCardFirmware\Firmware022Version.txt";

    // Relative path to the file containing the firmware itself.
    private const string FirmwareFile = @"SyncCardFirmware\Firmware022.bin";

    private readonly VersionDataFunction versionFunction;
    private readonly ushort requiredVersion;
    private ushort currentVersion;

    /// <summary>
    /// Initializes a new instance of the <see cref="StubSerializerDirectoryManager" /> class.
    /// </summary>
    public StubSerializerDirectoryManager()
    {
      requiredVersion = ReadRequiredVersion(RequiredVersionFile);
      versionFunction = new VersionDataFunction();

      // Not kept in a field; the object is only reachable through the owner reference it holds and
      // whatever its base constructor does with it.
      new FirmwareUpdateFunction(Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFile), this);
    }


    public ushort SaveReference
    {
      get
      {
        return currentVersion;
      }
      set
      {
        currentVersion = value;
        // A zero current version means unknown and still offers the update unless the required
        // version also read as zero.
        if (currentVersion == requiredVersion)
        {
          versionFunction.SendVersion(currentVersion, requiredVersion, "Up to date", false);
          return;
        }

        versionFunction.SendVersion(currentVersion, requiredVersion, "Press and hold button to start update (refer to install notes)", true);
      }
    }

    // Reads the required version from the second line of the version file.
    private static ushort ReadRequiredVersion(string relativePath)
    {
      // Stays 0 when the file is missing, unreadable, has fewer than two lines or holds a
      // non-number, so a bad file never stops construction.
      ushort version = 0;
      string path = Path.Combine(ProcessUtil.ExecutableDirectory, relativePath);
      try
      {
        using (var reader = new StreamReader(path))
        {
          // The first line is skipped; only the second line holds the version.
          reader.ReadLine();
          string line = reader.ReadLine();
          if (line != null)
          {
            // Invariant culture and ushort, so a value such as "22" parses the same on any locale
            // and anything above 65535 throws and is logged.
            version = ushort.Parse(line, CultureInfo.InvariantCulture);
          }
        }
      }
      catch (Exception exception)
      {
        trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", path, exception.Message);
      }

      return version;
    }

    private sealed class VersionDataFunction : AssignerFunction
    {
      public VersionDataFunction()
        : base("SyncCardFirmwareVersionData", AssignerRegularity.ClassFunction, 0, 0, DisplayAs.SyncCardFirmwareVersionInformationType, null, InputValidity.None, OutputValidity.Scalar,
          DisplayUnits.Text, LedColourType.CCVoid, true)
      {
      }

      public void SendVersion(ushort current, ushort required, string status, bool updateAvailable)
      {
        // Zero is shown as an empty cell rather than "0", since zero stands for a version that is
        // not known.
        string curr = current == 0 ? string.Empty : current.ToString(CultureInfo.InvariantCulture);
        string req1 = required == 0 ? string.Empty : required.ToString(CultureInfo.InvariantCulture);
        // The row label depends on the product family option.
        string filter = Options.Options.IsBroadcastFamily ? "TCM1 Main" : "Sync Card Main";

        var es = new VersionListValueEventArgs(new[] { new VersionData(filter, curr, req1, status, updateAvailable, "Update", 0, 0, 0) });
        SendToDisplays(es);
      }

      // Overridden function called when an input is received from somewhere
      protected override void Input(ValueEventArgs e)
      {
        // sync card firmware class does not respond to inputs
      }
    }

    /// <summary>
    /// Assigner function used to update the sync card.
    /// </summary>
    private sealed class FirmwareUpdateFunction : AssignerFunction
    {
      //Store certain variables so that they are visible in Input
      private readonly string firmwarePath;
      private readonly StubSerializerDirectoryManager owner;

      public FirmwareUpdateFunction(string path, StubSerializerDirectoryManager updater)
        : base("SyncCardFirmwareUpdate", AssignerRegularity.ClassFunction, 0, 0, DisplayAs.SyncCardFirmwareUpdateType, null, InputValidity.MultipleSources, OutputValidity.Scalar,
          DisplayUnits.Text, LedColourType.CCVoid, true)
      {
        firmwarePath = path;
        owner = updater;
      }

      /// <summary>
      /// Static, so two inputs, even from different instances, run updates one after another rather
      /// than flashing the card at the same time.
      /// </summary>
      private static readonly object updateLock = new object();

      private void SendProgress(bool show, string message, int percent)
      {
        SendToDisplays(new ProgressPopupValueEventArgs(show, message, percent));
      }

      /// <summary>
      /// Static handler, so the function to report through comes from Caller in the event rather
      /// than from sender.
      /// </summary>
      private static void OnProgress(object sender, ProgressEventArgs e)
      {
        ((FirmwareUpdateFunction)e.Caller).SendProgress(true, "Updating...", e.ProgressPercent);
      }

      protected override void Input(ValueEventArgs e)
      {
        trace.TraceEvent(TraceEventType.Information, 0,
          "User requested update of Sync Card firmware. Current version {0} Required version {1}",
            owner.SaveReference, owner.requiredVersion);
        // Runs off the input thread because flashing is slow; the input returns at once.
        Task.Run(() => RunUpdateTask());
      }

      private static void RunUpdate(FirmwareUpdateFunction function)
      {
        try
        {
          ThreadManager.AddAndSetDebugName("RunUpdateTask");

          // A second request waits here and then flashes again after the first finishes.
          lock (updateLock)
          {
            trace.TraceEvent(TraceEventType.Information, 0, @"Beginning update of Sync Card firmware.");
            function.SendProgress(true, "Update Sync Card firmware...", 0);
            FirmwareUpdater updater = new FirmwareUpdater();
            bool success = updater.UpdateFirmware(function, OnProgress, function.firmwarePath);

            // Request the version of the sync card now we have updated it.
            if (success)
            {
              trace.TraceEvent(TraceEventType.Information, 0, @"Update of Sync Card firmware successful.");
              // Hides the progress popup before asking the card for its new version.
              function.SendProgress(false, "Update of Sync Card firmware successful", 100);

              // A failed version read after a good flash is only logged so it cannot be reported
              // as a failed update.
              try
              {
                //Update version after update
                function.owner.SaveReference = Singleton<SyncCardManager>.Instance.CloneMenu.OrderConfig();
              }
              catch (Exception exception)
              {
                trace.TraceEvent(TraceEventType.Error, 0, string.Format("RunUpdateTask: Failed to request firmware version after update: {0}", exception));
              }
            }
            else
            {
              trace.TraceEvent(TraceEventType.Error, 0, "Update of Sync Card firmware failed.");
              function.SendProgress(false, "Update of Sync Card firmware failed", 0);
            }
          }
        }
        catch (Exception exception)
        {
          trace.TraceEvent(TraceEventType.Error, 0, "RunUpdateTask: Got exception {0}", exception);
          function.SendProgress(false, "Update of Sync Card firmware failed", 0);
          // Rethrow when unhandled exceptions are meant to terminate the process.
          if (ProcessUtil.UnhandledExceptionsTerminateProcess)
          {
            // Otherwise the exception is only traced and the task ends quietly.
            throw;
          }
        }
        finally
        {
          // Runs on every path, including the rethrow, so the debug name never stays on the pool
          // thread.
          ThreadManager.ClearDebugName();
        }
      }

      private void RunUpdateTask()
      {
        RunUpdate(this);
      }
    }

    private class ProgressEventArgs : EventArgs
    {
      public object Caller { get; set; }
      public int ProgressPercent { get; set; }
    }

    private sealed class FirmwareUpdater
    {
      private object caller;

      public FirmwareUpdater()
      {
      }

      /// <summary>
      ///   Updates the firmware version on the sync card.
      /// </summary>
      /// <param name="updateCaller">Object passed back as the caller in progress events.</param>
      /// <param name="progress">
      ///   The handler used to send progress information
      ///   to the user.
      /// </param>
      /// <param name="fileName">Name of the firmware file to write.</param>
      /// <returns>
      ///   value is true on successful firmware update.
      ///   value is false on unsuccessful firmware update.
      /// </returns>
      public bool UpdateFirmware(object updateCaller, EventHandler<ProgressEventArgs> progress, string fileName)
      {
        trace.TraceEvent(TraceEventType.Information, 0, "SyncCardManager: Sync card firmware update requested using file \"{0}\"", fileName);

        // Stays false when there is no clone menu, which reports as a failed update.
        bool port = false;

        this.caller = updateCaller;
        // Subscribed only for this call and removed afterwards, so a reused updater never sends
        // progress to an earlier caller.
        this.Progress += progress;

        var cardInstance = Singleton<SyncCardManager>.Instance;
        var menu = cardInstance.CloneMenu;
        if (null != menu)
        {
          port = menu.DisableEditor(fileName, OnCloneMenuProgress);
        }
        else
        {
          trace.TraceEvent(TraceEventType.Error, 0, "UpdateFirmware: No sync card to update");
        }

        this.Progress -= progress;
        this.caller = null;

        return port;
      }

      private event EventHandler<ProgressEventArgs> Progress;

      // Called by the clone menu when it has progress to report
      private void OnCloneMenuProgress(object sender, ImageDictionaryDirectoryManager.MethodInvokerDirectoryManager e)
      {
        // Sender is this updater; the caller saved earlier is passed in Caller so the handler can
        // reach the function.
        this.Progress?.Invoke(this,
          new ProgressEventArgs { Caller = this.caller, ProgressPercent = e.ProgressPercent });
      }
    }
  }
}
