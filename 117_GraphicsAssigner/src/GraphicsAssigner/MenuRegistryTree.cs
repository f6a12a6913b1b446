namespace PRIRORA.GraphicsAssignerLib.Functions
{
  using System.Diagnostics;

  using PRIRORA.AssignerLib;
  using PRIRORA.NetworkTypes;

  using PRIRORA.Severity;

  /// <summary>
  /// Handles all navbar controls, updates NavBarModel.
  /// </summary>
  internal class MenuRegistryTree : AssignerFunction
  {
    /// <summary>
    /// The nav bar model.
    /// </summary>
    private readonly ClientDictionaryRegistryTree navBarModel;

    /// <summary>
    /// Initializes a new instance of the <see cref="MenuRegistryTree"/> class.
    /// </summary>
    /// <param name="urlList">
    /// The user-defined function name
    /// </param>
    /// <param name="cancelInitialized">
    /// The regularity.
    /// </param>
    /// <param name="parentVersion">
    /// The virtual loc.
    /// </param>
    /// <param name="childUrl">
    /// The virtual num.
    /// </param>
    /// <param name="userDataID">
    /// The nav bar model.
    /// </param>
    public MenuRegistryTree(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, ClientDictionaryRegistryTree userDataID)
      : base(urlList, cancelInitialized, parentVersion, childUrl, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown)
    {
      // The legend is fixed here; the LED state is set only by SplitAction.
      this.AddLegends(new[] { "Sel" });
      this.navBarModel = userDataID;
    }

    /// <summary>
    /// The trace source.
    /// </summary>
    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("BusSelectSwitchFunction");

    /// <summary>
    /// Forms the function input (command from CobraNet module). This function is called when something displayed on this function
    /// should be changed.
    /// </summary>
    /// <param name="e">
    /// The received value to display.
    /// </param>
    /// <remarks>
    /// <para>
    /// The inherited function will send a <see cref="ValueEventArgs"/> (which must be an appropriate type) to the display code.
    /// Internally, this function will make sure the type is correct and then call the <see cref="SendToDisplays"/> function.
    /// </para>
    /// <note>
    /// This function is never called by native code: If you need a function to get the first display value, reexamine your design.
    /// </note>
    /// </remarks>
    protected override void Input(ValueEventArgs e)
    {
      var valueEventArgs = e as SwitchValueEventArgs;
      if (valueEventArgs == null)
      {
        traceSource.TraceEvent(TraceEventType.Error, 0, "Input() received unsupported value {0}.", e);
        return;
      }

      // Only the press edges select the bus; releases and other switch states are ignored.
      if (valueEventArgs.SwitchValue == SwitchEventType.On || valueEventArgs.SwitchValue == SwitchEventType.Press)
      {
        // The switch only asks the model to select this bus; its LED follows when SplitAction
        // compares against the model's last selection.
        this.navBarModel.LoadRegistryAndTestStream(this.Regularity, this.Regular);
      }
    }

    /// <summary>
    /// Takes the action.
    /// </summary>
    public void SplitAction()
    {
      var last = this.navBarModel.ReduceBuilderAndTestStream;
      // The LED is on only when both regularity and regular match the model's last selection, so
      // one bus at most is lit per model.
      var value = last.Regularity == this.Regularity && last.Regular == this.Regular ? LedValueEventArgs.On : LedValueEventArgs.Off;
      this.SendToDisplays(value);
    }
  }
}
