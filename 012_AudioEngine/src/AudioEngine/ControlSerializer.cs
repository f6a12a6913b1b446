/*
 * Publishes one version-list entry for a single external card session, selected by the card's
 * BlacklightPortIndex, and ignores all input. AllocateSymbol builds the entry and sends it to the
 * displays. A required version of zero is shown as an empty string. A current version of zero
 * sends an empty entry instead. ResolveActivator uses that zero case to clear what the displays
 * show.
 */
using System.Globalization;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace AudioEngine
{
  /// <summary>
  /// The class that handles the display of the versions.
  /// </summary>
  internal sealed class ControlSerializer : AssignerFunction
  {
    public ControlSerializer(ProjectAttribute card)
      : base("External151CardVersionData", AssignerRegularity.External151CardSession, AssignerRegularityHelper.ToRegular(AssignerRegularity.External151CardSession, card.BlacklightPortIndex), 0, DisplayAs.VersionList, null, InputValidity.Invalid, OutputValidity.Valid, DisplayUnits.None, LedColourType.None, true)
    {
    }

    internal void ResolveActivator()
    {
      // A zero current version makes AllocateSymbol send an empty VersionListValueEventArgs.
      AllocateSymbol(string.Empty, 0, 0, "Error: No current version", false);
    }

    public void AllocateSymbol(string title, uint currentVersionNumber, uint requiredVersionNumber, string statusText, bool actionEnabled)
    {
      string requiredVersion = requiredVersionNumber.ToString(CultureInfo.InvariantCulture);
      // A zero required version is shown as blank rather than "0", for example (7, 0) shows "7"
      // and "".
      if (requiredVersionNumber == 0)
      {
        requiredVersion = "";
      }

      VersionListValueEventArgs args;

      string currentVersion = currentVersionNumber.ToString(CultureInfo.InvariantCulture);
      // With a zero current version, title, status text and action flag are all dropped.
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
              "Export",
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

    /// <summary>
    /// The base is constructed with InputValidity.Invalid, so no input handling is needed.
    /// </summary>
    protected override void Input(ValueEventArgs e)
    {
    }
  }
}
