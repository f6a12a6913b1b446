/*
 * Connects a set of dial and switch controls to a PingPongDelayProcess and converts each control's
 * value into the units that processor's properties take. The constructor builds one control object
 * per parameter, and each control holds a reference back to this instance. When a control's
 * hardware update fires, it calls the matching public method here. That method reads the control's
 * current value under the cancelList lock, scales it and writes it to TestDomain. The processor is
 * taken from AddCommand.PingPongDelays in DisposeMenu and handed back in SaveFunction; while
 * TestDomain is null every update method does nothing, and a sample-rate change re-runs the
 * delay-time conversion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes.Enums;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer {
    internal class DirectoryManager : BitmapSettings, OutlineQueue, MethodService  {
        /// <summary>
        /// Verbose trace source shared by this class and the control classes that call into it;
        /// each update method logs the dial value it read and the value it wrote.
        /// </summary>
        public static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("PingPongDelay");

        private readonly ToolboxOptions optionsInstanceAndreasonCount;
        /// <summary>
        /// Delay-time part; unlike the others it is not passed to StoreFunction and is exposed
        /// instead through MethodService.ConnectSelection, and ExitPlugin reads its SearchNode.
        /// </summary>
        private readonly ConfigQueue        parentSession;
        private readonly ViewEditor         valuesAndreasonCount;
        private readonly CommandContext     colorInitializedAndreasonCount;
        private readonly PluginScope        childUri;
        private readonly DockingPaneTable   firstLineAndreasonCount;


        /// <summary>
        /// Passes LedColourType.Pink and two false flags to the base, then creates the parts; each
        /// part receives this instance so its hardware update can call back into the methods below.
        /// </summary>
        public DirectoryManager(AssignerRegularity nameToken, int reasonCount, AutoSection syncObjectLength)
            : base(nameToken, reasonCount, syncObjectLength, LedColourType.Pink, false, false) {

            #region Create parts

            this.StoreFunction(this.optionsInstanceAndreasonCount = new ToolboxOptions("PingPongDelayMix", nameToken, reasonCount, 0, this)); 
            // ConfigQueue receives this instance twice, in two separate parameters, together with
            // its own setting names for delay time, tempo link, DSP delay time and note value.
            this.parentSession = new ConfigQueue(nameToken, reasonCount, 0, this, this, "PingPongDelayDelayTime", 1000, 1, 2500,
                                                 "PingPongDelayTempoLink", false, "PingPongDelayDspDelayTime", "PingPongDelayNoteValue",
                                                 NoteValueUtilities.DefaultNoteValue, false, null);
            this.StoreFunction(this.valuesAndreasonCount   = new ViewEditor  ("PingPongDelayDelayTimeOffset",    nameToken, reasonCount, 0, this));
            this.StoreFunction(this.colorInitializedAndreasonCount = new CommandContext("PingPongDelayFeedback",          nameToken, reasonCount, 0, this));
            this.StoreFunction(this.childUri           = new PluginScope("PingPongDelayWidth",             nameToken, reasonCount, 0, this));
            this.StoreFunction(this.firstLineAndreasonCount  = new DockingPaneTable("PingPongDelayLRFlip",           nameToken, reasonCount, 0, this));
                        
            this.SelectDrive("PingPongDelayIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);

            this.AddResetFunction("PingPongDelayReset");

            #endregion

            #region Events

            // Any change of the current sample rate re-runs the delay conversion, because the
            // value written to DelayTime depends on the rate.
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += EnableFile;

            #endregion
        }
              
        /// <summary>
        /// Yields only the delay-time part, the one control the constructor does not register with
        /// StoreFunction.
        /// </summary>
        IEnumerable<FormResolver> MethodService.ConnectSelection {
            get {
                yield return this.parentSession;
            }
        }
        
        /// <summary>
        /// Typed view of the inherited messageList: the as cast yields null when that field is null
        /// or holds another type, and every update method then returns without writing anything.
        /// </summary>
        public PingPongDelayProcess TestDomain {
            get {
                return this.messageList as PingPongDelayProcess;
            }

            set {
                this.messageList = value;
            }
        }

        private void EditToolbar() {                                                                       
        }
                
        public override int NumOutputs {
            get { return 2; }
        }
        public override int NumInputs {
            get { return 2; }
        }

        /// <summary>
        /// Takes a processor from AddCommand.PingPongDelays under the cancelList lock, so no update
        /// method can read TestDomain while it is being replaced.
        /// </summary>
        protected override void DisposeMenu() {
            lock (this.cancelList) {
                this.TestDomain = AddCommand.PingPongDelays.Allocate();
            }
        }

        /// <summary>
        /// Hands the processor back, if there is one, and clears the reference inside one lock, so
        /// an update method holding the same lock never writes to a freed processor; a second call
        /// finds null and only clears again.
        /// </summary>
        protected override void SaveFunction() {
            lock (this.cancelList) {
                if (this.TestDomain != null) {
                    AddCommand.PingPongDelays.Free(this.TestDomain);
                }

                this.TestDomain = null;
            }
        }

		#region Events
        /// <summary>
        /// Sample-rate ValueChanged handler; both arguments are ignored and the delay time is
        /// recomputed from the new rate.
        /// </summary>
        private void EnableFile(object nameToken, EventArgs reasonCount) {
            this.ExitPlugin();
        }

		/// <summary>
		/// Reads the rate from the global settings viewer on every call instead of caching it, so
		/// ExitPlugin uses the rate in effect when it runs.
		/// </summary>
		protected double TestProcess() {
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
		}

		#endregion
              
        #region Hardware Control 

        #region Mix Control
        /// <summary>
        /// Called from the mix control's hardware update; the 0 to 100 dial is divided by 100, so a
        /// dial at 75 writes Mix = 0.75.
        /// </summary>
        public void RebuildPartition() {

            lock (this.cancelList) {
                if (this.TestDomain != null) {
                    double dRealDialValue = this.optionsInstanceAndreasonCount.CurrentRealValue.RealValue;

                    // DSP mix is 0 (minimum) to 1.0 (maximum)
                    float dDspMixValue = (float)(dRealDialValue / 100.0);

                    this.TestDomain.Mix = dDspMixValue;


                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                        "PingPongDelayProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP value Mix={3}",
                                        this.Regularity, this.Regular, dRealDialValue, dDspMixValue);
                }
            }
        }
		#endregion 

        #region Delay
        /// <summary>
        /// Explicit OutlineQueue entry point; the integer argument is ignored and the same
        /// conversion runs as for a sample-rate change.
        /// </summary>
        void OutlineQueue.ExitPlugin (int nameToken) {
            this.ExitPlugin();
        }

        public void ExitPlugin() {
            lock (this.cancelList) {
                if (this.TestDomain != null) {
                    double dSampleRate = this.TestProcess();
                    double dDialDelayTimeMs = this.parentSession.SearchNode;

                    // Milliseconds times 0.001 gives seconds, and times the sample rate gives a
                    // sample count, which is the value written to DelayTime; for example 1000 ms
                    // at 48000 Hz gives 0.001 × 1000 × 48000 = 48000.
                    float eSeconds = (float)(0.001 * dDialDelayTimeMs * dSampleRate);
                    this.TestDomain.DelayTime = eSeconds;


                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                        "PingPongDelayProcessingBlock.UpdateDelayTime() called for \"{0} {1}\". GUI value {2}, written DSP value DelayTime={3}",
                                        this.Regularity, this.Regular, dDialDelayTimeMs, eSeconds);
                }
            }

        }
		#endregion
        
        #region Delay offset
        
        /// <summary>
        /// Called for the delay-offset control; the dial value is divided by 100, so 25 becomes
        /// DelayTimeOffset = 0.25.
        /// </summary>
        public void SavePackage() {
            lock (this.cancelList) {
                if (this.TestDomain != null) {
                    double dRealDialValue = this.valuesAndreasonCount.CurrentRealValue.RealValue;

                    float dDspMixValue = (float)(dRealDialValue / 100.0);
                    this.TestDomain.DelayTimeOffset = dDspMixValue;


                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                        "PingPongDelayProcessingBlock.UpdateDelayTimeOffset() called for \"{0} {1}\". GUI value {2}, written DSP value DelayTimeOffset={3}",
                                        this.Regularity, this.Regular, dRealDialValue, dDspMixValue);
                }
            }

        }
		#endregion
        #region Feedback

        /// <summary>
        /// Called from CommandContext's hardware update; that control's range is -90 to 90, so
        /// after dividing by 100 Feedback lies between -0.9 and 0.9, and a dial at -45 writes
        /// -0.45.
        /// </summary>
        public void IncreaseProcess() {
            lock (this.cancelList) {
                if (this.TestDomain != null) {
                    double dRealDialValue = this.colorInitializedAndreasonCount.CurrentRealValue.RealValue;

                    float dDspMixValue = (float)(dRealDialValue / 100.0);

                    this.TestDomain.Feedback = dDspMixValue;


                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                        "PingPongDelayProcessingBlock.UpdateFeedback() called for \"{0} {1}\". GUI value {2}, written DSP value Feedback={3}",
                                        this.Regularity, this.Regular, dRealDialValue, dDspMixValue);
                }
            }

        }
		#endregion
        #region Width

        /// <summary>
        /// Called from PluginScope's hardware update; its 0 to 100 range is divided by 100, so a
        /// dial at 100 writes Width = 1.0.
        /// </summary>
        public void SearchRegistry() {        
            lock (this.cancelList) {
                if (this.TestDomain != null) {
                    double dRealDialValue = this.childUri.CurrentRealValue.RealValue;

                    // DSP width is 0 (main) to 1.0 (ping/pong kept separate)
                    float dDspMixValue = (float)(dRealDialValue / 100.0);

                    this.TestDomain.Width = dDspMixValue;


                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                        "PingPongDelayProcessingBlock.UpdateWidth() called for \"{0} {1}\". GUI value {2}, written DSP value Width={3}",
                                        this.Regularity, this.Regular, dRealDialValue, dDspMixValue);
                }
            }
        }
		#endregion

        #region L/R Flip

        /// <summary>
        /// Called from DockingPaneTable's hardware update; the switch state is copied to LRFlip
        /// unscaled, which is why the trace logs a single value.
        /// </summary>
        public void ToggleDisk() {
            lock (this.cancelList) {
                if (this.TestDomain != null) {
                    bool dRealDialValue = this.firstLineAndreasonCount.CurrentBoolValue.BoolValue;

                    this.TestDomain.LRFlip = dRealDialValue;


                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                        "PingPongDelayProcessingBlock.UpdateLRFlip() called for \"{0} {1}\". Written DSP value LRFlip={2}",
                                        this.Regularity, this.Regular, dRealDialValue);
                }
            }
        }

        #endregion
        #endregion        
    }
}
