/*
 * Abstract base for processing blocks whose audio runs on DSP and which can have one optional "in"
 * switch function. AddInFunction creates that function, stores it and pushes it to hardware.
 * GetBlockInState reads its current value. UpdateIn writes that value to the subclass's
 * InOutProcess while holding the subclass's AudioProcessLock. UpdateAllDspCoeffs re-sends every
 * stored generic function to hardware.
 */
using System.Collections.Generic;

using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    public abstract class AudioProcessingBlock : ProcessingBlock
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("AudioProcessingBlock");
        protected ProcessingBlockInFunction m_inFunction;
        protected AudioProcessingBlock(AssignerRegularity regularity, int regular, AutoSection autoSection, LedColourType blockColour = LedColourType.NotSet, bool standaloneBlock = false, bool dontGroupLfe = false) : base(regularity, regular, autoSection, blockColour, standaloneBlock, dontGroupLfe){}
        public abstract bool DspAllocated();
        public virtual IEnumerable<ProcessingBlockInFunction> GetInFunctions()
        {
            if (m_inFunction != null)
            {
                yield return m_inFunction;
            }
        }

        /// <summary>
        /// Registers the new function with StoreFunction and sets m_inFunction in one step, using
        /// index 0, then refreshes hardware at once. Calling it again points m_inFunction at the
        /// newer function.
        /// </summary>
        protected void AddInFunction(string inFunctionName, bool defaultState = true, ProcessingBlockInFunction.GroupingMode groupingMode = ProcessingBlockInFunction.GroupingMode.Relative, IReadOnlyList<string> legends = null)
        {
            StoreFunction(m_inFunction = new ProcessingBlockInFunction(inFunctionName, Regularity, Regular, 0, defaultState, this, groupingMode, legends));
            m_inFunction.RefreshHardware();
        }

        public bool GetBlockInState()
        {
            // A block without an in-function reports true, so it is treated as always in.
            return m_inFunction == null || m_inFunction.CurrentBoolValue.BoolValue;
        }

        public virtual void UpdateIn()
        {
            // The DspAllocated check and the write both happen under the lock the subclass
            // supplies.
            lock (AudioProcessLock)
            {
                // When DSP is not allocated, nothing is written and nothing is traced.
                if (DspAllocated())
                {
                    IInOutProcess inOutProcess = InOutProcess;
                    // DSP is allocated but the subclass offers no in/out control, so an error is
                    // logged and no state is written.
                    if (inOutProcess == null)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "UpdateIn() called for {0} \"{1} {2}\", but audio processing isn't In/Out switchable", GetType(), Regularity, Regular);
                        return;
                    }
                    else
                    {
                        bool inState = GetBlockInState();
                        inOutProcess.InState = inState;
                        s_trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateIn() called for {0} \"{1} {2}\". Written value {3}", GetType(), Regularity, Regular, inState);
                    }
                }
            }
        }

        public virtual void UpdateAllDspCoeffs()
        {
            // Each function in AllGenericFunctions is refreshed in turn.
            foreach (GenericFunction gf in AllGenericFunctions)
            {
                gf.RefreshHardware();
            }
        }

        protected abstract IInOutProcess InOutProcess { get; }
        protected abstract object AudioProcessLock { get; }
    }
}
