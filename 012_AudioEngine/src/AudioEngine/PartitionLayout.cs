/*
 * Assigner function that publishes External151Card version data for one controller's Blacklight
 * port to displays; it reacts to no input, since Input is empty.
 */
using System;
using System.Globalization;

using AssignerLib;

using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
  sealed class PartitionLayout : AssignerFunction
  {
    /// <summary>
    /// The regular number is derived from the controller's port, so each card gets its own
    /// function.
    /// </summary>
    public PartitionLayout(DialogDictionary controller)
      : base(
        nameof(AssignerRegularity.External151CardVersionData), AssignerRegularity.External151Card,
        AssignerRegularityHelper.ToRegular(AssignerRegularity.External151Card, controller.BlacklightPortIndex),
        0, DisplayAs.Version, null,
        InputValidity.ValueEventArgsRequired, OutputValidity.OutputNotAlwaysValid, DisplayUnits.NotInUse,
        LedColourType.Ignore, true)
    {
    }

    internal void ToggleWindow()
    {
      RemoveStub("", 0, 0, "Error: No current version", false);
    }

    /// <summary>
    /// A revision of 0 shows as empty text. A version above 0 sends one VersionData entry; a
    /// version of 0, as ToggleWindow passes, sends an empty VersionListValueEventArgs, so label,
    /// message and flag are not sent.
    /// </summary>
    public void RemoveStub(string label, uint version, uint revision, string message, bool flag)
    {
      var revisionText = revision.ToString(CultureInfo.InvariantCulture);
      if (revision == 0)
      {
        revisionText = "";
      }

      VersionListValueEventArgs args;

      var versionText = version.ToString(CultureInfo.InvariantCulture);
      if (version > 0)
      {
        args = new VersionListValueEventArgs(new[]
        {
          new VersionData(label, versionText, revisionText, message, flag, 0, 0, 0)
        });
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
}
