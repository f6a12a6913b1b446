using System;
using System.Diagnostics;
using System.Text;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

// warning CS1591: Missing XML comment for publicly visible type or member ...

#pragma warning disable 1591

namespace AudioEngine
{
  /// <summary>
  /// External 1.5.1 card Version status controller. Instantiates cards to monitor external Blacklight Card devices,
  /// and instantiates AssignerFunction connected to Console Network with
  /// <see cref="AssignerInputOutputId.External151CardVersionData"/> ID,
  /// with any updates to card being written to it
  /// </summary>
  internal class ResourceType
  {
    /// <summary>
    /// Created in the constructor before anything else, because ResetCurrentVersion sends through
    /// it.
    /// </summary>
    private readonly SelectionList _comment;
    uint _currentVersion;
    public uint CurrentVersion
    {
      get => _currentVersion;
      private set => _currentVersion = value;
    }

    private readonly int _portIndex;
    public int BlacklightPortIndex => _portIndex;
    private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("External151Card");

    public ResourceType(int portIndex)
    {
      _portIndex = portIndex;

      _comment = new SelectionList(this);
      // The export function is only constructed here and not kept; this instance holds no
      // reference to it.
      new XmlFileResolver(this);
      // Make sure we start clear.
      ResetCurrentVersion();
    }

    /// <summary>
    /// Request current and available version status for this card.
    /// </summary>
    /// <param name="displayLocation">String identifying the device location.</param>
    /// <param name="currentVersion">The currently-installed firmware version.</param>
    /// <param name="latestVersion">The latest available firmware version.</param>
    public void Request(string displayLocation, uint currentVersion, uint latestVersion)
    {
      // Stored before the comparisons so that CurrentVersion matches what is being reported.
      CurrentVersion = currentVersion;

      // A latest version of 0 means the version file could not be read, so the update flag is
      // false.
      if (latestVersion == 0)
      {
        _comment.SendEvent(displayLocation, CurrentVersion, latestVersion, "Error: Missing update file", false);
      }
      else if (CurrentVersion == latestVersion)
      {
        // The update flag is true both when the versions match and when they differ; it is false
        // only when the file is missing.
        _comment.SendEvent(displayLocation, CurrentVersion, latestVersion, "Up to date", true);
      }
      else
      {
        _comment.SendEvent(displayLocation, CurrentVersion, latestVersion, "Update required (refer to install notes)",
          true);
      }
    }

    /// <summary>
    /// Reset the current version info for this card.
    /// </summary>
    internal void ResetCurrentVersion()
    {
      CurrentVersion = 0;
      _comment.CloseReference();
    }

    /// <summary>
    /// A null device type leaves the current state unchanged; it is not treated as a disconnect.
    /// </summary>
    public void SaveReference(BlacklightDeviceStatus port)
    {
      var type = port.DeviceType;
      if (type != null)
        switch (type.GetValueOrDefault())
        {
          // note: Use BlacklightDevicetype.Unknown to determined if there is a device plugged in.
          // using this ensures we can identify device class.

          case BlacklightDeviceType.Unknown:
            ResetCurrentVersion();
            break;

          // note: Single is obsolete but leaving here to catch if OS returns as class type
          case BlacklightDeviceType.Single:
            TraceSource.TraceEvent(TraceEventType.Information, 0,
              "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Single");
            ResetCurrentVersion();
            break;

          // note: twin is obsolete but leaving here to catch if OS returns as class type
          case BlacklightDeviceType.Twin:
            TraceSource.TraceEvent(TraceEventType.Information, 0,
              "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Twin");
            ResetCurrentVersion();
            break;

          case BlacklightDeviceType.BroadCast151:
          case BlacklightDeviceType.PelberiaFXStandalone:
          case BlacklightDeviceType.PelberiaX:
          case BlacklightDeviceType.PelberiaXMini:
          case BlacklightDeviceType.BLII_Bridge:
          case BlacklightDeviceType.XLight_Bridge:
          {
            // Subtracts 32768 from the port's lower version word; a value below 32768 wraps around
            // in unsigned arithmetic, for example 100 gives 4294934628.
            var latestVersion = port.LowerVer - 32768u;
            // Required version read from the packaged version file; it is 0 if that read failed.
            var currentVersion = (uint)MenuItemSerializer.RequiredVersion;
            var displayLocation = new System.Text.StringBuilder();
            AppendDisplayName(type, displayLocation);

            displayLocation.Append(AssignerRegularityHelper.ToRegular(AssignerRegularity.Usb, BlacklightPortIndex));

            // Argument order is swapped relative to Request's parameters: the port-derived value
            // is passed as current and the packaged value as latest.
            Request(displayLocation.ToString(), latestVersion, currentVersion);
            break;
          }

          default:
            break;
        }
    }

    private static void AppendDisplayName(BlacklightDeviceType? type, StringBuilder displayLocation)
    {
      // Callers pass a type that has already been checked for null.
      PriroraAssert.Assert(type.HasValue);
      switch (type)
      {
        case BlacklightDeviceType.BLII_Bridge:
          displayLocation.Append("BLII Bridge 151 Card ");
          break;
        case BlacklightDeviceType.XLight_Bridge:
          displayLocation.Append("X-Light Bridge 151 Card ");
          break;
        // Every handled type other than the two bridges gets the ZenleLin label.
        default:
          displayLocation.Append("ZenleLin 151 Card ");
          break;
      }
    }
  }
}
