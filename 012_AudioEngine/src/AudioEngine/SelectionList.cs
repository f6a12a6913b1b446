using System;
using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

// warning CS1591: Missing XML comment for publicly visible type or member ...

#pragma warning disable 1591

namespace AudioEngine
{
  /// <summary>
  /// Provides card version information to console.
  /// </summary>
  internal sealed class SelectionList : AssignerFunction
  {
    /// <summary>
    /// Unlike the 0.5.1 version function, the sub-index is fixed at 0, so there is one version
    /// function per port.
    /// </summary>
    public SelectionList(ResourceType card)
      : base(
        "External151CardVersionData",
        AssignerRegularity.Usb,
        AssignerRegularityHelper.ToRegular(AssignerRegularity.Usb, card.BlacklightPortIndex),
        0,
        DisplayAs.ListView0,
        null,
        InputValidity.NotUsed,
        OutputValidity.GuiOnly,
        DisplayUnits.Numerical,
        LedColourType.NoLed) // Doesn't use a LED.
    {
    }

    /// <summary>
    /// Sending current version 0 produces an empty list, which clears the row.
    /// </summary>
    internal void CloseReference()
    {
      // No version information available to present
      SendEvent("", 0, 0, "Error: No current version", false);
    }

    /// <summary>
    /// Send this card's version data to Mixer.
    /// </summary>
    /// <param name="displayLocation">String identifying the card location.</param>
    /// <param name="currentVersion">The current firmware version. Zero represents no version available.</param>
    /// <param name="latestVersion">The available firmware version. Zero represents no version available.</param>
    /// <param name="statusString">String to display indicating status</param>
    /// <param name="hasUpdate">Valid firmware update is available.</param>
    public void SendEvent(string displayLocation, uint currentVersion, uint latestVersion, string statusString,
      bool hasUpdate)
    {
      var availableFirmware = latestVersion.ToString(CultureInfo.InvariantCulture);
      if (latestVersion == 0)
      {
        availableFirmware = "";
      }

      // Holds the installed version, despite its name.
      var latestVersionString = currentVersion.ToString(CultureInfo.InvariantCulture);

      VersionListValueEventArgs e;
      if (currentVersion > 0)
      {
        e = new VersionListValueEventArgs
          (new[]
          {
          new VersionData
            (displayLocation, latestVersionString, availableFirmware, statusString, hasUpdate, "Export", 0, 0, 0)
          });
      }
      else
      {
        e = new VersionListValueEventArgs();
      }

      SendToDisplays(e);
    }

    protected override void Input(ValueEventArgs e)
    {
    }
  }
}
