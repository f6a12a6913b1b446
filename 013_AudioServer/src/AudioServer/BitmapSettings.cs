/*
 * Base for processing blocks that may or may not own a DSP process block and keep their routing
 * consistent either way. SortMenu asks the subclass to create the DSP through DisposeMenu, replays
 * any input routes stored in the meantime, and pushes the sample rate and function values.
 * ProcessControl copies the DSP's input routes into a stored map before the subclass releases the
 * DSP through SaveFunction. Input routes go straight to the DSP only when one exists and nothing
 * is stored; otherwise they go to the map. Output routes map an output to an input, and changes
 * are reported through three events.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace AudioServer
{
    abstract class BitmapSettings : ProcessingBlock, ControlTree
    {
        private static readonly SeverityTraceSource tracing_source = new SeverityTraceSource("AudioProcessingBlock");
        #region DSP instantiation

        /// <summary>
        /// Holds the current DSP, or null. SortMenu treats a non-null value after DisposeMenu as a
        /// successful allocation, and ProcessControl asserts that it is null again after
        /// SaveFunction.
        /// </summary>
        protected ProcessBlock messageList;
        /// <summary>
        /// Guards messageList and m_Bypasses. C# locks are reentrant, so EditContext can call
        /// ExitComponent while already holding this lock.
        /// </summary>
        protected readonly object cancelList = new object();

        /// <summary>
        /// Maps an output index to the input index whose route it mirrors. It is locked on itself,
        /// and no cancelList lock is taken while it is held, so the only nesting is cancelList then
        /// m_OutputRoutes, as in EditContext.
        /// </summary>
        private readonly Dictionary<int, int> m_OutputRoutes =
            new Dictionary<int, int>();

        /// <summary>
        /// Holds the optional in/out function created by SelectDrive. While it is null the block
        /// counts as in (see BatchBuildDialog).
        /// </summary>
        protected PathLoader windowToken;
        /// <summary>
        /// Holds stored input-to-route entries while there is no DSP or until DisableSolution
        /// replays them. Null means nothing is stored. While non-null, it overrides the DSP in both
        /// ExitComponent and ToggleConnection.
        /// </summary>
        private Dictionary<int, int> m_Bypasses;

        protected BitmapSettings(AssignerRegularity regularity, int regular, AutoSection section,
                                 LedColourType channel = default(LedColourType),
                                 bool allocateDsp=false, bool isInOutSwitchable=false)
            : base(regularity, regular, section, channel, allocateDsp, isInOutSwitchable) {
            messageList = null;
            // SortMenu runs from the base-class constructor here, so the derived DisposeMenu
            // override executes before the derived constructor body has run.
            if (allocateDsp)
            {
                SortMenu();
            }
        }

        /// <summary>
        /// Null unless the current DSP implements the interface; the cast reads messageList without
        /// taking cancelList.
        /// </summary>
        public IMeteredProcessBlock UnregisterAssembly
        {
            get { return messageList as IMeteredProcessBlock; }
        }

        public IGraphableProcessBlock PublishAssembly
        {
            get { return messageList as IGraphableProcessBlock; }
        }

        public delegate void ConfigType(BitmapSettings sender, int output);

        public event ConfigType reasonAvailable;

        protected void ExtractBuilder(int output)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot cause a null invocation.
            ConfigType handler = reasonAvailable;
            if (handler != null) handler(this, output);
        }

        public delegate void StoreEditor(BitmapSettings sender, int input);

        public event StoreEditor nodeInitialized;

        public delegate void IconProvider(BitmapSettings sender);

        public event IconProvider lastData;

        private void FireDspChanged()
        {
            IconProvider handler = lastData;
            if (handler != null) handler(this);
        }
        #endregion

        public virtual IEnumerable<PathLoader> LoadDisk()
        {
            if (windowToken != null)
                yield return windowToken;
        }

        protected void SelectDrive(String name, bool def = true, PathLoader.OptionsHelper helper = PathLoader.OptionsHelper.reasonCount, string[] synonyms = null)
        {
            // The assignment inside the call both replaces windowToken and registers the new
            // PathLoader. The refresh then pushes its initial value out.
            StoreFunction(windowToken = new PathLoader(name, Regularity, Regular, 0, def, this, helper, synonyms));
            windowToken.RefreshHardware();
        }
        /**
         * Passes the current sample rate to the DSP and refreshes all generic functions.
         */
        public void ReducePartition()
        {
            // Only DSPs implementing ISampleRateAwareProcess receive the rate, but every generic
            // function is refreshed regardless.
            var sri = messageList as ISampleRateAwareProcess;
            if (sri != null)
                sri.SampleRate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();

            foreach (var fn in AllGenericFunctions)
                fn.RefreshHardware();
        }

        /// <summary>
        /// Reports whether a DSP is attached, reading the field without taking the lock.
        /// </summary>
        public bool LoadMenuItem()
        {
            return messageList != null;
        }

        public bool SortMenu()
        {
            ProcessBlock dsp;
            lock (cancelList)
            {
                // A DSP is created only when none exists. Repeated calls therefore keep the
                // current DSP and simply re-run the set-up and notifications.
                if (messageList == null)
                {
                    DisposeMenu();
                    // Stored routes are replayed only if DisposeMenu actually produced a DSP;
                    // otherwise m_Bypasses stays in place for a later attempt.
                    if (messageList != null)
                    {
                        DisableSolution();
                    }
                }
                // The DSP is captured under the lock, and the I/O check and sample-rate push below
                // use this local copy outside the lock.
                dsp = messageList;
            }
            bool isDspAllocated = dsp != null;
            if (isDspAllocated)
            {    
                                                // If the new block has fewer I/Os than we need then we can't
                                                // route all our inputs/outputs...
                if ((NumInputs > dsp.NumInputs) || (NumOutputs > dsp.NumOutputs))
                {
                    // This only asserts; the DSP is kept and set up anyway. For example, a block
                    // needing 2 inputs that is given a 1-input DSP trips the assert and carries
                    // on.
                    PriroraAssert.Assert(false, "AudioProcessingBlock.AllocateDsp: '"
                                            + this + "' allocated DSP with "
                                            + dsp.NumInputs + " in/"
                                            + dsp.NumOutputs + " out, needs "
                                            + NumInputs + "/" + NumOutputs);
                }
                ReducePartition();
            }
            // Reflect all our outputs on the outside world.
            for (int output = 0; output < NumOutputs; ++output)
                ExtractBuilder(output);
            // Outputs and the DSP-changed event are notified even when no DSP could be created, so
            // listeners re-read routes from the stored map or get silence.
            FireDspChanged();
            return isDspAllocated;
        }


        public void ProcessControl()
        {
            lock (cancelList)
            {
                if (messageList != null)
                {
                    // Routes are captured before SaveFunction releases the DSP, so the stored map
                    // can answer route queries meanwhile and can be replayed by the next SortMenu.
                    StoreDspRoutes();
                    SaveFunction();
                }
            }

            // Reflect all our outputs on the outside world.
            for (int output = 0; output < NumOutputs; ++output)
                ExtractBuilder(output);
            FireDspChanged();

            // Checked only after the notifications have been sent; SaveFunction must have cleared
            // messageList.
            PriroraAssert.Assert(messageList == null, "AudioProcessingBlock.DeallocateDsp deallocated but block isn't null");
        }

        /// <summary>
        /// Writes every stored route into the DSP and drops the map, after which ToggleConnection
        /// writes to the DSP directly again. With no DSP attached it only logs an error.
        /// </summary>
        protected virtual void DisableSolution()
        {
            lock (cancelList)
            {
                if (messageList != null)
                {
                    if (m_Bypasses != null)
                    {

                        foreach (var route in m_Bypasses)
                            messageList.SetInputRoute(route.Key, route.Value);

                        m_Bypasses = null;
                    }
                }
                else
                {
                    tracing_source.TraceEvent(TraceEventType.Error, 0, "MoveStoredRoutesToDsp called, but block has no DSP.");
                }
            }
        }

        private void StoreDspRoutes()
        {
            lock (cancelList)
            {
                if (messageList != null)
                {
                    // Inputs the DSP has get their stored entries overwritten with its current
                    // routes, while existing entries for inputs beyond its count are kept.
                    if (m_Bypasses == null) m_Bypasses = new Dictionary<int, int>();

                    for (int inp = 0; inp < messageList.NumInputs; ++inp)
                        m_Bypasses[inp] = messageList.GetInputRoute(inp);
                }
                else
                {
                    tracing_source.TraceEvent(TraceEventType.Error, 0, "MoveStoredRoutesToDsp called, but block has no DSP.");
                }
            }
        }

        #region DSP connections

        /// <summary>
        /// Records that the output mirrors input sink, replacing any earlier mapping, then notifies
        /// that output's listeners outside the lock.
        /// </summary>
        public void EditMenu(int output, int sink)
        {
            lock (m_OutputRoutes)
            {
                m_OutputRoutes[output] = sink;
            }
            ExtractBuilder(output);
        }

        public void FindXmlFile(int output)
        {
            lock (m_OutputRoutes)
            {
                // Removing an output that has no mapping is harmless, and listeners are notified
                // either way.
                m_OutputRoutes.Remove(output);
            }
            ExtractBuilder(output);
        }

        public bool JoinForm(int output)
        {
            lock (m_OutputRoutes)
            {
                return m_OutputRoutes.ContainsKey(output);
            }
        }
        /// <summary>
        /// Changes the input routing.  If no DSP is connected, the switch matrix index is stored
        /// and applied once a DSP is available.  Returns 'false' only if the input is invalid.
        /// </summary>
        public bool ToggleConnection(int route, int input = 0)
        {
            // The valid range is 0..NumInputs-1; with the default NumInputs of 1, only input 0 is
            // accepted.
            if ((input < 0) || (input >= NumInputs))
            {
                PriroraAssert.Assert(false, "AudioProcessingBlock.SetInputRoute called with invalid input " + input + " (valid range 0.." + (NumInputs - 1) + ")");
                return false;
            }

            bool notify = false;
            lock(cancelList)
            {
                // The DSP is written directly only when nothing is stored, so a pending map stays
                // the single source of routes until DisableSolution replays it.
                if ((messageList != null) && (m_Bypasses == null))
                {
                    int oldSource = messageList.GetInputRoute(input);
                    if (route != oldSource)
                    {
                        messageList.SetInputRoute(input, route);
                        notify = true;
                    }
                }
                else
                {
                    if (m_Bypasses == null) m_Bypasses = new Dictionary<int, int>();

                    // On the stored path this counts as a change when the input had no entry or
                    // held a different route.
                    notify = !m_Bypasses.ContainsKey(input) || (m_Bypasses[input] != route);
                    m_Bypasses[input] = route;
                }
            }
            if (notify)
            {
                StoreEditor handler = nodeInitialized;
                if (handler != null) handler(this, input);
                
                // We also need to tell the processing block input listeners that their source may have
                // been altered...
                List<int> affectedOutputRoutes;
                lock (m_OutputRoutes)
                {
                    // Outputs mirroring this input are collected under the lock and notified after
                    // it is released. For example, with mappings 0→1 and 2→1, changing input 1
                    // notifies outputs 0 and 2.
                    affectedOutputRoutes = m_OutputRoutes.Where(m => m.Value == input).Select(m => m.Key).ToList();
                }
                foreach(int output in affectedOutputRoutes)
                    ExtractBuilder(output);
            }
            // Returns true for any valid input, whether or not the route changed.
            return true;
        }

        public bool ExitComponent(out int route, int input)
        {
            // Preset to SILENCE so the failure path also yields silence.
            route = FixedRoutes.SILENCE;
            if ((input < 0) || (input >= NumInputs))
            {
                PriroraAssert.Assert(false, "AudioProcessingBlock.GetInputRoute called with invalid input " + input + " (valid range 0.." + (NumInputs - 1) + ")");
                return false;
            }

            lock (cancelList)
            {
                // A stored map takes precedence over the DSP, even for inputs it has no entry for.
                if (m_Bypasses != null)
                {
                    if (m_Bypasses.TryGetValue(input, out route))
                        return true;

                    // TryGetValue sets route to 0 on a miss, so SILENCE must be restored here.
                    route = FixedRoutes.SILENCE;
                    return true;
                }

                // With neither a stored map nor a DSP, route stays SILENCE.
                if (messageList != null)
                    route = messageList.GetInputRoute(input);
            }

            return true;
        }

        /// <summary>
        /// Gets the switch matrix index feeding the given output, whether or not a DSP is connected.
        /// Returns 'false' only if the output is invalid.
        /// </summary>
        public bool EditContext(out int route, int output)
        {
            route = FixedRoutes.SILENCE;
            if ((output < 0) || (output >= NumOutputs))
            {
                PriroraAssert.Assert(false, "AudioProcessingBlock.GetDspOutputSlot called with invalid input " + output + " (valid range 0.." + (NumOutputs - 1) + ")");
                return false;
            }

            lock (cancelList)
            {
                bool haveOutputRoute;
                int o;
                lock (m_OutputRoutes)
                {
                    // An output mapped with EditMenu reports the route of its mapped input rather
                    // than the DSP's own output slot.
                    haveOutputRoute = m_OutputRoutes.TryGetValue(output, out o);
                }
                if (haveOutputRoute)
                {
                    // ExitComponent fails only when the mapped input lies outside 0..NumInputs-1.
                    // That case is logged, and silence is returned.
                    if (ExitComponent(out route, o))
                        return true;

                    tracing_source.TraceEvent(TraceEventType.Error, 0, "GetDspOutputSlot in bypass mode, but failed to find slot for bypass input {0}", o);
                    route = FixedRoutes.SILENCE;
                    return true;
                }

                if (messageList != null)
                {
                    route = messageList.GetOutputSlot(output);
                }
                else
                {
                    route = FixedRoutes.SILENCE;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the delay line group of the connected DSP.  Returns 'false' and -1 if there is no DSP.
        /// </summary>
        public bool InsertDeployment(out int delayLineGroup)
        {
            delayLineGroup = -1;
            lock (cancelList)
            {
                if (messageList != null)
                {
                    delayLineGroup = messageList.Num;
                    return true;
                }
            }

            return false;
        }

        #endregion


        #region ProcessingBlock Methods (IOState, InState and Hardware Ins/Out, and GenericFunction call through)

        public virtual void UpdateActivator(){
            // Does nothing without a DSP. A DSP that is not IInOutProcess only produces an error
            // trace.
            lock (cancelList) {
                if (messageList == null)
                    return;
                var ps = messageList as IInOutProcess;
                if (ps == null)
                    tracing_source.TraceEvent(TraceEventType.Error, 0, "UpdateIn() called for {0} \"{1} {2}\", but DSP processing isn't In/Out switchable", this.GetType(),Regularity, Regular);
                else {
                    bool value = BatchBuildDialog();
                    ps.InState = value;
                    tracing_source.TraceEvent(TraceEventType.Verbose, 0, "UpdateIn() called for {0} \"{1} {2}\". Written value {3}", this.GetType(), Regularity, Regular, value);
                }
            }
        }

        public bool BatchBuildDialog()
        {
            // True when there is no in/out function, so such blocks are always in; otherwise it
            // follows that function's current bool value.
            return (windowToken == null) || windowToken.CurrentBoolValue.BoolValue;
        }

        /// <summary>
        /// Defaults to one output and one input; overrides change the range checks, notification
        /// loops and the SortMenu I/O check.
        /// </summary>
        public virtual int NumOutputs
        {
            get { return 1; }
        }

        public virtual int NumInputs
        {
            get { return 1; }
        }
        #endregion

        /// <summary>
        /// SortMenu calls DisposeMenu under cancelList to create the DSP. ProcessControl calls
        /// SaveFunction under cancelList after storing routes, then asserts the DSP is gone.
        /// </summary>
        protected abstract void DisposeMenu();
        protected abstract void SaveFunction();
    }
}
