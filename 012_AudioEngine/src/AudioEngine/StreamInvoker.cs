using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.Blacklight;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
  /// <summary>
  /// The controller of updating a Blacklight card's firmware, and the enabling of that process.
  /// </summary>
  class StreamInvoker
  {
    /// <summary>
    /// Directory name under the executable directory that holds the bundled 151 card files; the
    /// export code repeats this literal, so both must change together.
    /// </summary>
    public const string currentKeywords = "Firmware151";
    /// <summary>
    /// The required version is taken from the second line of this file; the first line is skipped.
    /// </summary>
    public const string firstUserData = "Firmware151_version.txt";
    public const string timerMap = "Firmware151.pof";
    public const string nodeLength = "DanteSoftware151_Live_BLIIBridge_version.txt";
    public const string nextReason = "DanteSoftware151_Live_BLIIBridge.dnt";
    public const string parentQuery = "DanteSoftware151_Live_XLightBridge_version.txt";
    public const string previousOutput = "DanteSoftware151_Live_XLightBridge.dnt";
    public const string namesSet = "DanteSoftware151_SysT_NonSRC_version.txt";
    public const string outputID = "DanteSoftware151_SysT_NonSRC.dnt";
    public const string childNode = "DanteSoftware151_SysT_SRC_version.txt";
    public const string categoryHeader = "DanteSoftware151_SysT_SRC.dnt";

    /// <summary>
    /// Creates the card controllers, one for each Blacklight port.
    /// </summary>
    public StreamInvoker(QueueSerializer deviceMonitor)
    {
      // Read before the cards are built, so the static RequiredVersion is set by the time any card
      // shows its versions.
      RequiredVersion = ReadRequiredVersion();
      // One controller per Blacklight port, so a port index maps straight onto the cards array.
      int blacklightPortCount = AssignerRegularityHelper.NumRegulars(AssignerRegularity.External151CardSession);

      cards = new ProjectAttribute[blacklightPortCount];

      for (int index = 0; index < blacklightPortCount; ++index)
      {
        cards[index] = new ProjectAttribute(index);
      }

      // Subscribed last, so a status event can never arrive while the cards array is still being
      // filled.
      deviceMonitor.BlacklightDeviceStatusChanged += new EventHandler<PRIRORA.Blacklight.BlacklightDeviceStatusEventArgs>(OnBlacklightDeviceStatusChanged);
    }

    /// <summary>
    /// The trace source for this class.
    /// </summary>
    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("External151CardFirmwareController", SourceLevels.Verbose);

    /// <summary>
    /// Static, so every card compares against the same value; 0 means the file was missing,
    /// unreadable or not enabled.
    /// </summary>
    public static uint RequiredVersion
    {
      get { return requiredVersion; }
      private set { requiredVersion = value; }
    }

    private void OnBlacklightDeviceStatusChanged(object sender, PRIRORA.Blacklight.BlacklightDeviceStatusEventArgs args)
    {
      PriroraAssert.Assert(args != null, "BlacklightDeviceStatusEventArgs args is null.");

      var status = args.BlacklightDeviceStatus;

      int portIndex = status.BlacklightPortIndex;
      // A port index beyond the configured count is traced and dropped rather than throwing on the
      // event thread.
      if (portIndex < cards.Length)
      {
        cards[portIndex].ChangeVector(status);
      }
      else
      {
        traceSource.TraceEvent(TraceEventType.Error, 0, "External151CardFirmwareController - blacklight card index {0} out of range", portIndex);
      }
    }


    /// <summary>
    /// Returns the required firmware version by reading an external text file.
    /// </summary>
    private static uint ReadRequiredVersion()
    {
      uint version = 0;

      // When update file access is off, the file is not read and the required version stays 0.
      if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
      {
        string requiredVersionFile = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, currentKeywords, firstUserData);

        try
        {
          using (StreamReader streamReader = new StreamReader(requiredVersionFile))
          {
            // The file's first line is not the version; a file with only one line leaves the
            // version at 0.
            streamReader.ReadLine();    // skip first line
            string versionString = streamReader.ReadLine();
            if (versionString != null)
            {
              // uint.Parse throws on text such as "1.2" or "-1"; the catch below turns that into
              // version 0.
              version = uint.Parse(versionString);
            }
          }
        }
        catch (Exception e)
        {
          traceSource.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", requiredVersionFile, e.Message);
          // Any failure, including a missing file, reports 0 rather than propagating, so
          // construction always completes.
          version = 0;
        }
      }

      return (version);
    }

    /// <summary>
    /// Calls JoinCommand on every card in port order.
    /// </summary>
    internal void AddAspect()
    {
      foreach (ProjectAttribute card in cards)
      {
        card.JoinCommand();
      }
    }

    /// <summary>
    /// Gets or set the required version (read from the external file). Can be 0 if there was an error 
    /// reading the file.
    /// </summary>
    private static uint requiredVersion;

    /// <summary>
    /// The possible 151 cards we control - one for each Blacklight port.
    /// </summary>
    private readonly ProjectAttribute[] cards;
  }
}
