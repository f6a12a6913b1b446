/*
 * Drives one reverb processor in the DSP engine from eight controls plus two switches.
 * RemoveSelection takes a processor from the engine's reverb pool and CleanFunction returns it.
 * Between those calls, each Update method reads its control's current value, converts it to DSP
 * units and writes it, all under the shared lock that also guards allocation and release. While no
 * processor is held, updates are dropped rather than queued. A change of system sample rate
 * re-runs the three conversions that depend on it: the two filter frequencies and the pre-delay.
 */
using System;
using System.Diagnostics;

using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.AudioUtilsLib;

namespace AudioServer
{
	internal class ReverbBlock : GroupLoader
	{
        public static readonly SeverityTraceSource Log = new SeverityTraceSource("ReverbBlock");

        /// <summary>
        /// Last index given to PublishReference; it is stored even when no processor is held.
        /// </summary>
        private uint formatIndex;
        private readonly BitmapContext roomSize;
        private readonly DirectorySite damp;
        private readonly VectorQueue dryWet;
        private readonly ToolboxCollection inputGain;
        private readonly SelectionEditor outputGain;
        private readonly StreamCollection hpfFreq;
        private readonly SolutionSite lpfFreq;
        private readonly NodeContext preDelay;

        /// <summary>
        /// Each control is built with its own name, the block's index and regularity, and is
        /// registered through EnableBookmark; the sample-rate handler is attached last, on the
        /// global settings viewer.
        /// </summary>
        public ReverbBlock(
            AssignerRegularity regularity,
            int index,
            AutoSection section,
            LedColourType ledColour = LedColourType.Green)
            : base(regularity, index, section, ledColour, false)
        {
            // -------------------------------------------------
            // Common controls
            // -------------------------------------------------
            EnableBookmark(roomSize = new BitmapContext("ReverbRoomSize", index, regularity, 0, this), null);
            EnableBookmark(damp = new DirectorySite("ReverbDamp", index, regularity, 0, this), null);
            EnableBookmark(dryWet = new VectorQueue("ReverbDryWet", index, regularity, 0, this), null);
            EnableBookmark(inputGain = new ToolboxCollection("ReverbInputGain", index, regularity, 0, this), null);

            EnableBookmark(outputGain = new SelectionEditor("ReverbOutputGain", index, regularity, 0, this), null);
            EnableBookmark(hpfFreq = new StreamCollection("ReverbHPFFreq", index, regularity, 0, this), null);
            EnableBookmark(lpfFreq = new SolutionSite("ReverbLPFFreq", index, regularity, 0, this), null);
            EnableBookmark(preDelay = new NodeContext("ReverbPreDelay", index, regularity, 0, this), null);

            // -------------------------------------------------
            // Switches
            // -------------------------------------------------
            FormatTextFile("ReverbIn", true, TextFileList.BitmapOptions.firstAddress, StandardLegends.FxInLegends);
            ShowStream("ReverbReset");

            // Subscribing to the global sample rate keeps the filter and pre-delay values in step
            // when the rate changes.
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += OnSampleRateChanged;
        }

        /// <summary>
        /// Typed view over the inherited rootUriAndfirstAddress field; the as-cast yields null when
        /// the field is empty or holds another type, and every null check below relies on that.
        /// </summary>
        private ReverbProcess Reverb
        {
            get { return rootUriAndfirstAddress as ReverbProcess; }
            set { rootUriAndfirstAddress = value; }
        }

        /// <summary>
        /// Only the rate-dependent parameters are recomputed; damp, dry/wet, room size and the two
        /// gains are written without reference to the sample rate.
        /// </summary>
        private void OnSampleRateChanged(object sender, EventArgs e)
        {
            UpdateLpfFreq();
            UpdateHpfFreq();
            UpdatePreDelay();
        }

        protected override void RemoveSelection()
        {
            // Allocation takes the same lock as every Update method, so no update can write to the
            // processor while it is being replaced.
            lock (previousSyncObjectAndfirstAddress)
            {
                Reverb = DspEngine.AddCommand.Reverbs.Allocate();
            }
        }

        protected override void CleanFunction()
        {
            lock (previousSyncObjectAndfirstAddress)
            {
                if (Reverb != null)
                    DspEngine.AddCommand.Reverbs.Free(Reverb);
                // Cleared after freeing so that later updates see null and skip, rather than
                // writing to a processor already returned to the pool.
                Reverb = null;
            }
        }

        public void UpdateDamp()
        {
            lock (previousSyncObjectAndfirstAddress)
            {
                if (Reverb != null)
                {
                    // Damp and room size are written unscaled, straight from the control value.
                    double newVal = damp.CurrentRealValue.RealValue;
                    Reverb.DampLevel = newVal;

                    Log.TraceEvent(TraceEventType.Verbose, 0, "UpdateDamp() called for \"{0} {1}\". Written value {2}", ResolveDrive, DisconnectPackage, newVal);
                }
            }
        }

