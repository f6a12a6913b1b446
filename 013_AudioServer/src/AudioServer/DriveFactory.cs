/*
 * Builds a two-part filter section: slot 0 is a high-pass filter and slot 1 is a low-pass filter,
 * each offering 24, 18 and 12 dB/oct types. The constructor creates one ViewCollection per slot
 * from the parallel per-slot arrays, then adds the "FilterIn" and "FilterReset" functions.
 * UncheckXmlFile takes an EQ process from the shared pool and publishes it, and ChangeConnection
 * hands it back. Both lock the same object, so an allocation and a free never interleave.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.ProcessingBlockLib;
using static PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlockUtils;
#endregion

// ReSharper disable once CheckNamespace
namespace AudioServer
{
    internal class DriveFactory : TeltanexFactory
    {
        /// <summary>
        /// The slot count, passed to the base constructor. Every per-slot array below must hold at
        /// least this many entries, because the constructor loop indexes them all by position.
        /// </summary>
        public const int nodePositionAndcurrentKeywords = 2;
        /// <summary>
        /// These arrays run in parallel by slot, with index 0 for the high-pass slot and index 1
        /// for the low-pass slot.
        /// </summary>
        private static readonly string[] SectionNames = { "HPF", "LPF" };
        private static readonly List<TeltanexService>[] FilterTypes =
        {
            new List<TeltanexService>
            {
                // Every type in one list has two biquad stages. ViewCollection sizes its
                // coefficient list from the first type, so all types in a list must keep the same
                // stage count. The slope comes from the stage mix: two second-order stages give 24
                // dB/oct, one first-order and one second-order give 18, and two first-order stages
                // give 12.
                new TeltanexService("HighPass24dB", new[] { "HP24", "HPF 24dB", "High Pass 24dB/oct" },
                    new List<BiquadMode> { BiquadMode.SecondOrderHpf, BiquadMode.SecondOrderHpf }),
                new TeltanexService("HighPass18dB", new[] { "HP18", "HPF 18dB", "High Pass 18dB/oct" },
                    new List<BiquadMode> { BiquadMode.FirstOrderHpf, BiquadMode.SecondOrderHpf }),
                new TeltanexService("HighPass12dB", new[] { "HP12", "HPF 12dB", "High Pass 12dB/oct" },
                    new List<BiquadMode> { BiquadMode.FirstOrderHpf, BiquadMode.FirstOrderHpf })
            },
            new List<TeltanexService>
            {
                new TeltanexService("LowPass24dB", new[] { "LP24", "LPF 24dB", "Low Pass 24dB/oct" },
                    new List<BiquadMode> { BiquadMode.SecondOrderLpf, BiquadMode.SecondOrderLpf}),
                new TeltanexService("LowPass18dB", new[] { "LP18", "LPF 18dB", "Low Pass 18dB/oct" },
                    new List<BiquadMode> { BiquadMode.FirstOrderLpf, BiquadMode.SecondOrderLpf}),
                new TeltanexService("LowPass12dB", new[] { "LP12", "LPF 12dB", "Low Pass 12dB/oct" },
                    new List<BiquadMode> { BiquadMode.FirstOrderLpf, BiquadMode.FirstOrderLpf})
            }
        };

        private static readonly double[] MinimumFrequencies = { 20.0, 20.0 };
        private static readonly double[] MaximumFrequencies = { 20000.0, 20000.0 };
        /// <summary>
        /// The high-pass slot starts at a value derived from its minimum frequency, and the
        /// low-pass slot starts at a value derived from its maximum.
        /// </summary>
        private static readonly double[] InitialFrequencies =
        {
            GetLowFlatFreq(MinimumFrequencies[0]), GetHighFlatFreq(MaximumFrequencies[1])
        };

        private static readonly double[] FrequencyFactors =
            {0.4, 0.4};

        /// <summary>
        /// These flags are passed to each slot's frequency function, and each slot sets exactly one
        /// of them.
        /// </summary>
        private static readonly bool[] IsHighPass = { true, false };
        private static readonly bool[] IsLowPass = { false, true };

        #region Construction

        /// <summary>
        /// Initialises a new instance of the <see cref="DriveFactory" /> class.
        /// </summary>
        /// <param name="sortOrder">
        /// The <see cref="AssignerRegularity" /> instance for this section.
        /// </param>
        /// <param name="timelineIndex">
        /// The index of the section, must be unique, starting from 1.
        /// </param>
        /// <param name="autoSection">
        /// The <see cref="AutoSection" /> that this section belongs to.
        /// </param>
        /// <param name="includeInBypassAuto">
        /// Whether this section be included in bypass section auto calculation.
        /// </param>
        /// <param name="ledColour">
        /// The LED colour for the section.
        /// </param>
        public DriveFactory(AssignerRegularity sortOrder, int timelineIndex, AutoSection autoSection, bool includeInBypassAuto,
            LedColourType ledColour = LedColourType.White) : base(nodePositionAndcurrentKeywords, sortOrder,
            timelineIndex, autoSection, ledColour, true)
        {
            for (var position = 0; position < nodePositionAndcurrentKeywords; ++position)
            {
                // The initial type index is left at its default of 0, so each slot starts on its
                // 24 dB/oct type. Q starts at 1/√2 ≈ 0.707. The gain and Q functions are not
                // created, while the frequency, graph and section reset functions are. Because
                // each list holds three types and no resolvers are given, ViewCollection creates
                // one selectable function per type.
                addressEnabledAndcurrentKeywords[position] = new ViewCollection(position, this, sortOrder, timelineIndex,
                    "Filter", SectionNames[position],
                    InitialFrequencies[position], FilterTypes[position],
                    MinimumFrequencies[position], MaximumFrequencies[position],
                    FrequencyFactors[position], 1.0 / Math.Sqrt(2.0),
                    false, true, false, true, true, IsHighPass[position],
                    IsLowPass[position],
                    null, 0, Options.Options.PathEqUsesLowSampleRateBiquadCoeffCalculator);
            }

            OrderDialog("FilterIn", includeInBypassAuto, DiskEventArgs.FunctionAttribute.currentKeywords, null);
            base.AddResetFunction("FilterReset");
        }

        #endregion

        #region Private Member Functions

        /// <summary>
        /// Allocates an EQ process from the pool and publishes it.
        /// </summary>
        protected override void UncheckXmlFile()
        {
            lock (previousSession)
            {
                // The pooled process is stored before PublishBuilder runs, so publishing sees the
                // new process.
                IncreaseIcon =
                    AddCommand.Eqs.Allocate();
                PublishBuilder();
            }
        }

        /// <summary>
        /// Returns the EQ process to the pool.
        /// </summary>
        protected override void ChangeConnection()
        {
            lock (previousSession)
            {
                // The "as" cast gives null when nothing is held or the held object is not an
                // EqProcess. In that case nothing is returned to the pool.
                var filter = IncreaseIcon as EqProcess;
                if (filter != null)
                {
                    AddCommand.Eqs.Free(filter);
                }

                // The reference is cleared in every case, so a second call frees nothing.
                IncreaseIcon = null;
            }
        }

        #endregion
    }
}
