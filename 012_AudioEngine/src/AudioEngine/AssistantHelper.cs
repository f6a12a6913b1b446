/*
 * Builds one DialogDictionary per External151Card regular, indexed by Blacklight port, and routes
 * each device status change from SolutionService to the entry at that port through SortStream. The
 * required version is read from a text file under the executable directory on each construction
 * and kept in a static, so every instance and caller sees the latest read. ProcessDrive walks all
 * entries in index order and calls JoinCondition on each.
 */
using System;
using System.Diagnostics;
using System.IO;

using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
  class AssistantHelper
  {
    static readonly SeverityTraceSource Log = new SeverityTraceSource("External151CardFirmwareController",
      SourceLevels.Verbose);

    public const string FirmwareDirectory = "Firmware151";
    public const string FirmwareVersionFile = "Firmware151_version.txt";
    public const string FirmwareFile = "Firmware151.pof";

    public const string DanteLiveVersionFile = "DanteSoftware151_Live_version.txt";
    public const string DanteLiveFile = "DanteSoftware151_Live.dnt";

    public const string DanteNonSrcVersionFile = "DanteSoftware151_SysT_NonSRC_version.txt";
    public const string DanteNonSrcFile = "DanteSoftware151_SysT_NonSRC.dnt";

    public const string DanteSrcVersionFile = "DanteSoftware151_SysT_SRC_version.txt";
    public const string DanteSrcFile = "DanteSoftware151_SysT_SRC.dnt";

    static uint requiredVersion;

    private readonly DialogDictionary[] cardControllers;

    public AssistantHelper(SolutionService solutionService)
    {
      RequiredVersion = ReadRequiredVersion();
      var cardCount = AssignerRegularityHelper.NumRegulars(AssignerRegularity.External151Card);

      cardControllers = new DialogDictionary[cardCount];
      for (var index = 0; index < cardCount; index++)
      {
        cardControllers[index] = new DialogDictionary(index);
      }

      // Subscribed only after the array is filled, so the handler never sees an empty slot.
      solutionService.BlacklightDeviceStatusChanged += OnBlacklightDeviceStatusChanged;
    }

    public static uint RequiredVersion
    {
      get { return requiredVersion; }
      private set { requiredVersion = value; }
    }

    private void OnBlacklightDeviceStatusChanged(object sender, BlacklightDeviceStatusEventArgs e)
    {
      var status = e.BlacklightDeviceStatus;
      var portIndex = status.BlacklightPortIndex;

      // Ports at or beyond the number of regulars have no controller, so they are logged instead
      // of indexed.
      if (portIndex < cardControllers.Length)
      {
        cardControllers[portIndex].SortStream(status);
      }
      else
      {
        Log.TraceEvent(TraceEventType.Error, 0,
          "External151CardFirmwareController - blacklight card index {0} out of range", portIndex);
      }
    }

    /// <summary>
    /// Skips the first line and parses the second as a uint, e.g. a header line followed by 42
    /// yields 42. Returns 0 when AccessUpdateFiles is false, the file has fewer than two lines, or
    /// opening or parsing throws.
    /// </summary>
    static uint ReadRequiredVersion()
    {
      var version = 0u;
      if (ProcessUtil.AccessUpdateFiles)
      {
        var path = Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareDirectory, FirmwareVersionFile);
        try
        {
          using (var reader = new StreamReader(path))
          {
            reader.ReadLine();
            var line = reader.ReadLine();
            if (line != null)
              version = uint.Parse(line);
          }
        }
        catch (Exception e)
        {
          Log.TraceEvent(TraceEventType.Error, 0,
            "ReadRequiredVersion: file '{0}' failed with '{1}'", path, e.Message);
          version = 0;
        }
      }

      return version;
    }

    internal void ProcessDrive()
    {
      foreach (var controller in cardControllers)
      {
        controller.JoinCondition();
      }
    }
  }
}
