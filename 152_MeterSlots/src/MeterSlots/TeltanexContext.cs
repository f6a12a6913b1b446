/*
 * Holds the meter timing settings in a singleton: peak hold time, overload hold time, attack rate
 * and release rate. AllocateTeltanex creates one ToolboxTree network function for each setting and
 * then calls SplitQueue, which creates matching FunctionViewerControl instances. Local setter
 * changes are pushed out through the functions, and remote changes come back through the viewers'
 * ValueChanged handlers. The handlers write the fields directly, without the setters' clamping or
 * pushing. The rates are also kept as mapped times from DisconnectMethod, which ComponentProvider
 * reads. ContextSite reads the hold times.
 */
using System;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
    public class TeltanexContext : Singleton<TeltanexContext>
    {
        public const bool namesAvailable = true;

        // Setting ------------------------------------

        public const int activeReason = 11; // Infinity
        /// <summary>
        /// Overload hold sentinel. The UncheckMemory setter turns any value above 60 into this
        /// value.
        /// </summary>
        public const int logMap = 61; // Infinity

        // Default Values
        public const double lastPropStore = 40;
        /// <summary>
        /// Largest finite peak hold in seconds. Any larger value is stored as 11, which matches
        /// activeReason.
        /// </summary>
        public const double captionAvailable = 10;
        public const double namesHandle = 40;
        public const double parentUri = 40;
        public const double propStore = 10;
        public const double propStoreToken = 40;
        public const double wrapperDisposed = 40;
        /// <summary>
        /// Used in AllocateTeltanex as the attack rate maximum and as the release rate minimum.
        /// </summary>
        public const double addressCache = 100;

        public static double firstTimer = TeltanexContext.lastPropStore;
        /// <summary>
        /// DisconnectMethod(10, true) gives 2000 and DisconnectMethod(500, false) gives -40. These
        /// static times are used only by the SignalOverview case in ComponentProvider.
        /// </summary>
        public static double colorLength = DisconnectMethod(10, true);
        public static double firstFilter = DisconnectMethod(500, false);

        // Ranges:

        // Peak Hold Duration
        private ToolboxTree peakHoldDurationFunction;
        /// <summary>
        /// Default of 1 second, which matches the initial value given to the peak hold function.
        /// </summary>
        private double peakHoldDuration = 1;
        /// <summary>
        /// Peak hold time in seconds, read by ContextSite on every signal write.
        /// </summary>
        public double UpdateStub
        {
            get { return peakHoldDuration; }
            set
            {
                // Max value accounting for infinity-support
                if (value > TeltanexContext.captionAvailable)
                    value = (int)TeltanexContext.captionAvailable + 1;

                peakHoldDuration = value;

                // Pushes the new value out so remote views follow; the function is null until
                // AllocateTeltanex runs.
                if (peakHoldDurationFunction != null)
                    peakHoldDurationFunction.ExitStream(new RealValueEventArgs(peakHoldDuration));
            }
        }

        /// <summary>
        /// Copies a peak hold value from the network without clamping, and does not push it back
        /// out.
        /// </summary>
        private void OnPeakHoldDurationChanged(object sender, EventArgs e)
        {
            if (peakHoldDurationViewer.Value is RealValueEventArgs)
            {
                RealValueEventArgs args = peakHoldDurationViewer.Value as RealValueEventArgs;
                peakHoldDuration = args.RealValue;
            }
        }

        // Overload Hold Duration
        private ToolboxTree overloadHoldDurationFunction;
        private double overloadHoldDuration = 5;

        /// <summary>
        /// Overload hold time in seconds, read by ContextSite while an overload is latched.
        /// </summary>
        public double UncheckMemory
        {
            get { return overloadHoldDuration; }
            set
            {
                // Max value accounting for infinity-support
                if (value > TeltanexContext.logMap - 1)
                    value = TeltanexContext.logMap;

                overloadHoldDuration = value;

                if (overloadHoldDurationFunction != null)
                    overloadHoldDurationFunction.ExitStream(new RealValueEventArgs(overloadHoldDuration));
            }
        }

        private void OnOverloadHoldDurationChanged(object sender, EventArgs e)
        {
            if (overloadHoldDurationViewer.Value is RealValueEventArgs)
            {
                RealValueEventArgs args = overloadHoldDurationViewer.Value as RealValueEventArgs;
                overloadHoldDuration = args.RealValue;
            }
        }

        // Attack Rate
        private ToolboxTree attackRateFunction;
        private int attackRate = 10;
        /// <summary>
        /// Must match DisconnectMethod(attackRate, true) so that JoinReference is consistent before
        /// any change arrives.
        /// </summary>
        private double attackRateMapped = TeltanexContext.DisconnectMethod(10, true);

        public int RebuildBuilder
        {
            get { return attackRate; }
            set
            {
                attackRate = value;

                if (attackRateFunction != null)
                    attackRateFunction.ExitStream(new RealValueEventArgs(attackRate));

                // The mapped time is recomputed on every set. For example, rate 10 gives 2000 and
                // rate 40 gives 500.
                attackRateMapped = TeltanexContext.DisconnectMethod(attackRate, true);
            }
        }

        private void OnAttackRateChanged(object sender, EventArgs e)
        {
            if (attackRateViewer.Value is RealValueEventArgs)
            {
                RealValueEventArgs args = attackRateViewer.Value as RealValueEventArgs;
                // The remote value is taken as an integer, and the mapped time is updated the same
                // way the setter does it.
                attackRate = args.RealValueAsInt;
                attackRateMapped = TeltanexContext.DisconnectMethod(attackRate, true);
            }
        }

        /// <summary>
        /// Default attack time for ComponentProvider.UncheckAddin when no attackValue is passed.
        /// </summary>
        public double JoinReference
        {
            get { return attackRateMapped; }
        }

        // Release Rate
        private ToolboxTree releaseRateFunction;
        private int releaseRate = 500;
        /// <summary>
        /// DisconnectMethod(500, false) gives -40.
        /// </summary>
        private double releaseRateMapped = TeltanexContext.DisconnectMethod(500, false);

        public int BuildMethod
        {
            get { return releaseRate; }
            set
            {
                releaseRate = value;

                if (releaseRateFunction != null)
                    releaseRateFunction.ExitStream(new RealValueEventArgs(releaseRate));

                releaseRateMapped = TeltanexContext.DisconnectMethod(releaseRate, false);
            }
        }

        private void OnReleaseRateChanged(object sender, EventArgs e)
        {
            if (releaseRateViewer.Value is RealValueEventArgs)
            {
                RealValueEventArgs args = releaseRateViewer.Value as RealValueEventArgs;
                releaseRate = args.RealValueAsInt;
                releaseRateMapped = TeltanexContext.DisconnectMethod(releaseRate, false);
            }
        }

        /// <summary>
        /// Default release time for ComponentProvider.UncheckAddin when no releaseValue is passed.
        /// </summary>
        public double CloseAspect
        {
            get { return releaseRateMapped; }
        }

		/// <summary>
		/// Must run before setter changes can reach the network. Until then the function fields are
		/// null and the setters only store the value.
		/// </summary>
		public void AllocateTeltanex()
        {
            // Arguments after the meter kind are the initial value, minimum and maximum: attack 10
            // in 1..100, release 500 in 100..1000, peak hold 1 in 0..10, overload hold 5 in 0..60.
            attackRateFunction = new ToolboxTree("MeterAttackRate", 0, AssignerRegularity.Meter, 0, 10, 1, TeltanexContext.addressCache, new[] { "Att" });
            releaseRateFunction = new ToolboxTree("MeterReleaseRate", 0, AssignerRegularity.Meter, 0, 500, TeltanexContext.addressCache, 1000, new[] { "Rel" });
            peakHoldDurationFunction = new ToolboxTree("MeterPeakHoldDuration", 0, AssignerRegularity.Meter, 0, 1, 0, 10, new[] { "PkH" });
            overloadHoldDurationFunction = new ToolboxTree("MeterOverloadHoldDuration", 0, AssignerRegularity.Meter, 0, 5, 0, 60, new[] { "OvH" });

            SplitQueue();
        }

        /// <summary>
        /// Creates the viewers with the same addresses as the functions and hooks their change
        /// events. The handlers read these viewer fields, which stay null until this method runs.
        /// </summary>
        public void SplitQueue()
        {
            attackRateViewer = new FunctionViewerControl(new NetworkFunctionId("MeterAttackRate", AssignerRegularity.Meter, 0, 0, AssignerFunctionLocation.Meter));
            attackRateViewer.ValueChanged += OnAttackRateChanged;

            releaseRateViewer = new FunctionViewerControl(new NetworkFunctionId("MeterReleaseRate", AssignerRegularity.Meter, 0, 0, AssignerFunctionLocation.Meter));
            releaseRateViewer.ValueChanged += OnReleaseRateChanged;

            peakHoldDurationViewer = new FunctionViewerControl(new NetworkFunctionId("MeterPeakHoldDuration", AssignerRegularity.Meter, 0, 0, AssignerFunctionLocation.Meter));
            peakHoldDurationViewer.ValueChanged += OnPeakHoldDurationChanged;

            overloadHoldDurationViewer = new FunctionViewerControl(new NetworkFunctionId("MeterOverloadHoldDuration", AssignerRegularity.Meter, 0, 0, AssignerFunctionLocation.Meter));
            overloadHoldDurationViewer.ValueChanged += OnOverloadHoldDurationChanged;
        }

        private FunctionViewerControl attackRateViewer;
        private FunctionViewerControl releaseRateViewer;
        private FunctionViewerControl peakHoldDurationViewer;
        private FunctionViewerControl overloadHoldDurationViewer;

        /// <summary>
        /// Turns a rate into a signed time of 20000 divided by the rate, positive for attack and
        /// negative for release. A rate of 0 or less is replaced by 1 to avoid dividing by zero.
        /// For example, release 500 gives -40.
        /// </summary>
        public static double DisconnectMethod(double holdValue, bool attack)
        {
            double value = holdValue > 0 ? holdValue : 1;
            if (!attack)
            return -20000 / value;

            return 20000 / value;
        }
    }
}
