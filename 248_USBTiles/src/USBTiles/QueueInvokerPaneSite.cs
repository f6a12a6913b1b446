/*
 * Emulates a level display built from three sub-displays, each showing a bitmask of lit segments.
 * In Auto and Manual test modes incoming real values set a level from 0 to the sum of three
 * constructor counts, RegisterMemory turns that level into masks that fill the .Signal, .Gate and
 * .Comp parts in that order, and each real value is echoed back to the main display. In Auto mode
 * switch events decide whether the bar is shown at all. Every 60th ReduceToolbox call toggles the
 * level between 0 and the maximum; in Video mode that alternates all three parts between empty and
 * full.
 */
using PRIRORA;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public class QueueInvokerPaneSite : ActivityListPaneSite
    {
        /// <summary>
        /// Segment counts: fontInitialized for .Comp, previousLock for .Gate and parentMessage for
        /// .Signal.
        /// </summary>
        private readonly int fontInitialized;
        private readonly int previousLock;
        private readonly int parentMessage;
        private readonly int firstVariable;
        private readonly int previousWrapper;

        /// <summary>
        /// Event values sent to a part that is empty (0) or full (65535, the low 16 bits set).
        /// </summary>
        private static readonly IntValueEventArgs filterDisposed = new IntValueEventArgs(0);
        private static readonly IntValueEventArgs lastHandler = new IntValueEventArgs(65535);

        /// <summary>
        /// Current level; Auto accepts any change, Manual only a decrease.
        /// </summary>
        private int keywordsToken = 0;

        private readonly RegistryDesignerPaneSite generatorInstance;
        private readonly RegistryDesignerPaneSite containerSet;
        private readonly RegistryDesignerPaneSite filterHandle;

        /// <summary>
        /// Counts ReduceToolbox calls toward the 60-call toggle.
        /// </summary>
        private int previousGenerator = 0;
        /// <summary>
        /// Whether the last toggle chose the full level; Video mode draws all parts full when set.
        /// </summary>
        private bool addressInstance = false;
        /// <summary>
        /// Whether the bar is shown in Auto and Manual; when false RegisterMemory clears all three
        /// parts.
        /// </summary>
        private bool logHeader = false;

        public QueueInvokerPaneSite(string childHandler, AssignerRegularity sessionPosition, int idInstance,
                                     int userDataAvailable, int containerInstance, int nameHandle, int firstVersion)
            : base(childHandler, sessionPosition, idInstance, userDataAvailable)
        {

            fontInitialized = containerInstance;

            previousLock = nameHandle;
            parentMessage = firstVersion;

            // Level thresholds where .Gate and then .Comp start to fill; previousWrapper is the
            // full level.
            firstVariable = parentMessage + previousLock;
            previousWrapper = parentMessage + previousLock + fontInitialized;


            generatorInstance = new RegistryDesignerPaneSite(childHandler + ".Comp", sessionPosition, idInstance,
                                                         userDataAvailable);
            containerSet = new RegistryDesignerPaneSite(childHandler + ".Gate", sessionPosition, idInstance,
                                                         userDataAvailable);
            filterHandle = new RegistryDesignerPaneSite(childHandler + ".Signal", sessionPosition, idInstance, userDataAvailable);

        }

        protected override void Input(ValueEventArgs e)
        {
            // None and Video modes ignore all input here, including the echo at the end.
            if ((JoinEmulator != TileTestModeType.Auto) && (JoinEmulator != TileTestModeType.Manual)) return;

            var realValueEventArgs = e as RealValueEventArgs;


            if (realValueEventArgs ==
                null) // try casting to switch value
            {
                var switchValueEventArgs = e as SwitchValueEventArgs;
                if (switchValueEventArgs == null) return;

                // In Auto the bar shows while the switch is pushed and hides on any other switch
                // value; Manual keeps the setting from JoinActivity.
                if (JoinEmulator == TileTestModeType.Auto)
                    logHeader = switchValueEventArgs.SwitchValue == SwitchEventType.Pushed;

                RegisterMemory();


                return;
            }

            int keyValue = realValueEventArgs.RealValueAsInt;

            switch (JoinEmulator) // double check to see whether keyValue different to previous value requires a new
            // display emulation
            {
                case TileTestModeType.Auto:
                    if (keywordsToken != keyValue) // new value so update keywordsToken and emulate display
                    {
                        keywordsToken = keyValue;
                        RegisterMemory();
                    }
                    break;
                case TileTestModeType.Manual:
                    if (keyValue < keywordsToken)
                    // new value so update keywordsToken and emulate display
                        // manual value of keyValue must be decreasing to force refresh of settings
                    {
                        keywordsToken = keyValue;
                        RegisterMemory();
                        if (keywordsToken == 0)
                        // controlling process has decremented the twiddler to zero so a value of zero has been broadcast
                            // release the assigner so that the next twiddler event can be displayed on all assigners again
                        {
                            SetInputValidity(InputValidity.AssignerClient, true);
                            SetOutputValidity(OutputValidity.ConnectionsClient, true);
                        }
                    }
                    break;
            }


            SendToDisplays(realValueEventArgs); // echo all values back for display here
        }

        private void RegisterMemory()
        {
            switch (JoinEmulator)
            {
                case TileTestModeType.None:
                    break;
                case TileTestModeType.Auto:
                case TileTestModeType.Manual:
                    if (logHeader)
                    {
                        // Example with parentMessage 4, previousLock 3 and fontInitialized 2
                        // (thresholds 7 and 9): level 2 sends 3 to .Signal and 0 elsewhere; level
                        // 5 fills .Signal and sends 1 to .Gate; level 9 fills .Signal and .Gate
                        // and sends 3 to .Comp.
                        if (keywordsToken < parentMessage)
                        {
                            generatorInstance.SendToDisplays(filterDisposed);
                            containerSet.SendToDisplays(filterDisposed);
                            filterHandle.SendToDisplays(new IntValueEventArgs((1 << keywordsToken) - 1));
                            // Return early so the full value sent below does not overwrite
                            // .Signal's partial mask.
                            return;
                        }
                        else
                            if (keywordsToken < firstVariable)
                            {
                                generatorInstance.SendToDisplays(filterDisposed);
                                containerSet.SendToDisplays(new IntValueEventArgs((1 << (keywordsToken - parentMessage)) - 1));
                            }
                            else
                            {
                                generatorInstance.SendToDisplays(new IntValueEventArgs((1 << (keywordsToken - firstVariable)) - 1));
                                containerSet.SendToDisplays(lastHandler);
                            }

                        filterHandle.SendToDisplays(lastHandler);
                    }
                    else // show nothing
                    {
                        generatorInstance.SendToDisplays(filterDisposed);
                        containerSet.SendToDisplays(filterDisposed);
                        filterHandle.SendToDisplays(filterDisposed);
                    }
                    break;
                case TileTestModeType.Video:
                    // Video ignores the level and logHeader and shows only the toggle state.
                    if (addressInstance)
                    {
                        generatorInstance.SendToDisplays(lastHandler);
                        containerSet.SendToDisplays(lastHandler);
                        filterHandle.SendToDisplays(lastHandler);
                    }
                    else
                    {
                        generatorInstance.SendToDisplays(filterDisposed);
                        containerSet.SendToDisplays(filterDisposed);
                        filterHandle.SendToDisplays(filterDisposed);
                    }
                    break;
            }

        }

        protected override void CollatePrepareData()
        {
            // Create the range data on first use; the range is always 0 to previousWrapper,
            // covering every level.
            if (PrepareData == null) PrepareData = new RealPrepareEventArgs();

            var realPrepareEventArgs = PrepareData as RealPrepareEventArgs;

            realPrepareEventArgs.TravelMin = realPrepareEventArgs.ScaledMin = 0;
            realPrepareEventArgs.TravelMax = realPrepareEventArgs.ScaledMax = previousWrapper;

            base.CollatePrepareData();
        }

        internal override void JoinActivity()
        {
            // Every mode first restores the server validity settings, undoing the client settings
            // Manual applies when the level reaches 0.
            SetBaseColour(LedColourType.Green, true);
            SetInputValidity(InputValidity.AssignerServer, true);
            SetOutputValidity(OutputValidity.ConnectionsServer, true);

            switch (JoinEmulator)
            {
                case TileTestModeType.None:
                    break;
                case TileTestModeType.Auto:
                    keywordsToken = 0;
                    previousGenerator = 0;
                    addressInstance = false;
                    // In this branch the mode is Auto, so logHeader is false and the bar starts
                    // hidden until a switch push.
                    logHeader = (JoinEmulator != TileTestModeType.Auto);

                    RegisterMemory();
                    PrepareAgain();
                    SendToDisplays(new RealValueEventArgs(0));

                    break;
                case TileTestModeType.Manual:
                    // Manual starts full so that each smaller value from the controlling process
                    // counts as a decrease and redraws the bar.
                    keywordsToken = previousWrapper; // to force update
                    logHeader = true;

                    RegisterMemory();
                    PrepareAgain();
                    SendToDisplays(new RealValueEventArgs(previousWrapper));
                    break;
                case TileTestModeType.Video:
                    keywordsToken = 0;
                    previousGenerator = 0;
                    addressInstance = false;
                    // Here the mode is Video, so logHeader becomes true, though Video drawing does
                    // not read it; the bar starts empty because addressInstance was just cleared.
                    logHeader = (JoinEmulator != TileTestModeType.Auto);

                    RegisterMemory();
                    PrepareAgain();
                    SendToDisplays(new RealValueEventArgs(0));
                    break;
            }

        }

        public override void ReduceToolbox(LedColourType childHandler)
        {

            // This counting runs in every mode, not only Video.
            previousGenerator++;

            if (previousGenerator == 60)
            {
                addressInstance = !addressInstance;
                // Full level when toggled on, 0 when toggled off; in Auto and Manual the redraw
                // also depends on logHeader.
                keywordsToken = addressInstance ? previousWrapper : 0;
                SendToDisplays(new RealValueEventArgs(keywordsToken));
                RegisterMemory();
                previousGenerator = 0;
            }

            // The colour passed in replaces the green set by JoinActivity.
            SetBaseColour(childHandler, true);
        }



        /// <summary>
        /// Sub-display for one part of the bar, built as a plain number starting at 0 with
        /// LedColourType.Red; its empty Input ignores incoming values, and the outer class sets its
        /// value with SendToDisplays.
        /// </summary>
        private class RegistryDesignerPaneSite : AssignerFunction
        {
            public RegistryDesignerPaneSite(string childHandler, AssignerRegularity sessionPosition, int idInstance,
                                             int userDataAvailable)
                : base(childHandler, sessionPosition, idInstance, userDataAvailable, DisplayAs.W14,
                       new IntValueEventArgs(0), InputValidity.AssignerServer, OutputValidity.ConnectionsServer,
                       DisplayUnits.PlainNumber, LedColourType.Red, true)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }
    }
}
