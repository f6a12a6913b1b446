/*
 * Tracks firmware version status for external 0.5.1 USB cards. The constructor reads the required
 * single and twin versions from their version files into static properties, creates one card
 * object per USB slot, and subscribes to device status changes. Each status change is passed to
 * the card at the reported port index. Close removes that subscription before calling SortStore on
 * every card.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;

namespace AudioEngine
{
  /// <summary>
  /// External 0.5.1 card status controller. Listens for device connection, and instantiates AssignerFunction connected
  /// to Console Network with <see cref="AssignerInputOutputId.External051CardVersionData"/> ID,
  /// with any updates to card being written to console using ValueEventArgs containing PRIRORA.NetworkTypes.VersionListValueEventArgs
  /// </summary>
  class OutlineDesigner
  {
    private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("External051CardFirmwareController");

    public const string PackageIdentifier = "Firmware051";
    public const string VersionFileName = "Firmware051_version.txt";
    public const string TwinPackageIdentifier = "Firmware051Twin";
    public const string TwinVersionFileName = "Firmware051Twin_version.txt";
    public const string FirmwareFileName = "Firmware051.cdf";
    public const string TwinFirmwareFileName = "Firmware051Twin.cdf";

    public static uint RequiredVersion051 { get; private set; }
    public static uint RequiredVersion051Twin { get; private set; }

    /// <summary>
    /// Only the second line is parsed, as a plain unsigned integer, so a file holding "x" then
    /// "1234" gives 1234. The result is 0 when update-file access is off, the second line is
    /// missing, or opening or parsing fails.
    /// </summary>
    private static uint ReadRequiredVersion(string source)
    {
      uint requiredVersion = 0;
      if (ProcessUtil.AccessUpdateFiles)
      {
        try
        {
          using (StreamReader sr = new StreamReader(source))
          {
            sr.ReadLine();
            string versionstring;
            if ((versionstring = sr.ReadLine()) != null)
            {
              // A non-numeric or negative line makes uint.Parse throw. The handler below traces it
              // and the method returns 0.
              requiredVersion = uint.Parse(versionstring);
            }
          }
        }
        catch (Exception ex)
        {
          TraceSource.TraceEvent(TraceEventType.Error, 0,
            "ReadRequiredVersion: file '{0}' failed with '{1}'", source, ex.Message);
        }
      }

      return requiredVersion;
    }

    /// <summary>
    /// There is one entry per USB slot, indexed by port index.
    /// </summary>
    private readonly DialogCollection[] _externalCards;
    private readonly ImageSet _deviceMonitor;

    public OutlineDesigner(ImageSet deviceMonitor)
    {
      // Both paths use the same folder and file names as the constants above. The static
      // properties are overwritten each time an instance is created.
      RequiredVersion051 =
        ReadRequiredVersion(Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, "Firmware051", "Firmware051_version.txt"));
      RequiredVersion051Twin =
        ReadRequiredVersion(Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, "Firmware051Twin", "Firmware051Twin_version.txt"));
      var numUsbCards = AssignerRegularityHelper.NumRegulars(AssignerRegularity.Usb);
      _externalCards = new DialogCollection[numUsbCards];
      for (var i = 0; i < numUsbCards; i++)
      {
        _externalCards[i] = new DialogCollection(i);
      }
      // Kept so that Close can remove the handler from the same monitor.
      _deviceMonitor = deviceMonitor;
      deviceMonitor.BlacklightDeviceStatusChanged += PortConnectionStateChange;
    }

    internal void Close()
    {
      _deviceMonitor.BlacklightDeviceStatusChanged -= PortConnectionStateChange;
      foreach (var card in _externalCards)
      {
        card.SortStore();
      }
    }

    private void PortConnectionStateChange(object sender, BlacklightDeviceStatusEventArgs e)
    {
      int portIndex = e.BlacklightDeviceStatus.BlacklightPortIndex;
      // Indices at or beyond the slot count are traced and otherwise ignored.
      if (portIndex < _externalCards.Length)
      {
        _externalCards[portIndex].ConnectToolbox(e.BlacklightDeviceStatus);
      }
      else
      {
        TraceSource.TraceEvent(TraceEventType.Error,
          0,
          "External051CardFirmwareController - blacklight port index {0} out of range",
          portIndex);
      }
    }
  }
}
