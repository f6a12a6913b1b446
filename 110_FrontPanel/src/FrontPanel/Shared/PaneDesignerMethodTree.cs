/*
 * Holds two switch-following pieces. ComponentInfoMethodTree is a boolean function that starts
 * true, is labelled "FwAc"/"FollowActive" and reports each change to the shared
 * SwitchFollowingSetup. PaneDesignerMethodTree pairs an assigner control with an exposed function
 * that has the "Follow." prefix, and it assigns that control in the top mode panel. Switch input
 * to the function becomes an on/off state for the SwitchFollowingBlock and is echoed through the
 * control. LED values shown on the control are mirrored to the function and cached for toggle
 * decisions.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    internal class ComponentInfoMethodTree : BoolGenericFunction
    {
        private readonly SwitchFollowingSetup addressIDAndchildWrapper;

        public ComponentInfoMethodTree(string outputCollection, AssignerRegularity childWrapper, int previousLine, int logCollection, SwitchFollowingSetup cancelDisposed) 
            : base (keywordsCache, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(outputCollection, childWrapper, previousLine, logCollection, currentLine, this),
                new ShowfileStorageGenericStorage(this, DataType.ShowfileStorageType),
                new NoGenericGrouping(this));
            addressIDAndchildWrapper = cancelDisposed;
        }

        /// <summary>
        /// Static initialisers run before any instance constructor, so the base call above can use
        /// these fields even though they are declared below it.
        /// </summary>
        private static readonly BoolValueEventArgs keywordsCache = BoolValueEventArgs.True;
        private static readonly string[] currentLine = {"FwAc", "FollowActive"};
        
        private void CopyMenuItem() { }

        /// <summary>
        /// Each hardware update only notifies the setup object given at construction.
        /// </summary>
        protected override void UpdateHardware()
        {
            addressIDAndchildWrapper.FollowSetupChanged();
        }
    }

    /// <summary>
    /// Adaptor between a switch-following block and the surface. Its nested control and function
    /// both hold a reference back to this instance and use its fields.
    /// </summary>
    internal class PaneDesignerMethodTree
    {
        private static readonly SeverityTraceSource outputCollection = new SeverityTraceSource("SwitchFollowingAdaptor");
        private readonly FollowingSwitchType childWrapper;
        private readonly SwitchFollowingBlock previousLine;
        private readonly EditorLayoutMethodTree logCollection;
        private readonly DialogDesignerMethodTree cancelDisposed;
        /// <summary>
        /// Last LED value shown through the control. It is null until the first Display call and is
        /// passed to ProcessAdaptorPressInput when a plain Toggle arrives.
        /// </summary>
        private LedValueEventArgs queryPosition;

        /// <summary>
        /// Prefix for the exposed function's name. A base name "X" gives the function "Follow.X",
        /// while the control is named "X.FollowAdaptor.Control".
        /// </summary>
        public const string wrapperLength = "Follow.";
        /// <summary>
        /// Parameter names do not match the fields: outputCollection is the switch type,
        /// childWrapper is the base name, and wrapperLength is the follow block.
        /// </summary>
        public PaneDesignerMethodTree(FollowingSwitchType outputCollection, string childWrapper, AssignerRegularity previousLine, int logCollection, int cancelDisposed, AssignerFunctionLocation queryPosition, SwitchFollowingBlock wrapperLength)
        {

            this.childWrapper = outputCollection;
            this.previousLine = wrapperLength;
            this.logCollection = new EditorLayoutMethodTree(childWrapper + ".FollowAdaptor.Control", previousLine, logCollection, cancelDisposed, this);
            this.cancelDisposed = new DialogDesignerMethodTree(PaneDesignerMethodTree.wrapperLength + childWrapper, previousLine, logCollection, cancelDisposed, this);


            var functionId = new FunctionId(childWrapper,previousLine,logCollection,cancelDisposed);       // point control at the function
            // The control is what gets assigned in the top mode panel, at the assigner function
            // location passed in.
            Assigner.TheAssigner.AssignById(this.logCollection.Id, AssignerControlLocation.TopModePanel, functionId, queryPosition);
        }



        /// <summary>
        /// Only the three toggle kinds change anything, and every other switch value is ignored.
        /// The resulting state goes to the block together with tile info when the event came from a
        /// tile.
        /// </summary>
        private void OrderToolbar(SwitchValueEventArgs outputCollection)
        {
            switch (outputCollection.SwitchValue)
            {
                case SwitchEventType.Toggle:
                case SwitchEventType.ToggleOn:
                case SwitchEventType.ToggleOff:
                    var newState = false;
                    switch (outputCollection.SwitchValue) {
                        case SwitchEventType.Toggle:
                            // For a plain Toggle the block decides the new state from the switch
                            // type and the cached LED value, which may still be null.
                            newState = previousLine.ProcessAdaptorPressInput(childWrapper, queryPosition);
                            break;
                        case SwitchEventType.ToggleOn:
                            newState = true;
                            break;
                        case SwitchEventType.ToggleOff:
                            break;
                    }
                    {
                        TileSwitchValueEventArgs.TileInfo tileInfo = null;
                        // A non-tile event leaves tileInfo null, so the block gets no originating
                        // tile.
                        var tile = outputCollection as TileSwitchValueEventArgs;
                        if (tile != null) {
                            tileInfo = tile.OriginatingTileInfo;
                        }
                        previousLine.HandleSwitchInput(childWrapper, newState, tileInfo);
                    }
                    break;
            }
        }
        
        private void CopyConnection(LedValueEventArgs outputCollection)
        {
            queryPosition = outputCollection;
        }


        /// <summary>
        /// Builds the event for the requested state. With tile info it is a tile event for that
        /// tile id, so true gives On for that tile; without it, the static On or Off value is used.
        /// The event is sent through the control.
        /// </summary>
        public void JoinView(bool outputCollection, TileSwitchValueEventArgs.TileInfo childWrapper)
        {
            ValueEventArgs e;
            if (childWrapper != null) {
                e = new TileSwitchValueEventArgs((outputCollection ? SwitchEventType.On : SwitchEventType.Off), childWrapper.TileId);
            } else {
                e = outputCollection ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;
            }

            logCollection.Send(e);
        }
        
        
        /// <summary>
        /// Shared control that's linked with the pane and tab functions to maintain consistent state.
        /// </summary>
        private class EditorLayoutMethodTree : AssignerControl
        {
            private readonly PaneDesignerMethodTree activeWindow;


            public EditorLayoutMethodTree(string outputCollection, AssignerRegularity childWrapper, int previousLine, int logCollection, PaneDesignerMethodTree cancelDisposed)
                : base(outputCollection, childWrapper, previousLine, logCollection)
            {
                activeWindow = cancelDisposed;
            }

            /// <summary>
            /// A value that is not an LED value is logged and dropped. An LED value is copied to
            /// the exposed function's displays and cached for toggle handling.
            /// </summary>
            public override void Display(ValueEventArgs e)
            {
                var led = e as LedValueEventArgs;
                if (led == null)
                {
                    outputCollection.TraceEvent(TraceEventType.Error, 0, "SwitchFollowingAdaptorControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})", e.GetType(), typeof(LedValueEventArgs));
                    return;
                }

                activeWindow.cancelDisposed.SendToDisplays(led);
                activeWindow.CopyConnection(led);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                HelperFunctions.PassOnPrepareData(e, activeWindow.cancelDisposed, passOnColours: true, passOnLegends: true, passOnUserData: true, copyValueAndPreparable: true);       // need to pass on new LEDs otherwise if they get reverted they are copied from the prev function, not the one we are pointing to
            }
        }

        /// <summary>
        /// Exposed function so it can be named and used on surface and in assigner server.
        /// </summary>
        private class DialogDesignerMethodTree : AssignerFunction
        {
            private static readonly string[] uriMapAndchildWrapper = { "SwitchFollow" };
            private readonly PaneDesignerMethodTree activeWindow;

            public DialogDesignerMethodTree(string outputCollection, AssignerRegularity childWrapper, int previousLine, int logCollection, PaneDesignerMethodTree cancelDisposed)
                : base(outputCollection, childWrapper, previousLine, logCollection, DisplayAs.DoubleSizeEndlessClick, null)
            {
                activeWindow = cancelDisposed;
                AddLegends(uriMapAndchildWrapper);
            }

            protected override void Input(ValueEventArgs e)
            {
                // Non-switch input is logged and ignored. Switch input is handled first and then
                // sent on through the control, so the block already holds the new state when the
                // echo goes out.
                var newInput = e as SwitchValueEventArgs;
                if (newInput == null)
                {
                    outputCollection.TraceEvent(TraceEventType.Error, 0, "SwitchFollowingAdaptorFunction.Input() called, but value is {0} not SwitchValueEventArgs", e.GetType());
                    return;
                }
                activeWindow.OrderToolbar(newInput);
                activeWindow.logCollection.Send(newInput);    // to catch remote control
            }
        }
    }

}
