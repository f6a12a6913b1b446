/*
 * Bridges two legacy console controls, the recorder number and the rehearse mode state, into
 * per-slot rehearse engaged controls and recorder routing. ClearView registers a legacy settings
 * converter, subscribes to both controls and creates eight slot controls. Each incoming value is
 * stored in a shared RecorderRehearseModeState. When a setter reports true, ApplyRehearseModeState
 * sends On or Off to the slot matching the recorder number and then starts a fresh state. A
 * nonzero recorder number also assigns that number's channel blocks to a fixed recorder host and
 * builds its routes.
 */
namespace LiveAudioServer {

    using System;
    using System.Diagnostics;

    using PRIRORA.AssignerLib;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.RehearseMode.RemoteClientSupport;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Handles linking Legacy LDE Group Rehearse Mode
    /// </summary>
    static class FormDictionaryActivityQueue
    {
        #region Constants

        public const PRIRORA.NetworkTypes.AssignerRegularity currentKeywords = PRIRORA.NetworkTypes.AssignerRegularity.PerConsole;
        public const int firstUserData = 1;
        public const int timerMap = 1;
        public const PRIRORA.NetworkTypes.AssignerRegularity nodeLength = PRIRORA.NetworkTypes.AssignerRegularity.PerConsole;
        /// <summary>
        /// Equals firstUserData (1). It is the index of the two legacy functions and the offset
        /// that turns a 1-based slot number into an array index.
        /// </summary>
        public const int nextReason = firstUserData;
        /// <summary>
        /// Zero is an index argument of every control created here, the trace event ID, and the
        /// recorder number that means none has been set.
        /// </summary>
        public const int parentQuery = 0;
        #endregion

        #region Data members

        private static SeverityTraceSource s_trace = new SeverityTraceSource("LegacyRehearseModeShowfileHandler", SourceLevels.Information);

        /// <summary>
        /// Host identity passed to RecorderRoutingManager for both channel block ownership and
        /// route building.
        /// </summary>
        static readonly RecorderHostId s_recorderHostId = new RecorderHostId(PRIRORA.NetworkTypes.AssignerRegularity.PerConsole, firstUserData, parentQuery);

        /// <summary>
        /// Collects values from two separate control events. It is not readonly because
        /// ApplyRehearseModeState replaces it after each apply, so both values must be received
        /// again before the next apply.
        /// </summary>
        static RecorderRehearseModeState s_legacyLdeGroupRehearseModeValues = new RecorderRehearseModeState();
        /// <summary>
        /// One control per recorder slot 1 to 8, stored at slot minus one, so slot 1 is index 0 and
        /// slot 8 is index 7.
        /// </summary>
        static readonly AutoEventAssignerControl[] s_recorderSlotRehearseEngagedControls = new AutoEventAssignerControl[8];
        #endregion

        #region Member methods

        /// <summary>
        /// Registers the legacy device settings converter and the legacy rehearse mode controls.
        /// </summary>
        public static void ClearView()
        {
            MadiPortController.RegisterLegacyDeviceSettingsConverter(new ActivityTokenActivityQueue(ProjectManagerActivityQueue.FindStore));
            ListenForLegacyControls();
            CreateRecorderSlotControls();
        }

		/// <summary>
		/// Listens for the legacy recorder number and rehearse mode state controls.
		/// </summary>
		static void ListenForLegacyControls()
		{
            // Listen for Recorder Number changes
            var recorderNumberCtrl = new AutoEventAssignerControl("RecorderNumberCtrl", AssignerRegularity.PerConsole, parentQuery, parentQuery);
            // Both listener controls use index arguments 0 and 0, while the functions they are
            // bound to use 1 and 1.
            recorderNumberCtrl.DisplayChanged += OnRecorderNumberChanged;
            Assigner.TheAssigner.AssignById(recorderNumberCtrl, new NetworkFunctionId("RecorderNumber", AssignerRegularity.PerConsole, nextReason, nextReason, AssignerFunctionLocation.Here));

            // Listen for Rehearse Mode changes
            var rehearseModeStateCtrl = new AutoEventAssignerControl("RehearseModeStateCtrl", AssignerRegularity.PerConsole, parentQuery, parentQuery);
            rehearseModeStateCtrl.DisplayChanged += OnRehearseModeStateChanged;
            Assigner.TheAssigner.AssignById(rehearseModeStateCtrl, new NetworkFunctionId("RehearseModeState", AssignerRegularity.PerConsole, nextReason, nextReason, AssignerFunctionLocation.Here));
		}

        private static void CreateRecorderSlotControls()
        {
            // Inclusive bounds give eight iterations, matching the array length of 8.
            for (var i = firstUserData; i <= 8; i++)
            {
                var recorderSlotRehearseEngagedCtrl = new AutoEventAssignerControl("RecorderSlotRehearseEngagedCtrl", AssignerRegularity.PerConsole, parentQuery, i);
                Assigner.TheAssigner.AssignById(recorderSlotRehearseEngagedCtrl, new NetworkFunctionId("RecorderSlotRehearseEngaged", AssignerRegularity.PerConsole, parentQuery, i, AssignerFunctionLocation.Here));
                var index = i - nextReason;
                s_recorderSlotRehearseEngagedControls[index] = recorderSlotRehearseEngagedCtrl;
            }
        }

