using System;

using PRIRORA.BulkIO;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;

namespace BulkIO.GenericControl
{
   /// <summary>
   /// Output only Assigner function. Lights an LED when redundancy is active on a redundant MADI port pair.
   /// </summary>
   sealed class RedundantPairStatusFunction : OutputOnlyAssignerFunction
   {
      private readonly RedundantMadiPortPairDriver pairDriver;
      /// <summary>
      /// The host index is the pair index plus one, so pair 0 maps to 1.
      /// </summary>
      public RedundantPairStatusFunction(AssignerRegularity displayOrder, int indexOnParent, RedundantMadiPortPairDriver footer, string assignablePrefix = "")
         : base(assignablePrefix + "CardRedundantPairStatus", displayOrder, indexOnParent, footer.Index + 1, DisplayAs.Led, LedValueEventArgs.Off)
      {
         pairDriver = footer;
         pairDriver.StatusChanged += OnStatusChanged;
         // Sets the LED from the current state at once rather than waiting for the first
         // StatusChanged event.
         UpdateDisplays();
      }
      #region event handlers

      private void OnStatusChanged(Object sender, EventArgs eventArgs)
      {
         UpdateDisplays();
      }

      #endregion //Event handlers

      private void UpdateDisplays()
      {
         //Update our output to reflect whether redundancy is active on the port pair.
         SendToDisplays(pairDriver.RedundancyIsActive ? LedValueEventArgs.On : LedValueEventArgs.Off);
      }
   }
}
