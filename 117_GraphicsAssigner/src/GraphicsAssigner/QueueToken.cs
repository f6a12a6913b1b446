#region Using Directives
using System;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using AutoEventAssignerControl = PRIRORA.AssignerLib.AutoEventAssignerControl;

#endregion
namespace GraphicsAssigner
{
  /// <summary>
  /// Implements a Science Slot Name function.
  /// </summary>
  public class QueueToken : AssignerFunction
	{
    #region Fields
    /// <summary>
    /// Watches for dynamic changes to associated function's list of options.
    /// </summary>
    private AutoEventAssignerControl helperControl;
    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    /// <param name="name">Friendly name for instances of this class.</param>
    /// <param name="regularity">Regularity of this function.</param>
    /// <param name="regular">Regular of this function</param>
    /// <param name="index">Index of this function.</param>
    /// <param name="slotNameId">Device name of function that returns list of options.</param>
    /// <param name="insertOffset">Insert offset location.</param>
    public QueueToken( string      name
                      , AssignerRegularity regularity
                      , int       regular
                      , int       index
                      , string    slotNameId
                      , AssignerFunctionLocation insertOffset)
      : this(new FunctionId(name, regularity, regular, index), slotNameId, insertOffset)
    {
    }
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    /// <param name="identifier">Identifier always in quotes requires replacement with device name.</param>
    /// <param name="slotNameId">Device name of function that returns options.</param>
    /// <param name="insertOffset">Insert offset location.</param>
    public QueueToken(FunctionId             identifier
                      , string                    slotNameId
                      , AssignerFunctionLocation insertOffset
                      )
      : base( identifier
            , DisplayAs.DisplayAsStringList
            , new StringListValueEventArgs()
            , InputValidity.InputValid
            , OutputValidity.OutputValid
            )
    {
      // The helper follows prepare data, not values, because the option list and base colour
      // travel in PrepareChanged.
      helperControl = new AutoEventAssignerControl(identifier.Name + "_HelperCtrl", AssignerRegularity.PerConsole, 0, 0);
      helperControl.PrepareChanged += RebuildOptions;

      //Add Legend - not called in base class because base class MIGHT create directly in constructor.
      AddLegend("Lgnd");
      // Assigned after the handler and legend are in place so the first prepare event is handled
      // fully.
      Assigner.TheAssigner.AssignByName(helperControl, slotNameId, identifier.Regularity, identifier.Regular, identifier.Index, insertOffset);
    }
    #endregion
    #region Event Handlers
    /// <summary>
    /// A null legend list clears the options instead of failing.
    /// </summary>
    private void RebuildOptions(object sender, PrepareEventArgs e)
    {
      // The base colour follows the watched function so the display matches its colouring.
      SetBaseColour(e.BaseColour);

      SendToDisplays(e.Legends != null ? new StringListValueEventArgs(e.Legends.ToList()) : new StringListValueEventArgs());
    }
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
