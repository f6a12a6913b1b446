using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NlmLib = PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// Base class for filter-based Dsps:  has some common characteristics.
    /// </summary>
    internal abstract class FilterDsp : BitmapSettings
    {
        /// <summary>
        /// The number of biquads needed.
        /// </summary>
        private int requiredBiquads;
        /// <summary>
        /// Product of the CoeffE values from every biquad in every section; sent to the engine as
        /// one overall gain.
        /// </summary>
        private double combinedCoeffE;
        protected List<ToolboxResolver> inFunctions;
        protected ViewCollection[] sections;
        /// <summary>
        /// Fixed at construction and equal to the length of sections.
        /// </summary>
        private readonly int sectionCount;


        /// <summary>
        /// Initializes a new instance of the <see cref="FilterDsp" /> class.
        /// </summary>
        /// <param name="sectionCount">The section count.</param>
        /// <param name="functionDataRegion">The function data region.</param>
        /// <param name="assignableFunctionIndex">Index of the assignable function.</param>
        /// <param name="region">The config data section range.</param>
        /// <param name="ledColour">The LED colour.</param>
        /// <param name="paged">if set to <c>true</c> [paged].</param>
        protected FilterDsp(int sectionCount, AssignerRegularity functionDataRegion, int assignableFunctionIndex, AutoSection region, LedColourType ledColour, bool paged = false)
            : base(functionDataRegion, assignableFunctionIndex, region, ledColour, false, paged)
        {
            this.sectionCount = sectionCount;

            // The slots start empty; the derived constructor must fill each one before any
            // per-section loop runs.
            sections = new ViewCollection[sectionCount];
            // Grows as sections call AllocateBiquads; it is never decreased.
            requiredBiquads = 0;
        }

        public static readonly SeverityTraceSource Tracer =
            new SeverityTraceSource("FiltEQBlock");



        public int SectionCount
        {
            get { return sectionCount; }
        }

        /// <summary>
        /// Stored in the base class's wrapperEnabled field; the setter needs a ProcessBlock, or
        /// null.
        /// </summary>
        protected IBiquadProcess BiquadProcess
        {
            get { return messageList as IBiquadProcess; }
            set { messageList = (ProcessBlock)value; }
        }

        public void AddToggleFunction(string identifier, string[] legends = null)
        {
            StoreFunction(new StreamScope(identifier, Regularity, Regular, 0, this, legends), null);
        }

        /// <summary>
        /// The list is created on first use, so inFunctions stays null for blocks with no In
        /// functions.
        /// </summary>
        public void AddInFunction(string identifier, string[] legends, int index, IntercancelSet attribute, bool defaultOn = true)
        {
            if (inFunctions == null)
            {
                inFunctions = new List<ToolboxResolver>();
            }

            var l = new ToolboxResolver(identifier,
                                         legends,
                                         Regularity,
                                         Regular,
                                         index,
                                         BoolValueEventArgs.GetBoolValueEventArgs(defaultOn),
                                         this,
                                         attribute);

            inFunctions.Add(l);
            StoreFunction(l, null);
        }

        /// <summary>
        /// modes must have at least SectionCount entries; a null entry leaves that section's mode
        /// unchanged.
        /// </summary>
        public void ApplyModes(List<TeltanexService> modes)
        {
            for (int i = 0; i < SectionCount; i++)
            {
                if (modes.ElementAt(i) != null)
                {
                    sections[i].FindContext(modes.ElementAt(i));
                }
            }
        }

        /// <summary>
        /// Reserves biquads for a section.
        /// </summary>
        /// <param name="count">The count.</param>
        /// <returns>The index of the first reserved biquad.</returns>
        internal int AllocateBiquads(int count)
        {
            int first = requiredBiquads;
            requiredBiquads += count;
            return first;
        }

        /// <summary>
        /// coeffLists must hold one list per section. The result is 1.0 when there are no biquads.
        /// </summary>
        private void CalculateCombinedGain(List<List<BiquadCoeffs>> coeffLists)
        {
            var gain = 1.0;
            for (int i = 0; i < SectionCount; i++)
            {
                foreach (var coeffs in coeffLists[i])
                {
                    gain *= coeffs.CoeffE;
                }
            }
            combinedCoeffE = gain;
        }

        /// <summary>
        /// The combined gain is always recalculated from every section, even when only some
        /// sections are written.
        /// </summary>
        private void CoeffsChanged(int firstSection, int lastSection)
        {
            Tracer.TraceEvent(TraceEventType.Verbose, 0,
                                "CoeffsChanged called for {0} {1}, sections {2} to {3}",
                                Regularity, Regular,
                                firstSection, lastSection);

            // Copy data before locking
            var coeffLists = new List<List<BiquadCoeffs>>();
            // Coefficients are gathered outside the lock so the lock is held for less time.
            for (int i = 0; i < SectionCount; i++)
            {
                coeffLists.Add(sections[i].FormatProject());
            }

            CalculateCombinedGain(coeffLists);

            // The same lock guards allocate and free, so BiquadProcess cannot change partway
            // through an update.
            lock (cancelList)
            {
                // When no process is allocated, the new coefficients are calculated but not sent.
                if (BiquadProcess != null)
                {
                    for (int sectionIndex = firstSection; sectionIndex <= lastSection; sectionIndex++)
                    {
                        var section = sections[sectionIndex];
                        for (int i = 0; i < section.SearchConnection; i++)
                        {
                            // PrintCommand is the section's first reserved biquad, so each section
                            // writes only its own range.
                            int biquadIndex = i + section.PrintCommand;
                            var coeffs = coeffLists[sectionIndex][i];

                            BiquadProcess.SetBiquadCoeffs(biquadIndex, coeffs.CoeffA, coeffs.CoeffB, coeffs.CoeffC, coeffs.CoeffD, coeffs.CoeffE);

                            Tracer.TraceEvent(
                                TraceEventType.Verbose, 0,
                                "Updated \"{0} {1}\" FiltEQ DSP Biquad {2} for section {3} with coeffs {4}, {5}, {6}, {7}, {8}",
                                Regularity, Regular,
                                biquadIndex, sectionIndex,
                                coeffs.CoeffA, coeffs.CoeffB, coeffs.CoeffC, coeffs.CoeffD, coeffs.CoeffE);
                        }
                    }

                    // Sent after every biquad has been written, and even when only one section
                    // changed.
                    BiquadProcess.CombinedCoeffsE = combinedCoeffE;

                    Tracer.TraceEvent(TraceEventType.Verbose, 0,
                                        "Updated \"{0} {1}\" FiltEQ DSP with overall Gain {2}",
                                        Regularity, Regular,
                                        combinedCoeffE);
                }
            }
        }

        
        public void CoeffsChanged()
        {
            CoeffsChanged(0, SectionCount - 1);
        }

        public void CoeffsChanged(int section)
        {
            CoeffsChanged(section, section);
        }

        /// <summary>
        /// Tell the Dsp to save data it needs about its running state.  For example, if the Dsp has 
        /// access to a random number generator, it could save the seed, so that it can reinitialise 
        /// to the same state later.  Only intended to be used by the snapshot manager.
        /// </summary>
        public override void UpdateActivator()
        {
            // Base state is stored before the per-section state.
            base.UpdateActivator();

            // Tell Bqc stuff to store its data
            for (int q = 0; q < SectionCount; q++)
            {
                sections[q].SplitPackage();
            }
        }

        /// <summary>
        /// Starts or stops frequency responses updates on the webclient.
        /// </summary>
        /// <param name="start">Whether to start or stop.</param>
        public void EnableWebClientUpdates(bool start)
        {
            // Only the first section drives frequency response updates on the web client.
            sections[0].QuoteDockingPane(start);
        }

        /// <summary>
        /// Call this after allocating, once every section has reserved its biquads; otherwise
        /// requiredBiquads is too low.
        /// </summary>
        public void CheckBiquadCount()
        {
            lock (cancelList)
            {
                if (BiquadProcess != null && BiquadProcess.NumBiquads < requiredBiquads)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0,
                                "FiltEQ DSP {0} needs {1} biquads but has only {2}",
                                BiquadProcess, requiredBiquads, BiquadProcess.NumBiquads);

                    // The user won't be able to control anything for this block
                    SaveFunction();
                }
            }
        }

    }
}
