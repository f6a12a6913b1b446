/*
 * Sits between one panel switch function and a follow copy of it, so that a press on one switch
 * type can be mirrored onto the others. An inner control is assigned to the original function. It
 * relays that function's LED values to the adaptor function and remembers the last one. The
 * adaptor function takes client switch presses, asks MenuToken to drive the following switches,
 * and then forwards the press to the original through the same control. UncheckMethod is how
 * MenuToken pushes a new state into a follower.
 */
namespace FrontPanel.Shared
{
    using System.Diagnostics;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    internal class ConnectionConverter
    {
        private const string ControlSuffix = ".FollowAdaptor.Control";
        public const string FunctionPrefix = "Follow.";

        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("SwitchFollowingAdaptor", true);

        private readonly ContextCollection switchType;
        private readonly MenuToken coordinator;

        private readonly AdaptorControl control;

        private readonly AdaptorFunction function;

        /// <summary>
        /// Last LED value relayed from the original function. It is null until the first valid
        /// Display call, and it is read when a toggle press must be resolved.
        /// </summary>
        private LedValueEventArgs lastLedValue;

        public ConnectionConverter(ContextCollection beaconId, string controlName, AssignerRegularity controlId,
            int functionId, int functionIndex, AssignerFunctionLocation location, MenuToken wrapper)
        {
            switchType = beaconId;
            
            coordinator = wrapper;

            // The control and function names wrap the raw control name, so neither clashes with
            // the original function that is looked up by the bare name below.
            control = new AdaptorControl(controlName + ControlSuffix, controlId,
                functionId, functionIndex, this);

            function = new AdaptorFunction(
                FunctionPrefix + controlName,
                controlId,
                functionId,
                functionIndex,
                this);

            FunctionId functionId1 = new FunctionId(controlName, controlId, functionId, functionIndex);

            // Binds the adaptor control, at client location, to the original function, which is
            // identified by the undecorated control name.
            Assigner.TheAssigner.AssignById(control.Id, AssignerControlLocation.Client, functionId1, location);
        }

        /// <summary>
        /// Decides whether a press is mirrored. Panel on and off carry their own target value. A
        /// toggle asks MenuToken, using the last stored LED value. Any other switch event type is
        /// not mirrored at all.
        /// </summary>
        private void ProcessSwitch(SwitchValueEventArgs switchEventArgs)
        {
            SwitchEventType type = switchEventArgs.SwitchValue;

            bool isSwitchTile;

            bool? wantToSet = null;

            switch (type)
            {
                case SwitchEventType.PnlOn:
                case SwitchEventType.PnlOff:
                    isSwitchTile = true;
                    wantToSet = type == SwitchEventType.PnlOn;
                    break;

                case SwitchEventType.PnlToggle:
                    isSwitchTile = true;
                    // By default MenuToken returns true when the stored LED reports On. A handler
                    // registered for this switch type overrides that result.
                    wantToSet = coordinator.QuoteReference(switchType, lastLedValue);
                    break;

                default:
                    isSwitchTile = false;
                    break;
            }

            // wantToSet is assigned in every branch that sets isSwitchTile to true, so Value below
            // cannot throw.
            if (isSwitchTile)
            {
                // Basically, if there is a PNL switch tile info, then this was a switch - otherwise it came from the server

                TileSwitchValueEventArgs.TileInfo tileInfo = null;

                // Only tile-originated presses carry tile info. A plain SwitchValueEventArgs
                // leaves it null, so the followers then receive plain On or Off.
                var tileSwitch = switchEventArgs as TileSwitchValueEventArgs;

                if (tileSwitch != null)
                {
                    tileInfo = tileSwitch.OriginatingTileInfo;
                }

                coordinator.PrintStub(switchType, wantToSet.Value, tileInfo);
            }
        }

        private void StoreLedValue(LedValueEventArgs ledValueEventArgs)
        {
            lastLedValue = ledValueEventArgs;
        }

        /// <summary>
        /// Called by MenuToken on each follower. For example, true with tile info for tile 3 sends
        /// PnlOn tagged with tile 3, while true without tile info sends SwitchValueEventArgs.On.
        /// Either value goes out through this adaptor's control.
        /// </summary>
        public void UncheckMethod(bool newValue, TileSwitchValueEventArgs.TileInfo tileInfo)
        {
            ValueEventArgs value;

            if (tileInfo != null)
            {
                SwitchEventType type = newValue ? SwitchEventType.PnlOn : SwitchEventType.PnlOff;

                value = new TileSwitchValueEventArgs(type, tileInfo.TileId);
            }
            else
            {
                value = newValue ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;
            }

            control.Send(value);
        }

        /// <summary>
        /// Assigned to the original function. It relays LED values to the adaptor function and
        /// keeps them for toggle decisions.
        /// </summary>
        private class AdaptorControl : AssignerControl
        {
            private ConnectionConverter adaptor;

            public AdaptorControl(string name, AssignerRegularity regularity, int regular, int index, ConnectionConverter adaptor)
                : base(name, regularity, regular, index)
            {
                this.adaptor = adaptor;
            }

            public override void Display(ValueEventArgs e)
            {
                // Any value that is not an LED value is logged as an error and dropped, which
                // leaves lastLedValue unchanged.
                var ledEventArgs = e as LedValueEventArgs;

                if (ledEventArgs == null)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                      "SwitchFollowingAdaptorControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})", e.GetType(), typeof(LedValueEventArgs));

                    return;
                }

                adaptor.function.SendToDisplays(ledEventArgs);

                adaptor.StoreLedValue(ledEventArgs);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                HelperFunctions.PassOnPrepareData(e, adaptor.function, true, true);
            }
        }


        /// <summary>
        /// Client-facing follow function, shown as a red boolean panel item. Presses arrive here
        /// rather than going straight to the original function.
        /// </summary>
        private class AdaptorFunction : AssignerFunction
        {
            private static readonly string[] Legends =
            {
                "SwitchFollow"
            };
            
            private readonly ConnectionConverter adaptor;

            public AdaptorFunction(string name, AssignerRegularity regularity, int regular, int index,
                ConnectionConverter adaptor) : base(name, regularity, regular, index, DisplayAs.Panel, null,
                InputValidity.Client, OutputValidity.Connected, DisplayUnits.Bool, LedColourType.Red, true)
            {
                this.adaptor = adaptor;

                AddLegends(Legends);
            }

            protected override void Input(ValueEventArgs e)
            {
                var switchValueArgs = e as SwitchValueEventArgs;

                if (switchValueArgs == null)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                       "SwitchFollowingAdaptorFunction.Input() called, but value is {0} not SwitchValueEventArgs", e.GetType());

                    return;
                }

                // Mirroring runs before the press is forwarded, so a toggle is judged against the
                // LED value from before this press.
                adaptor.ProcessSwitch(switchValueArgs);

                adaptor.control.Send(switchValueArgs);
            }
        }
    }
}