        static void OnRecorderNumberChanged(object source, ValueEventArgs args)
		{
            // Only DisplayRealValueEventArgs carry the number; any other args type is traced as an
            // error and dropped.
            if (args is DisplayRealValueEventArgs)
            {
				HandleRecorderNumber(((DisplayRealValueEventArgs)args).RealValueAsInt);
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, parentQuery, String.Format("Expected ValueEventArgs of type DisplayRealValueEventArgs, instead received type {0}.", args.GetType()));
            }
        }
        /// <summary>
        /// Example: number 3 is stored, and if the state is then complete, slot 3's control
        /// receives the value. Ownership of block list [3] then goes to s_recorderHostId and its
        /// routes are made, whether or not a rehearse state has arrived.
        /// </summary>
        static void HandleRecorderNumber(int recorderNumber)
        {
            PriroraAssert.Assert(s_legacyLdeGroupRehearseModeValues != null, "s_legacyLdeGroupRehearseModeValues is null.");
            // Zero is the control's default value; it is traced and skipped, leaving the stored
            // state and routing untouched.
            if (recorderNumber != parentQuery)
            {
                s_trace.TraceEvent(TraceEventType.Information, parentQuery, String.Format("Legecy LDE RecorderNumber received with value: {0}", recorderNumber));
                // ApplyRehearseModeState runs only when the setter returns true, and it asserts
                // that the state is complete.
                if (s_legacyLdeGroupRehearseModeValues.SetRecorderNumber(recorderNumber))
                {
                    ApplyRehearseModeState();
                }

                var laptopList = new[] { recorderNumber };

                Singleton<RecorderRoutingManager>.Instance.SetChannelBlocksOwnership(laptopList, s_recorderHostId);
                Singleton<RecorderRoutingManager>.Instance.MakeRecorderRoutes(s_recorderHostId);
            }
            else
            {                
                s_trace.TraceEvent(TraceEventType.Information, parentQuery, String.Format("Ignoring legacy LDE RecorderNumber received with default value: {0}", recorderNumber));
            }
        }

        static void OnRehearseModeStateChanged(object source, ValueEventArgs args)
        {
            PriroraAssert.Assert(s_legacyLdeGroupRehearseModeValues != null, "s_legacyLdeGroupRehearseModeValues is null.");

            // Only LedValueEventArgs carry the state; other args types are traced as errors.
            if (args is LedValueEventArgs)
            {
                // reverse is true when the LED is On, and only that case is
                // stored; any other status is traced and ignored.
                bool reverse = ((LedValueEventArgs)args).LedStatus == LedStatus.On;
                if (reverse)
                {
                    if (s_legacyLdeGroupRehearseModeValues.SetRehearseModeState(reverse))
                    {
                        ApplyRehearseModeState();
                    }
                }
                else
                {                
                    s_trace.TraceEvent(TraceEventType.Information, parentQuery, String.Format("Ignoring legacy LDE Rehearse Mode State received with default value: {0}", reverse));
                }
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, parentQuery, String.Format("Expected ValueEventArgs of type LedValueEventArgs, instead received type {0}.", args.GetType()));
            }
        }

        static void ApplyRehearseModeState()
        {
            PriroraAssert.Assert(s_legacyLdeGroupRehearseModeValues != null, "s_legacyLdeGroupRehearseModeValues is null.");
            PriroraAssert.Assert(s_legacyLdeGroupRehearseModeValues.IsComplete, "s_legacyLdeRehearseModeState values not ready.");
            if (s_legacyLdeGroupRehearseModeValues.RecorderNumber != parentQuery)
            {
                // For recorder number 2, the control at index 1 is sent On when the stored state
                // is true and Off otherwise. The null-conditional skips a slot whose control has
                // not been created.
                s_recorderSlotRehearseEngagedControls[s_legacyLdeGroupRehearseModeValues.RecorderNumber.Value - firstUserData]?.Send(s_legacyLdeGroupRehearseModeValues.RehearseModeState.Value ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off);
                s_trace.TraceEvent(TraceEventType.Information, parentQuery, String.Format("Applying Legecy LDE RehearseModeState {0} with recorder number: {1}", s_legacyLdeGroupRehearseModeValues.RehearseModeState.Value, s_legacyLdeGroupRehearseModeValues.RecorderNumber.Value));
                // Starting a fresh state means a later apply needs both values again.
                s_legacyLdeGroupRehearseModeValues = new RecorderRehearseModeState();
            }
            else
            {
                // Reached when the stored recorder number is zero; in that case the state is kept,
                // not reset.
                s_trace.TraceEvent(TraceEventType.Error, parentQuery, "Received legacy Rehease Mode State without assigned Recorder Number.");
            }
        }
        #endregion
    }
}
