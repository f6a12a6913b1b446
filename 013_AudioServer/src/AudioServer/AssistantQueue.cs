/*
 * An output-only assigner function that pushes lists of available effects-rack blocks to its
 * displays. A caller hands each list to SendAvailableBlocks, which forwards it unchanged through
 * SendToDisplays. Input is declared invalid in the base constructor, and any input that still
 * arrives is only logged as an error.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace AudioServer
{
   internal class AssistantQueue : AssignerFunction
   {
      #region Private Properties

      private readonly TextFileEditor container;

      #endregion

      #region Constructor

      public AssistantQueue(string controlKeyword, AssignerRegularity regularity,
         int regularOffset, int regularRange, TextFileEditor parent)
         : base(controlKeyword, regularity, regularOffset, regularRange, DisplayAs.DisplayAsAvailableEffectsRack, null, InputValidity.InputInvalid, OutputValidity.OutputValid)
      {
         container = parent;
      }

      #endregion

      #region Private Methods

      protected override void Input(ValueEventArgs e)
      {
         TextFileEditor.activeKeywords.TraceEvent(TraceEventType.Error, 0,
            "EffectsRackAvailableAssignerFunction.Input called, but doesn't expect input");
      }

      #endregion

      public void SendAvailableBlocks(AvailableEffectsRackBlocksValueEventArgs value)
      {
         SendToDisplays(value);
      }
   }
}
