/*
 * Turns legacy rehearse mode values for an LDE group into recorder slot switching and recorder
 * routing. ReplacePage registers a legacy device settings converter, a recorder number control, a
 * rehearse mode state control and eight recorder slot controls with the assigner. Incoming values
 * are collected in s_legacyLdeGroupRehearseModeValues. When its CleanAspect or SortVector call
 * returns true, ApplyRehearseModeState sends On or Off to the slot control for the stored recorder
 * number and replaces the collector with a fresh one. A nonzero recorder number also hands its
 * channel block to a fixed recorder host and makes that host's routes. All state is static and
 * shared by every handler.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode.RemoteClientSupport;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    internal static class ToolboxContextDriveConverter
    {
        /// <summary>
        /// Passed as the AssignerRegularity for the recorder host ID and for both legacy network
        /// function IDs.
        /// </summary>
        public const AssignerRegularity reasonCount = (AssignerRegularity)48;

        public const int syncObjectLength = 1;

        /// <summary>
        /// Used as the first recorder slot number, as the offset from slot number to array index,
        /// and as an argument to the legacy network function IDs.
        /// </summary>
        public const int activeKeywords = 1;

        public const AssignerRegularity activeNames = (AssignerRegularity)48;

        public const int colorEnabled = 1;

        public const int reasonInstance = 0;

        private static SeverityTraceSource s_trace = new SeverityTraceSource("LegacyRehearseModeShowfileHandler", SourceLevels.Information);

        /// <summary>
        /// The same host ID is used both for channel block ownership and for making routes, so
        /// routes are made for the host that was just given ownership.
        /// </summary>
        private static readonly RecorderHostId s_recorderHostId = new RecorderHostId((AssignerRegularity)reasonCount, 1, 0);

        /// <summary>
        /// Not readonly, because ApplyRehearseModeState swaps in a new instance after each
        /// successful apply.
        /// </summary>
        private static EmulatorLayoutDriveConverter s_legacyLdeGroupRehearseModeValues = new EmulatorLayoutDriveConverter();

        /// <summary>
        /// Entries stay null until RegisterRecorderSlotControls runs; the entry for slot n is at
        /// index n - 1.
        /// </summary>
        private static readonly AutoEventAssignerControl[] s_recorderSlotControls = new AutoEventAssignerControl[8];

        public static void ReplacePage()
        {
            MadiPortController.RegisterLegacyDeviceSettingsConverter((IConvertsDeviceSettings)(object)new DriveListDriveConverter(ImageInvokerDriveConverter.AddCommand));
            RegisterLegacyControls();
            RegisterRecorderSlotControls();
        }

        private static void RegisterLegacyControls()
        {
            AutoEventAssignerControl val = new AutoEventAssignerControl("RecorderNumberCtrl", (AssignerRegularity)22, 0, 0);
            val.DisplayChanged += OnRecorderNumberChanged;
            Assigner.TheAssigner.AssignById((AssignableControl)(object)val, (FunctionId)(object)new NetworkFunctionId("RecorderNumber", (AssignerRegularity)reasonCount, 1, activeKeywords, (AssignerFunctionLocation)2));
            AutoEventAssignerControl val2 = new AutoEventAssignerControl("RehearseModeStateCtrl", (AssignerRegularity)22, 0, 0);
            val2.DisplayChanged += OnRehearseModeStateChanged;
            Assigner.TheAssigner.AssignById((AssignableControl)(object)val2, (FunctionId)(object)new NetworkFunctionId("RehearseModeState", (AssignerRegularity)reasonCount, 1, activeKeywords, (AssignerFunctionLocation)2));
        }

        private static void RegisterRecorderSlotControls()
        {
            // Slots run 1 to 8 and num maps them to indices 0 to 7, so the loop fills all eight
            // entries.
            for (int i = activeKeywords; i <= 8; i++)
            {
                AutoEventAssignerControl val = new AutoEventAssignerControl("RecorderSlotRehearseEngagedCtrl", (AssignerRegularity)5, 0, i);
                Assigner.TheAssigner.AssignById((AssignableControl)(object)val, (FunctionId)(object)new NetworkFunctionId("RecorderSlotRehearseEngaged", (AssignerRegularity)5, 0, i, (AssignerFunctionLocation)2));
                int num = i - activeKeywords;
                s_recorderSlotControls[num] = val;
            }
        }

        private static void OnRecorderNumberChanged(object sender, ValueEventArgs e)
        {
            // Only DisplayRealValueEventArgs carry the recorder number; other argument types are
            // logged as errors and ignored.
            if (e is DisplayRealValueEventArgs event2)
            {
                HandleRecorderNumber(((RealValueEventArgs)event2).RealValueAsInt);
            }
            else
            {
                ((TraceSource)s_trace).TraceEvent(TraceEventType.Error, 0, $"Expected ValueEventArgs of type DisplayRealValueEventArgs, instead received type {((object)e).GetType()}.");
            }
        }

        private static void HandleRecorderNumber(int recorderNumber)
        {
            PriroraAssert.Assert(s_legacyLdeGroupRehearseModeValues != null, "s_legacyLdeGroupRehearseModeValues is null.");
            // Zero counts as a default value: it is ignored and changes neither the collected
            // values nor the routing.
            if (recorderNumber != 0)
            {
                ((TraceSource)s_trace).TraceEvent(TraceEventType.Information, 0, $"Legecy LDE RecorderNumber received with value: {recorderNumber}");
                // The rehearse state is applied before routing. Routing then uses the local
                // recorderNumber, so the collector reset inside ApplyRehearseModeState does not
                // affect it.
                if (s_legacyLdeGroupRehearseModeValues.CleanAspect(recorderNumber))
                {
                    ApplyRehearseModeState();
                }
                // Ownership of the single channel block named by recorderNumber goes to the fixed
                // recorder host before routes are made for that host.
                Singleton<RecorderRoutingManager>.Instance.SetChannelBlocksOwnership(new int[1] { recorderNumber }, s_recorderHostId);
                Singleton<RecorderRoutingManager>.Instance.MakeRecorderRoutes(s_recorderHostId);
            }
            else
            {
                ((TraceSource)s_trace).TraceEvent(TraceEventType.Information, 0, $"Ignoring legacy LDE RecorderNumber received with default value: {recorderNumber}");
            }
        }

        private static void OnRehearseModeStateChanged(object sender, ValueEventArgs e)
        {
            PriroraAssert.Assert(s_legacyLdeGroupRehearseModeValues != null, "s_legacyLdeGroupRehearseModeValues is null.");
            if (e is LedValueEventArgs args)
            {
                // num is 1 when the LED status is On, and 0 when it is anything other than On.
                // Only the nonzero case is passed to SortVector; zero is logged as a default and
                // dropped.
                int num = ((args.LedStatus == LedStatus.On) ? 1 : 0);
                if (num != 0)
                {
                    // Inside this branch num is 1, so SortVector is always passed true.
                    if (s_legacyLdeGroupRehearseModeValues.SortVector(num != 0))
                    {
                        ApplyRehearseModeState();
                    }
                }
                else
                {
                    ((TraceSource)s_trace).TraceEvent(TraceEventType.Information, 0, $"Ignoring legacy LDE Rehearse Mode State received with default value: {num != 0}");
                }
            }
            else
            {
                ((TraceSource)s_trace).TraceEvent(TraceEventType.Error, 0, $"Expected ValueEventArgs of type LedValueEventArgs, instead received type {((object)e).GetType()}.");
            }
        }

        private static void ApplyRehearseModeState()
        {
            PriroraAssert.Assert(s_legacyLdeGroupRehearseModeValues != null, "s_legacyLdeGroupRehearseModeValues is null.");
            PriroraAssert.Assert(s_legacyLdeGroupRehearseModeValues.CheckComponent, "s_legacyLdeRehearseModeState values not ready.");
            int? recorderNumber = s_legacyLdeGroupRehearseModeValues.RecorderNumber;
            int num = 0;
            // Only a stored recorder number of exactly 0 takes the error branch. For example,
            // recorder number 3 switches the control at s_recorderSlotControls[2].
            if (!(recorderNumber.GetValueOrDefault() == num && recorderNumber.HasValue))
            {
                AutoEventAssignerControl[] array = s_recorderSlotControls;
                recorderNumber = s_legacyLdeGroupRehearseModeValues.RecorderNumber;
                // The null-conditional call skips Send when the slot entry has not been registered
                // yet.
                array[recorderNumber.Value - 1]?.Send(s_legacyLdeGroupRehearseModeValues.RehearseModeState.Value ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off);
                object rehearseModeState = s_legacyLdeGroupRehearseModeValues.RehearseModeState.Value;
                recorderNumber = s_legacyLdeGroupRehearseModeValues.RecorderNumber;
                ((TraceSource)s_trace).TraceEvent(TraceEventType.Information, 0, string.Format("Applying Legecy LDE RehearseModeState {0} with recorder number: {1}", rehearseModeState, recorderNumber.Value));
                // A fresh collector means the next pair of legacy values starts empty. The error
                // branch does not reset it, so the values collected so far are kept there.
                s_legacyLdeGroupRehearseModeValues = new EmulatorLayoutDriveConverter();
            }
            else
            {
                ((TraceSource)s_trace).TraceEvent(TraceEventType.Error, 0, "Received legacy Rehease Mode State without assigned Recorder Number.");
            }
        }
    }
}
