/*
 * Keeps a tempo function, an enable switch, a note-value selector and a delay assigner in step,
 * with the note value linking tempo and DSP delay. UnregisterPartition turns a tempo into a delay
 * as 4 × note fraction × value, and UnregisterPage inverts it, so assigner input in delay units
 * becomes a tempo before it reaches the tempo function. ToggleDomain recomputes the cached delay
 * from the current tempo, notifies the owner by index and shows the delay on the assigner. Outside
 * tempo changes and SplitGroup are dropped while the enable switch is off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using TraceEventType = System.Diagnostics.TraceEventType;
using TraceSource = System.Diagnostics.TraceSource;

namespace AudioServer
{
    /// <summary>
    /// Tempo Delay block
    /// </summary>
    internal class ConfigQueue : FormResolver
    {
        /// <summary>
        /// Static trace source, also used by BuilderResolver to report invalid input.
        /// </summary>
        public static readonly SeverityTraceSource idInitialized = new SeverityTraceSource("TempoDelayBlock");
        private readonly ActivatorInvoker tempoFunction;
        private readonly BuilderResolver delayAssigner;
        private readonly StubInfo noteValueFunction;
        private readonly FunctionTable enableFunction;
        /// <summary>
        /// Cached DSP delay, written only by ToggleDomain and returned by SearchNode.
        /// </summary>
        private double dspDelay;
        private readonly int index;
        private readonly OutlineQueue owner;
        private readonly ProcessingBlock block;
        private double maxDelay;
        private double minDelay;
        private const double MaxDelayLimitMs = 700d;

        internal ConfigQueue(AssignerRegularity regularity, int regular, int index, ProcessingBlock block, OutlineQueue owner, string tempoName, double defaultTempo, double minDelay, double maxDelay,
                              string enableName, bool enabledByDefault, string delayName, string noteValueName, NoteValue noteValue, bool option, string nameSuffix = null)
        {
            this.block = block;
            this.owner = owner;
            this.index = index;
            this.maxDelay = maxDelay;
            this.minDelay = minDelay;

            //Create functions
            block.StoreFunction(this.noteValueFunction = new StubInfo(noteValueName, regularity, regular, index, this, noteValue));
            // The tempo range is the delay range converted through the current note value, so the
            // note-value function has to be stored first: UnregisterPage reads it while these
            // arguments are evaluated.
            block.StoreFunction(this.tempoFunction = new ActivatorInvoker(tempoName, regularity, regular, index, this, defaultTempo, this.UnregisterPage(this.minDelay), this.UnregisterPage(this.maxDelay), option, nameSuffix));
            block.StoreFunction(this.enableFunction = new FunctionTable(enableName, regularity, regular, index, this, enabledByDefault, nameSuffix));
            // Only a maximum above 700 ms gives the assigner an upper acceleration point, capped
            // at 700; otherwise NaN is passed, as it is for the lower point. E.g. maxDelay 1000
            // gives 700, maxDelay 500 gives NaN.
            double maxDelayMs = maxDelay > MaxDelayLimitMs ? MaxDelayLimitMs : double.NaN;

            // The assigner starts at the minimum delay.
            block.StoreAssignerFunction(this.delayAssigner = new BuilderResolver(delayName, regularity, regular, index, minDelay, minDelay, maxDelay, this, nameSuffix, Double.NaN, maxDelayMs));

            // Initial sync: derives dspDelay from the tempo's starting value and publishes it.
            this.ToggleDomain();
        }

        public double SearchNode
        {
            get
            {
                return dspDelay;
            }
        }

        public ProcessingBlock HideDevice
        {
            get
            {
                return block;
            }
        }

        /// <summary>
        /// Yields the three generic functions; the delay assigner is not among them.
        /// </summary>
        public IEnumerable<GenericFunction> ToggleReference
        {
            get
            {
                yield return tempoFunction;
                yield return enableFunction;
                yield return noteValueFunction;
            }
        }

        public event EventHandler<TempoDelayEventArgs> rootCaption;

        private void RaiseTempoDelay(double value)
        {
            rootCaption?.Invoke(this, new TempoDelayEventArgs(value));
        }

        /// <summary>
        /// Raises rootCaption with the value only while the enable switch is on.
        /// </summary>
        public void SplitGroup(double value)
        {
            if (!this.enableFunction.CurrentBoolValue.BoolValue)
            {
                return;
            }

            this.RaiseTempoDelay(value);
        }

        void FormResolver.GenerateResource(double value)
        {
            // Ignore if not enabled
            if (!this.enableFunction.CurrentBoolValue.BoolValue)
            {
                return;
            }

            // Delay TEMPO changed
            this.tempoFunction.SetValue(new RealValueEventArgs(value));
        }

        /// <summary>
        /// Delay set from the assigner
        /// </summary>
        /// <param name="value"></param>
        public void DeployWindow(double value)
        {
            // Convert to tempo delay
            double realValue = this.UnregisterPage(value);

            // Set matching delay
            this.tempoFunction.AssignerInput(new RealValueEventArgs(realValue));
        }

        public void ToggleDomain()
        {
            // Update DSP time before others as local changes rely on this
            this.dspDelay = this.UnregisterPartition(this.tempoFunction.CurrentRealValue.RealValue);

            // The owner is notified by this block's index before the new delay is shown on the
            // assigner's displays.
            this.owner.ExitPlugin(this.index);
            this.delayAssigner.SendToDisplays(new RealValueEventArgs(this.dspDelay));
        }

        /// <summary>
        /// Worked example: with a note fraction of 0.25 and a value of 0.5 the result is 4 × 0.25 ×
        /// 0.5 = 0.5; a value twice as large doubles the delay.
        /// </summary>
        public double UnregisterPartition(double value)
        {
            NoteValue noteValue = (NoteValue)this.noteValueFunction.CurrentEnumValue.EnumValue;
            if (noteValue.GetType() != typeof(NoteValue))
            {
                throw new Exception("TempoDelayBlock | Error in ConvertTempoDelayToDspDelay: currentNoteValue needs to be of type NoteValue.");
            }

            // Calculate the delay value
            // ex for 125 bps, 1/4 note(1), delay time = 4*(1)*(1/125) = 0.032s(32ms)
            return 4.0 * NoteValueUtilities.GetNoteValueAsFraction(noteValue) * value;
        }

        /// <summary>
        /// Inverse of UnregisterPartition: with a note fraction of 0.25, a delay of 0.5 gives 0.5 /
        /// (4 × 0.25) = 0.5, so converting back and forth returns the starting value.
        /// </summary>
        public double UnregisterPage(double value)
        {
            NoteValue noteValue = (NoteValue)this.noteValueFunction.CurrentEnumValue.EnumValue;
            if (noteValue.GetType() != typeof(NoteValue))
            {
                throw new Exception("TempoDelayBlock | Error in ConvertDspDelayToTempoDelay: currentNoteValue needs to be of type NoteValue.");
            }

            // ex for 125 bps, 1/4 note(1), delay time = 4*(1)*(1/125) = 0.032s(32ms)
            return value / (4.0 * NoteValueUtilities.GetNoteValueAsFraction(noteValue));
        }

        /// <summary>
        /// Recomputes the tempo's min and max from the stored delay limits using the note value
        /// that is current now.
        /// </summary>
        public void FormatControl()
        {
            this.tempoFunction.SetGroupedMinMax(this.UnregisterPage(this.minDelay), this.UnregisterPage(this.maxDelay), null, null);
        }

        /// <summary>
        /// Passes the units to the assigner's ClearProcess, which rebuilds legends and inversion.
        /// </summary>
        public void DeployNetwork(DisplayUnits units)
        {
            this.delayAssigner.ClearProcess(units);
        }
    }
}
