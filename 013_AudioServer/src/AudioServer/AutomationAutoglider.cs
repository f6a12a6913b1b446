/*
 * Runs a background thread that moves automated entities gradually from their current value to a
 * newly written target over a configured number of frames. AddGlide queues entities, and each pass
 * of GlideThread is woken through the _start event. A pass advances every glide in progress by the
 * frames elapsed, writes the interpolated value as a glide event, and sends a release event when a
 * glide completes. Frames are counted from the automation player's frame count, with a timer
 * standing in as one frame when no new frame starts within GlideTimerPeriod milliseconds. A
 * backwards frame jump, a release request or disabled automation drops every glide.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AudioServer.Automation;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Used by the AutomationManager to manage glides on the automation.
    /// </summary>
    class AutomationAutoglider
    {
        static readonly SeverityTraceSource Ss = new SeverityTraceSource("AutomationAutoglider", SourceLevels.Warning);

        // This is the class which encapsulates all the datastructures which will 
        // be used to automate a function.
        class GlideData
        {
            /// <summary>
            /// The scaler must be stored before SetGlideValues runs, since that method reads it
            /// through ValueScaler; a new glide starts with no frames processed.
            /// </summary>
            public GlideData(
                IScalesRealFunctionValues valueScaler,
                double valueToScaleFrom,
                double valueToScaleTo,
                int numFramesToGlide)
            {
                _valueScaler = valueScaler;
                SetGlideValues(valueToScaleFrom, valueToScaleTo);
                GlideNumFrames = numFramesToGlide;
                GlideFramesProcessed = 0;
            }

            public double GlideStartValue { get; private set; }
            public double GlideEndValue { get; private set; }

            // This one is the value you'll get if you call the function directly.
            public double FunctionEndValue { get; private set; }
            /// <summary>
            /// Frames the glide spans from GlideStartValue; this shrinks when GlideThread retargets
            /// the glide part way through.
            /// </summary>
            public int GlideNumFrames { get; set; }
            public int GlideFramesProcessed { get; set; }

            public IScalesRealFunctionValues ValueScaler
            {
                get { return _valueScaler; }
            }

            /// <summary>
            /// Taken from the raw function values passed to SetGlideValues, not the scaler's start
            /// and end values; GlideThread uses it to decide whether the glide has already passed a
            /// moved target.
            /// </summary>
            public bool IncreasingGlide { get; private set; }
            private readonly IScalesRealFunctionValues _valueScaler;

            /// <summary>
            /// Asks the scaler for the start and end values that ScaleValue later interpolates
            /// between, and records the raw target so that GlideThread can detect a later change of
            /// target.
            /// </summary>
            public void SetGlideValues(double valueToScaleFrom, double valueToScaleTo)
            {
                double startValue;
                double endValue;
                ValueScaler.GetGlideInitialAndFinalValues(valueToScaleFrom, valueToScaleTo, out startValue, out endValue);
                GlideStartValue = startValue;
                GlideEndValue = endValue;
                FunctionEndValue = valueToScaleTo;
                IncreasingGlide = valueToScaleTo > valueToScaleFrom;
            }
        }

        /// <summary>
        /// Only GlideThread changes this dictionary, and each change is made under a lock on it, so
        /// DumpActiveGlides can enumerate it under the same lock while GlideThread enumerates it
        /// unlocked.
        /// </summary>
        private readonly Dictionary<AutomatedEntity, GlideData> _glidesInProgress = new Dictionary<AutomatedEntity, GlideData>();
        /// <summary>
        /// Entities queued by AddGlide; GlideThread swaps in a fresh set on each pass, so the field
        /// is not readonly.
        /// </summary>
        private HashSet<AutomatedEntity> _functionsToActOn = new HashSet<AutomatedEntity>();
        private readonly AutomationSystem _automator;

        /// <summary>
        /// Set by the timer callback and cleared by GlideThread, which counts it as one frame of
        /// glide progress.
        /// </summary>
        private bool _processingFrameWhenBuildingGlides; 

        private int _glideTimeInFrames; 
        /// <summary>
        /// Timer period in milliseconds, or -1 to stop the timer; RestartGenTimer applies it.
        /// </summary>
        private int _genTimerPeriod = -1;
        private bool _releaseAllGlides;

        private const int GlideTimerPeriod = 62;

        public AutomationAutoglider(AutomationSystem auto, CmdLevel cmdLevel)
        {
            _automator = auto;
            var config = _automator.ConfigFunctions;
            config.AutoglideEnabledFunction.AutoglideEnabledChanged += OnGlideEnabledChanged;
            _glideEnabled = config.AutoglideEnabledFunction.AutoglideEnabled;
      
            config.AutoglideGlideTimeFunction.GlideTimeChanged  += OnGlideTimeChanged;
            _glideTimeInFrames = config.AutoglideGlideTimeFunction.GlideTime;

            var t = new Thread(GlideThread) { IsBackground = true, Name="Automation Autoglide Thread"};
            ThreadManager.Add(t);
            t.Start();

            // Every new frame both wakes GlideThread and restarts the timer countdown, so the
            // timer fires only after GlideTimerPeriod milliseconds pass without a new frame.
            _automator.AutomationPlayer.firstId += OnNewFrameStarting;
            // Created with no due time, so the timer stays idle until SetGenTimerEnabled gives it
            // a period.
            _genTimer = new System.Threading.Timer(StartFrameGenCallback);
            SetupCommandInterpreter(cmdLevel);
        }

        private void OnGlideEnabledChanged(object sender, System.EventArgs eventArgs)
        {
            _glideEnabled = _automator.ConfigFunctions.AutoglideEnabledFunction.AutoglideEnabled;
        }

        private void OnGlideTimeChanged(object sender, System.EventArgs eventArgs)
        {
            _glideTimeInFrames = _automator.ConfigFunctions.AutoglideGlideTimeFunction.GlideTime;
        }

        private void OnNewFrameStarting(object sender, System.EventArgs eventArgs)
        {
            RestartGenTimer();
            _start.Set();
        }

        private void SetGenTimerEnabled(bool enabled)
        {
            if (enabled)
                _genTimerPeriod = GlideTimerPeriod;
            else
                _genTimerPeriod = -1;
            RestartGenTimer();
        }

        private void RestartGenTimer()
        {
            int period = _genTimerPeriod;
            // Passing the same value as due time and period re-arms the timer and restarts its
            // countdown; with -1 both are infinite and the timer stops.
            _genTimer.Change(period, period);
        }

        private void StartFrameGenCallback(object obj)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("FrameCountBackupTimerCallback");

                // Marks this wake-up as a timer tick rather than a frame start, so GlideThread
                // advances glides by one frame.
                _processingFrameWhenBuildingGlides = true;
                _start.Set();
            }
            catch (System.Exception e)
            {
                Ss.TraceEvent(TraceEventType.Error, 0, "FrameCountBackupTimerCallback: Failed with {0}", e);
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
        /// An entity can glide only while autoglide is enabled and the entity supplies a value
        /// scaler, which GlideData needs for interpolation.
        /// </summary>
        public bool ShouldBeGliding(AutomatedEntity k)
        {
            return _glideEnabled && (k.GetValueScaler() != null);
        }

        public void AddGlide(AutomatedEntity k)
        {
            lock (_functionsToActOn)
            {
                _functionsToActOn.Add(k);
                _start.Set();
            }
            _start.Set();
        }
        /// <summary>
        /// Wakes GlideThread to drop every glide when automation is off; GlideThread also checks
        /// AutomationEnabled itself on each pass.
        /// </summary>
        public void ReleaseGlidesIfAutomationDisabled()
        {
            if (!_automator.AutomationEnabled)
                ReleaseAllGlides();
        }

        private void ReleaseAllGlides()
        {
            _releaseAllGlides = true;
            _start.Set();
        }

        private void GlideThread()
        {
            ThreadManager.Add((string)null);
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                // Because of the short sleep before waiting, signals raised in the meantime
                // collapse into one pass, since the AutoResetEvent holds only a single set state.
                System.Threading.Thread.Sleep(5);

                _start.WaitOne();
                bool genTimerEnabledLocal;
                int currentFrame;
                bool automationEnabled;
                bool releaseAllGlides;
                int framesToGlide;
                bool genGeneratedThisCycle;

                bool previouslyHadGlides;

                try
                {
                    genTimerEnabledLocal = _processingFrameWhenBuildingGlides;
                    currentFrame = _automator.CurrentFrameCount;
                    automationEnabled = _automator.AutomationEnabled;
                    releaseAllGlides = _releaseAllGlides || !automationEnabled;

                    framesToGlide = 0;
                    // Kept so that the timer is switched only when the glide set goes from empty
                    // to non-empty or back.
                    previouslyHadGlides = _glidesInProgress.Count > 0;

                    // A timer tick counts as one frame and flags that the next real frame advance
                    // was already covered.
                    if (genTimerEnabledLocal)
                    {
                        framesToGlide = 1;
                        _processingFrameWhenBuildingGlides = false;
                        _startedNewProcessingBlock = true;
                    }

                    if (currentFrame != _currentFrameCountLocal)
                    {
                        // A forward advance normally adds the frame difference, e.g. frames 100 to
                        // 103 advance glides by 3. After a timer tick, the first real advance adds
                        // nothing. The local count starts far below any real count, but no glide
                        // exists before the first pass ends, so that first large difference moves
                        // nothing.
                        if (currentFrame > _currentFrameCountLocal)
                        {
                            framesToGlide = _startedNewProcessingBlock
                                ? 0
                                : (currentFrame - _currentFrameCountLocal);
                        }
                        else
                        {
                            // The frame count went backwards, so every glide is dropped.
                            releaseAllGlides = true;
                        }
                        _currentFrameCountLocal = currentFrame;
                        _startedNewProcessingBlock = false;
                    }

                    if (releaseAllGlides)
                    {
                        _releaseAllGlides = false;

                        // Glides dropped here get no release event.
                        lock (_glidesInProgress) _glidesInProgress.Clear();
                    }
                    else if (framesToGlide > 0)
                    {
                        // Entities are collected and removed after the loop because the dictionary
                        // can't change while it is enumerated.
                        var glidesToRelease = new List<AutomatedEntity>();
                        foreach (var pair in _glidesInProgress)
                        {
                            // Work out where we are in the glide, convert to the assigned
                            // value, write that value in.

                            var af = pair.Key;
                            // An entity that is no longer autogliding is removed without a release
                            // event.
                            if (!af.Autogliding)
                            {
                                glidesToRelease.Add(af);
                                continue;
                            }

                            var gliData = pair.Value;
                            // Progress accumulates the frames elapsed; reaching GlideNumFrames
                            // ends the glide without writing a further glide value.
                            int framesProcessed = gliData.GlideFramesProcessed = gliData.GlideFramesProcessed + framesToGlide;

                            bool shouldStopGlide = false;
                            
                            // just in case we're off the end of the function glide
                            if (framesProcessed >= gliData.GlideNumFrames)
                            {
                                shouldStopGlide = true;
                            } else 
                            {
                                var scaler = gliData.ValueScaler;
                                var startValue = gliData.GlideStartValue;
                                var endValue = gliData.GlideEndValue;
                                // Proportion is in the range [0,1); for example, 10 of 40 frames
                                // passes 0.25 to ScaleValue.
                                var propOfGlideDone = framesProcessed / (double)gliData.GlideNumFrames;

                                var val = scaler.ScaleValue(startValue, endValue, propOfGlideDone);

                                af.AddGlideEvent(new RealValueEventArgs(val));

                                // ListMemory is read as the target the function now holds; if it
                                // differs from the recorded target, the target moved during the
                                // glide.
                                var valNow = af.ListMemory() as RealValueEventArgs;
                                double? actualEndValue = valNow?.RealValue;
                                var functionEndValue = gliData.FunctionEndValue;
                                if (actualEndValue != functionEndValue)
                                {
                                    // If the interpolated value has already reached or passed the
                                    // new target in the glide's direction, the glide ends.
                                    if (gliData.IncreasingGlide && val >= actualEndValue
                                        || !gliData.IncreasingGlide && val <= actualEndValue)
                                        shouldStopGlide = true;
                                    else
                                    {
                                        // Otherwise the glide restarts from the current value
                                        // toward the new target over the frames left; for example,
                                        // 10 of 40 processed leaves a 30-frame glide.
                                        gliData.GlideNumFrames -= framesProcessed;
                                        gliData.GlideFramesProcessed = 0;
                                        gliData.SetGlideValues(val, actualEndValue.Value);
                                    }
                                }
                            }

                            if (shouldStopGlide)
                            {
                                // Glides that run their full length or pass a moved target get a
                                // release event before removal.
                                af.AddReleaseEvent();
                                glidesToRelease.Add(af);
                            }
                        }
                        foreach (var toKill in glidesToRelease)
                        {
                            lock (_glidesInProgress) _glidesInProgress.Remove(toKill);
                        }
                    }

                    lock (_functionsToActOn)
                    {
                        if (_functionsToActOn.Count > 0)
                        {
                            // Takes the queued entities and leaves an empty set for later AddGlide
                            // calls.
                            var k = System.Threading.Interlocked.Exchange(ref _functionsToActOn, new HashSet<AutomatedEntity>());
                            // While glides are being released, queued entities are discarded
                            // without gliding.
                            if (!releaseAllGlides)
                            {
                                foreach (var toAdd in k)
                                {
                                    // The glide runs from the value currently in effect to the
                                    // value held in the function's memory, and both must be reals.
                                    double? from = (toAdd.GetCurrentUngroupedValue() as RealValueEventArgs)?.RealValue;
                                    double? end = (toAdd.ListMemory() as RealValueEventArgs)?.RealValue;
                                    var scaler = toAdd.GetValueScaler();
                                    if (scaler == null)
                                        PriroraAssert.Assert(false, "AutomationAutoglider can't add " + toAdd + " as no value scaler found");
                                    if (from.HasValue && end.HasValue)
                                    {
                                        var data = new GlideData(scaler, from.Value, end.Value, _glideTimeInFrames);
                                        // Equal scaled start and end leave nothing to glide, so
                                        // the entity is released at once. Otherwise any existing
                                        // glide for the entity is replaced, restarting from the
                                        // current value with the full glide time.
                                        if (data.GlideStartValue == data.GlideEndValue)
                                            toAdd.AddReleaseEvent();
                                        else
                                            lock (_glidesInProgress) _glidesInProgress[toAdd] = data;
                                    }
                                    else
                                        PriroraAssert.Assert(false, "AutomationAutoglider can't add " + toAdd + " as values aren't Reals");

                                }
                            }
                        }
                    }
                    
                    // The timer runs only while glides exist, so it can drive their progress when
                    // frames stop arriving.
                    genGeneratedThisCycle = _glidesInProgress.Count > 0;
                    if (previouslyHadGlides != genGeneratedThisCycle)
                        SetGenTimerEnabled(genGeneratedThisCycle);
                }
                catch (System.Exception e)
                {
                    // When the exception is not rethrown, the loop carries on with the next
                    // wake-up.
                    Ss.TraceEvent(TraceEventType.Error, 0, "Exception in Automation GlideThread: {0}", e);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }
        }

        private void SetupCommandInterpreter(CmdLevel cl)
        {
            // Adds two diagnostic commands: one shows settings and the glide count, the other
            // lists gliding entities.
            var glideCmdLevel = new CmdLevel("AutoGLide", "Autoglide diagnostics")
                .AddCmd(new Cmd("SHOwglideinfo", "Shows overall setup/state info for the Autoglide.", PrintGlideConfig))
                .AddCmd(new Cmd("LIStglidingfunctions", "[showGlideData] Lists all AutomatedEntities which are currently gliding, optionally showing data about the glides.", DumpActiveGlides));
            cl.AddCmd(glideCmdLevel);
        }

        private void PrintGlideConfig()
        {
            // Read without the lock, so the count may be a moment out of date.
            var activeGlides = _glidesInProgress.Count;
            Console.WriteLine("Glide {0}, Automation {1}, Glide Time {2} frames.",
                _glideEnabled ? "enabled" : "disabled", 
                _automator.AutomationEnabled ? "enabled" : "disabled",
                _glideTimeInFrames);
        
            Console.WriteLine("{0} glide(s) currently active", activeGlides);
        }

        private void DumpActiveGlides()
        {
            // The optional boolean argument is read only if more input remains on the command
            // line.
            var moreDetail = !Singleton<Interp>.Instance.EndOfLine() && Singleton<Interp>.Instance.GetBoolean();
            Console.WriteLine("All objects currently gliding:");
            lock (_glidesInProgress)
            foreach (var k in _glidesInProgress)
            {
                var autoBlock = k.Key;
                Console.WriteLine(" {0}", autoBlock);
                if (moreDetail)
                {
                    var glideData = k.Value;
                    Console.WriteLine(
                        "   from {0} to {1} (func value {2}), {3} of {4} frames, Autogliding {5}",
                        glideData.GlideStartValue,
                        glideData.GlideEndValue,
                        glideData.FunctionEndValue,
                        glideData.GlideFramesProcessed,
                        glideData.GlideNumFrames,
                        autoBlock.Autogliding);
                }
            }
        }

        /// <summary>
        /// The last frame count GlideThread acted on; it starts far below any real count.
        /// </summary>
        private int _currentFrameCountLocal = -1073741824;
        /// <summary>
        /// True from a timer tick until the next real frame advance, which then adds no frames.
        /// </summary>
        private bool _startedNewProcessingBlock;
        private bool _glideEnabled;
        /// <summary>
        /// Wakes GlideThread; it is set by frame starts, timer ticks, AddGlide and release
        /// requests.
        /// </summary>
        private readonly System.Threading.AutoResetEvent _start = new AutoResetEvent(false);
        private readonly System.Threading.Timer _genTimer;
    }
}
