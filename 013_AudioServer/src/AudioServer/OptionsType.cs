using System;
using GenericFunctionLib = PRIRORA.GenericFunctionLib;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace AudioServer {
  // Summary:
  //     This class represents a boolean generic function which can be stored as part of
  //     a show file and has no grouping. It is assigner function agnostic.
  internal class OptionsType : GenericFunctionLib.BoolGenericFunction {

    // Summary:
    //     This collection of legends for each function type are
    //     shown to the user.
    private static readonly System.Collections.Generic.Dictionary<
        InsertReturn, string[]> legends
        = new System.Collections.Generic.Dictionary<InsertReturn, string[]>() {
      { InsertReturn.InsertA, new string[] { "A", "Insert A" } },
      { InsertReturn.InsertB, new string[] { "B", "Insert B" } },
      { InsertReturn.Alt, new string[] { "Alt", "Alt Return" } },
    };

    // Summary:
    //     Constructor.
    public OptionsType(string name, NetworkTypes.AssignerRegularity id, Int32 flags,
                       Int32 options, BitmapQueue owner, InsertReturn insertReturn)
      : base (NetworkTypes.BoolValueEventArgs.False) {
        target = owner;
      selectedReturn = insertReturn;
      // The indexer throws KeyNotFoundException for a member with no legends entry, so each new
      // InsertReturn member needs one.
      SetFunctions(new GenericFunctionLib.SwitchGenericAssignerFunction(name, id, flags,
          options, legends[insertReturn], this),
      new GenericFunctionLib.ShowfileStorageGenericStorage(this,
          GenericFunctionLib.GenericStorageProjectItemType.Boolean),
          new GenericFunctionLib.NoGenericGrouping(this));
    }


    protected override void UpdateHardware() {
      // Each instance drives only the single action chosen at construction; a value outside the
      // three members does nothing.
      switch (selectedReturn) {
        case InsertReturn.InsertA:
            target.DetachPlugin();
          break;
        case InsertReturn.InsertB:
          target.SearchSymbol();
          break;
        case InsertReturn.Alt:
          target.DeleteActivity();
          break;
      }
    }

    /// <summary>
    /// The Description texts match the short legends in the table above.
    /// </summary>
    public enum InsertReturn {
      // Summary:
      //     A
      [System.ComponentModel.Description("A")]
      InsertA,
      // Summary:
      //     B
      [System.ComponentModel.Description("B")]
      InsertB,
      // Summary:
      //     Insert Alt Return
      [System.ComponentModel.Description("Alt")]
      Alt,
    }

      /// <summary>
      /// Fixed at construction; it selects both the legends and the hardware action.
      /// </summary>
      private readonly InsertReturn selectedReturn;
    private readonly BitmapQueue target;
    }
}
