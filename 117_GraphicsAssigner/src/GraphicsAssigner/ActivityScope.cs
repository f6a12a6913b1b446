#region Using Directives
using System;
using PRIRORA.Severity;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using AutoEventAssignerControl = PRIRORA.AssignerLib.AutoEventAssignerControl;
#endregion
namespace GraphicsAssigner
{
  /// <summary>
  /// Implements a Path Num Mapped Func.
  /// </summary>
  public class ActivityScope : AssignerFunction
	{
    #region Fields
	  private string displayText;
	  private int indexExposed;
    private AssignerRegularity regularPrevious;
    private int displayNumber = -1;
    #endregion
    #region Constructor
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    /// <param name="name">Friendly name for instances of this class.</param>
    /// <param name="regularity">Regularity of this function.</param>
    /// <param name="regular">Regular of this function</param>
    /// <param name="index">Index of this function.</param>
    /// <param name="pathNumMapFormat">Format string for the displayed path number.</param>
    /// <param name="insertOffset">Insert PathNumMap offset.</param>
    public ActivityScope( string        name
                        , AssignerRegularity  regularity
                        , int           regular
                        , int           index
                        , string        pathNumMapFormat
                        , bool          insertOffset
                        )
      : base( name
            , regularity
            , regular
            , index
            , DisplayAs.Text
            , new TextValueEventArgs( String.Empty )
            , InputValidity.RequireInput
            , OutputValidity.ValueOnly
            )
    {
      // Kept as a composite format string; index 0 receives the mapped display number each time
      // the text is rebuilt.
      displayText = pathNumMapFormat;
      var masterRegularity = regularity.GetMasterRegularity();
      // With an insert offset and a master regularity, the number to map comes from the
      // "FormatMaster" function, so the first display waits for AddBuilder; otherwise the own
      // regular is mapped straight away.
      if ( insertOffset && masterRegularity != AssignerRegularity.Unassigned )
      {
        var helperCtrl = new PRIRORA.AssignerLib.AutoEventAssignerControl("MasterRegularCtl", AssignerRegularity.Formats, 0, 0);
        helperCtrl.DisplayChanged += AddBuilder;
        Assigner.TheAssigner.AssignByName(helperCtrl, "FormatMaster", regularity, regular, 0, AssignerFunctionLocation.Engine);
      }
      else
      {
        EditAspect(regular, regularity);
      }
    }
    #endregion
    /// <summary>
    /// A null value falls back to this function's own regular and regularity; a value switches to
    /// that regular under the master regularity.
    /// </summary>
    private void AddBuilder(object sender, ValueEventArgs e)
    {
      var helper = e as NullableIntValueEventArgs;
      if (helper != null)
      {
        var regular = Regular;
        var regularity = Regularity;
        if (helper.NullableIntValue != null) {
          regular = helper.NullableIntValue.Value;
          regularity = Regularity.GetMasterRegularity();
        }
        EditAspect(regular, regularity);
      }
    }
    /// <summary>
    /// Records which regularity and regular are shown so UncheckProcess can remap them later. -1
    /// from the viewer means no mapping and shows empty text.
    /// </summary>
    private void EditAspect(int regular, AssignerRegularity regularity)
    {
      indexExposed = regular;
      regularPrevious = regularity;
      // Get the initial mapped value.
      displayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(regularity, regular);
      if (displayNumber != -1)
      {
        SendToDisplays(new TextValueEventArgs(String.Format(displayText, displayNumber)));
      }
      else
      {
        SendToDisplays(new TextValueEventArgs(String.Empty));
      }
      // Subscribe to map display number changes.
      PathNumMapViewer.TheViewer.MapChanged -= UncheckProcess;
      PathNumMapViewer.TheViewer.MapChanged += UncheckProcess;
    }

    #region Event Handlers
    /// <summary>
    /// Handle the Map changed event.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event arguments</param>
    private void UncheckProcess(object sender, AssignerRegularityEventArgs e)
    {
      // Only map changes for the regularity being shown matter; an unchanged number sends nothing
      // to the displays.
      if (e.Regularity == regularPrevious)
      {
        var map = PathNumMapViewer.TheViewer.GetDisplayNumber(regularPrevious, indexExposed);
        if (map != displayNumber)
        {
          displayNumber = map;
          if (map != -1)
          {
            SendToDisplays( new TextValueEventArgs(String.Format(displayText, map)));
          }
          else
          {
            SendToDisplays(new TextValueEventArgs(String.Empty));
          }
        }
      }

    }
    /// <summary>
    /// Handle the Input event.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    protected override void Input( ValueEventArgs e )
    {
      // Function does not receive input.
    }
    #endregion
  }
}
