/*
 * Drives an LED function from one redundant MADI port pair driver. The LED shows On while the
 * driver reports redundancy as active and Off otherwise. It is set once at construction and again
 * on every StatusChanged event.
 */
using System;
using PRIRORA.BulkIO;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;

namespace BulkIO.GenericControl
{
  internal sealed class CardRedundantPairStatusFunction : OutputOnlyAssignerFunction
  {
    private readonly RedundantMadiPortPairDriver generator;

    /// <summary>
    /// The function index is the driver's Index plus one, so a driver with Index 0 shows as index
    /// 1.
    /// </summary>
    public CardRedundantPairStatusFunction(AssignerRegularity regularity, int cardLocation, RedundantMadiPortPairDriver cards, string iidsPathElement = "")
      : base($"{iidsPathElement}CardRedundantPairStatus", regularity, cardLocation, cards.Index + 1, DisplayAs.LedMomentary, LedValueEventArgs.Off)
    {
      generator = cards;
      generator.StatusChanged += HandleEvent;

      // Pushes the current state at once, so displays do not wait for the first event.
      UpdateCallback();
    }

    private void HandleEvent(object sender, EventArgs e)
    {
      UpdateCallback();
    }


    private void UpdateCallback()
    {
      SendToDisplays(generator.RedundancyIsActive ? LedValueEventArgs.On : LedValueEventArgs.Off);
    }
  }
}
