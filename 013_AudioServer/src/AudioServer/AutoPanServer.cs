/*
 * Binds a two-in, two-out auto-pan block's controls to a DSP AutoPanProcess. The constructor
 * builds the pan meter, the delay-time grouping, the offset, width, smoothing, shape and steps
 * functions, and four phase-reset triggers. The offset, width, smoothing and steps functions call
 * back through UpdateHardware into the matching Update method here, which converts the current
 * value to float and pushes it to the process. DisposeMenu allocates the process and SaveFunction
 * frees it. Every access to the process happens under the cancelList lock with a null check, so
 * updates that arrive while no process exists are dropped. Shape and step count decide which reset
 * triggers are valid and whether smoothing is.
 */
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    class AutoPanServer : BitmapSettings, MemoryQueue, OutlineQueue, MethodService
    {
        private static readonly SeverityTraceSource ModuleTraceSource =
            new SeverityTraceSource("AutoPanBlock");
        public override int NumInputs
        {
            get { return 2; }
        }
        public override int NumOutputs
        {
            get { return 2; }
        }
        /// <summary>
        /// Each legend array lists the same label from its shortest to its longest form.
        /// </summary>
        private static readonly string[] ResetLargeLegends = { "L", "Reset L", "Reset Left" };
        private static readonly string[] ResetPushCentreLegends = { "C->L", "Reset C->L", "Reset Centre moving Left" };
        private static readonly string[] ResetPullCentreLegends = { "C->R", "Reset C->R", "Reset Centre moving Right" };
        private static readonly string[] ResetRightLegends = { "R", "Reset R", "Reset Right" };

        private static readonly string[] SineLegends = { "Sin", "Sine" };
        private static readonly string[] TriangleLegends = { "Tri", "Triangle" };
        private static readonly string[] LRSawLegends = { "SwLR", "Saw L->R" };
        private static readonly string[] RLSawLegends = { "SwRL", "Saw R->L" };

        /// <summary>
        /// Holds the delay time and its tempo link. ExitPlugin reads its SearchNode value as the
        /// LFO period, and it is the only entry exposed through ConnectSelection.
        /// </summary>
        private readonly ConfigQueue delaysGenericGrouping;
        private readonly SceneOffsetGenericFunction sceneOffsetGenericFunction;
        private readonly SceneWidthGenericFunction sceneWidthGenericFunction;
        private readonly SceneSmoothingGenericFunction sceneSmoothingGenericFunction;
        private readonly AutoPanLfoShapeFunction sceneShapeGenericFunction;
        private readonly SceneStepsGenericFunction sceneStepsGenericFunction;
        private readonly SolutionList panMeter;
        private readonly EventTriggerSwitchAssignerFunction AutoPanResetLFunction;
        private readonly EventTriggerSwitchAssignerFunction AutoPanResetCLFunction;
        private readonly EventTriggerSwitchAssignerFunction AutoPanResetCRFunction;
        private readonly EventTriggerSwitchAssignerFunction AutoPanResetRFunction;

        public AutoPanServer(AssignerRegularity type, int realNum, AutoSection channelType)
            : base(type, realNum, channelType, LedColourType.NotSet, false, false)
        {
			AddGroupAwareFunction();

            // panner graphic
            StoreAssignerFunction(
                panMeter = new SolutionList("AutoPanMeter", type,
                    realNum, 0,
                    this, null, 0, DisplayAs.DisplayAsMeter));

            // delay time control & delay time sync to tempo
            delaysGenericGrouping = new ConfigQueue(type,
                realNum, 0, this, this, "AutoPanDelayTime",
                1000.0, 100.0, 10000.0, "AutoPanTempoLink", false,
                "AutoPanDspDelayTime", "AutoPanNoteValue",
                NoteValueUtilities.DefaultNoteValue, false);
            delaysGenericGrouping.DeployNetwork(DisplayUnits.DisplayUnitsMilliseconds);
            StoreFunction(sceneOffsetGenericFunction = new SceneOffsetGenericFunction("AutoPanOffset", type, realNum, 0, this));
            StoreFunction(sceneWidthGenericFunction = new SceneWidthGenericFunction("AutoPanWidth", type, realNum, 0, this));
            StoreFunction(sceneSmoothingGenericFunction = new SceneSmoothingGenericFunction("AutoPanSmoothing", type, realNum, 0, this));
            StoreFunction(sceneShapeGenericFunction = new AutoPanLfoShapeFunction("AutoPanLfoShape", type, realNum, 0, this));
            StoreFunction(sceneStepsGenericFunction = new SceneStepsGenericFunction("AutoPanSteps", type, realNum, 0, this));

            // Reset
            StoreAssignerFunction(
                AutoPanResetLFunction = new EventTriggerSwitchAssignerFunction("AutoPanResetL", type, realNum, 0, ResetLargeLegends,
                    AutoPanResetLRecall, LedStatus.On, LedStatus.Off, LedStatus.Off));
            StoreAssignerFunction(
                AutoPanResetCLFunction = new EventTriggerSwitchAssignerFunction("AutoPanResetCL", type, realNum, 0, ResetPushCentreLegends,
                    AutoPanResetCLRecall, LedStatus.On, LedStatus.Off, LedStatus.Off));
            StoreAssignerFunction(
                AutoPanResetCRFunction = new EventTriggerSwitchAssignerFunction("AutoPanResetCR", type, realNum, 0, ResetPullCentreLegends,
                    AutoPanResetCRRecall, LedStatus.On, LedStatus.Off, LedStatus.Off));
            StoreAssignerFunction(
                AutoPanResetRFunction = new EventTriggerSwitchAssignerFunction("AutoPanResetR", type, realNum, 0, ResetRightLegends,
                    AutoPanResetRRecall, LedStatus.On, LedStatus.Off, LedStatus.Off));

            ConfigureShapeSelectorSwitches(type, realNum, "AutoPanLfoShape");
            AddResetFunction("AutoPanReset");
            SelectDrive("AutoPanIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);

            // These two calls must run last because they read the steps and shape functions and
            // set validity on the smoothing and reset functions. If they ran before those fields
            // are assigned, they would dereference null.
            UpdateSmoothingValidity();

            HandleSceneShapeParameterRecall();
        }

        /// <summary>
        /// Creates one switch for each LFO shape, all bound to the same control name with a suffix
        /// per shape. The switch objects are not kept in fields. The Cycle switch gets no legends
        /// and no enum value.
        /// </summary>
        private void ConfigureShapeSelectorSwitches(AssignerRegularity type, int realNum, string controlName)
        {
            new EnumToSwitch<AutoPanLfoShape>(controlName, type, realNum, 0, controlName + "Sin", SineLegends, AutoPanLfoShape.Sin);
            new EnumToSwitch<AutoPanLfoShape>(controlName, type, realNum, 0, controlName + "Tri", TriangleLegends, AutoPanLfoShape.Tri);
            new EnumToSwitch<AutoPanLfoShape>(controlName, type, realNum, 0, controlName + "SwLR", LRSawLegends, AutoPanLfoShape.SwLR);
            new EnumToSwitch<AutoPanLfoShape>(controlName, type, realNum, 0, controlName + "SwRL", RLSawLegends, AutoPanLfoShape.SwRL);
            new EnumToSwitch<AutoPanLfoShape>(controlName, type, realNum, 0, controlName + "Cycle", null, null, null);
        }


        /// <summary>
        /// Returns the slave blocks of this block's group. OfType filters them so that blocks of
        /// any other type in the group are skipped.
        /// </summary>
        IEnumerable<AutoPanServer> OtherGroupMembers
        {
            get
            {
                return GroupingAwareFunction.GetSlaveBlocks().OfType<AutoPanServer>();
            }
        }

        /// <summary>
        /// Exposes only the delay-time grouping.
        /// </summary>
        IEnumerable<FormResolver> MethodService.ConnectSelection
        {
            get
            {
                yield return delaysGenericGrouping;
            }
        }

        /// <summary>
        /// Gives a typed view of the shared messageList slot. The as cast yields null when the slot
        /// holds another type, and every caller treats null as no process.
        /// </summary>
        private AutoPanProcess AutoPanProcess
        {
            get { return messageList as AutoPanProcess; }
            set { messageList = value; }
        }

        /// <summary>
        /// Takes an AutoPanProcess from the shared AutoPans pool under the lock and puts it in the
        /// slot, replacing whatever the slot held.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                AutoPanProcess = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.AutoPans.Allocate();
            }
        }
        /// <summary>
        /// Returns the process to the pool and clears the slot, so later updates see null and skip.
        /// The null check makes a repeated call do nothing.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (AutoPanProcess != null)
                {
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.AutoPans.Free(AutoPanProcess);
                    AutoPanProcess = null;
                }
            }
        }

        public void RemoveIcon()
        {
            panMeter.UpdateMeterSourceInfo();
        }

        /// <summary>
        /// Turns the delay time into an LFO rate as 1000 / value, treating the value as a period in
        /// milliseconds: 1000 gives 1.0, 250 gives 4.0 and 10000 gives 0.1. The axis argument is
        /// not used.
        /// </summary>
        void OutlineQueue.ExitPlugin(int axis)
        {
            lock (cancelList)
            {
                if (AutoPanProcess != null)
                {
                    float frequency = 1000.0f / (float)delaysGenericGrouping.SearchNode;
                    AutoPanProcess.SetFrequency(frequency);
                    ModuleTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateDelayTime called for \"{0} {1}\". Set DSP value frequency={2}",
                        Regularity, Regular, frequency);
                }
            }
        }

        /// <summary>
        /// Pushes the width knob value to the DSP. SceneWidthGenericFunction.UpdateHardware calls
        /// this.
        /// </summary>
        public void UpdateWidth()
        {
            lock (cancelList)
            {
                if (AutoPanProcess != null)
                {
                    var width = (float)sceneWidthGenericFunction.CurrentRealValue.RealValue;
                    AutoPanProcess.SetWidth(width);
                    ModuleTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateWidth called for \"{0} {1}\". Set DSP value width={2}",
                        Regularity, Regular, width);
                }
            }
        }

        /// <summary>
        /// Pushes the pan offset to the DSP. SceneOffsetGenericFunction.UpdateHardware calls this.
        /// </summary>
        public void UpdateOffset()
        {
            lock (cancelList)
            {
                if (AutoPanProcess != null)
                {
                    var offset = (float)sceneOffsetGenericFunction.CurrentRealValue.RealValue;
                    AutoPanProcess.SetOffset(offset);
                    ModuleTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateOffset called for \"{0} {1}\". Set DSP value offset={2}",
                        Regularity, Regular, offset);
                }
            }
        }

        /// <summary>
        /// Pushes the smoothing amount to the DSP. SceneSmoothingGenericFunction.UpdateHardware
        /// calls this.
        /// </summary>
        public void UpdateSmoothing()
        {
            lock (cancelList)
            {
                if (AutoPanProcess != null)
                {
                    var smoothing = (float)sceneSmoothingGenericFunction.CurrentRealValue.RealValue;
                    AutoPanProcess.SetSmoothing(smoothing);
                    ModuleTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateSmoothing called for \"{0} {1}\". Set DSP value smoothing={2}",
                        Regularity, Regular, smoothing);
                }
            }
        }

        /// <summary>
        /// Reset validity is refreshed before the lock and the null check, so it follows the shape
        /// even while no DSP process exists.
        /// </summary>
        public void UpdateLfoShape()
        {
            HandleSceneShapeParameterRecall();

            lock (cancelList)
            {
                if (AutoPanProcess != null)
                {
                    AutoPanLfoShape shape = sceneShapeGenericFunction.CurrentEnumValue.EnumValue;
                    AutoPanProcess.SetShape(shape);
                    ModuleTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateLfoShape called for \"{0} {1}\". Set DSP value Shape={2}",
                        Regularity, Regular, shape);
                }
            }
        }

        /// <summary>
        /// Smoothing is enabled only when FXConstants does not treat the step count as infinite.
        /// </summary>
        public void UpdateSmoothingValidity()
        {
            int stepsNumber = sceneStepsGenericFunction.CurrentIntValue;
            sceneSmoothingGenericFunction.GenericAssignerFunction.SetValidity(!FXConstants.AutoPanLfoStepsIsConsideredInfinite(stepsNumber));
        }

        /// <summary>
        /// Sine and triangle enable all four resets. A saw enables the reset at its starting edge
        /// and disables the opposite edge and the centre reset moving against its direction. It
        /// enables the centre reset moving along its direction only when steps is not 2. For
        /// example, SwLR with 2 steps leaves only L valid. Any other shape value leaves validity
        /// unchanged.
        /// </summary>
        public void HandleSceneShapeParameterRecall()
        {
            AutoPanLfoShape shape = sceneShapeGenericFunction.CurrentEnumValue.EnumValue;
            int stepsNumber = sceneStepsGenericFunction.CurrentIntValue;

            switch (shape)
            {
                case AutoPanLfoShape.Tri:
                    {
                        AutoPanResetLFunction.SetValidity(true);
                        AutoPanResetCLFunction.SetValidity(true);
                        AutoPanResetCRFunction.SetValidity(true);
                        AutoPanResetRFunction.SetValidity(true);
                        break;
                    }
                case AutoPanLfoShape.Sin:
                    {
                        AutoPanResetLFunction.SetValidity(true);
                        AutoPanResetCLFunction.SetValidity(true);
                        AutoPanResetCRFunction.SetValidity(true);
                        AutoPanResetRFunction.SetValidity(true);
                        break;
                    }
                case AutoPanLfoShape.SwLR:
                    {
                        AutoPanResetLFunction.SetValidity(true);
                        AutoPanResetCLFunction.SetValidity(false);
                        AutoPanResetCRFunction.SetValidity(stepsNumber != 2);
                        AutoPanResetRFunction.SetValidity(false);
                        break;
                    }
                case AutoPanLfoShape.SwRL:
                    {
                        AutoPanResetLFunction.SetValidity(false);
                        AutoPanResetCLFunction.SetValidity(stepsNumber != 2);
                        AutoPanResetCRFunction.SetValidity(false);
                        AutoPanResetRFunction.SetValidity(true);
                        break;
                    }
            }
        }

        /// <summary>
        /// The step count affects both smoothing validity and which centre resets are valid, so
        /// both are refreshed before the DSP receives the new count.
        /// </summary>
        public void UpdateSteps()
        {
            UpdateSmoothingValidity();

            HandleSceneShapeParameterRecall();

            lock (cancelList)
            {
                if (AutoPanProcess != null)
                {
                    int stepsNumber = sceneStepsGenericFunction.CurrentIntValue;
                    AutoPanProcess.SetStepsNumber(stepsNumber);
                    ModuleTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateStepsNumber called for \"{0} {1}\". Set DSP value steps={2}",
                        Regularity, Regular, stepsNumber);
                }
            }
        }

        /// <summary>
        /// Sends one phase reset to this block's own process only.
        /// </summary>
        public void FeedPhaseResetToDsp(AutoPanProcess.LfoPhaseReset lfoPhaseReset)
        {
            lock (cancelList)
            {
                if (AutoPanProcess != null)
                {
                    AutoPanProcess.TriggerLfoPhaseSync(lfoPhaseReset);
                    ModuleTraceSource.TraceEvent(TraceEventType.Verbose, 0, "SendPhaseResetToDsp called for \"{0} {1}\".  trigger DSP start={2} ",
                        Regularity, Regular, lfoPhaseReset);
                }
            }
        }
        /// <summary>
        /// A master block forwards the reset to each AutoPanServer slave in its group and does not
        /// feed its own process in that branch. Any other block feeds only itself.
        /// </summary>
        public void ExecuteActionAcrossGroup(AutoPanProcess.LfoPhaseReset lfoPhaseReset)
        {
            if (AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                foreach (AutoPanServer slave in OtherGroupMembers)
                {
                    slave.FeedPhaseResetToDsp(lfoPhaseReset);
                }
            }
            else
            {
                FeedPhaseResetToDsp(lfoPhaseReset);
            }
        }
        /// <summary>
        /// The four recall methods are the callbacks of the reset triggers built in the
        /// constructor. Each maps to one LfoPhaseReset value.
        /// </summary>
        public void AutoPanResetLRecall()
        {
            ExecuteActionAcrossGroup(AutoPanProcess.LfoPhaseReset.Left);
        }
        public void AutoPanResetCLRecall()
        {
            ExecuteActionAcrossGroup(AutoPanProcess.LfoPhaseReset.CentreToLeft);
        }
        public void AutoPanResetCRRecall()
        {
            ExecuteActionAcrossGroup(AutoPanProcess.LfoPhaseReset.CentreToRight);
        }
        public void AutoPanResetRRecall()
        {
            ExecuteActionAcrossGroup(AutoPanProcess.LfoPhaseReset.Right);
        }
    }
}
