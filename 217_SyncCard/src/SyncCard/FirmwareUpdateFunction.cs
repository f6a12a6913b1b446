/*
 * Shows the Sync Card firmware version to displays and lets the user start a firmware update. The
 * constructor reads the required version from a text file beside the executable. It then creates
 * one function that sends version data and another bound to the firmware binary. Setting
 * ActiveVersion pushes version data and offers an update whenever the active and required versions
 * differ. Input to the updater starts RunUpdateTask on a background task, serialised by a static
 * lock. That task drives FirmwareUpdater, which forwards card progress into progress popups. On
 * success it sets ActiveVersion again from a fresh read of the card.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SyncCard
{
  internal sealed class FirmwareUpdateFunction
  {
    /// <summary>
    /// Both paths are relative and are combined with ProcessUtil.ExecutableDirectory before use.
    /// </summary>
    private const string versionFile = "SyncCardFirmware\\Firmware022Version.txt";
    private const string firmwareFile = "SyncCardFirmware\\Firmware022.bin";

    private static readonly SeverityTraceSource traceSource =
      new SeverityTraceSource("SyncCardFirmwareUpdater", SourceLevels.Information);

    private readonly VersionFunction myVersionFunction;
    private readonly ushort myRequiredVersion;
    private ushort myVersion;

    public FirmwareUpdateFunction()
    {
      myRequiredVersion = ReadRequiredVersion(versionFile);
      myVersionFunction = new VersionFunction();
      // The instance is not stored in a field; it gets this owner so it can read myRequiredVersion
      // and set ActiveVersion after an update.
      new UpdaterFunction(Path.Combine(ProcessUtil.ExecutableDirectory, firmwareFile), this);
    }

    public ushort ActiveVersion
    {
      get { return myVersion; }
      set
      {
        myVersion = value;
        // Any mismatch offers an update, older or newer: active 21 against required 22 offers it,
        // and 22 against 22 shows "Up to date". If the version file could not be read, required is
        // 0, so any nonzero active version offers an update.
        if (myVersion == myRequiredVersion)
        {
          myVersionFunction.SendVersionData(myVersion, myRequiredVersion, "Up to date", false);
        }
        else
        {
          myVersionFunction.SendVersionData(myVersion, myRequiredVersion, "Press and hold button to start update (refer to install notes)", true);
        }
      }
    }

    /// <summary>
    /// Returns 0 when the file is missing or unreadable, has fewer than two lines, or its second
    /// line is not a valid ushort (for example "70000" overflows, is caught and yields 0). Errors
    /// are logged, not rethrown.
    /// </summary>
    private static ushort ReadRequiredVersion(string versionFileName)
    {
      ushort result = 0;
      string filename = Path.Combine(ProcessUtil.ExecutableDirectory, versionFileName);
      try
      {
        using (var versionReader = new StreamReader(filename))
        {
          // Discard all non data lines
          versionReader.ReadLine();
          // Only the second line is used as the version number; the first line is skipped.
          string version = versionReader.ReadLine();
          if (version != null)
          {
            result = ushort.Parse(version);
          }
        }
      }
      catch (Exception ex)
      {
        traceSource.TraceEvent(TraceEventType.Error, 0,
          "ReadRequiredVersion: file '{0}' failed with '{1}'",
          filename, ex.Message);
      }

      return result;
    }

    private sealed class VersionFunction : AssignerFunction
    {
      public VersionFunction() : base("SyncCardFirmwareVersionData", AssignerRegularity.Frequent, 0, 0, DisplayAs.VersionListDisplay, null,
        InputValidity.Never, OutputValidity.Always, DisplayUnits.None, LedColourType.None, true)
      {
      }

      public void SendVersionData(ushort activeVersion, ushort requiredVersion, string message, bool offerUpdate)
      {
        // A version of 0 is shown as an empty string, so an unknown version appears blank rather
        // than as "0".
        string activeVersionStr = (activeVersion == 0) ? string.Empty : activeVersion.ToString(CultureInfo.InvariantCulture);
        string reqVersionStr = (requiredVersion == 0) ? string.Empty : requiredVersion.ToString(CultureInfo.InvariantCulture);
        var eventArgs = new VersionListValueEventArgs(new VersionData[]
        {
          new VersionData("Sync Card Main", activeVersionStr, reqVersionStr, message, offerUpdate, 0, 0, 0)
        });
        SendToDisplays(eventArgs);
      }

      protected override void Input(ValueEventArgs e)
      {
        // Nothing happens if setuser is pressed.
      }
    }

    private sealed class UpdaterFunction : AssignerFunction
    {
      /// <summary>
      /// Static, so only one update runs at a time across all instances; further requests wait on
      /// it.
      /// </summary>
      private static readonly object updateLock = new object();
      private readonly string myFileName;
      private readonly FirmwareUpdateFunction myOwner;

      public UpdaterFunction(string fileName, FirmwareUpdateFunction assigner) : base("SyncCardFirmwareUpdate", AssignerRegularity.Frequent, 0, 0, DisplayAs.ProgressPopupDisplay, null,
        InputValidity.Always, OutputValidity.Always, DisplayUnits.None, LedColourType.None, true)
      {
        myFileName = fileName;
        myOwner = assigner;
      }

      private void SendProgress(bool value, string statusMessage, int percent)
      {
        SendToDisplays(new ProgressPopupValueEventArgs(value, statusMessage, percent));
      }

      private static void OnProgress(object sender, ProgressEventArgs evnt)
      {
        // Caller holds the UpdaterFunction that was passed to UpdateFirmware, which routes the
        // percent back to that updater's displays.
        var updater = (UpdaterFunction) evnt.Caller;
        updater.SendProgress(true, "Updating...", evnt.ProgressPercent);
      }

      protected override void Input(ValueEventArgs e)
      {
        // Start update
        traceSource.TraceEvent(TraceEventType.Information, 0,
          "User requested update of Sync Card firmware. Current version {0} Required version {1}",
          myOwner.ActiveVersion, myOwner.myRequiredVersion);
        // Runs on the thread pool so Input returns at once; each press queues another task, which
        // then blocks on updateLock.
        Task.Run(() => RunUpdateTask(this));
      }

      private static void RunUpdateTask(UpdaterFunction updater)
      {
        try
        {
          ThreadManager.AddAndSetDebugName("RunUpdateTask");
          lock (updateLock)
          {
            traceSource.TraceEvent(TraceEventType.Information, 0,
              "Beginning update of Sync Card firmware.");
            updater.SendProgress(true, "Update Sync Card firmware...", 0);

            var firmwareUpdater = new FirmwareUpdater();
            if (firmwareUpdater.UpdateFirmware(updater, OnProgress, updater.myFileName))
            {
              traceSource.TraceEvent(TraceEventType.Information, 0,
                "Update of Sync Card firmware successful.");
              updater.SendProgress(false, "Update of Sync Card firmware successful", 100);

              try
              {
                // Reads the version back from the card so the display shows what is actually
                // installed. A failure here is only logged, because the success popup has already
                // been sent.
                updater.myOwner.ActiveVersion =
                  Singleton<PRIRORA.SyncCard.SyncCardManager>.Instance.ExitMenuAndJoinDirectory.ReduceMethod();
              }
              catch (Exception ex)
              {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                  string.Format("RunUpdateTask: Failed to request firmware version after update: {0}", ex));
              }
            }
            else
            {
              traceSource.TraceEvent(TraceEventType.Error, 0,
                "Update of Sync Card firmware failed.");
              updater.SendProgress(false, "Update of Sync Card firmware failed", 0);
            }
          }
        }
        catch (Exception ex)
        {
          traceSource.TraceEvent(TraceEventType.Error, 0,
            "RunUpdateTask: Got exception {0}", ex);
          updater.SendProgress(false, "Update of Sync Card firmware failed", 0);
          // Rethrows only when the process is set to terminate on unhandled exceptions; otherwise
          // handling ends with the failure popup.
          if (ProcessUtil.UnhandledExceptionsTerminateProcess)
          {
            throw;
          }
        }
        finally
        {
          // Runs on every exit path, including the rethrow, so the debug name never outlives the
          // task.
          ThreadManager.ClearDebugName();
        }
      }
    }

    private sealed class FirmwareUpdater
    {
      private object myCaller;

      /// <summary>
      /// The handler is subscribed only for the duration of this call, and myCaller is cleared
      /// afterwards, so progress reaches it only while AttachIcon runs. Returns false when there is
      /// no card instance or AttachIcon reports failure.
      /// </summary>
      public bool UpdateFirmware(object caller, EventHandler<ProgressEventArgs> progressHandler, string fileName)
      {
        bool isValid = false;

        traceSource.TraceEvent(TraceEventType.Information, 0,
          "SyncCardManager: Sync card firmware update requested using file \"{0}\"", fileName);
        myCaller = caller;
        Progress += progressHandler;
        SyncCard cardInstance = Singleton<PRIRORA.SyncCard.SyncCardManager>.Instance.ExitMenuAndJoinDirectory;
        if (cardInstance != null)
        {
          isValid = cardInstance.AttachIcon(fileName, OnCardProgress);
        }
        else
        {
          traceSource.TraceEvent(TraceEventType.Error, 0, "UpdateFirmware: No sync card to update");
        }

        Progress -= progressHandler;
        myCaller = null;
        return isValid;
      }

      private event EventHandler<ProgressEventArgs> Progress;

      private void OnCardProgress(object sender, SyncCard.ConfigInfo e)
      {
        // Pairs the card's percent with the stored caller; the null-conditional skips the call
        // when no handler is subscribed.
        Progress?.Invoke(this, new ProgressEventArgs {Caller = myCaller, ProgressPercent = e.ProgressPercent});
      }
    }

    /// <summary>
    /// Plain mutable holder for the caller and the percent, filled with an object initializer by
    /// OnCardProgress.
    /// </summary>
    private class ProgressEventArgs : EventArgs
    {
      private object myCaller;
      private int myProgressPercent;

      public ProgressEventArgs()
      {
      }

      public object Caller
      {
        get { return myCaller; }
        set { myCaller = value; }
      }

      public int ProgressPercent
      {
        get { return myProgressPercent; }
        set { myProgressPercent = value; }
      }
    }
  }
}
