/*
 * Sits between an assigner control and an assigner function for one switch-following destination
 * type. Switch input reaching the adaptor function is turned into an on/off decision for the
 * shared following block and is then passed on through the control to the function assigned by the
 * plain name. LED values coming back to the control are shown on the adaptor function's displays
 * and cached so that a later toggle can be resolved. InsertTeltanex sends an on/off state out
 * through the same control.
 */
using PRIRORA.AssignerLib;

using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace FrontPanel.Shared
{
  /// <summary>
  /// Class for handling full functionality of Switch Following
  /// </summary>
  internal class VectorTreeActivityService
  {
    /// <summary>
    /// This block receives every on/off decision together with switchType.
    /// </summary>
    private readonly SwitchFollowingBlock followingBlock;
    private readonly FollowingSwitchType switchType;
    private readonly AdaptorControl control;
    private readonly AdaptorFunction function;
    /// <summary>
    /// One trace source shared by both nested classes for reporting wrong value types.
    /// </summary>
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("SwitchFollowingAdaptor");

    // Das letzte Ergebnis des Untified Switch
    private LedValueEventArgs lastLedValue;

    /// <summary>
    /// Prefix for the adaptor function's name, so name "X" gives "Follow.X" while the control
    /// drives the function named "X".
    /// </summary>
    public const string currentFilter = "Follow.";

    /// <summary>
    /// Create a Switch Following Adaptor for destination of specified type
    /// </summary>
    public VectorTreeActivityService(
      FollowingSwitchType type,
      string name,
      AssignerRegularity regularity,
      int index,
      int screenNumber,
      AssignerFunctionLocation location,
      SwitchFollowingBlock block)
    {
      switchType = type;
      followingBlock = block;

      control = new AdaptorControl(name + ".FollowAdaptor.Control",
        regularity,
        index,
        screenNumber, this);

      function = new AdaptorFunction(
        currentFilter + name,
        regularity,
        index,
        screenNumber, this);

      FunctionId funcId = new FunctionId(name, regularity, index, screenNumber);

      // The control is assigned to the function identified by the plain name, not to the
      // "Follow."-prefixed adaptor function.
      Assigner.TheAssigner.AssignById(control.Id, AssignerControlLocation.ControlsValueToFunction, funcId, location);
    }

    /// <summary>
    ///   If a input occurs, pass it on to the display or question the unified switch.
    /// </summary>
    private void ProcessSwitchInput(SwitchValueEventArgs switchValue)
    {
      SwitchEventType eventType = switchValue.SwitchValue;

      bool processed;
      // Stays null unless a handled event type sets it.
      bool? toSet = null;

      switch (eventType)
      {
        case SwitchEventType.Toggle:
          processed = true;
          // A toggle is resolved by the block from the last cached LED value, which is null until
          // the control has displayed one.
          toSet = followingBlock.ProcessAdaptorPressInput(switchType, lastLedValue);
          break;

        case SwitchEventType.On:
        case SwitchEventType.Off:
          processed = true;
          // On and Off events map straight to true and false.
          toSet = eventType == SwitchEventType.On;
          break;

        default:
          // Any other event type is dropped without reaching the block.
          processed = false;
          break;
      }

      if (processed)
      {
        TileSwitchValueEventArgs.TileInfo
          tileInfo = null;

        // Tile origin is forwarded only when the event came from a tile; otherwise the block gets
        // null.
        TileSwitchValueEventArgs tileSwitchE = switchValue as TileSwitchValueEventArgs;

        if (tileSwitchE != null)
        {
          tileInfo = tileSwitchE.OriginatingTileInfo;
        }

        followingBlock.HandleSwitchInput(switchType, toSet.Value, tileInfo);
      }
    }



    private void StoreLedValue(LedValueEventArgs ledValue)
    {
      lastLedValue = ledValue;
    }

    /// <summary>
    /// Builds a tile switch event carrying the tile id when tile info is given, otherwise uses the
    /// shared On/Off values, and sends it through the control to the assigned function.
    /// </summary>
    public void InsertTeltanex(bool on, TileSwitchValueEventArgs.TileInfo tileInfo)
    {
      ValueEventArgs vea;

      if (tileInfo != null)
      {
        vea = new TileSwitchValueEventArgs(on ? SwitchEventType.On : SwitchEventType.Off, tileInfo.TileId);
      }
      else
      {
        vea = on ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;
      }

      control.Send(vea);
    }

    /// <summary>
    /// Receives values from the assigned function and hands them to the owning adaptor.
    /// </summary>
    private class AdaptorControl : AssignerControl
    {
      /// <summary>
      /// Create a SwitchFollowingAdaptor control
      /// </summary>
      public AdaptorControl(string name,
        AssignerRegularity regularity,
        int index,
        int screenNumber,
        VectorTreeActivityService adaptor)
        : base(name, regularity, index, screenNumber)
      {
        owner = adaptor;
      }

      private readonly VectorTreeActivityService owner;

      /// <summary>
      /// Handle new value
      /// </summary>
      public override void Display(ValueEventArgs e)
      {
        // Only LED values are accepted; any other type is traced as an error and ignored.
        var vea = e as LedValueEventArgs;

        if (vea == null)
        {
          trace.TraceEvent(
            System.Diagnostics.TraceEventType.Error,
            0,
            "SwitchFollowingAdaptorControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})",
            e.GetType(),
            typeof(LedValueEventArgs));

          return;
        }

        // Pass-Through
        owner.function.SendToDisplays(vea);

        // Cached after it is forwarded to the displays, for the next toggle in ProcessSwitchInput.
        owner.StoreLedValue(vea);
      }

      /// <summary>
      /// Pass-through
      /// </summary>
      public override void Prepare(PrepareEventArgs e)
      {
        // Prepare data is passed straight through to the adaptor function.
        HelperFunctions.PassOnPrepareData(e, owner.function, true, true, true);
      }

    }

    /// <summary>
    /// Takes switch input under the "Follow."-prefixed name and shows the LED state that is passed
    /// back to it.
    /// </summary>
    private class AdaptorFunction : AssignerFunction
    {
      private static readonly string[] legends = { "SwitchFollow" };

      private readonly VectorTreeActivityService owner;

      public AdaptorFunction(
        string name,
        AssignerRegularity regularity,
        int index,
        int screenNumber,
        VectorTreeActivityService adaptor)
        : base(name, regularity, index, screenNumber, DisplayAs.Switch, null,
               InputValidity.Valid, OutputValidity.Valid, DisplayUnits.DisplayUnits, LedColourType.Undefined)
      {
        owner = adaptor;
        AddLegends(legends);
      }
 

      /// <summary>
      /// Handle new switch position
      /// </summary>
      protected override void Input(ValueEventArgs e)
      {
        // Input that is not a switch value is traced and dropped before it reaches the following
        // block or the control.
        SwitchValueEventArgs sVal = e as SwitchValueEventArgs;

        if (sVal == null)
        {
          trace.TraceEvent(
            System.Diagnostics.TraceEventType.Error,
            0,
            "SwitchFollowingAdaptorFunction.Input() called, but value is {0} not SwitchValueEventArgs",
            e.GetType());

          return;
        }

        // The block handles the input first, and only then is the same value forwarded through the
        // control.
        owner.ProcessSwitchInput(sVal);

        // Pass-Through
        owner.control.Send(sVal);

      }
    }
  }
}
