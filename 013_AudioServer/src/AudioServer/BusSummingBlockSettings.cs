namespace AudioServer
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AudioServer.PathLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using DspEngine = PRIRORA.AudioServer.AudioUtilsLib.DspEngine;

    /// <summary>
    /// Bus summing block settings, holding the gain and in functions of each input.
    /// </summary>
    internal class BusSummingBlockSettings : ControlInfo
    {
        /// <summary>
        /// The number of inputs to this bus summing block.
        /// </summary>
        public const int MaxInputs = 32;

        /// <summary>
        /// This trace source is public because the bus input gain and in functions write to it.
        /// </summary>
        public static readonly SeverityTraceSource Severity = new SeverityTraceSource("MatrixBlock");

        /// <summary>
        /// The settings of each input, indexed from 1.
        /// </summary>
        private readonly BusInputSettings[] inputSettings = new BusInputSettings[BusSummingBlockSettings.MaxInputs + 1];

        public BusSummingBlockSettings(
            AssignerRegularity factoryRegularity,
            int factoryCurrent,
            Path factoryPath,
            AutoSection preferedLayout,
            LedColourType ledColourType = LedColourType.Menu)
            : base(factoryRegularity, factoryCurrent, preferedLayout, ledColourType, false, false)
        {
            // Input numbers run from 1 to MaxInputs to match the 1-based funcIndex used by
            // callers.
            for (int sourceLegNum = 1; sourceLegNum <= BusSummingBlockSettings.MaxInputs; ++sourceLegNum)
            {
                this.inputSettings[sourceLegNum] = new BusInputSettings(factoryRegularity, factoryCurrent, sourceLegNum, this);
            }
        }

        private BusProcess busProcess { get { return this.ProcessingBlock as BusProcess; } set { this.ProcessingBlock = value; } }

        protected override void HandleLayoutInfo()
        {
            lock (this.DspStore)
            {
                this.busProcess = DspEngine.AddCommand.Buses.Allocate();
            }

            // A DSP bus with fewer inputs than needed is only traced, not rejected; MaxInput is
            // the highest index, so its count is one more.
            if ((this.busProcess != null) && ((this.busProcess.MaxInput() + 1) < BusSummingBlockSettings.MaxInputs))
            {
                Severity.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Allocated Bus Summing DSP Block form matrix supports {0} inputs, we need {1}",
                    this.busProcess.MaxInput() + 1,
                    BusSummingBlockSettings.MaxInputs);
            }
        }

        protected override void FreeLayoutInfo()
        {
            lock (this.DspStore)
            {
                if (this.busProcess != null)
                {
                    DspEngine.AddCommand.Buses.Free(this.busProcess);
                }

                // The reference is cleared even when nothing was allocated, so later gain writes
                // are skipped.
                this.busProcess = null;
            }
        }

        /// <summary>
        /// Gets the number of inputs
        /// </summary>
        public override int NumInputs => BusSummingBlockSettings.MaxInputs;

        /// <summary>
        /// Gets the functions of an input.
        /// </summary>
        /// <param name = "funcIndex">Index of the input, starting at 1</param>
        /// <returns>The functions of the input.</returns>
        public IEnumerable<GenericFunction> GetInputFunctions(int funcIndex)
        {
            return this.inputSettings[funcIndex].GetFunctions();
        }

        /// <summary>
        /// Sets the input gain from the input settings, you must call this to set the actual DSP output
        /// </summary>
        /// <param name = "funcIndex">Index of the input, starting at 1</param>
        public void SetInputGain(int funcIndex)
        {
            lock (this.DspStore)
            {
                if (this.busProcess != null)
                {
                    double outputValue = this.inputSettings[funcIndex].GetInputGain();
                    // Callers pass a 1-based index, but the DSP bus takes 0-based input indices,
                    // so input 1 maps to DSP input 0.
                    this.busProcess.SetInputGain(funcIndex - 1, outputValue);
                }
            }
        }

        /// <summary>
        /// Called if the source at the specific input is deleted to clear the real value
        /// </summary>
        /// <param name = "funcIndex">Index of the input, starting at 1</param>
        /// <param name = "removeUserData">True if the user data should be deleted</param>
        public void ClearSourceValues(int funcIndex, bool removeUserData)
        {
            // Indices outside 1 to MaxInputs hit index 0's null entry or go past the array.
            this.inputSettings[funcIndex].ClearFunctions(removeUserData);
        }
    }
}
