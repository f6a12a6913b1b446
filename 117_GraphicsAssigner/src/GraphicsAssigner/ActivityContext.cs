#region Using Directives
using System;
using System.Collections.Generic;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.PathNumberMapViewer;
using AutoEventAssignerControl = PRIRORA.AssignerLib.AutoEventAssignerControl;
#endregion

namespace GraphicsAssigner
{
  /// <summary>
  /// Implements a Resi Board Slot Name function.
  /// </summary>
  public class ActivityContext : AssignerFunction
  {
    #region Constructors
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    /// <param name="name">Friendly name for instances of this class.</param>
    /// <param name="regularity">Regularity of this function.</param>
    /// <param name="regular">Regular of this function</param>
    /// <param name="index">Index of this function.</param>
    /// <param name="slotNameId">Device name of function that returns this slot's name.</param>
    /// <param name="scopeAssignNum">Device name of function that returns the assign number.</param>
    /// <param name="slotColouring">Initial science slot LED colour.</param>
    public ActivityContext( string      name
                            , AssignerRegularity regularity
                            , int       regular
                            , int       index
                            , string    slotNameId
                            , string    scopeAssignNum = null
                            , LedColourType slotColouring = LedColourType.SciSlot)
      : this(new FunctionId(name, regularity, regular, index), slotNameId, scopeAssignNum, slotColouring)
    {      
    }
    
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    /// <param name="identifier">Identifier always in quotes requires replacement with device name.</param>
    /// <param name="slotNameId">Device name of function that returns this slot's name.</param>
    /// <param name="scopeAssignNum">Device name of function that returns the assign number.</param>
    /// <param name="slotColouring">Initial science slot LED colour.</param>
    public ActivityContext(FunctionId             identifier
                      , string                    slotNameId
                      , string                    scopeAssignNum = null
                      , LedColourType slotColouring = LedColourType.SciSlot
                      )
      :base( identifier
           , DisplayAs.ScopeFlashName
           , new StringListValueEventArgs(scopeAssignNum == null ? new List<string> { slotNameId } : new List<string> { slotNameId, scopeAssignNum })
           , InputValidity.RequireInput
           , OutputValidity.ValueOnly
           , DisplayUnits.None
           , slotColouring
           )
    {
      //Add Legend - not called in base class because base class MIGHT create directly in constructor.
      AddLegend("DispLgnd");
    }
    #endregion
    #region Event Handlers
    /// <summary>
    /// Handle the Input event.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    protected override void Input(ValueEventArgs e)
    {
      // Function does not receive input.
    }
    #endregion
  }
}
