/*
 * Shows the content of an effects rack slot chosen by another function, through a chain of two
 * helper controls. The first helper follows the InsertRackSlot function for the given slot index
 * and reports which rack slot is selected. OpenStore then points the second helper at that slot's
 * FXRackSlotContent, and UnregisterPane forwards each content value it reports to this function's
 * displays. When no slot is selected, the second helper is moved to "No Function" and blank
 * content is shown.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using AutoEventAssignerControl = PRIRORA.AssignerLib.AutoEventAssignerControl;

#endregion
namespace GraphicsAssigner
{
  /// <summary>
  /// Implements an Effects Rack Slot Name Func.
  /// </summary>
  public class DirectoryAttribute : AssignerFunction
  {
    #region Fields

    /// <summary>
    /// Stays null when the constructor returns early; otherwise it follows the InsertRackSlot
    /// function and feeds OpenStore.
    /// </summary>
    private readonly AutoEventAssignerControl helperCtrl;
    /// <summary>
    /// OpenStore re-points this helper each time the selected slot changes; its content values
    /// reach UnregisterPane.
    /// </summary>
    private readonly AutoEventAssignerControl rackHelperCtrl; 

    #endregion

    #region Constructor
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    /// <param name="name">Friendly name for instances of this class.</param>
    /// <param name="regularity">Regularity of this function.</param>
    /// <param name="regular">Regular of this function</param>
    /// <param name="index">Index of this function.</param>
    /// <param name="effectsRackSlotIndex">Effects Rack slot index to control.</param>
    public DirectoryAttribute( string name, AssignerRegularity regularity, int regular, int index, string effectsRackSlotIndex)
      :base( name
           , regularity
           , regular
           , index
           , DisplayAs.FxRackSlotName
           , null
           , InputValidity.NoInput
           , OutputValidity.ValueOnly
           )
    {
      // Without a slot index there is nothing to follow, so no helpers are created and this
      // function sends no value.
      if (String.IsNullOrEmpty(effectsRackSlotIndex))
      {
        return;
      }
      helperCtrl = new AutoEventAssignerControl(name + "_HelperCtrl", AssignerRegularity.Formats, 0, 0);
      helperCtrl.DisplayChanged += OpenStore;
      rackHelperCtrl = new AutoEventAssignerControl(name + "_Rack_HelperCtrl", AssignerRegularity.Formats, 0, 0);
      rackHelperCtrl.DisplayChanged += UnregisterPane;
      // For example, an index of "2" follows the function named InsertRackSlot2 at this function's
      // regularity and regular.
      var eRackfunc = "InsertRackSlot" + effectsRackSlotIndex;
      Assigner.TheAssigner.AssignByName(helperCtrl, eRackfunc, regularity, regular, 0, AssignerFunctionLocation.Engine);
    }
    #endregion

    #region Event Handlers
    /// <summary>
    /// Blank content sent when no slot is selected; because it is static and readonly, one instance
    /// serves every DirectoryAttribute.
    /// </summary>
    private static readonly EffectsRackSlotContentValueEventArgs emptyContent =
      new EffectsRackSlotContentValueEventArgs(EffectsRackType.VirtualEffect
                                             , 0
                                             , 0
                                             , AssignerRegularity.Unassigned
                                             , 0
                                             , AssignerRegularity.Unassigned
                                             , new List<int>()
                                             , 0.0
                                             , ""
                                             , new string[0]
                                             );
    private void OpenStore(object sender, ValueEventArgs e)
    {
      var rackSlotId = e as EffectsRackSlotIdValueEventArgs;
      // Values of any other type are ignored.
      if (rackSlotId != null)
      {
        //Setup up a new assigner on the rack slot control function. 
        if (rackSlotId.Regularity != AssignerRegularity.Unassigned)
          Assigner.TheAssigner.AssignByName(rackHelperCtrl, "FXRackSlotContent",
                                            rackSlotId.Regularity, rackSlotId.Regular,
                                            0, AssignerFunctionLocation.Engine);
        else
        {
          // Moves the rack helper off the previously followed slot before the blank content is
          // shown.
          Assigner.TheAssigner.AssignByName(rackHelperCtrl, "No Function",
                                            AssignerRegularity.Aspect, 0, 0, AssignerFunctionLocation.Datbus);
          SendToDisplays(emptyContent);
        }
      }
    }
    private void UnregisterPane(object sender, ValueEventArgs e)
    {
      // Only slot content values are forwarded; anything else from the rack helper is dropped.
      if (e is EffectsRackSlotContentValueEventArgs)
      {
        SendToDisplays(e);
      }
    }
    /// <summary>
    /// Handle the Input event.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    protected override void Input(ValueEventArgs e)
    {
      // Function does not receive input.
    }
  } 
    #endregion
}
