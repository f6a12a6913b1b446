/*
 * Bridges one follow-capable switch to the switch-following block through a control half and a
 * function half. The constructor builds both and assigns the control by id, at the SIND location
 * in the given table, to the function identified by flName. LED values that reach the control are
 * shown on the function's own displays and cached. Switch input on the function is turned into a
 * bool, by the block for presses, then handled by the block and echoed to the control.
 * RebuildControl lets the block set the control's state directly.
 */
using System;

using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace FrontPanel.Shared
{
    class SymbolTreeMemoryResolver
    {
        private static readonly SeverityTraceSource source = 
                    new SeverityTraceSource(@"SwitchFollowingAdaptor");

        /// <summary>
        /// For flName X, the function's keywords become Follow.X and the control's keywords become
        /// X.FollowAdaptor.Control.
        /// </summary>
        public const string followerPrefix = @"Follow.";

        private readonly FollowingSwitchType path;
        private readonly SwitchFollowingBlock block;
        private readonly ResourceSetMemoryResolver adaptorControl;
        private readonly ReferenceDictionaryMemoryResolver adaptorFunction;
        /// <summary>
        /// Holds the latest LED value seen by the control. It is null until the first Display call
        /// and is handed to the block when a press arrives.
        /// </summary>
        private LedValueEventArgs followerValue;


        public SymbolTreeMemoryResolver(FollowingSwitchType path, string flName, AssignerRegularity regularity, 
            int wid, int pid, AssignerFunctionLocation dirTable, SwitchFollowingBlock block)
        {
            this.path = path;
            this.block = block;

            adaptorControl = new ResourceSetMemoryResolver(flName + @".FollowAdaptor.Control",
                regularity, wid, pid, this);

            adaptorFunction = new ReferenceDictionaryMemoryResolver(followerPrefix + flName, 
                regularity, wid, pid, this);
            
            // The target id is built from flName, regularity, wid and pid, not from the Follow.
            // keywords.
            var ap = new FunctionId(flName, regularity, wid, pid);
            Assigner.TheAssigner.AssignById(adaptorControl.Id, AssignerControlLocation.SIND, ap, dirTable);
        }

        private void SendSwitchValueChange(SwitchValueEventArgs value)
        {
            var switchValue = value.SwitchValue;

            Nullable<bool> newValue;
            // For Press, the block picks the new state from the cached follower value; On maps to
            // true and Off to false; any other event type gives null and is ignored.
            switch (switchValue)
            {
                case SwitchEventType.Press:
                    newValue = block.ProcessAdaptorPressInput(path, followerValue);
                    break;
                case SwitchEventType.On:
                case SwitchEventType.Off:
                    newValue = (switchValue == SwitchEventType.On);
                    break;
                default:
                    newValue = null;
                    break;
            }

            if (newValue != null)
            {
                // Tile info is forwarded only when the value is a TileSwitchValueEventArgs;
                // otherwise the block receives null.
                TileSwitchValueEventArgs.TileInfo tileInfo = null;

                var tileSwitchValue = value as TileSwitchValueEventArgs;
                if (tileSwitchValue != null)
                {
                    tileInfo = tileSwitchValue.OriginatingTileInfo;
                }

                block.HandleSwitchInput(path, newValue.Value, tileInfo);
            }
        }

        private void SendFollowerChange(LedValueEventArgs value)
        {
            followerValue = value;
        }

        /// <summary>
        /// Sends the requested state to the control. For example, on=true with no tile sends
        /// SwitchValueEventArgs.On, while with a tile it sends a TileSwitchValueEventArgs of On
        /// carrying that tile id.
        /// </summary>
        public void RebuildControl(bool on, TileSwitchValueEventArgs.TileInfo tileInfo)
        {
            ValueEventArgs newValue;
            if (tileInfo == null)
            {
                newValue = on ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;
            }
            else
            {
                newValue = new TileSwitchValueEventArgs(
                    on ? SwitchEventType.On : SwitchEventType.Off, tileInfo.TileId);
            }

            adaptorControl.Send(newValue);
        }





        private class ResourceSetMemoryResolver : AssignerControl
        {
            private SymbolTreeMemoryResolver parent;

            public ResourceSetMemoryResolver(string keywords, AssignerRegularity Path, int Id, int Tile,
                                SymbolTreeMemoryResolver parent)
                : base(keywords, Path, Id, Tile)  // No Control Legends
            {
                this.parent = parent;
            }

            public override void Display(ValueEventArgs e)
            {
                var followerValue = e as LedValueEventArgs;
                // Values of any other type are logged as errors and dropped, leaving both the
                // displays and the cache untouched.
                if (followerValue == null)
                {
                    source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "SwitchFollowingAdaptorControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})",
                        e.GetType(), typeof(LedValueEventArgs));
                    return;
                }

                parent.adaptorFunction.SendToDisplays(followerValue);
                parent.SendFollowerChange(followerValue);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Prepare requests that reach the control are passed on to the function half.
                HelperFunctions.PassOnPrepareData(e, parent.adaptorFunction);
            }
        }

        private class ReferenceDictionaryMemoryResolver : AssignerFunction
        {
            private readonly SymbolTreeMemoryResolver parent;

            private static readonly string[] legends = { @"SwitchFollow" };


            public ReferenceDictionaryMemoryResolver(string keywords, AssignerRegularity Path, int Aid, int Tid,
                                SymbolTreeMemoryResolver parent)
                : base(keywords, Path, Aid, Tid, DisplayAs.Button)
            {
                this.parent = parent;
                AddLegends(legends); 
            }

            protected override void Input(ValueEventArgs e)
            {
                var value = e as SwitchValueEventArgs;
                // Non-switch input is logged and ignored. A valid switch value reaches the block
                // first, and then the same unchanged value is sent on through the control.
                if (value == null)
                {
                    source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "SwitchFollowingAdaptorFunction.Input() called, but value is {0} not SwitchValueEventArgs",
                        e.GetType());
                    return;
                }

                parent.SendSwitchValueChange(value);
                parent.adaptorControl.Send(value);
            }
        }
    }
}
