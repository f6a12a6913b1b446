/*
 * Drives an output-only LED that is On while a redundant port pair reports redundancy active and
 * Off otherwise, refreshed on each StatusChanged event from the pair.
 */
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib.Platform.Composition;

namespace BulkIO.GenericControl
{
  internal sealed class RedundantPairStatusFunction : OutputOnlyAssignerFunction
  {
    private readonly RedundantMadiPortPairDriver pair;

    /// <summary>
    /// The function index is one-based: pair index 0 becomes index 1.
    /// </summary>
    public RedundantPairStatusFunction(AssignerRegularity regularity, int section, RedundantMadiPortPairDriver pair,
      string prefix = "")
      : base(prefix + "CardRedundantPairStatus", regularity, section, pair.Index + 1,
        DisplayAs.LED, LedValueEventArgs.Off)
    {
      this.pair = pair;
      this.pair.StatusChanged += StatusChanged;

      // Sets the LED at construction so it matches the current state before any event arrives.
      UpdateLed();
    }

    private void StatusChanged(object sender, System.EventArgs e)
    {
      UpdateLed();
    }

    private void UpdateLed()
    {
      SendToDisplays(pair.RedundancyIsActive ?
          LedValueEventArgs.On :
          LedValueEventArgs.Off);
    }
  }
}
