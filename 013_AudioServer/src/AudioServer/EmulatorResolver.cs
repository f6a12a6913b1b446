using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Class representing AfvProcessingBlock.
    /// </summary>
    internal class EmulatorResolver : ProcessingBlock
    {
        /// <summary>
        /// The AFV processing block trace source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("AfvProcessingBlock");

        /// <summary>
        /// The initial value of the on and off levels.
        /// </summary>
        private static readonly RealValueEventArgs levelInitialValue = new RealValueEventArgs(-10000.0);
        /// <summary>
        /// Preset strings for the off level.
        /// </summary>
        private static readonly string[] offLevelPresets = { "OFF", "OFF Lvl", "OFF Level" };
        /// <summary>
        /// Preset strings for the on level.
        /// </summary>
        private static readonly string[] onLevelPresets = { "ON", "ON Lvl", "ON Level" };
        /// <summary>
        /// Preset strings for the delay time.
        /// </summary>
        private static readonly string[] delayPresets = { "Dly", "Delay" };
        /// <summary>
        /// The initial value of the delay time.
        /// </summary>
        private static readonly RealValueEventArgs delayInitialValue = new RealValueEventArgs(0d);
        /// <summary>
        /// Preset strings for the rise time.
        /// </summary>
        private static readonly string[] risePresets = { "Rise", "Rise Time" };
        /// <summary>
        /// The initial value of the rise time.
        /// </summary>
        private static readonly RealValueEventArgs riseInitialValue = new RealValueEventArgs(0d);
        /// <summary>
        /// Preset strings for the hold time.
        /// </summary>
        private static readonly string[] holdPresets = { "Hold", "Hold Time" };
        /// <summary>
        /// The initial value of the hold time.
        /// </summary>
        private static readonly RealValueEventArgs holdInitialValue = new RealValueEventArgs(0d);
        /// <summary>
        /// Preset strings for the fall time.
        /// </summary>
        private static readonly string[] fallPresets = { "Fall", "Fall Time" };
        /// <summary>
        /// The initial value of the fall time.
        /// </summary>
        private static readonly RealValueEventArgs fallInitialValue = new RealValueEventArgs(0d);
        /// <summary>
        /// Preset strings for the on time.
        /// </summary>
        private static readonly string[] onTimePresets = { "ON", "ON Time" };
        /// <summary>
        /// The initial value of the on time.
        /// </summary>
        private static readonly RealValueEventArgs onTimeInitialValue = new RealValueEventArgs(0d);

        /// <summary>
        /// The level applied when the block is not fired.
        /// </summary>
        private readonly NetworkSet offLevel;
        /// <summary>
        /// The level applied when the block is fired.
        /// </summary>
        private readonly NetworkSet onLevel;
        /// <summary>
        /// The delay time used when the block is fired.
        /// </summary>
        private readonly TemplateType delayTime;
        /// <summary>
        /// The fade time used when the block is fired.
        /// </summary>
        private readonly TemplateType riseTime;
        /// <summary>
        /// The delay time used when the block is released.
        /// </summary>
        private readonly TemplateType holdTime;
        /// <summary>
        /// The fade time used when the block is released.
        /// </summary>
        private readonly TemplateType fallTime;
        /// <summary>
        /// The time the block stays fired in auto-off mode.
        /// </summary>
        private readonly TemplateType onTime;
        /// <summary>
        /// Enables the AFV processing block.
        /// </summary>
        private readonly ActivityInvoker enable;
        /// <summary>
        /// Makes the block act only when fired.
        /// </summary>
        private readonly StoreDictionary onOnly;
        /// <summary>
        /// Enables manual setting of the on level.
        /// </summary>
        private readonly TemplateLayout onLevelManualMode;
        /// <summary>
        /// Controls automatic release after the on time.
        /// </summary>
        private readonly TextFileResolver autoOffMode;
        /// <summary>
        /// The fire state of the AFV processing block.
        /// </summary>
        private readonly PageDesigner fire;
        /// <summary>
        /// The fader control driven by the AFV processing block.
        /// </summary>
        private readonly ToolboxScope faderControl;
        /// <summary>
        /// The type of automatic level.
        /// </summary>
        private PathFaderType automaticLevelType;
        /// <summary>
        /// The last handled fire state, or null.
        /// </summary>
        private bool? lastFireState;
        /// <summary>
        /// The auto-off timer.
        /// </summary>
        private readonly Timer autoOffTimer;
        /// <summary>
        /// Indicates whether the auto-off timer is running.
        /// </summary>
        private bool autoOffTimerRunning;
        /// <summary>
        /// The last handled state of On Only.
        /// </summary>
        private bool onOnlyState;
        /// <summary>
        /// Object to lock when accessing the auto-off variables.
        /// </summary>
        private readonly object autoOffLock;
        /// <summary>
        /// The function of the path's high-pass block, or null.
        /// </summary>
        private readonly GenericFunction highPassFunction;
        /// <summary>
        /// The function of the path's low-pass block, or null.
        /// </summary>
        private readonly GenericFunction lowPassFunction;

        /// <summary>
        /// Initializes a new instance of the <see cref="EmulatorResolver"/> class.
        /// </summary>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="group">The group number.</param>
        /// <param name="autoSection">The automation section.</param>
        /// <param name="pathInstance">The path to which this processing block is assigned.</param>
        /// <param name="processingBlockType">The LED colour of the processing block.</param>
        public EmulatorResolver(AssignerRegularity regularity, int group, AutoSection autoSection, Path pathInstance, LedColourType processingBlockType = LedColourType.Green) 
            : base(regularity, group, autoSection, processingBlockType, false, false)
        {
            // Created first because the auto-off timer callback and StopAutoOffTimer both lock on
            // it.
            this.autoOffLock = new object();

            // Check what UIs are assigned to the filter paths
            PriroraAssert.Assert(!AssignerRegularityHelper.IsSlaveRegularity(regularity));
            // If the path has no low-pass block, this function stays null and the fader is
            // unassigned for the LowPass type.
            if (pathInstance.GetProcessingBlock(Path.ProcessingBlockType.LowpassFilter) is TemplateLoader lowPass)
            {
                this.lowPassFunction = lowPass.CleanDockingPane;
            }

            // If the path has no high-pass block, this function stays null and the fader is
            // unassigned for the HighPass type.
            if (pathInstance.GetProcessingBlock(Path.ProcessingBlockType.HighpassFilter) is TemplateLoader highPass)
            {
                this.highPassFunction = highPass.CleanDockingPane;
            }

            // Initialize the UIs
            this.faderControl = new ToolboxScope("AFVFaderControl", regularity, group, 0);

            // The timer is created with no due time and only starts when ExtractMemory arms it.
            this.autoOffTimer = new Timer(this.OnAutoOffTimer);

            this.StoreFunction(this.onLevel = new NetworkSet("AFVOnLevel", regularity, group, 0, levelInitialValue, onLevelPresets, this));
            this.StoreFunction(this.offLevel = new NetworkSet("AFVOffLevel", regularity, group, 0, levelInitialValue, offLevelPresets, this));

            this.StoreFunction(this.delayTime = new TemplateType("AFVDelayTime", regularity, group, 0, delayPresets, delayInitialValue, 0.0, 5000.0, this));
            this.StoreFunction(this.riseTime = new TemplateType("AFVRiseTime", regularity, group, 0, risePresets, riseInitialValue, 0.0, 5000.0, this));
            this.StoreFunction(this.holdTime = new TemplateType("AFVHoldTime", regularity, group, 0, holdPresets, holdInitialValue, 0.0, 5000.0, this));
            this.StoreFunction(this.fallTime = new TemplateType("AFVFallTime", regularity, group, 0, fallPresets, fallInitialValue, 0.0, 5000.0, this));

            // On time, manual mode and auto-off mode are created before the validity updates
            // below, which read them.
            this.StoreFunction(this.onTime = new TemplateType("AFVOnTime", regularity, group, 0, onTimePresets, onTimeInitialValue, 0.0, 5000.0, this));
            this.StoreFunction(this.onLevelManualMode = new TemplateLayout("AFVOnLevelManualMode", regularity, group, 0, this));
            this.StoreFunction(this.autoOffMode = new TextFileResolver("AFVAutoOffMode", regularity, group, 0, this));

            // Enable and On Only must exist before UpdateFaderAssignment runs and before the last
            // On Only state is captured.
            this.StoreFunction(this.enable = new ActivityInvoker("AFVEnable", regularity, group, 0, this));
            this.StoreFunction(this.onOnly = new StoreDictionary("AFVOnOnly", regularity, group, 0, this));
            // Starts from the current value, so TestComponent only reacts to later changes.
            this.onOnlyState = this.onOnly.CurrentBoolValue.BoolValue;

            this.UpdateOnLevelValidity();
            this.UpdateOnTimeValidity();
            this.UpdateFaderAssignment();

            // Fire is created last, so any update it triggers finds every other function already
            // built.
            this.StoreFunction(this.fire = new PageDesigner("AFVFire", regularity, group, 0, this));
        }

        /// <summary>
        /// Applies the fire state to the fader control and starts the auto-off timer.
        /// </summary>
        internal void ExtractMemory()
        {
            // Despite its name, this holds the fire state.
            bool filterInRange = this.fire.CurrentBoolValue.BoolValue;
            bool outputOnlyEnabled = this.onOnly.CurrentBoolValue.BoolValue;
            bool hideConnection = this.faderControl.HideConnection;

            // Update the nodes only if the state has changed
            if (filterInRange != this.lastFireState && !this.autoOffTimerRunning)
            {
                this.lastFireState = filterInRange;

                // Don't run delay timer if in HideConnection mode
                if (!hideConnection)
                {
                    double? processingBlockLevel = null;
                    double? delayTime = null;
                    double? fadeTime = null;
                    if (filterInRange)
                    {
                        processingBlockLevel = this.onLevel.CurrentRealValue.RealValue;
                        delayTime = this.delayTime.CurrentRealValue.RealValue;
                        fadeTime = this.riseTime.CurrentRealValue.RealValue;
                    }
                    else if (!outputOnlyEnabled)
                    {
                        if (!this.onLevelManualMode.CurrentBoolValue.BoolValue)
                        {
                            // Take over the current fader level as the new on level when releasing.
                            var level = this.faderControl.DetachTemplate();
                            if (level != null)
                            {
                                this.onLevel.SetValue(new RealValueEventArgs(level.Value));
                            }
                        }

                        processingBlockLevel = this.offLevel.CurrentRealValue.RealValue;
                        delayTime = this.holdTime.CurrentRealValue.RealValue;
                        fadeTime = this.fallTime.CurrentRealValue.RealValue;
                    }

                    // Null only on a release with On Only set. In every other case the delay and
                    // fade times are set together with the level.
                    if (processingBlockLevel != null)
                    {
                        this.faderControl.PrintBookmark(processingBlockLevel.Value, (int)delayTime.Value, (int)fadeTime.Value);
                    }

                    if (filterInRange && this.autoOffMode.CurrentBoolValue.BoolValue)
                    {
                        lock (this.autoOffLock)
                        {
                            // The timer covers the whole fire sequence. For example, a delay of
                            // 100, a rise of 200 and an on time of 1000 give 1300, assuming the
                            // times are in ms.
                            int delay = (int)(delayTime.Value + fadeTime.Value + this.onTime.CurrentRealValue.RealValue);
                            // Set under the lock so the callback and StopAutoOffTimer see a
                            // consistent flag.
                            this.autoOffTimerRunning = true;

                            // Release the block after the delay.
                            this.autoOffTimer.Change(delay, Timeout.Infinite);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Timer callback which sends an auto-off for the AFV processing block.
        /// </summary>
        /// <param name="state">The timer state.</param>
        private void OnAutoOffTimer(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AutoOffTimerCallback");
                lock (this.autoOffLock)
                {
                    // The flag is cleared before fire is set to false. Otherwise ExtractMemory
                    // would ignore the release because the timer still counts as running.
                    this.autoOffTimerRunning = false;
                }

                this.fire.SetValue(BoolValueEventArgs.False);
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "AutoOffTimerCallback failed with {0}", ex);
                // Errors are logged, and are rethrown only when the process is set to end on
                // unhandled exceptions.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Sets the type of automatic level for the AFV processing block.
        /// </summary>
        /// <param name="automaticLevelKind">Type of automatic level.</param>
        public void ClearAddin(PathFaderType automaticLevelKind)
        {
            this.automaticLevelType = automaticLevelKind;
            this.UpdateFaderAssignment();
        }

        /// <summary>
        /// Assigns the fader control to the filter function matching the current state.
        /// </summary>
        private void UpdateFaderAssignment()
        {
            // A disabled block always counts as Off, which leaves the fader unassigned.
            PathFaderType kind = this.enable.CurrentBoolValue.BoolValue ? this.automaticLevelType : PathFaderType.Off;
            GenericFunction type = kind == PathFaderType.HighPass
                ? this.highPassFunction
                : kind == PathFaderType.LowPass
                    ? this.lowPassFunction
                    : null;
            // A missing filter block, or the Off type, assigns NoFunctionId.
            FunctionId id = type?.GenericAssignerFunction.Id ?? CommonFunctionIds.NoFunctionId;
            Assigner.TheAssigner.AssignById(this.faderControl, id);
        }

        /// <summary>
        /// Tests whether the state of On Only has changed, and updates the related functions.
        /// </summary>
        public void TestComponent()
        {
            bool outputOnlyEnabled = this.onOnly.CurrentBoolValue.BoolValue;
            if (outputOnlyEnabled != this.onOnlyState)
            {
                this.onOnlyState = outputOnlyEnabled;
                if (outputOnlyEnabled)
                {
                    // On Only forces manual mode, because with On Only set nothing is ever taken
                    // over from the fader on release. The off level is then greyed out because it
                    // is never applied.
                    this.onLevelManualMode.SetValue(BoolValueEventArgs.True);
                    GenericFunctionValidityApplier.SetValidity(this.offLevel, false);
                }
                else
                {
                    GenericFunctionValidityApplier.SetValidity(this.offLevel, true);
                }
            }
        }

        /// <summary>
        /// Updates the fader assignment after the enable state changed.
        /// </summary>
        internal void CleanFunction()
        {
            this.UpdateFaderAssignment();
        }

        /// <summary>
        /// Updates the on level input after the manual mode changed.
        /// </summary>
        internal void FormatXmlFile()
        {
            this.UpdateOnLevelValidity();
        }

        /// <summary>
        /// Applies the current state of the auto-off mode.
        /// </summary>
        internal void PublishEditor()
        {
            this.UpdateOnTimeValidity();
            // Turning auto-off off cancels a running timer, so a fired block stays fired.
            if (!this.autoOffMode.CurrentBoolValue.BoolValue)
            {
                this.StopAutoOffTimer();
            }
        }

        /// <summary>
        /// Sets the input validity of the on level according to the manual mode.
        /// </summary>
        private void UpdateOnLevelValidity()
        {
            // When the manual mode is off, the on level becomes read-only for display.
            this.onLevel.GenericAssignerFunction.SetInputValidity(this.onLevelManualMode.CurrentBoolValue.BoolValue ? InputValidity.Readable : InputValidity.NotInput, true);
        }

        /// <summary>
        /// Sets the validity of the on time according to the auto-off mode.
        /// </summary>
        private void UpdateOnTimeValidity()
        {
            this.onTime.GenericAssignerFunction.SetValidity(this.autoOffMode.CurrentBoolValue.BoolValue);
        }

        /// <summary>
        /// Stops the auto-off timer if it is still running.
        /// </summary>
        private void StopAutoOffTimer()
        {
            lock (this.autoOffLock)
            {
                // Change is called only while the flag is set, and it is cleared under the same
                // lock the callback uses.
                if (this.autoOffTimerRunning)
                {
                    this.autoOffTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    this.autoOffTimerRunning = false;
                }
            }
        }
    }
}
