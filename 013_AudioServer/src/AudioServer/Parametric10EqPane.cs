/*
 * Builds a ten-band parametric EQ pane and ties it to a ten-band DSP process. Static tables
 * indexed by band give each band its allowed filter modes, label, frequency range, start frequency
 * and start resonance. The constructor reads these tables to fill the inherited bands array, then
 * adds the grouping function, an options pane, an in/out folder and a reset function. When the
 * worker thread goes online the pane allocates a process and updates its attributes, and when it
 * goes offline it frees that process; both steps run under the ChannelMonitor lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.DspControlsLib;
using PRIRORA.AudioServer.DspLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    // ReSharper disable once InconsistentNaming
    internal class Parametric10EqPane : BasePane, IPaneCreator
    {
        /// <summary>
        /// Sets the length of the bands array through the base constructor and bounds the
        /// constructor loop; every per-band table below must hold exactly this many entries, or the
        /// constructor throws IndexOutOfRangeException.
        /// </summary>
        public const int BandCount = 10;

        /// <summary>
        /// Resonance limits per mode family, passed as the min and max of each BiquadModeInfo; the
        /// shelf modes accept 0.5 to 1.5.
        /// </summary>
        private const double shelveMinResonance = 0.5;
        private const double shelveMaxResonance = 1.5;
        /// <summary>
        /// Constant Q and Legacy parametric share the 0.4 to 20.4 range, and notch differs from
        /// them only by its lower bound of 0.1.
        /// </summary>
        private const double constQMinResonance = 0.4;
        private const double constQMaxResonance = 20.4;
        private const double parametricMinResonance = 0.4;
        private const double parametricMaxResonance = 20.4;
        private const double notchMinResonance = 0.1;
        private const double notchMaxResonance = 20.4;

        /// <summary>
        /// Modes offered on band 0: a 12 dB/oct and a 6 dB/oct high pass, each given 0 for both
        /// resonance limits. Each entry holds a key, display names from short to long, and the
        /// biquad modes it maps to.
        /// </summary>
        private static readonly List<BiquadModeInfo> hpfList =
            new List<BiquadModeInfo>
                {
                    new BiquadModeInfo(
                        "HighPass12dB",
                        new[]
                            {
                                "HP12",
                                "HPF 12dB",
                                "High Pass 12dB/oct"
                            },
                        new List<BiquadMode>
                            {
                                BiquadMode.SecondOrderHpf
                            },
                        0, 0),
                    new BiquadModeInfo(
                        "HighPass6dB",
                        new[]
                            {
                                "HP6",
                                "HPF 6dB",
                                "High Pass 6dB/oct"
                            },
                        new List<BiquadMode>
                            {
                                BiquadMode.FirstOrderHpf
                            },
                        0, 0)
                };

        /// <summary>
        /// Modes offered on band 1: a low shelf first, then Constant Q and Legacy parametric.
        /// </summary>
        private static readonly List<BiquadModeInfo> shelveList =
            new List<BiquadModeInfo>
                {
                    new BiquadModeInfo(
                        "LowShelve",
                        new[]
                            {
                                "LShf",
                                "Low Shelf"
                            },
                        new List<BiquadMode>
                            {
                                BiquadMode.LowShelve
                            },
                        shelveMinResonance, shelveMaxResonance),
                    new BiquadModeInfo(
                        "ConstantQ",
                        new[]
                            {
                                "ConQ",
                                "Constant Q"
                            },
                        new List<BiquadMode>
                            {
                                BiquadMode.ConstQParametric
                            },
                        constQMinResonance, constQMaxResonance),
                    new BiquadModeInfo(
                        "Parametric",
                        new[]
                            {
                                "Leg",
                                "Legacy"
                            },
                        new List<BiquadMode>
                            {
                                BiquadMode.Parametric
                            },
                        parametricMinResonance, parametricMaxResonance)
                };

        /// <summary>
        /// Shared by bands 2 to 7; the notch entry is the only one in this list that passes the
        /// four extra constructor arguments.
        /// </summary>
        private static readonly List<BiquadModeInfo> paraList =
            new List<BiquadModeInfo>
                {
                    new BiquadModeInfo(
                        "ConstantQ",
                        new[]
                            {
                                "ConQ",
                                "Constant Q"
                            },
                        new List<BiquadMode>
                            {
                                BiquadMode.ConstQParametric
                            },
                        constQMinResonance, constQMaxResonance),
                    new BiquadModeInfo(
                        "Parametric",
                        new[]
                            {
                                "Leg",
                                "Legacy"
                            },
                        new List<BiquadMode>
                            {
                                BiquadMode.Parametric
                            },
                        parametricMinResonance, parametricMaxResonance),
                    new BiquadModeInfo(
                        "Notch",
                        new[]
                            {
                                "Ntch",
                                "Notch"
                            },
                        new List<BiquadMode>
                            {
                                BiquadMode.Notch
                            },
                        notchMinResonance, notchMaxResonance,
                        null, null, true, false)
                };

        /// <summary>
        /// Band 8 offers the same choices as band 1, with a high shelf in place of the low shelf.
        /// </summary>
        private static readonly List<BiquadModeInfo> highShelveList =
            new List<BiquadModeInfo>
                {
                    new BiquadModeInfo(
                        "HighShelve",
                        new[]
                            {
                                "HShf",
                                "High Shelf"
                            },
                        new List<BiquadMode>
                            {
                                BiquadMode.HighShelve
                            },
                        shelveMinResonance, shelveMaxResonance),
                    new BiquadModeInfo(
                        "ConstantQ",
                        new[]
                            {
                                "ConQ",
                                "Constant Q"
                            },
                        new List<BiquadMode>
                            {
                                BiquadMode.ConstQParametric
                            },
                        constQMinResonance, constQMaxResonance),
                    new BiquadModeInfo(
                        "Parametric",
                        new[]
                            {
                                "Leg",
                                "Legacy"
                            },
                        new List<BiquadMode>
                            {
                                BiquadMode.Parametric
                            },
                        parametricMinResonance, parametricMaxResonance)
                };

        /// <summary>
        /// Modes offered on band 9, the low-pass counterpart of hpfList, again with 0 for both
        /// resonance limits.
        /// </summary>
        private static readonly List<BiquadModeInfo> lpfList =
            new List<BiquadModeInfo>
                {
                    new BiquadModeInfo(
                        "LowPass12dB",
                        new[]
                            {
                                "LP12",
                                "LPF 12dB",
                                "Low Pass 12dB/oct"
                            },
                        new List<BiquadMode>
                            {
                                BiquadMode.SecondOrderLpf
                            },
                        0, 0),
                    new BiquadModeInfo(
                        "LowPass6dB",
                        new[]
                            {
                                "LP6",
                                "LPF 6dB",
                                "Low Pass 6dB/oct"
                            },
                        new List<BiquadMode>
                            {
                                BiquadMode.FirstOrderLpf
                            },
                        0, 0)
                };

        // Map the band index to the list of supported modules
        private static readonly List<BiquadModeInfo>[] bandModeListMap =
            {
                hpfList,
                shelveList,
                paraList,
                paraList,
                paraList,
                paraList,
                paraList,
                paraList,
                highShelveList,
                lpfList
            };

        /// <summary>
        /// Band labels: the first and last name the filter bands, and the eight bands between them
        /// are numbered 1 to 8.
        /// </summary>
        private static readonly string[] id = 
            {
                "HPF", "1", "2", "3", "4", "5", "6", "7", "8", "LPF"
            };

        /// <summary>
        /// Every band sweeps the same 20 Hz to 20 kHz range; the flat-frequency helpers in
        /// initialFrequency are given these same two limits.
        /// </summary>
        private static readonly double[] minFrequency = 
            {
                20.0, 20.0, 20.0, 20.0, 20.0, 20.0, 20.0, 20.0, 20.0, 20.0
            };
        private static readonly double[] maxFrequency = 
            {
                20000.0, 20000.0, 20000.0, 20000.0, 20000.0, 20000.0, 20000.0, 20000.0, 20000.0, 20000.0
            };
        /// <summary>
        /// Start frequency per band. Bands 1 to 8 climb from 100 Hz to 10 kHz, while the two filter
        /// bands take values that ProcessingBlockUtils derives from the range ends: 20 Hz for the
        /// high pass and 20 kHz for the low pass.
        /// </summary>
        private static readonly double[] initialFrequency =
            {
                ProcessingBlockUtils.GetLowFlatFreq(20.0), 
                100,
                200,
                400,
                500, 
                1000, 
                3000, 
                5000,
                10000,
                ProcessingBlockUtils.GetHighFlatFreq(20000.0)
            };
        /// <summary>
        /// Every band starts at 0.4, the lower resonance limit of the Constant Q and Legacy modes.
        /// </summary>
        private static readonly double[] initialResonance =
            {
                0.4, 0.4, 0.4, 0.4, 0.4, 0.4, 0.4, 0.4, 0.4, 0.4
            };

        /// <summary>
        /// Read only for bands 0 and 9, which take the first constructor branch; the other bands
        /// pass a literal false, so entries 1 to 8 have no effect. Only band 0 is true here.
        /// </summary>
        private static readonly bool[] foreColborPolicy =
            {
                true, false, false, false, false, false, false, false, false, false
            };
        /// <summary>
        /// Also read only for bands 0 and 9; of those two, only band 9 is true.
        /// </summary>
        private static readonly bool[] palettePolicy
            = {
                  false, false, false, false, false, false, false, false, false, true
              };

        /// <summary>
        /// Built once in the constructor and returned by GetOptionPane; the reset function added at
        /// the end of the constructor reads it as well.
        /// </summary>
        private readonly BaseOptionPane options;

        public Parametric10EqPane(AssignerRegularity regular, int instance, AutoSection autoSection,
                            LedColourType ledColourType = LedColourType.Family210)
            : base(BandCount, regular, instance, autoSection, ledColourType)
        {
            // Fills the inherited bands array, which the base constructor sized from BandCount.
            // Indices 0 and 9 are hard-coded as the filter bands and must change if BandCount
            // does. Those two bands pass 1/√2 ≈ 0.707 where the others pass 1.0, along with their
            // two policy flags; every other band passes false for both flags.
            for (var i = 0; i < BandCount; ++i)
            {
                // HPF band must keep a flat response otherwise we get undesirable phase shift (two notches appear on phase sweep).
                // LPF also must keep a flat response.
                bands[i] = i == 0 || i == 9 ?

                    // The lowpass response should be as flat as possible.
                    // It only needs to extend as far as is possible, after that signal will be HF limited irrespective of any coefficients used.
                    new BandInfo(i, this, regular, instance, "ParametricEQ", id[i],
                                         initialFrequency[i], bandModeListMap[i], minFrequency[i], maxFrequency[i], initialResonance[i],
                                         1.0/ Math.Sqrt(2.0), false, true, false, true, false, foreColborPolicy[i], palettePolicy[i])

                    // All other bands should be as flat as possible, until out of band, 
                    // but we don't mind some resonance to gentle sweep resonance in
                    // some range.
                    : new BandInfo(i, this, regular, instance, "ParametricEQ", id[i],
                                         initialFrequency[i], bandModeListMap[i], minFrequency[i], maxFrequency[i], initialResonance[i],
                                         1.0, true, true, true, true, false, false, false);
            }

            // Called before OptionPaneFx is built, because that constructor is handed
            // GroupingAwareFunction.
            AddGroupAwareFunction();
            // Links the options pane to the ParametricEQ10B FFT overlay controller and to the same
            // auto section as the pane.
            options = new OptionPaneFx(
                "ParametricEQ",
                regular,
                instance,
                this,
                GroupingAwareFunction, FftOverlayControllerType.ParametricEQ10B, autoSection);

            // Adds the EQ in/out folder, drawn with the FxInLine colour and the standard Fx in
            // legends.
            CreateFxFolder("ParametricEQIn", true, (int)ColourScheme.FxInLine, StandardLegends.FxInLegends);
            
            // Must follow the options pane: the reset is built from
            // options.SelectIntercancellingFunction, which would throw NullReferenceException if
            // options were still null.
            AddExcludingResetFunction("ParametricEQReset", new[] { options.SelectIntercancellingFunction });
       }

        /// <summary>
        /// Links us to the code that knows how to produce the tag for the settings file.
        /// </summary>
        public ControlInfo GetSettingsTag()
        {
            // The pane itself serves as the ControlInfo that produces its settings tag.
            return this;
        }

        /// <summary>
        /// Returns the pane made in the constructor, so it is set for the pane's whole life.
        /// </summary>
        public BaseOptionPane GetOptionPane() { return options; }

        /// <summary>
        /// Allocates the DSP for this, assuming the ControlPanel has already established a connection
        /// </summary>
        protected override void OnOnlineWorkerThreadUnprotected()
        {
            // Holding ChannelMonitor makes allocation and attribute update one step for any other
            // code that locks the same object.
            lock (ChannelMonitor)
            {
                // Takes a process from the engine's ten-band pool and keeps it in BiquadProcess,
                // the field the offline path frees.
                BiquadProcess = DspEngine.AddCommand.Parametric10Eqs.Allocate();
                // Runs only after BiquadProcess is assigned and while the lock is still held.
                DoUpdateAttributesSafely();
            }
        }

        protected override void OnOfflineWorkerThreadUnprotected()
        {
            lock (ChannelMonitor)
            {
                // There is nothing to free if the pane never went online or has already gone
                // offline.
                if (BiquadProcess != null)
                {
                    // The ten-band pool's Free takes only its own process type, so the field is
                    // cast first; a process of any other type is logged as an error and is not
                    // freed.
                    var biquadProcess = BiquadProcess as Parametric10EqProcess;
                    if (biquadProcess != null)
                        DspEngine.AddCommand.Parametric10Eqs.Free(biquadProcess);
                    else
                        Tracer.TraceEvent(TraceEventType.Error, 0,
                                          "Parametric10EqProcessingBlock: Incorrect type of BiquadProcess {0}",
                                          BiquadProcess.GetType());
                }
                // Cleared in every case, so a second offline call does nothing and the next online
                // call allocates a fresh process.
                BiquadProcess = null;
            }
        }
    }
}
