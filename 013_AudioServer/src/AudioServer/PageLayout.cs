/*
 * Implements audio-follow-video for one path: a block of settings functions (on and off levels,
 * delay, rise, hold, fall and on times, manual, auto-off, enable and on-only switches) plus a fire
 * switch that moves a partition-plan fader. SelectSelection reacts to changes of the fire switch
 * by choosing the on or off level and two timings, and handing them to the partition factory. When
 * auto-off is enabled, switching on also arms a one-shot timer whose callback switches the fire
 * function off again. The timer and its started flag are shared between these threads under one
 * lock. DetachAddin decides which fader function, if any, the partition factory is assigned to.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using LedColourType = PRIRORA.NetworkTypes.LedColourType;

namespace AudioServer
{
    /// <summary>
    /// A processing block containing the audio-follow-video GenericFunctions
    /// </summary>
    internal class PageLayout : ProcessingBlock
    {
        #region Fields
        /// <summary>
        /// Trace source that the auto-off timer callback writes its failures to.
        /// </summary>
        static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("AfvProcessingBlock");
        private readonly FunctionConverter lockAvailable;
        private readonly FunctionConverter captionMap;
        private readonly ControlStream currentNames;
        private readonly ControlStream activeUrl;
        private readonly ControlStream generatorCollection;
        private readonly ControlStream variableCache;
        private readonly ControlStream handlerMap;
        private readonly ControlLayout childPath;
        private readonly SelectionList previousCaption;
        private readonly DiskInvoker nodeCache;
        private readonly AspectDictionary userDataAvailable;
        private readonly PartitionInfo pathEnabled;

        /// <summary>
        /// The partition plan ID
        /// </summary>
        private readonly PartitionFactory uriID;

        /// <summary>
        /// The assignable device that may get unassigned when the partition plan ID changes
        /// </summary>
        private PathFaderType firstAddress;

        /// <summary>
        /// The AFVFire state the last time SelectSelection() was called.
        /// </summary>
        private bool? colorInstance;

        /// <summary>
        /// The timer that triggers an Auto Off by setting the AFVFireGenericFunction.
        /// </summary>
        private readonly Timer rootData;

        /// <summary>
        /// Whether the timer has been started
        /// </summary>
        private bool lastAddress;

        /// <summary>
        /// Whether the on-only mode was enabled last time TestPath() was called.
        /// </summary>
        private bool previousManager;

        /// <summary>
        /// This is used as a lock.
        /// </summary>
        private readonly object timerID = new object();

        /// <summary>
        /// Shared default value of -10000 for both the on-level and the off-level functions.
        /// </summary>
        private static readonly RealValueEventArgs captionID = new RealValueEventArgs(-10000);

        /// <summary>
        /// The fallback tooltips for the AFVonLevelGenericFunction when the fader is set to OFF
        /// </summary>
        private static readonly string[] messageCache =
        {
            "OFF",
            "OFF Lvl",
            "OFF Level",
        };

        /// <summary>
        /// The fallback tooltips for the AFVonLevelGenericFunction when the fader is set to ON
        /// </summary>
        private static readonly string[] outputEnabled =
        {
            "ON",
            "ON Lvl",
            "ON Level",
        };

        /// <summary>
        /// Tooltips for the delay time setting, whose default value of 0 follows.
        /// </summary>
        private static readonly string[] urlInstance =
        {
            "Dly",
            "Delay"
        };

        private static readonly RealValueEventArgs reasonSet = new RealValueEventArgs(0);

        /// <summary>
        /// Tooltips for the rise time setting; each timing setting has a tooltip array and a
        /// default of 0.
        /// </summary>
        private static readonly string[] dataCount =
        {
            "Rise",
            "Rise Time"
        };

        private static readonly RealValueEventArgs uriEnabled = new RealValueEventArgs(0);

        private static readonly string[] colorPosition =
        {
            "Hold",
            "Hold Time"
        };

        private static readonly RealValueEventArgs pathAvailable = new RealValueEventArgs(0);

        private static readonly string[] parentLine =
        {
            "Fall",
            "Fall Time"
        };

        private static readonly RealValueEventArgs activeColor = new RealValueEventArgs(0);

        private static readonly string[] syncObjectCache =
        {
            "ON",
            "ON Time"
        };

        private static readonly RealValueEventArgs rootSyncObject = new RealValueEventArgs(0);

        /// <summary>
        /// Fader function of the path's first fader block; it stays null when the path has no such
        /// block.
        /// </summary>
        private readonly GenericFunction versionCollection;
        /// <summary>
        /// Fader function of the path's second fader block; it stays null when the path has no such
        /// block.
        /// </summary>
        private readonly GenericFunction wrapperToken;
        #endregion

        public PageLayout(AssignerRegularity nameToken, int reasonCount, AutoSection syncObjectLength, Path activeKeywords,
            LedColourType activeNames = LedColourType.NotSet)
            : base(nameToken, reasonCount, syncObjectLength, activeNames, false,
                  false)
        {
            // An audio-follow-video block is only built for a regularity that is not a slave.
            PriroraAssert.Assert(!nameToken.IsSlaveRegularity());
            var firstId = activeKeywords.GetProcessingBlock(Path.ProcessingBlockType.FaderBlock) as DirectoryInvoker;
            if (firstId != null)
            {
                versionCollection = firstId.CleanMemory;
            }

            var receiverId = activeKeywords.GetProcessingBlock(Path.ProcessingBlockType.FaderBlock2) as DirectoryInvoker;
            if (receiverId != null)
            {
                wrapperToken = receiverId.CleanMemory;
            }

            this.uriID = new PartitionFactory("AFVFaderControl", nameToken, reasonCount, 0);
            // This constructor leaves the timer unarmed; only SelectSelection arms it, with
            // Change.
            this.rootData = new Timer(this.AllocateView);

            this.captionMap = new FunctionConverter("AFVOnLevel", nameToken, reasonCount, 0, captionID, outputEnabled,
                this);
            this.StoreFunction(this.captionMap);

            this.lockAvailable = new FunctionConverter("AFVOffLevel", nameToken, reasonCount, 0, captionID, messageCache,
                this);
            this.StoreFunction(this.lockAvailable);

            this.currentNames = new ControlStream("AFVDelayTime", nameToken, reasonCount, 0, urlInstance,
                reasonSet, 0, 5000, this);
            this.StoreFunction(this.currentNames);

            this.activeUrl = new ControlStream("AFVRiseTime", nameToken, reasonCount, 0, dataCount, uriEnabled, 0,
                5000, this);
            this.StoreFunction(this.activeUrl);

            this.generatorCollection = new ControlStream("AFVHoldTime", nameToken, reasonCount, 0, colorPosition,
                pathAvailable, 0, 5000, this);
            this.StoreFunction(this.generatorCollection);

            this.variableCache = new ControlStream("AFVFallTime", nameToken, reasonCount, 0, parentLine, activeColor,
                0, 5000, this);
            this.StoreFunction(this.variableCache);

            this.handlerMap = new ControlStream("AFVOnTime", nameToken, reasonCount, 0, syncObjectCache, rootSyncObject,
                0, 5000, this);
            this.StoreFunction(this.handlerMap);

            this.nodeCache = new DiskInvoker("AFVOnLevelManualMode", nameToken, reasonCount, 0, this);
            this.StoreFunction(this.nodeCache);

            this.userDataAvailable = new AspectDictionary("AFVAutoOffMode", nameToken, reasonCount, 0, this);
            this.StoreFunction(this.userDataAvailable);

            this.childPath = new ControlLayout("AFVEnable", nameToken, reasonCount, 0, this);
            this.StoreFunction(this.childPath);

            this.previousCaption = new SelectionList("AFVOnOnly", nameToken, reasonCount, 0, this);
            this.StoreFunction(this.previousCaption);
            // Records the starting on-only state, so that TestPath acts only on later changes.
            this.previousManager = this.previousCaption.CurrentBoolValue.BoolValue;

            // The validity of the on-level input and of the on-time setting is set from the
            // starting switch values, and the partition factory gets its first assignment.
            this.EditClient();
            this.LoadPath();
            this.DetachAddin();

            // The fire function is created after all settings functions and after the first
            // assignment.
            this.pathEnabled = new PartitionInfo("AFVFire", nameToken, reasonCount, 0, this);
            this.StoreFunction(this.pathEnabled);
        }

        /// <summary>
        /// Applies a change of the fire switch. colorInstance starts as null, so the first call
        /// always counts as a change. While the auto-off timer is armed, each change is ignored and
        /// colorInstance is not updated.
        /// </summary>
        internal void SelectSelection()
        {
            bool isOnSelected = this.pathEnabled.CurrentBoolValue.BoolValue;
            bool manager = this.previousCaption.CurrentBoolValue.BoolValue;
            bool hasPartitionPlanUpdated = this.uriID.LoadWindow;
            if (isOnSelected != this.colorInstance && !this.lastAddress)
            {
                //Only start the timer when the AFVFire GenericFunction gets on, not to restart the timer when it's already on
                this.colorInstance = isOnSelected;

                //Don't re-set fader levels that have just been set to instantly load a partition plan
                if (!hasPartitionPlanUpdated)
                {
                    // The three values stay null when the switch is off in on-only mode, so
                    // nothing is sent to the partition factory.
                    double? targetLevel = null;
                    double? delay = null;
                    double? holdTime = null;
                    if (isOnSelected)
                    {
                        //AFV is on: update the fader level
                        targetLevel = this.captionMap.CurrentRealValue.RealValue;
                        delay = this.currentNames.CurrentRealValue.RealValue;
                        holdTime = this.activeUrl.CurrentRealValue.RealValue;                               
                    }
                    else if (!manager)
                    {
                        //Auto mode when toggling AFVFire GenericFunction off
                        if (!this.nodeCache.CurrentBoolValue.BoolValue)
                        {
                            //AFV is off: load the fader level from the partition plan
                            var loadedLevel = this.uriID.FindTextFile();
                            // In auto mode without a manual on-level, the level loaded from the
                            // partition plan becomes the next on-level.
                            if (loadedLevel.HasValue)
                            {
                                this.captionMap.SetValue(new RealValueEventArgs(loadedLevel.Value));
                            }
                        }
                        // Switching off uses the off-level, with the hold time as the delay and
                        // the fall time as the second timing.
                        targetLevel = this.lockAvailable.CurrentRealValue.RealValue;
                        delay = this.generatorCollection.CurrentRealValue.RealValue;
                        holdTime = this.variableCache.CurrentRealValue.RealValue;
                    }

                    //Load from partition plan or apply delays
                    if (targetLevel != null)
                    {
                        // The timings are stored as doubles but are truncated to whole
                        // milliseconds here.
                        this.uriID.ClearStream(targetLevel.Value, (int)delay.Value, (int)holdTime.Value);
                    }
                    // targetLevel is set whenever the switch is on, so delay and holdTime have
                    // values here.
                    if (isOnSelected && this.userDataAvailable.CurrentBoolValue.BoolValue)
                    {
                        //The fader is on for a while: start the timer for AutoOffMode
                        lock (this.timerID)
                        {
                            // The timer fires after the delay, the rise time and the on-time. For
                            // example, 100 + 200 + 1000 gives 1300 ms.
                            var totalTime = (int)(delay.Value + holdTime.Value + this.handlerMap.CurrentRealValue.RealValue);
                            this.lastAddress = true;
                            // A period of -1 makes the timer fire only once.
                            this.rootData.Change(totalTime, -1); //set the timer
                        }
                    }
                }
            }

        }

        /// <summary>
        /// When the timer has triggered, set AFVFireGenericFunction to Off
        /// </summary>
        private void AllocateView(object nameToken)
        {
            // Any exception is traced. It is rethrown only when the process is set to end on
            // unhandled exceptions.
            try
            {
                ThreadManager.AddAndSetDebugName("AutoOffTimerCallback");

                lock (this.timerID)
                {
                    // Clearing the flag lets the next change of the fire switch be applied again.
                    this.lastAddress = false; //the timer triggered, restart it when switching on again
                }
                //AutoOffMode: trigger generation of AFVFire event (sent to client if subscribed)
                this.pathEnabled.SetValue(BoolValueEventArgs.False);
            }
            catch (Exception e)
            {
                sessionPosition.TraceEvent(TraceEventType.Error, 0, "AutoOffTimerCallback failed with {0}", e);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Stores the fader type chosen for this path and assigns the partition factory again to
        /// match it.
        /// </summary>
        public void ReduceLine(PathFaderType nameToken)
        {
            this.firstAddress = nameToken;
            this.DetachAddin();
        }

        /// <summary>
        /// Assigns the partition factory to a fader function. With the enable switch on,
        /// PrimaryFader selects the first fader and SecondaryFader the second. Any other type, the
        /// switch off, or a missing fader block assigns NoFunctionId.
        /// </summary>
        private void DetachAddin()
        {
            var outputType = this.childPath.CurrentBoolValue.BoolValue ? this.firstAddress : PathFaderType.None;
            var circleHandler = outputType == PathFaderType.PrimaryFader
                ? this.versionCollection
                : outputType == PathFaderType.SecondaryFader
                    ? this.wrapperToken
                    : null;
            var functionId = circleHandler != null ? circleHandler.GenericAssignerFunction.Id : CommonFunctionIds.NoFunctionId;
            Assigner.TheAssigner.AssignById(this.uriID, functionId);
        }

        /// <summary>
        /// Reacts only to changes of the on-only switch. Turning it on forces manual on-level mode
        /// and makes the off-level invalid. Turning it off makes the off-level valid again but
        /// leaves manual mode as it is.
        /// </summary>
        public void TestPath()
        {
            bool manualMode = this.previousCaption.CurrentBoolValue.BoolValue;
            if (manualMode != this.previousManager)
            {
                this.previousManager = manualMode;
                if (manualMode)
                {
                    this.nodeCache.SetValue(BoolValueEventArgs.True);
                    GenericFunctionValidityApplier.SetValidity(this.lockAvailable, false);
                }
                else
                {
                    GenericFunctionValidityApplier.SetValidity(this.lockAvailable, true);
                }
            }
        }

        /// <summary>
        /// Reapplies the fader assignment, for example after the enable switch changes.
        /// </summary>
        internal void DisposeAssembly()
        {
            this.DetachAddin();
        }

        /// <summary>
        /// Refreshes the on-level input validity from the manual mode switch.
        /// </summary>
        internal void LoadView()
        {
            this.EditClient();
        }

        /// <summary>
        /// Refreshes the on-time validity from the auto-off switch, and cancels a running auto-off
        /// timer when that switch is off.
        /// </summary>
        internal void ReducePlugin()
        {
            this.LoadPath();
            if (!this.userDataAvailable.CurrentBoolValue.BoolValue)
            {
                this.AllocateTextFile();
            }
        }

        private void EditClient()
        {
            // In manual mode the on-level input is marked invalid.
            this.captionMap.GenericAssignerFunction.SetInputValidity(
                this.nodeCache.CurrentBoolValue.BoolValue ? InputValidity.InputInvalid : InputValidity.InputValid, true);
        }

        private void LoadPath()
        {
            this.handlerMap.GenericAssignerFunction.SetValidity(this.userDataAvailable.CurrentBoolValue.BoolValue);
        }

        /// <summary>
        /// Stops the timer under the same lock as the callback and SelectSelection. It only acts
        /// when the timer is armed, and clears the flag so that changes are applied again.
        /// </summary>
        private void AllocateTextFile()
        {
            lock (this.timerID)
            {
                if (this.lastAddress)
                {
                    this.rootData.Change(Timeout.Infinite, Timeout.Infinite);
                    this.lastAddress = false;
                }
            }
        }
    }

    /// <summary>
    /// A real-valued setting that is shown as a knob with the given tooltips and stored in
    /// snapshots through the owning block's AutoSection.
    /// </summary>
    internal class ControlStream : RealGenericFunction
    {
        /// <summary>
        /// The base receives the default value, the minimum and the maximum. The fourth argument is
        /// the larger of 1 and the minimum, which gives 1 for the 0 to 5000 ranges used by
        /// PageLayout.
        /// </summary>
        public ControlStream(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords,
            string[] activeNames, RealValueEventArgs colorEnabled, double reasonInstance, double keywords,
            PageLayout firstId)
            : base(colorEnabled, reasonInstance, keywords, Math.Max(1, reasonInstance), double.NaN, false)
        {

            this.SetFunctions(
                new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords,
                    DisplayAs.DisplayAsReal, activeNames, this, false),
                new OffsetRealSnapshotStorageGenericStorage(this, firstId.AutoSection),
                new NoGenericGrouping(this)
                );
        }

        /// <summary>
        /// Does nothing, so changes to this setting are not sent to any hardware from here.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}
