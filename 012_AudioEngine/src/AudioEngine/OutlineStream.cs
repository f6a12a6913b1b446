using System;
using System.Globalization;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.Connection;
using PRIRORA.AudioEngineLib.UsbBlaster;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
  /// <summary>
  /// The class which manages updating of the internal 051 cards' firmware (there are (currently) 2)
  /// </summary>
  internal class OutlineStream
  {
    /// <summary>
    /// The trace source for this class.
    /// </summary>
    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("Internal051CardFirmwareUpdater", SourceLevels.Information);

    /// <summary>
    /// Sets up exactly two cards; the arrays below are sized 2 to match indexes 0 and 1.
    /// </summary>
    public OutlineStream(DspConnections connections)
    {
      dspConnections = connections;

      versionDisplays[0] = new VersionDisplay(0);
      versionDisplays[1] = new VersionDisplay(1);
      updaters[0] = new FirmwareUpdater(0, this, dspConnections);
      updaters[1] = new FirmwareUpdater(1, this, dspConnections);
      requiredVersion = ReadRequiredVersion(Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareDirectoryName, VersionFileName));

      // The handler is registered after requiredVersion is set, so the first reply is compared
      // against the real required value.
      dspConnections.SaveEditor(67, OnVersionReceived);

    }

    /// <summary>
    /// Refreshes the display of the version data for any connection.
    /// Should be called after any action that may change the version info,
    /// e.g. firmware update.
    /// </summary>
    public void IncreasePlugin()
    {
      // Passing 0 clears each stored current version, so the displays show no version until a new
      // reply arrives.
      UpdateVersionDisplay(0, 0U);
      UpdateVersionDisplay(1, 0U);
    }

    /// <summary>
    /// Returns the last version stored for the card; it is 0 until a reply is received or after a
    /// refresh.
    /// </summary>
    public uint ClearView(int cardIndex)
    {
      return (currentVersions[cardIndex]);
    }

    public uint ClearStore
    {
      get { return requiredVersion; }
    }

    /// <summary>
    /// Prepares the version data for sending to display.
    /// </summary>
    private void UpdateVersionDisplay(int cardIndex, uint currentVersion)
    {
      currentVersions[cardIndex] = currentVersion;
      string title = $"Internal 051 Card {cardIndex + 1}";
      // A 0 current version hides the entry; a missing required file is only reported when a
      // current version is known.
      if (currentVersions[cardIndex] == 0)
      {
        versionDisplays[cardIndex].ShowVersion("", currentVersions[cardIndex], requiredVersion, "Error: No current version", false);
      }
      else
      {
        if (requiredVersion == 0)
        {
          versionDisplays[cardIndex].ShowVersion(title, currentVersions[cardIndex], requiredVersion, "Error: Missing update file", false);
        }
        else
        {
          // Only an exact match counts as up to date; an older or newer card version both enable
          // the update action.
          if (currentVersions[cardIndex] == requiredVersion)
          {
            versionDisplays[cardIndex].ShowVersion(title, currentVersions[cardIndex], requiredVersion, "Up to date", false);
          }
          else
          {
            versionDisplays[cardIndex].ShowVersion(
              title,
              currentVersions[cardIndex],
              requiredVersion,
              "Press and hold button to start update (refer to install notes)",
              true
              );
          }
        }
      }
    }

    /// <summary>
    /// Refreshes the version data prior to updating the displays.
    /// </summary>
    private void OnVersionReceived(PluginSettings message)
    {
      // Replies from connections other than the active one are ignored so that they do not
      // overwrite the displayed versions.
      if (dspConnections.MessageSourceIsActiveConnection(message.NavigateForm))
      {
        // The two calls must stay in this order: the message yields card 0's version first, then
        // card 1's.
        UpdateVersionDisplay(0, message.SaveEditor());
        UpdateVersionDisplay(1, message.SaveEditor());
      }
    }

    /// <summary>
    /// Read the required 051 card firmware version from the external
    /// plain text file.
    /// </summary>
    private static uint ReadRequiredVersion(string path)
    {
      uint version = 0;

      if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
      {
        try
        {
          // A missing file, a non-numeric line or an overflowing value all end in the catch and
          // give 0.
          using (StreamReader streamReader = new StreamReader(path))
          {
            streamReader.ReadLine();    // skip first line
            string line = streamReader.ReadLine();
            if (line != null)
            {
              version = uint.Parse(line);
            }
          }
        }
        catch (Exception e)
        {
          traceSource.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '" + path + "' failed with '" + e.Message + "'");
        }
      }

      return (version);
    }

    /// <summary>
    /// Handles the version data display.
    /// </summary>
    private class VersionDisplay : AssignerFunction
    {
      public VersionDisplay(int cardIndex)
        : base("Internal051CardFirmwareVersionData", AssignerRegularity.Internal051Card, 0, cardIndex, DisplayAs.VersionList, null, InputValidity.Invalid, OutputValidity.Valid, DisplayUnits.None, LedColourType.None, true)
      {
      }

      internal void ShowVersion(string title, uint currentVersionNumber, uint requiredVersionNumber, string statusText, bool actionEnabled)
      {
        // 0 is shown as a blank required version.
        string requiredVersion = requiredVersionNumber.ToString(CultureInfo.InvariantCulture);
        if (requiredVersionNumber == 0)
        {
          requiredVersion = "";
        }

        VersionListValueEventArgs args;

        string currentVersion = currentVersionNumber.ToString(CultureInfo.InvariantCulture);
        // With no current version, an empty list is sent, so no Update action is offered.
        if (currentVersionNumber > 0)
        {
          args = new VersionListValueEventArgs
            (
              new VersionData
              (
                title,
                currentVersion,
                requiredVersion,
                statusText,
                actionEnabled,
                "Update",
                0,
                0,
                0,
                null
              )
            );
        }
        else
        {
          args = new VersionListValueEventArgs();
        }

        SendToDisplays(args);
      }

      protected override void Input(ValueEventArgs e)
      {
      }
    }



    /// <summary>
    /// Handles the updating of the card.
    /// </summary>
    private class FirmwareUpdater : AssignerFunction
    {
      /// <summary>
      /// The firmware manager that owns this updater.
      /// </summary>
      private readonly OutlineStream owner;
      private readonly int cardIndex;

      /// <summary>
      /// The DSP connections used to select the card for programming.
      /// </summary>
      private readonly DspConnections dspConnections;

      public FirmwareUpdater(int index, OutlineStream parent, DspConnections connections)
        : base("Internal051CardFirmwareUpdate", AssignerRegularity.Internal051Card, 0, index, DisplayAs.ProgressPopup, null, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.None, LedColourType.None, true)
      {
        owner = parent;
        cardIndex = index;
        dspConnections = connections;
      }

      protected override void Input(ValueEventArgs e)
      {
        traceSource.TraceEvent(TraceEventType.Information, 0, $"User requested internal 051 card {cardIndex} firmware update.");

        if
        (
          Interlocked.CompareExchange(ref DriveAttribute.queryHeader, 1, 0) == 0
        )
        {
          // Runs on a background thread because programming sleeps for seconds and must not block
          // input handling.
          Thread thread = new Thread(RunUpdate)
          {
            IsBackground = true,
            Name = $"Internal 051 Card {cardIndex} Firmware Update"
          };
          thread.Start();
          ThreadManager.Add(thread);
        }
        else
        {
          traceSource.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
        }
      }

      private void RunUpdate(object state)
      {
        try
        {
          // ThreadManager.Add is called with a null name from inside the new thread.
          ThreadManager.Add((string)null);
          ShowProgress(true, $"Starting firmware update of internal 051 card {cardIndex + 1}", 0);
          // Selects only this card for programming; the finally block deselects both cards.
          EmulatorSet.ChangeVector(dspConnections.ActiveConnection, cardIndex == 0, cardIndex == 1);

          // Gives the card selection four seconds to take effect before the cable is searched for.
          Thread.Sleep(4000);

          string cable = DetermineCableName();

          uint currentVersion = owner.ClearView(cardIndex);
          traceSource.TraceEvent(TraceEventType.Information, 0, $"Writing new internal 051 card firmware to card={cardIndex}: current version={currentVersion}, required version={owner.ClearStore}");
          ShowProgress(true, $"Updating firmware of internal 051 card {cardIndex + 1}", 50);
          // The programming step reports failure as false rather than an exception; that case
          // shows a programming error.
          if (EmulatorSet.ConnectEmulator(cable, Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, FirmwareDirectoryName, FirmwareFileName)))
          {
            traceSource.TraceEvent(TraceEventType.Information, 0, $"Update of internal 051 card {cardIndex} firmware finished.");
            ShowProgress(false, $"Firmware update of internal 051 card {cardIndex + 1} finished", 100);
          }
          else
          {
            traceSource.TraceEvent(TraceEventType.Error, 0, $"Update of internal 051 card {cardIndex} firmware failed.");
            ShowProgress(false, $"Firmware update of internal 051 card {cardIndex + 1} failed - programming error", 0);
          }
        }
        catch (CableException e)
        {
          traceSource.TraceEvent(TraceEventType.Error, 0, $"Update of internal 051 card {cardIndex} firmware failed with: {e.Message}");
          ShowProgress(false, $"Firmware update of internal 051 card {cardIndex + 1} failed - cable not found", 0);
        }
        catch (Exception e)
        {
          traceSource.TraceEvent(TraceEventType.Error, 0, $"Update of internal 051 card {cardIndex} firmware failed with: {e.Message}");
          ShowProgress(false, $"Firmware update of internal 051 card {cardIndex + 1} failed", 0);
        }
        finally
        {
          // Runs on every path, so the cards are deselected and the slot is released even after an
          // exception.
          EmulatorSet.ChangeVector(dspConnections.ActiveConnection, false, false);
          // Returns the flag from 1 to 0; this must run exactly once for each successful claim.
          Interlocked.Decrement(ref DriveAttribute.queryHeader);
        }
      }

      private void ShowProgress(bool inProgress, string message, int percent)
      {
        SendToDisplays(new ProgressPopupValueEventArgs(inProgress, message, percent));
      }

      private static string DetermineCableName()
      {
        // get all the cables and use the one with no devices.

        if (!EmulatorSet.FreeCondition(out var cables))
        {
          // Raised as a CableException so the user sees "cable not found" instead of the generic
          // failure.
          throw new CableException("Could not read USB Blaster info.");
        }
        // Waits five seconds after the cable query before the results are used.
        Thread.Sleep(5000);

        traceSource.TraceEvent(TraceEventType.Verbose, 0, $"DetermineCableName Read {cables.Count} devices:");

        foreach (var pair in cables)
        {
          traceSource.TraceEvent(TraceEventType.Verbose, 0, $" Cable {pair.Key} has {pair.Value.Count} devices:");

          foreach (string device in pair.Value)
          {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "  Device: " + device);
          }
        }
        // A cable with no devices on it is taken to be the free programming cable.
        var cablesWithNoDevices = cables.Where(cable => cable.Value.Count == 0).ToList();

        if (cablesWithNoDevices.Count > 0)
        {
          // use the last one - a recently plugged in cable is
          // likely to be used to do the update.

          return cablesWithNoDevices.Last().Key;
        }

        throw new CableException("Found 0 cables with no devices.");
      }

    }

    /// <summary>
    /// The directory holding the firmware files.
    /// </summary>
    private const string FirmwareDirectoryName = "Firmware051";

    /// <summary>
    /// The firmware update file.
    /// </summary>
    private const string FirmwareFileName = "Firmware051.cdf";

    /// <summary>
    /// The file used to keep track of the required firmware version for the cards.
    /// </summary>
    private const string VersionFileName = @"Firmware051_version.txt";

    /// <summary>
    /// The DSP connections.
    /// </summary>
    private readonly DspConnections dspConnections;

    /// <summary>
    /// The required firmware version, 0 if it could not be read.
    /// </summary>
    private readonly uint requiredVersion;

    /// <summary>
    /// Holds the current version of firmware on each card
    /// </summary>
    private readonly uint[] currentVersions = new uint[2];

    /// <summary>
    /// holds the Version Display class
    /// </summary>
    private readonly VersionDisplay[] versionDisplays = new VersionDisplay[2];

    /// <summary>
    /// holds the Update class
    /// </summary>
    private readonly FirmwareUpdater[] updaters = new FirmwareUpdater[2];
  }

  /// <summary>
  /// Holds the process-wide flag that lets only one internal card update run at a time: 0 means
  /// free and 1 means busy.
  /// </summary>
  internal class DriveAttribute
  {
    /// <summary>
    /// Shows only one update action is done a time.
    /// </summary>
    public static int queryHeader;
  }
}
