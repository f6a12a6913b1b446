#region Using Directives
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using AutoEventAssignerControl = PRIRORA.AssignerLib.AutoEventAssignerControl;

#endregion
namespace GraphicsAssigner
{
  /// <summary>
  /// Implements an Effects Rack Slot DSP Deallocated LED Func.
  /// </summary>
  public class BookmarkResolver : AssignerFunction
  {
    #region Fields

    private readonly AutoEventAssignerControl helperCtrl;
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
    public BookmarkResolver( string name, AssignerRegularity regularity, int regular, int index, string effectsRackSlotIndex)
      :base( name
           , regularity
           , regular
           , index
           , DisplayAs.DisplayAsNothing
           , null
           , InputValidity.InputInvalid
           , OutputValidity.OutputValid
           )
    {
      // Without a slot index nothing is watched and the LED never gets a value.
      if (String.IsNullOrEmpty(effectsRackSlotIndex))
      {
        return;
      }
      // helperCtrl follows the selected rack slot; rackHelperCtrl follows that slot's
      // DSP-deallocated state.
      helperCtrl = new AutoEventAssignerControl(name + "_HelperCtrl", AssignerRegularity.PerConsole, 0, 0);
      helperCtrl.DisplayChanged += OpenStore;
      rackHelperCtrl = new AutoEventAssignerControl(name + "_Rack_HelperCtrl", AssignerRegularity.PerConsole, 0, 0);
      rackHelperCtrl.DisplayChanged += ResolveTemplate;
      var eRackfunc = "InsertRackSlot" + effectsRackSlotIndex;
      Assigner.TheAssigner.AssignByName(helperCtrl, eRackfunc, regularity, regular, 0, AssignerFunctionLocation.Here);
    }
    #endregion

    #region Event Handlers
    /// <summary>
    /// Shared off state sent when no rack slot is selected.
    /// </summary>
    private static readonly LedValueEventArgs emptyContent = LedValueEventArgs.Create(LedStatus.Off);
    /// <summary>
    /// A change of slot moves the LED watch to the new slot's "DSPDeallocated" function.
    /// </summary>
    private void OpenStore(object sender, ValueEventArgs e)
    {
      var rackSlotId = e as EffectsRackSlotIdValueEventArgs;
      if (rackSlotId != null)
      {
        //Setup up a new assigner on the rack slot control function. 
        if (rackSlotId.Regularity != AssignerRegularity.NotSet)
          Assigner.TheAssigner.AssignByName(rackHelperCtrl, "DSPDeallocated", rackSlotId.Regularity, rackSlotId.Regular, 0, AssignerFunctionLocation.Here);
        else
        {
          // Detaches from the old slot first so its LED state cannot arrive after the LED is
          // switched off.
          Assigner.TheAssigner.AssignByName(rackHelperCtrl, "No Function", AssignerRegularity.NotSet, 0, 0, AssignerFunctionLocation.Here);
          SendToDisplays(emptyContent);
        }
      }
    }
    private void ResolveTemplate(object sender, ValueEventArgs e)
    {
      // Only LED values are passed on to the displays.
      if (e is LedValueEventArgs)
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
      //Functions with DisplayNone do not receive input.
    }
  } 
    #endregion
}
