using System;
using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
  /// <summary>
  /// Provides card version information to console.
  /// </summary>
  internal sealed class ProcessStream : AssignerFunction
  {
    /// <summary>
    /// Uses the card's port to pick the USB regular and its card index as the sub-index, so each
    /// card on a port gets its own function.
    /// </summary>
    public ProcessStream(ClientInvoker card)
      : base(
        "External051CardVersionData",
        AssignerRegularity.Usb,
        AssignerRegularityHelper.ToRegular(AssignerRegularity.Usb, card.BlacklightPortIndex),
        (int)card.CardIndex,
        DisplayAs.ListView0,
        null,
        InputValidity.NotUsed,
        OutputValidity.GuiOnly,
        DisplayUnits.Numerical,
        LedColourType.NoLed) // Doesn't use a LED.
    {
    }

    /// <summary>
    /// A current version of 0 makes SendEvent send an empty list, which clears any row the console
    /// is showing.
    /// </summary>
    public void CloseReference()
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
      // A latest version of 0 is shown as an empty "available" column instead of "0".
      var availableFirmware = latestVersion.ToString(CultureInfo.InvariantCulture);
      if (latestVersion == 0)
      {
        availableFirmware = "";
      }

      // Despite its name, this string holds the installed (current) version; it fills the second
      // VersionData column.
      var latestVersionString = currentVersion.ToString(CultureInfo.InvariantCulture);
      VersionListValueEventArgs e;

      // With no installed version there is nothing to report, so an empty list is sent rather than
      // a row of zeros.
      if (currentVersion > 0)
      {
        // populate version data only if this device has one

        e = new VersionListValueEventArgs
          (new[]
          {
          new VersionData
            (displayLocation, latestVersionString, availableFirmware, statusString, hasUpdate,
             "Update", 0, 0, 0)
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
