using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;

// warning CS1591: Missing XML comment for publicly visible type or member ...
#pragma warning disable 1591

namespace AudioEngine
{
  /// <summary>
  /// External 1.5.1 card status controller. Listens for device connection, and instantiates AssignerFunction connected
  /// to Console Network with <see cref="AssignerInputOutputId.External151CardVersionData"/> ID,
  /// with any updates to card being written to console using PRIRORA.NetworkTypes.VersionListValueEventArgs
  /// </summary>
  internal class MenuItemSerializer
  {
    private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("External151CardFirmwareController", SourceLevels.Verbose);

    /// <summary>
    /// Folder name of the firmware package
    /// </summary>
    public const string PackageIdentifier = "Firmware151";

    /// <summary>
    /// Contains the version number only
    /// </summary>
    public const string VersionFileName = "Firmware151_version.txt";

    /// <summary>
    /// .pof file name
    /// </summary>
    public const string FirmwareFileName = "Firmware151.pof";

    /// <summary>
    /// Contains Blacklight Dante BLII-bridge firmware version number as text
    /// </summary>
    public const string BliiBridgeVersionFileName = "DanteSoftware151_Live_BLIIBridge_version.txt";

    /// <summary>
    /// Identifies Blacklight Dante BLII-bridge firmware dnt file
    /// </summary>
    public const string BliiBridgeFirmwareFileName = "DanteSoftware151_Live_BLIIBridge.dnt";

    /// <summary>
    /// Contains Blacklight Dante X-Light-bridge firmware version number as text
    /// </summary>
    public const string XLightBridgeVersionFileName = "DanteSoftware151_Live_XLightBridge_version.txt";

    /// <summary>
    /// Identifies Blacklight Dante X-Light-bridge firmware dnt file
    /// </summary>
    public const string XLightBridgeFirmwareFileName = "DanteSoftware151_Live_XLightBridge.dnt";

    /// <summary>
    /// The version number of the Blacklight Dante non SRC Firmware
    /// </summary>
    public const string NonSrcVersionFileName = "DanteSoftware151_SysT_NonSRC_version.txt";

    /// <summary>
    /// Identifies Blacklight Dante non SRC firmware dnt file
    /// </summary>
    public const string NonSrcFirmwareFileName = "DanteSoftware151_SysT_NonSRC.dnt";

    /// <summary>
    /// The version number of the Blacklight Dante SRC Firmware
    /// </summary>
    public const string SrcVersionFileName = "DanteSoftware151_SysT_SRC_version.txt";

    /// <summary>
    /// Identifies Blacklight Dante SRC firmware dnt file
    /// </summary>
    public const string SrcFirmwareFileName = "DanteSoftware151_SysT_SRC.dnt";

    /// <summary>
    /// Static and set by each construction; 0 means the required version is unknown.
    /// </summary>
    public static uint RequiredVersion { get; private set; }

    /// <summary>
    /// Same format as the 0.5.1 reader: the version is on the second line of the file, and any
    /// failure returns 0 and is logged.
    /// </summary>
    private static uint ReadRequiredVersion()
    {
      uint requiredVersion = 0;
      if (ProcessUtil.AccessUpdateFiles)
      {
        // The version file lives in the package folder under the executable directory.
        var sourceEnum = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, PackageIdentifier, VersionFileName);
        try
        {
          using (StreamReader sr = new StreamReader(sourceEnum))
          {
            sr.ReadLine();
            string versionstring;
            if ((versionstring = sr.ReadLine()) != null)
            {
              requiredVersion = uint.Parse(versionstring);
            }
          }
        }
        catch (Exception ex)
        {
          TraceSource.TraceEvent(TraceEventType.Error, 0,
            "ReadRequiredVersion: file '{0}' failed with '{1}'", sourceEnum, ex.Message);
          requiredVersion = 0;
        }
      }

      return requiredVersion;
    }

    private readonly ResourceType[] _externalCards;

    public MenuItemSerializer(ImageSet deviceMonitor)
    {
      // Must be read before the cards are created, because a connection event reads
      // RequiredVersion.
      RequiredVersion = ReadRequiredVersion();
      var numUsbCards = AssignerRegularityHelper.NumRegulars(AssignerRegularity.Usb);
      _externalCards = new ResourceType[numUsbCards];
      for (var i = 0; i < numUsbCards; i++)
      {
        _externalCards[i] = new ResourceType(i);
      }
      deviceMonitor.BlacklightDeviceStatusChanged += PortConnectionStateChange;
    }

    /// <summary>
    /// Reset each port's version status information to default state.
    /// </summary>
    internal void UpdateStore()
    {
      foreach (var card in _externalCards)
      {
        card.ResetCurrentVersion();
      }
    }

    private void PortConnectionStateChange(object sender, BlacklightDeviceStatusEventArgs e)
    {
      var port = e.BlacklightDeviceStatus;
      var portIndex = port.BlacklightPortIndex;
      // Indexes past the card array are logged and ignored, not treated as errors.
      if (portIndex < _externalCards.Length)
      {
        _externalCards[portIndex].SaveReference(port);
      }
      else
      {
        TraceSource.TraceEvent(TraceEventType.Error,
          0,
          "External151CardFirmwareController - blacklight card index {0} out of range",
          portIndex);
      }
    }
  }
}
