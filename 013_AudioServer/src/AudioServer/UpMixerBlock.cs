/*
 * Drives an engine-side up-mixer with six channels. The constructor registers five real controls,
 * an input function, a reset function and a group-aware function. DisposeMenu allocates the engine
 * process and SaveFunction frees it; each public writer converts one control's current value and
 * writes it to that process while holding cancelList, and does nothing while no process exists.
 * When format info arrives or changes, the block rebuilds a six-entry map from format component
 * index to DSP leg, for itself and for its slaves, and uses a master's format when it has none of
 * its own.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using DisplayUtils = PRIRORA.DisplayUtils.StandardLegends;
using TraceEventType = System.Diagnostics.TraceEventType;

namespace AudioServer
{
    class UpMixerBlock : BitmapSettings
    {
        #region Constants
        protected static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("UpMixerBlock");
        #endregion

        #region Fields

        /// <summary>
        /// These controls supply the values read by the writers below; ToolbarContext, for
        /// instance, calls ToggleMemory on each hardware update.
        /// </summary>
        private readonly Bias _bias;
        private readonly StereoPanDivergence _divergence;
        private readonly CentreLevel _centreLevel;
        private readonly ToolbarContext _surroundLevel;
        private readonly SubwooferLevel _lfeLevel;

        #endregion

        #region Private Properties
        /// <summary>
        /// The engine process lives in the inherited messageList field; the as-cast yields null if
        /// that field holds anything other than an UpMixerProcess, and the writers treat that as no
        /// process.
        /// </summary>
        private UpMixerProcess AudioEngineUpMixerProcess { get { return messageList as UpMixerProcess; } set { messageList = value; } }

        /// <summary>
        /// OfType keeps only up-mixer blocks from the group, so blocks of other types in the same
        /// group are neither refreshed nor consulted for a format.
        /// </summary>
        private IEnumerable<UpMixerBlock> Slaves { get { return GroupingAwareFunction.GetSlaveBlocks().OfType<UpMixerBlock>(); } }
        private IEnumerable<UpMixerBlock> Masters { get { return GroupingAwareFunction.GetMasterBlocks().OfType<UpMixerBlock>(); } }
        #endregion

        #region Constructor
        /// <summary>
        /// All five controls are created with index 0 and given this block as owner before being
        /// stored.
        /// </summary>
        public UpMixerBlock(AssignerRegularity regularity, int regular, AutoSection autoSection)
            : base(regularity, regular, autoSection)
        {
            StoreFunction(_bias = new Bias("UpMixerBias", regularity, regular, 0, this), null);
            StoreFunction(_divergence = new StereoPanDivergence("UpMixerDivergence", regularity, regular, 0, this), null);
            StoreFunction(_centreLevel = new CentreLevel("UpMixerCentreLevel", regularity, regular, 0, this), null);
            StoreFunction(_surroundLevel = new ToolbarContext("UpMixerSurroundLevel", regularity, regular, 0, this), null);
            StoreFunction(_lfeLevel = new SubwooferLevel("UpMixerLfeLevel", regularity, regular, 0, this), null);

            SelectDrive("UpMixerIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);

            AddResetFunction("UpMixerReset");
            AddGroupAwareFunction();

            // Perform any other necessary processing with respect to FormatInfo being injected into this Processing Block upon connection to its Path:
            CallWhenFormatInfoReady(OnFormatInfoReady);
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Six inputs and six outputs match the six-entry leg array built in
        /// UpdateFormatComponentToDspLeg and the six legs in the map below.
        /// </summary>
        public override int NumInputs { get { return 6; } }
        public override int NumOutputs { get { return 6; } }
        #endregion

        #region Public Methods
        #region fields 
        /// <summary>
        /// Template components that give each DSP leg's position, used only through
        /// IsPositionallyEquivalentTo. Left and right sit at x -1 and 1, centre at 0, the surrounds
        /// at y 1, and the LFE leg is typed Sub rather than Xyz.
        /// </summary>
        private static readonly Dictionary<UpMixerProcess.DspLeg, FormatComponent> DspLeg2FormatComponentMap = new Dictionary<UpMixerProcess.DspLeg, FormatComponent>()
        {
	        { UpMixerProcess.DspLeg.Left, new FormatComponent("","","", FormatComponentType.Xyz,  -1, 0 , 0)},
	        { UpMixerProcess.DspLeg.Right, new FormatComponent("","","", FormatComponentType.Xyz,  1, 0 , 0)},
	        { UpMixerProcess.DspLeg.Centre, new FormatComponent("","","", FormatComponentType.Xyz,  0, 0 , 0)},
	        { UpMixerProcess.DspLeg.Lfe, new FormatComponent("","","", FormatComponentType.Sub,  0, 0 , 0)},
	        { UpMixerProcess.DspLeg.LeftSurround, new FormatComponent("","","", FormatComponentType.Xyz,  -1, 1 , 0)},
	        { UpMixerProcess.DspLeg.RightSurround, new FormatComponent("","","", FormatComponentType.Xyz,  1, 1 , 0)},
        };
        #endregion
        protected override void DisposeMenu()
        {
            // Allocation and release hold cancelList, as every writer does, so no writer in this
            // class can use a process while it is being freed.
            lock (cancelList)
            {
                AudioEngineUpMixerProcess = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.UpMixers.Allocate();
            }
        }

        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (AudioEngineUpMixerProcess != null)
                {
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.UpMixers.Free(AudioEngineUpMixerProcess);
                    // Clearing the reference makes later writes no-ops and stops a second call
                    // from freeing the same process twice.
                    AudioEngineUpMixerProcess = null;
                }
            }
        }

        public void PrintAssembly()
        {
            lock (cancelList)
            {
                if (AudioEngineUpMixerProcess != null)
                {
                    // Bias is written without scaling; it is only narrowed to float.
                    AudioEngineUpMixerProcess.Bias = (float)_bias.CurrentRealValue.RealValue;
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateBias() called for \"{0} {1}\". Written DSP value Bias={2}",
                                           Regularity, Regular, AudioEngineUpMixerProcess.Bias);
                }
            }
        }

        public void PublishReference()
        {
            lock (cancelList)
            {
                if (AudioEngineUpMixerProcess != null)
                {
                    // Normalises the value into its grouped span. With a grouped minimum of 0, a
                    // maximum of 100 and a value of 25, the result is (25 - 0) / (100 - 0) = 0.25.
                    // If the two limits were equal, the double division would give NaN or infinity
                    // rather than throw.
                    double divergenceValue = (_divergence.CurrentRealValue.RealValue - _divergence.GroupedMin) / (_divergence.GroupedMax - _divergence.GroupedMin);
                    AudioEngineUpMixerProcess.Divergence = (float)divergenceValue;
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateDivergence() called for \"{0} {1}\". Written DSP value Divergence={2}",
                                           Regularity, Regular, AudioEngineUpMixerProcess.Divergence);
                }
            }
        }

        public void DeployPane()
        {
            lock (cancelList)
            {
                if (AudioEngineUpMixerProcess != null)
                {
                    // The control's value is treated as decibels and converted to a linear gain
                    // before writing; the surround and LFE writers follow the same pattern.
                    AudioEngineUpMixerProcess.CentreGain = (float)ProcessingBlockUtils.DBToGain(_centreLevel.CurrentRealValue.RealValue);
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateBias() called for \"{0} {1}\". Written DSP value CentreGain={2}",
                                           Regularity, Regular, AudioEngineUpMixerProcess.CentreGain);
                }
            }
        }

        public void ToggleMemory()
        {
            lock (cancelList)
            {
                if (AudioEngineUpMixerProcess != null)
                {
                    AudioEngineUpMixerProcess.SurroundGain = (float)ProcessingBlockUtils.DBToGain(_surroundLevel.CurrentRealValue.RealValue);
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateBias() called for \"{0} {1}\". Written DSP value SurroundGain={2}",
                                           Regularity, Regular, AudioEngineUpMixerProcess.SurroundGain);
                }
            }
        }

        public void LoadDockingPane()
        {
            lock (cancelList)
            {
                if (AudioEngineUpMixerProcess != null)
                {
                    AudioEngineUpMixerProcess.LfeGain = (float)ProcessingBlockUtils.DBToGain(_lfeLevel.CurrentRealValue.RealValue);
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateBias() called for \"{0} {1}\". Written DSP value LfeGain={2}",
                                           Regularity, Regular, AudioEngineUpMixerProcess.LfeGain);
                }
            }
        }
        #endregion

        #region Private Methods
        private void OnFormatInfoReady()
        {
            // The change event is hooked only when FormatInfo exists, but the map is rebuilt
            // either way, because SearchDatabase can still find a master's format.
            if (FormatInfo != null)
            {
                FormatInfo.FormatChangedEvent += HandleFormatChanged;
            }
            UpdateFormatComponentToDspLegForGroup();
        }

        private void HandleFormatChanged(FormatChangeType formatChangeType)
        {
            UpdateFormatComponentToDspLegForGroup();
        }

        private void UpdateFormatComponentToDspLegForGroup()
        {
            // Slaves are refreshed as well, since a slave without its own FormatInfo maps its legs
            // from a master's format and would otherwise keep a stale map.
            UpdateFormatComponentToDspLeg();
            
            foreach (var slave in Slaves)
            {
                slave.UpdateFormatComponentToDspLeg();
            }
        }

        /// <summary>
        /// Returns this block's format, else the format of the first master that has FormatInfo,
        /// else null; a block with its own FormatInfo never looks at its masters.
        /// </summary>
        public Format SearchDatabase()
        {
            if (FormatInfo == null)
            {
                var mastersFormatInfo = Masters;
                if (mastersFormatInfo != null)
                {
                    foreach (var upMixerBlock in mastersFormatInfo)
                    {
                        if (upMixerBlock.FormatInfo != null)
                        {
                            return upMixerBlock.FormatInfo.GetFormat();
                        }
                    }
                }
                return null;
            }
            return FormatInfo.GetFormat();
        }

        /// <summary>
        /// Updates the AudioEngine.UpMixerProcess with the mapping of Formatcomponents to UpMixerProcess.dspLeg
        /// </summary>
        private void UpdateFormatComponentToDspLeg()
        {

            // Runs under cancelList like the writers, and is skipped entirely while no engine
            // process is allocated.
            lock (cancelList)
            {
                if (AudioEngineUpMixerProcess != null)
                {
                    // Indexed by format component position, each entry names the DSP leg that
                    // component feeds. A -1 cast to the enum marks an unmapped slot, and every
                    // slot keeps that value when no format is found.
                    var formatComponentToDspLeg = new UpMixerProcess.DspLeg[6];
                    for (int i = 0; i < 6; i++) 
                    {
                        formatComponentToDspLeg[i] = (UpMixerProcess.DspLeg)(-1);
                    }
                    var format = SearchDatabase();
                    if (format != null)
                    {
                        // For each leg, the first positionally matching component wins. With a
                        // stereo format whose components match Left and then Right, the array
                        // becomes [Left, Right, -1, -1, -1, -1].
                        foreach (var dspLeg in DspLeg2FormatComponentMap)
                        {
                            // If the format has more than six components, channels past index 5
                            // are not considered, as they fall outside the six-entry array.
                            for (int i = 0; i < format.NumComponents && i < formatComponentToDspLeg.Length; i++)
                            {
                                if (format.FormatComponents.ElementAt(i).IsPositionallyEquivalentTo(dspLeg.Value))
                                {
                                    formatComponentToDspLeg[i] = dspLeg.Key;
                                    break;
                                }
                            }
                        }
                    }
                    // The array is sent even when every slot is -1, so the engine always receives
                    // the current mapping, including one with nothing mapped.
                    AudioEngineUpMixerProcess.SetFormatComponentToDspLeg(formatComponentToDspLeg);
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateFormatComponentToDspLeg() called for \"{0} {1}\"; "
                     + "formatComponentToDspLeg=[{2} {3} {4} {5} {6} {7}]",
                     Regularity, Regular, formatComponentToDspLeg[0], formatComponentToDspLeg[1],
                     formatComponentToDspLeg[2], formatComponentToDspLeg[3],
                     formatComponentToDspLeg[4], formatComponentToDspLeg[5]);
                }
            }
        }
        #endregion
    }
}
