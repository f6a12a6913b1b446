/*
 * Base for multi-band EQ blocks. It owns one TemplateHelper per band, hands out consecutive biquad
 * slots to them, and pushes their coefficients into the DSP object held in messageList.
 * RegisterTreeNode collects coefficient lists from every helper, recomputes the overall gain as
 * the product of all CoeffE values, and writes the requested bands' biquads under the cancelList
 * lock. Section-type switches added through RemoveGroup change the section types of every band at
 * once via ExtractAssembly.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.Severity;

namespace AudioServer
{
    internal abstract class PluginProvider : BitmapSettings
    {
        // One trace source for the whole EQ (all bands)
        public static readonly SeverityTraceSource nameToken = 
            new SeverityTraceSource("FiltEQBlock");

        // current total number of biquads in use
        private int biquadCount;

        // overall gain in use
        private double overallGain;

        // Built dynamically in RemoveGroup
        protected List<FiltEQMultiSectionTypeFunction> versionHandleAndreasonCount;

        /// <summary>
        /// One template helper for each EQ.
        /// </summary>
        protected TemplateHelper[] logInstanceAndreasonCount;

        // number of EQs
        private readonly int numberOfEqs;

        /// <summary>
        /// Derived classes must fill each slot of logInstanceAndreasonCount. Every per-band loop
        /// here walks all eqCount slots and would reach a null helper otherwise.
        /// </summary>
        protected PluginProvider(int eqCount, AssignerRegularity regularity, int group, AutoSection section,
             LedColourType colour, bool enabledByDefault = false)
            : base(regularity, group,
                  section,
                  colour,
                  false, enabledByDefault)
        {
            numberOfEqs = eqCount;
            logInstanceAndreasonCount = new TemplateHelper[eqCount];
            biquadCount = 0;
        }

        /// <summary>
        /// Every per-band loop in this class uses this value as its bound.
        /// </summary>
        public int PublishPage => numberOfEqs;

        protected IBiquadProcess QuoteImage
        {
            // The "as" cast gives null when messageList holds something that is not an
            // IBiquadProcess, which is why callers test for null. The setter's cast throws
            // InvalidCastException for a non-null value that is not a ProcessBlock.
            get => messageList as IBiquadProcess;

            set => messageList = (ProcessBlock)value;
        }

        public void ChangeSelection(string name, string[] legends = null)
        {
            base.StoreFunction(new PathLoader(name, Regularity, Regular, 0, false, this, PathLoader.OptionsHelper.nameToken, legends));
        }

        public void RemoveGroup(string name, string[] legends, int blockIndex, IntercancelSet intercancelSet, bool isDefault = true)
        {
            // The switch list is created on first use, so it stays null in a block that never
            // calls RemoveGroup.
            if (versionHandleAndreasonCount == null)
            {
                versionHandleAndreasonCount = new List<FiltEQMultiSectionTypeFunction>();
            }

            // With isDefault true, this switch becomes the default of its intercancel set.
            var funcSwitchMask = new FiltEQMultiSectionTypeFunction(name, legends, Regularity, Regular, blockIndex, BoolValueEventArgs.GetBoolValueEventArgs(isDefault), this, intercancelSet);
            versionHandleAndreasonCount.Add(funcSwitchMask);
            StoreFunction(funcSwitchMask);
        }


        public void ExtractAssembly(List<TeltanexService> sectionTypes)
        {
            for (var i = 0; i < PublishPage; i++)
            {
                // Expects at least PublishPage entries. A null entry leaves that band's helper
                // untouched; any other entry rebuilds the helper with the given section type.
                if (sectionTypes.ElementAt(i) != null)
                {
                    logInstanceAndreasonCount[i].RebuildBookmark(sectionTypes.ElementAt(i));
                }
            }
        }

        /// <summary>
        /// Reserves count consecutive biquad slots and returns the first one. Requests of 2 and
        /// then 3 return 0 and 2 and leave biquadCount at 5, which NavigateOptions checks against
        /// the DSP object's capacity. Nothing here ever releases slots.
        /// </summary>
        internal int FindVector(int count)
        {
            var returnValue = biquadCount;
            biquadCount += count;

            return returnValue;
        }

        private void UpdateOverallGain(List<List<BiquadCoeffs>> coeffsPerEq)
        {
            // Update overall gain
            var gain = 1.0;
            // Multiplies CoeffE across every biquad of every band, so CoeffE values of 0.5 and 0.8
            // give 0.4. With no biquads at all, the gain stays 1.0.
            for (var i = 0; i < PublishPage; i++)
            {
                foreach (var coeffs in coeffsPerEq[i])
                {
                    gain *= coeffs.CoeffE;
                }
            }
            overallGain = gain;
        }

        private void RegisterTreeNode(int firstSection, int lastSection)
        {
            nameToken.TraceEvent(TraceEventType.Verbose, 0, "CoeffsChanged called for {0} {1}, sections {2} to {3}",
                          Regularity, Regular, firstSection, lastSection);

            // Get all gain values
            var allCoeffs = new List<List<BiquadCoeffs>>();
            for (var i = 0; i < PublishPage; i++)
            {
                // Coefficients are fetched for all bands, even when only some are written, because
                // the overall gain depends on every band.
                allCoeffs.Add(logInstanceAndreasonCount[i].UncheckBitmap());
            }

            UpdateOverallGain(allCoeffs);

            // Update the DSP Biquad coefficients
            lock (cancelList)
            {
                // With no DSP object allocated, the new gain is kept in overallGain but nothing is
                // written.
                if (QuoteImage != null)
                {
                    for (var i = firstSection; i <= lastSection; i++)
                    {
                        var thisGang = logInstanceAndreasonCount[i];
                        for (var pos = 0; pos < thisGang.ReplaceVector; ++pos)
                        {
                            // The slot is the band's CloneStub offset plus the position, so a band
                            // with CloneStub 3 and ReplaceVector 2 writes slots 3 and 4.
                            var biquadHandle = pos + thisGang.CloneStub;

                            // allCoeffs[i] must hold at least ReplaceVector entries, or this
                            // indexing throws.
                            var coeffStructNode = allCoeffs[i][pos];

                            QuoteImage.SetBiquadCoeffs(biquadHandle,
                                                       coeffStructNode.CoeffA,
                                                       coeffStructNode.CoeffB,
                                                       coeffStructNode.CoeffC,
                                                       coeffStructNode.CoeffD,
                                                       coeffStructNode.CoeffE);

                            nameToken.TraceEvent(TraceEventType.Verbose, 0, "Updated \"{0} {1}\" FiltEQ DSP Biquad {2} for section {3} with coeffs {4}, {5}, {6}, {7}, {8}",
                                          Regularity, Regular, biquadHandle, i,
                                          coeffStructNode.CoeffA, coeffStructNode.CoeffB,
                                          coeffStructNode.CoeffC, coeffStructNode.CoeffD,
                                          coeffStructNode.CoeffE);
                        }
                    }
                    // The combined gain is written even for a single-band update, since changing
                    // one band changes the product.
                    QuoteImage.CombinedCoeffsE = overallGain;

                    nameToken.TraceEvent(TraceEventType.Verbose, 0, "Updated \"{0} {1}\" FiltEQ DSP with overall Gain {2}",
                                      Regularity, Regular, overallGain);
                }
            }

        }

        /// <summary>
        /// Recalculates the filter coefficients for *all* the EQs in the block. 
        /// Expensive.
        /// </summary>
        public void RegisterTreeNode()
        {
            // Covers every band, from 0 to PublishPage - 1.
            RegisterTreeNode(0, PublishPage - 1);
        }

        public void RegisterTreeNode(int section)
        {
            RegisterTreeNode(section, section);
        }

        public override void UpdateActivator()
        {
            // The base update runs first; then each band helper gets ShowBitmap in band order.
            base.UpdateActivator();

            for (var i = 0; i < PublishPage; i++)
            {
                logInstanceAndreasonCount[i].ShowBitmap();
            }
        }

        public void DetachStream(bool value)
        {
            // Only the first band's helper receives this flag.
            logInstanceAndreasonCount[0].HideTreeNode(value);
        }

        public void NavigateOptions()
        {
            lock (cancelList)
            {
                // A DSP object with fewer biquads than biquadCount has reserved cannot hold every
                // band. It is logged and then released through the derived SaveFunction.
                if (QuoteImage != null && QuoteImage.NumBiquads < biquadCount)
                {
                    nameToken.TraceEvent(TraceEventType.Error, 0, "FiltEQ DSP {0} needs {1} biquads but has only {2}", QuoteImage, biquadCount, QuoteImage.NumBiquads);
                    SaveFunction();
                }
            }
        }
    }
}
