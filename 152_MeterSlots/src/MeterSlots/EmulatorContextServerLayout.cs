using System;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
    /// <summary>
    /// singleton class which implements various meter parameters with default initialisation - all values can be changed at runtime, but take care to observe preconditions.
    /// </summary>
    public class EmulatorContextServerLayout : Singleton<EmulatorContextServerLayout>
    {
        #region data
        public const bool queryIDAndsyncObjectCache = true;
        /// <summary>
        /// maximum possible value for the peak hold duration
        /// </summary>
        public const int pathCacheAndsyncObjectCache = 11;
        /// <summary>
        /// maximum possible value for the overload hold duration
        /// </summary>
        public const int captionMapAndsyncObjectCache = 61;
        public const double currentCategoryAndsyncObjectCache = 40;
        public const double handlerAndsyncObjectCache = 10;
        public const double windowCollectionAndsyncObjectCache = 40;
        public const double firstPropStoreAndsyncObjectCache = 40;
        public const double optionsIDAndsyncObjectCache = 10;
        public const double rootContainerAndsyncObjectCache = 40;
        public const double outputTokenAndsyncObjectCache = 40;
        public const double rootUrlAndsyncObjectCache = 100;
        public const double messageHeaderAndsyncObjectCache = 100;
        public const double keywordsDisposedAndsyncObjectCache = 0;
        public const double uriInstanceAndsyncObjectCache = 1;
        public const double generatorPositionAndsyncObjectCache = 100;
        public const double idSetAndsyncObjectCache = 10;
        public const double cancelLengthAndsyncObjectCache = 100;
        /// <summary>
        /// the maximum value for the release rate
        /// </summary>
        public const double fontHandleAndsyncObjectCache = 1000;
        /// <summary>
        /// the default value for the release rate
        /// </summary>
        public const double nextTimerAndsyncObjectCache = 500;
        public const double previousValuesAndsyncObjectCache = 0;
        public const double activeUrlAndsyncObjectCache = 10;
        public const double wrapperHeaderAndsyncObjectCache = 1;
        public const double containerAvailableAndsyncObjectCache = 0;
        /// <summary>
        /// the maximum value for the overload hold duration
        /// </summary>
        public const double queryMapAndsyncObjectCache = 60;
        public const double nameIDAndsyncObjectCache = 5;

        public static double firstLockAndsyncObjectCache = 40;
        /// <summary>
        /// attack ballistic of the default attack rate
        /// </summary>
        public static double wrapperCountAndsyncObjectCache = DisableQueue(10, true);
        /// <summary>
        /// release ballistic of the default release rate
        /// </summary>
        public static double captionPositionAndsyncObjectCache = DisableQueue(500, false);
        #endregion data

        #region private
        private StreamOptionsServerLayout attackRateOption;
        private StreamOptionsServerLayout releaseRateOption;
        private StreamOptionsServerLayout peakHoldOption;
        private StreamOptionsServerLayout overloadHoldOption;

        private FunctionViewerControl attackRateViewer;
        private FunctionViewerControl releaseRateViewer;
        private FunctionViewerControl peakHoldViewer;
        private FunctionViewerControl overloadHoldViewer;

        private double peakHoldDuration = 1;
        private double overloadHoldDuration = 5;
        private int attackRate = 10;
        private int releaseRate = 500;
        private double attackBallistic = DisableQueue(10, true);
        private double releaseBallistic = DisableQueue(500, false);
        #endregion private

		#region persistent state

	    /// <summary>peak hold duration</summary>
		public double CloseDeployment
	    {
		    // Values above 10 are replaced by the peak hold maximum, which is 11, so the stored
		    // duration can be 11 even though the option's own range ends at 10.
		    get { return peakHoldDuration; }
		    set
		    {
				// safety:
		        if (value > 10)
		        {
		            value = pathCacheAndsyncObjectCache;
		        }

		        // The local field is updated before the option is told, so a read of
		        // CloseDeployment during the notification already sees the new value.
		        peakHoldDuration = value;
                if (peakHoldOption != null)
				{
					// Pushes the new duration to the control surface option; before ResolveContext
					// has run the option is null and only the local field changes.
					peakHoldOption.DisposeContext (new RealValueEventArgs (peakHoldDuration), false);
				}
		    }
	    }

	    /// <summary>some or other script changing the peak hold duration</summary>
	    /// <param name="sender">the originating FunctionViewer instance</param>
	    /// <param name="e">empty</param>
	    private void OnPeakHoldViewerChanged(object sender, EventArgs e)
	    {
	        // Only a RealValueEventArgs value is taken over; any other payload leaves the duration
	        // unchanged, and no clamping is applied on this path.
	        var arg = peakHoldViewer.Value as RealValueEventArgs;
	        if (arg != null)
	        {
	            peakHoldDuration = arg.RealValue;
	        }
	    }

	    /// <summary>overload hold duration</summary>
	    public double AllocateAction
	    {
	        get
	        {
	            return overloadHoldDuration;
	        }
	        set
	        {
	            // Values above 60 are replaced by the overload hold maximum of 61, so the stored
	            // duration can exceed the option's range of 0 to 60.
	            if (value > queryMapAndsyncObjectCache)
	            {
	                value = captionMapAndsyncObjectCache;
	            }
	            overloadHoldDuration = value;

                if (overloadHoldOption != null)
				{
					// Skipped until ResolveContext has created the option, so values set earlier
					// stay local and are not sent.
					overloadHoldOption.DisposeContext (new RealValueEventArgs (overloadHoldDuration), false);
				}
	        }
	    }

	    /// <summary>some or other script changing the overload hold duration</summary>
	    /// <param name="sender">the originating FunctionViewer instance</param>
	    /// <param name="e">empty</param>
	    private void OnOverloadHoldViewerChanged(object sender, EventArgs e)
	    {
	        var arg = overloadHoldViewer.Value as RealValueEventArgs;
	        if (arg != null)
	        {
	            // Values from the viewer are taken as they are, without the clamp the setter
	            // applies.
	            overloadHoldDuration = arg.RealValue;
	        }
	    }

		/// <summary>meter attack rate</summary>
		public int ResolveLine
		{
			get { return attackRate; }
			set
			{
				// No range check is made here; zero or a negative rate is still stored, and only
				// DisableQueue substitutes 1 when it derives the ballistic.
				attackRate = value;

                if (attackRateOption != null)
				{
					attackRateOption.DisposeContext (new RealValueEventArgs (attackRate), false);
				}

				// The ballistic is recalculated after every change so that CopyPath always matches
				// the rate, for example a rate of 10 gives 20000 / 10 = 2000.
				attackBallistic = DisableQueue (attackRate, true);
			}
		}

	    /// <summary>some or other script changing the attack rate</summary>
	    /// <param name="sender">the originating FunctionViewer instance</param>
	    /// <param name="e">empty</param>
	    private void OnAttackRateViewerChanged(object sender, EventArgs e)
	    {
	        var arg = attackRateViewer.Value as RealValueEventArgs;
	        if (arg != null)
	        {
	            // The viewer path also recalculates the ballistic; if it did not, CopyPath would
	            // go stale whenever a script changes the rate.
	            attackRate = arg.RealValueAsInt;
                attackBallistic = DisableQueue(attackRate, true);
	        }
	    }

	    /// <summary>attack ballistic derived from the attack rate</summary>
	    public double CopyPath { get { return attackBallistic; } }

		/// <summary>meter release rate</summary>
		public int ChangePlugin
		{
			get { return releaseRate; }
			set
			{
				releaseRate = value;

				if (releaseRateOption != null)
				{
					releaseRateOption.DisposeContext (new RealValueEventArgs (releaseRate), false);
				}

			    // For example, a rate of 500 gives -20000 / 500 = -40; the sign is negative
			    // because the release ballistic falls.
			    releaseBallistic = DisableQueue (releaseRate, false);
			}
		}

	    /// <summary>some or other script changing the release rate</summary>
	    /// <param name="sender">the originating FunctionViewer instance</param>
	    /// <param name="e">empty</param>
	    private void OnReleaseRateViewerChanged(object sender, EventArgs e)
	    {
	        var arg = releaseRateViewer.Value as RealValueEventArgs;
	        if (arg != null)
	        {
	            releaseRate = arg.RealValueAsInt;
                // Keeps DisableMenuItem in step with a rate that a script has changed, in the same
                // way the setter does.
                releaseBallistic = DisableQueue(releaseRate, false);
	        }
	    }

	    /// <summary>release ballistic derived from the release rate</summary>
	    public double DisableMenuItem { get { return releaseBallistic; } }
        #endregion persistent state

		/// <summary>
		/// completes the initialisation of the singleton pattern
		/// </summary>
		public void ResolveContext()
		{
		    // When instant attack is configured in the options, the attack option is built with a
		    // time scale of 0 instead of 1.
		    var timeScale = Options.Options.IsMeterBallisticAttackRateInstant ? 0 : 1;
		    // The option names here must match the NetworkFunctionId names in DisconnectLine, so
		    // that each option and its viewer refer to the same function.
		    attackRateOption = new StreamOptionsServerLayout ("MeterAttackRate", 0, AssignerRegularity.Command, 0, 10, timeScale, 100, "Att", "Attack Ratio");
			releaseRateOption = new StreamOptionsServerLayout ("MeterReleaseRate", 0, AssignerRegularity.Command, 0, nextTimerAndsyncObjectCache, 100, fontHandleAndsyncObjectCache, "Rel", "Release Ratio");
			peakHoldOption = new StreamOptionsServerLayout ("MeterPeakHoldDuration", 0, AssignerRegularity.Command, 0, 1, 0, 10, "PkH", "Peak Hold Duration");
			overloadHoldOption = new StreamOptionsServerLayout ("MeterOverloadHoldDuration", 0, AssignerRegularity.Command, 0, 5, 0, 60, "OvH", "Overload Hold Duration");

			// Viewers are created only after the options exist; calling DisconnectLine again
			// replaces each viewer with a fresh instance.
			DisconnectLine ();
		}

		/// <summary>throws away current FunctionViewer state and reloads it from the central FunctionViewer persistence mechanism</summary>
		public void DisconnectLine()
		{
		    // Each call builds new viewers and subscribes new handlers, while the previous
		    // instances keep their subscriptions to this singleton.
		    attackRateViewer = new FunctionViewerControl (new NetworkFunctionId ("MeterAttackRate", AssignerRegularity.Command, 0, 0, AssignerFunctionLocation.Command), null);
			attackRateViewer.ValueChanged += OnAttackRateViewerChanged;

		    releaseRateViewer = new FunctionViewerControl(new NetworkFunctionId("MeterReleaseRate", AssignerRegularity.Command, 0, 0, AssignerFunctionLocation.Command), null);
			releaseRateViewer.ValueChanged += OnReleaseRateViewerChanged;

			peakHoldViewer = new FunctionViewerControl (new NetworkFunctionId ("MeterPeakHoldDuration", AssignerRegularity.Command, 0, 0, AssignerFunctionLocation.Command), null);
			peakHoldViewer.ValueChanged += OnPeakHoldViewerChanged;

		    overloadHoldViewer = new FunctionViewerControl(new NetworkFunctionId("MeterOverloadHoldDuration", AssignerRegularity.Command, 0, 0, AssignerFunctionLocation.Command), null);
			overloadHoldViewer.ValueChanged += OnOverloadHoldViewerChanged;
		}

		/// <summary>helper function for first level API</summary>
		/// <param name="rate">the attack or release rate</param>
		/// <param name="rising">true for the attack (rising) ballistic, false for the release (falling) ballistic</param>
		/// <returns>ballistic value on a scale which is inverse to the given rate, negative for the release</returns>
		public static double DisableQueue(double rate, bool rising)
		{
			// ballistic speed
		    var lBallisticValue = rate > 0 ? rate : 1d;

		    // Attack and release share the constant 20000 and differ only in sign; a rate of 0 or
		    // below is treated as 1, which gives plus or minus 20000.
		    return rising ? 20000d/lBallisticValue : -20000d/lBallisticValue;
		}
	}
}
