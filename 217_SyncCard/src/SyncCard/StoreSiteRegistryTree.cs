/*
 * Manages the Sync Card firmware version and its update. The constructor reads the required
 * version from a text file next to the executable. It then creates two assigner functions: one
 * displays the current and required versions, and the other starts a firmware update when it
 * receives input. Each time QuoteOptions is assigned, the version display is refreshed with a
 * status chosen by comparing the two versions. The update runs on a background task, serialized by
 * a static lock, and reports progress through popups.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Threading.Tasks;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace SyncCard
{
  internal sealed class StoreSiteRegistryTree
  {
    /// <summary>
    /// Both paths are relative to the executable's directory. Only the second line of this file is
    /// read, and it must be the decimal version number.
    /// </summary>
    private const string VersionFileName = "SyncCardFirmware\\Firmware022Version.txt";

    private const string FirmwareFileName = "SyncCardFirmware\\Firmware022.bin";

    private readonly VersionDataFunction versionData;

    private readonly FirmwareUpdateFunction updateFunction;

    /// <summary>
    /// Stays 0 when the version file could not be read or parsed, and 0 is shown as a blank
    /// version.
    /// </summary>
    private readonly ushort requiredVersion;

    private ushort currentVersion;

    public StoreSiteRegistryTree()
    {
      requiredVersion = ReadRequiredVersion(VersionFileName);
      versionData = new VersionDataFunction();
      string path = Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFileName);
      // Passing this lets the update function read the current and required versions when it
      // traces the user's request.
      updateFunction = new FirmwareUpdateFunction(path, this);
    }

    private static readonly PRIRORA.Severity.SeverityTraceSource trace =
      new PRIRORA.Severity.SeverityTraceSource("SyncCardFirmwareUpdater", true);

    public ushort QuoteOptions
    {
      get { return currentVersion; }
      // Every assignment resends the display, even when the value has not changed. For example,
      // current 5 and required 6 shows the button instruction with updateAvailable set to true,
      // while 6 and 6 shows "Up to date".
      set
      {
        currentVersion = value;
        if (currentVersion == requiredVersion)
        {
          versionData.ShowVersions(currentVersion, requiredVersion, "Up to date", false);
        }
        else
        {
          versionData.ShowVersions(currentVersion, requiredVersion, "Press and hold button to start update (refer to install notes)", true);
        }
      }
    }

    /// <summary>
    /// Any exception is logged and swallowed, so the caller gets 0. This covers a missing file,
    /// text that is not numeric, or a number above 65535, which makes ushort.Parse throw.
    /// </summary>
    private static ushort ReadRequiredVersion(string fileName)
    {
      ushort version = 0;
      string path = Path.Combine(ProcessUtil.ExecutableDirectory, fileName);

      try
      {
        using (StreamReader sr = new StreamReader(path))
        {
          // The first line is skipped without being checked.
          sr.ReadLine();
          string requiredVersionText = sr.ReadLine();
          // A file with fewer than two lines yields null here, which leaves the version at 0.
          if (requiredVersionText != null)
          {
            version = ushort.Parse(requiredVersionText);
          }
        }
      }
      catch (Exception e)
      {
        trace.TraceEvent(
          TraceEventType.Error,
          0,
          "ReadRequiredVersion: file '{0}' failed with '{1}'",
          path,
          e.Message);
      }

      return version;
    }

    /// <summary>
    /// An output-only function that publishes a one-entry version list and accepts no inputs.
    /// </summary>
    private sealed class VersionDataFunction : AssignerFunction
    {
      public VersionDataFunction()
        : base(
          "SyncCardFirmwareVersionData",
          AssignerRegularity.OncePerSecond,
          0,
          0,
          DisplayAs.Versions,
          null,
          InputValidity.NoInputsAllowed,
          OutputValidity.VersionList,
          DisplayUnits.NoUnit,
          LedColourType.NoLedSupport,
          true)
      {
      }

      public void ShowVersions(ushort currentVersion, ushort requiredVersion, string status, bool updateAvailable)
      {
        // A zero version means unknown and is rendered as an empty string. Invariant culture keeps
        // the digits independent of the machine's locale.
        string current = (currentVersion == 0) ? string.Empty : currentVersion.ToString(
          CultureInfo.InvariantCulture);
        string required = (requiredVersion == 0) ? string.Empty : requiredVersion.ToString(
          CultureInfo.InvariantCulture);
        VersionListValueEventArgs versionDisplayData =
          new VersionListValueEventArgs(new VersionData[]
          {
            new VersionData(
              "Sync Card",
              current,
              required,
              status,
              updateAvailable,
              0,
              0,
              0),
          });

        SendToDisplays(versionDisplayData);
      }

      /// <summary>
      /// Left empty because the function is registered with NoInputsAllowed.
      /// </summary>
      protected override void Input(ValueEventArgs e)
      {
      }
    }

    /// <summary>
    /// An input-triggered function: any input starts a firmware flash on a background task, and
    /// progress is reported as popup events to the displays.
    /// </summary>
    private sealed class FirmwareUpdateFunction : AssignerFunction
    {
      private readonly string firmwarePath;

      private readonly StoreSiteRegistryTree owner;

      public FirmwareUpdateFunction(string firmwarePath, StoreSiteRegistryTree owner)
        : base(
          "SyncCardFirmwareUpdate",
          AssignerRegularity.OncePerSecond,
          0,
          0,
          DisplayAs.FirmwareUpdate,
          null,
          InputValidity.NoInput,
          OutputValidity.VersionList,
          DisplayUnits.NoUnit,
          LedColourType.NoLedSupport,
          true)
      {
        this.firmwarePath = firmwarePath;
        this.owner = owner;
      }

      /// <summary>
      /// Static, so it is shared by every instance. A second update request blocks until the first
      /// has finished instead of flashing at the same time.
      /// </summary>
      private static readonly object UpdateLock = new object();

      private void ShowProgress(bool visible, string message, int percent)
      {
        SendToDisplays(new ProgressPopupValueEventArgs(visible, message, percent));
      }

      /// <summary>
      /// The cast requires the event's Caller to be a FirmwareUpdateFunction, which is what
      /// RunUpdateTask passes to the loader as its first argument.
      /// </summary>
      private static void OnProgress(object sender, RegistryTreeStubLoader.XmlFileStubLoader e)
      {
        ((FirmwareUpdateFunction)e.Caller).ShowProgress(true, "Updating...", e.ProgressPercent);
      }

      /// <summary>
      /// The input value itself is ignored, because any input counts as a request. The request is
      /// traced with both versions before the work starts.
      /// </summary>
      protected override void Input(ValueEventArgs e)
      {
        PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(
          TraceEventType.Information,
          0,
          "User requested update of Sync Card firmware. Current version {0} Required version {1}",
          owner.QuoteOptions,
          owner.requiredVersion);

        // The flash runs on a task so Input returns at once.
        Task.Factory.StartNew(RunUpdate);
      }

      private static void RunUpdateTask(FirmwareUpdateFunction function)
      {
        try
        {
          // Paired with DisconnectDialog in the outer finally, so that call runs whether the
          // update succeeds, fails or throws.
          Utils.StoreEventArgsStubLoader.SplitStore("RunUpdateTask");

          bool lockTaken = false;
          object lockObject = null;
          try
          {
            // The ref flag is set only once the lock is actually held. The finally below then
            // releases the lock only if it was taken, even if Enter itself is interrupted.
            System.Threading.Monitor.Enter(lockObject = UpdateLock, ref lockTaken);

            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Beginning update of Sync Card firmware.");

            function.ShowProgress(true, "Update Sync Card firmware...", 0);

            // Returns whether the flash succeeded and calls OnProgress with updates along the way.
            bool success = Singleton<RegistryTreeStubLoader>.Instance.OrderOutlineAndTestStream(
              function,
              OnProgress,
              function.firmwarePath);

            if (success)
            {
              PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Update of Sync Card firmware successful.");
              // Passing false hides the popup. Success reports 100 percent and failure reports 0.
              function.ShowProgress(false, "Update of Sync Card firmware successful", 100);
            }
            else
            {
              PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Error, 0, "Update of Sync Card firmware failed.");
              function.ShowProgress(false, "Update of Sync Card firmware failed", 0);
            }
          }
          finally
          {
            if (lockTaken)
              System.Threading.Monitor.Exit(lockObject);
          }
        }
        catch (Exception e)
        {
          // On an exception, the error is logged and the popup is hidden with a failure message.
          // The exception is rethrown only when the process is configured to terminate on
          // unhandled exceptions, and otherwise it is swallowed here.
          trace.TraceEvent(TraceEventType.Error, 0, "RunUpdateTask: Got exception {0}", e);
          function.ShowProgress(false, "Update of Sync Card firmware failed", 0);
          if (ProcessUtil.UnhandledExceptionsTerminateProcess)
          {
            throw;
          }
        }
        finally
        {
          Utils.StoreEventArgsStubLoader.DisconnectDialog();
        }
      }

      /// <summary>
      /// An instance wrapper so the method can be passed to StartNew as a parameterless action.
      /// </summary>
      private void RunUpdate()
      {
        RunUpdateTask(this);
      }
    }
  }
}
