/*
 * Bridges one following switch between the assigner and a SwitchFollowingBlock, using a private
 * control and a private function that share the same regularity, group and index. Switch input
 * that reaches the adaptor function is handed to the block as an on/off decision and then sent on
 * unchanged through the adaptor control. LED values that reach the control are copied to the
 * function's displays and cached, and the cached LED value is what the block sees when a pulse
 * arrives. SendSwitchValue lets a caller push an on/off state out through the control, keeping any
 * tile origin.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace FrontPanel.Shared
{
    /// <summary>
    /// controls an adaptorcontrol for a following index and connects events to an adaptorfunction 
    /// with matching index. also connects any switch inputs from function to button False and 
    /// incoming led values to the "Follow.X" button True. 
    /// </summary>
    internal class SwitchFollowingAdaptor
    {
        public const string FunctionNamePrefix = "Follow.";
        /// <summary>
        /// The tracer is static, so every adaptor and both nested classes write to one trace
        /// source.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("SwitchFollowingAdaptor");
        /// <summary>
        /// This value identifies this adaptor's switch in every call into the following block.
        /// </summary>
        private readonly FollowingSwitchType switchType;
        private readonly SwitchFollowingBlock followingBlock;
        private readonly SwitchFollowingAdaptorControl adaptorControl;
        private readonly SwitchFollowingAdaptorFunction adaptorFunction;
        /// <summary>
        /// This stays null until the first LED value reaches the control's Display.
        /// </summary>
        private LedValueEventArgs lastLedValue;
        
        public SwitchFollowingAdaptor(FollowingSwitchType switchType, string name, AssignerRegularity regularity, int group, int index, AssignerFunctionLocation location, SwitchFollowingBlock followingBlock)
        {
            this.switchType = switchType;
            this.followingBlock = followingBlock;
            this.adaptorControl = new SwitchFollowingAdaptorControl(name + ".FollowAdaptor.Control", regularity, group, index, this);
            this.adaptorFunction = new SwitchFollowingAdaptorFunction(FunctionNamePrefix + name, regularity, group, index, this);
            // The id uses the unprefixed name, so the adaptor control is assigned to the function
            // called name at the given location, not to its own adaptor function, which is named
            // with the Follow. prefix.
            FunctionId id = new FunctionId(name, regularity, group, index);
            Assigner.TheAssigner.AssignById(this.adaptorControl.Id, AssignerControlLocation.LeftAssignableControl, id, location);
        }

        /// <summary>
        /// Turns a switch event into an on/off state for the block. A pulse lets the block decide
        /// from the last LED value, On and Off map directly, and any other event type is dropped
        /// without reaching the block.
        /// </summary>
        private void HandleSwitchValue(SwitchValueEventArgs switchArgs)
        {
            bool isOn;
            switch (switchArgs.SwitchValue)
            {
                case SwitchEventType.Pulse:
                    isOn = this.followingBlock.ProcessAdaptorPressInput(switchType, lastLedValue);
                    break;
                case SwitchEventType.On:
                case SwitchEventType.Off:
                    isOn = switchArgs.SwitchValue == SwitchEventType.On;
                    break;
                default:
                    return;
            }

            // Tile origin is passed only when the event came from a tile; plain switch events pass
            // null.
            TileSwitchValueEventArgs.TileInfo fromTileInfo = null;
            TileSwitchValueEventArgs tileSwitchValue = switchArgs as TileSwitchValueEventArgs;
            if (tileSwitchValue != null)
            {
                fromTileInfo = tileSwitchValue.OriginatingTileInfo;
            }
            this.followingBlock.HandleSwitchInput(switchType, isOn, fromTileInfo); 
        }

        private void SetLedValue(LedValueEventArgs ledValue)
        {
            this.lastLedValue = ledValue;
        }

        /// <summary>
        /// With a tile, this builds a tile event that carries that tile's id; without one, it sends
        /// the shared On or Off value. For example, isOn false with no tile sends
        /// SwitchValueEventArgs.Off.
        /// </summary>
        public void SendSwitchValue(bool isOn, TileSwitchValueEventArgs.TileInfo tileInfo)
        {
            ValueEventArgs data;
            if (tileInfo != null)
            {
                data = new TileSwitchValueEventArgs(isOn ? SwitchEventType.On : SwitchEventType.Off, tileInfo.TileId);
            }
            else
            {
                data = isOn ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;
            }
            this.adaptorControl.Send(data);
        }

        /// <summary>
        /// A control that takes an input value and passes it to the function with the same index
        /// </summary>
        private class SwitchFollowingAdaptorControl : AssignerControl
        {
            private readonly SwitchFollowingAdaptor owner;
            
            public SwitchFollowingAdaptorControl(string name, AssignerRegularity regularity, int group, int index, SwitchFollowingAdaptor owner)
                : base(name, regularity, group, index)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Values other than LED values are traced as errors and are neither shown nor cached.
            /// </summary>
            public override void Display(ValueEventArgs e)
            {
                if (!(e is LedValueEventArgs))
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "SwitchFollowingAdaptorControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})", e.GetType(), typeof(LedValueEventArgs));
                    return;
                }
                // The LED state is mirrored onto the adaptor function's displays before it is
                // cached for pulse handling.
                this.owner.adaptorFunction.SendToDisplays(e);
                this.owner.SetLedValue(e as LedValueEventArgs);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Prepare requests on the control are passed on to the adaptor function.
                HelperFunctions.PassOnPrepareData(e, this.owner.adaptorFunction, true, true, true, true);
            }
        }

        /// <summary>
        /// A function which takes input and passes it to the SwitchFollowingAdaptorControl as switch(0). it also checks 
        /// input for switch(1) that may be connected to ensure that the inverse is not also on. 
        /// </summary>
        private class SwitchFollowingAdaptorFunction : AssignerFunction
        {
            private readonly SwitchFollowingAdaptor owner;
            
            private static readonly string[] Legends = { "SwitchFollow" };

            public SwitchFollowingAdaptorFunction(string name, AssignerRegularity regularity, int group, int index, SwitchFollowingAdaptor owner)
                : base(name, regularity, group, index, DisplayAs.Switch, null,
                       InputValidity.Switch, OutputValidity.Switch, DisplayUnits.Switch, LedColourType.Green, true)
            {
                this.owner = owner;
                AddLegends(SwitchFollowingAdaptorFunction.Legends);
            }

            /// <summary>
            /// Non-switch values are traced and ignored. Switch values go to the block first and
            /// are then sent on through the control unchanged, including pulses and event types the
            /// block ignores.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                if (!(e is SwitchValueEventArgs))
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "SwitchFollowingAdaptorFunction.Input() called, but value is {0} not SwitchValueEventArgs", e.GetType());
                    return;
                }

                var d = (SwitchValueEventArgs)e;

                this.owner.HandleSwitchValue(d);
                this.owner.adaptorControl.Send(d);
            }

        }
    }
}