        public void UpdateDryWet()
        {
            lock (previousSyncObjectAndfirstAddress)
            {
                if (Reverb != null)
                {
                    // The control is in percent, and 0.01 turns it into a fraction; for example,
                    // 50 becomes 0.5 and 100 becomes 1.0.
                    double newVal = dryWet.CurrentRealValue.RealValue * 0.01;
                    Reverb.DryWet = newVal;

                    Log.TraceEvent(TraceEventType.Verbose, 0, "UpdateDryWet() called for \"{0} {1}\". Written value {2}", ResolveDrive, DisconnectPackage, newVal);
                }
            }
        }

        public void UpdateRoomSize()
        {
            lock (previousSyncObjectAndfirstAddress)
            {
                if (Reverb != null)
                {
                    double newVal = roomSize.CurrentRealValue.RealValue;
                    Reverb.RoomSize = newVal;

                    Log.TraceEvent(TraceEventType.Verbose, 0, "UpdateRoomSize() called for \"{0} {1}\". Written value {2}", ResolveDrive, DisconnectPackage, newVal);
                }
            }
        }

        public void UpdateInputGain()
        {
            lock (previousSyncObjectAndfirstAddress)
            {
                if (Reverb != null)
                {
                    double newVal = ((double)PathManager.ReplaceDomain(inputGain.CurrentRealValue.RealValue));
                    Reverb.InputGain = newVal;

                    Log.TraceEvent(TraceEventType.Verbose, 0, "UpdateInputGain() called for \"{0} {1}\". Written value {2}", ResolveDrive, DisconnectPackage, newVal);
                }
            }
        }

        public void UpdateOutputGain()
        {
            lock (previousSyncObjectAndfirstAddress)
            {
                if (Reverb != null)
                {
                    double newVal = ((double)PathManager.ReplaceDomain(outputGain.CurrentRealValue.RealValue));
                    Reverb.OutputGain = newVal;

                    Log.TraceEvent(TraceEventType.Verbose, 0, "UpdateOutputGain() called for \"{0} {1}\". Written value {2}", ResolveDrive, DisconnectPackage, newVal);
                }
            }
        }

		public void UpdateHpfFreq()
		{
            lock (previousSyncObjectAndfirstAddress)
			{
                if (Reverb != null)
				{
                    double newVal = hpfFreq.CurrentRealValue.RealValue;
                    // Converts hertz to angular frequency per sample, w0 = 2πf/fs; for example,
                    // 1000 Hz at 48000 Hz gives about 0.1309 rad.
                    double dspVal = (2.0 * Math.PI) * newVal / GetSampleRate();
                    Reverb.HPFFreqW0 = dspVal;

                    Log.TraceEvent(TraceEventType.Verbose, 0, 
                        "UpdateHPFFreq() called for \"{0} {1}\". GUI value {2}, written DSP value {3}", ResolveDrive, DisconnectPackage, newVal, dspVal);
				}
			}
		}

        public void UpdateLpfFreq()
        {
            lock (previousSyncObjectAndfirstAddress)
            {
                if (Reverb != null)
                {
                    double newVal = lpfFreq.CurrentRealValue.RealValue;
                    // Same conversion as the high-pass filter; for example, 10000 Hz at 44100 Hz
                    // gives about 1.4248 rad.
                    double dspVal = (2.0 * Math.PI) * newVal / GetSampleRate();
                    Reverb.LPFFreqW0 = dspVal;

                    Log.TraceEvent(TraceEventType.Verbose, 0,
                        "UpdateLPFFreq() called for \"{0} {1}\". GUI value {2}, written DSP value {3}", ResolveDrive, DisconnectPackage, newVal, dspVal);
                }
            }
        }

        /// <summary>
        /// Read fresh on every call, so each conversion uses the rate current at the moment of the
        /// update.
        /// </summary>
        protected double GetSampleRate()
        {
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        public void UpdatePreDelay()
        {
            lock (previousSyncObjectAndfirstAddress)
			{
                if (Reverb != null)
                {
                    // Converts milliseconds to samples, and the int cast truncates toward zero;
                    // for example, 20 ms at 48000 Hz gives 960, and 10.5 ms at 44100 Hz gives
                    // 463.05, written as 463.
                    int newVal = (int)(preDelay.CurrentRealValue.RealValue / 1000.0 * GetSampleRate());
                    Reverb.PreDelay = newVal;

                    Log.TraceEvent(TraceEventType.Verbose, 0, "UpdatePreDelay() called for \"{0} {1}\". Written value {2}", ResolveDrive, DisconnectPackage, newVal);
                }
			}
		}

        /// <summary>
        /// Stores the index first, outside the lock, then writes it to the processor only if one is
        /// held.
        /// </summary>
        public override void PublishReference(uint index)
		{
			formatIndex = index;
			lock (previousSyncObjectAndfirstAddress)
			{
                if (Reverb != null)
				{
                    Reverb.FormatIndex = formatIndex;
                    Log.TraceEvent(TraceEventType.Verbose, 0, "SetFormatIndex() called for \"{0} {1}\". Written DSP value FormatIndex={2}",
                        ResolveDrive, DisconnectPackage, formatIndex);
				}
			}
		}
	}
}
