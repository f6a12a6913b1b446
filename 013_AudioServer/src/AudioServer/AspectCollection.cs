/*
 * Builds a ten-band equaliser from static per-band tables and manages the DSP processing object
 * behind it. The static constructor fills parallel arrays indexed by band: mode lists, names,
 * frequency limits, default frequencies, Q values and high-pass and low-pass flags. The instance
 * constructor reads entry [band] of each table to create one AspectSet per slot. It then creates
 * an FFT overlay and registers the "ParametricEQIn" and "ParametricEQReset" entries.
 * RemoveSelection allocates a Parametric10Eqs process from the DSP engine and CleanFunction frees
 * it. Both do this under the shared sync lock, and the process is held in ChangeOutline.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// 10 Band Parametric EQ.
    /// </summary>
    internal class AspectCollection : RegistryLoader, MethodConverter
    {
        /// <summary>
        /// Number of EQ Bands.
        /// </summary>
        public const int rootQueryAndfirstAddress = 10;
        /// <summary>
        /// Mode lists offered per kind of band. Each MethodQueue pairs a name and display legends
        /// with the biquad mode it uses and its allowed Q range. readonly fixes only the list
        /// reference, so the lists themselves can still be changed.
        /// </summary>
        private static readonly List<MethodQueue> midBandModes;
        private static readonly List<MethodQueue> lowBandModes;
        private static readonly List<MethodQueue> highBandModes;
        private static readonly List<MethodQueue> highPassModes;
        private static readonly List<MethodQueue> lowPassModes;
        /// <summary>
        /// Q bounds shared by the low-shelf and high-shelf modes. The constant-Q, parametric and
        /// notch pairs below are passed to their modes the same way.
        /// </summary>
        private const double shelfMinQ = 0.5;

        private const double shelfMaxQ = 1.5;

        private const double constantQMinQ = 0.4;
        private const double constantQMaxQ = 20.4;
        private const double parametricMinQ = 0.4;
        private const double parametricMaxQ = 20.4;

        /// <summary>
        /// The notch mode allows a lower minimum Q (0.1) than the 0.4 used by the constant-Q and
        /// parametric modes. All three share the 20.4 upper bound.
        /// </summary>
        private const double notchMinQ = 0.1;

        private const double notchMaxQ = 20.4;
        /// <summary>
        /// Parallel per-band tables. Each must hold exactly rootQueryAndfirstAddress entries in
        /// band order (HPF, 1–8, LPF), because the constructor indexes all of them with the same
        /// band number.
        /// </summary>
        private static readonly List<MethodQueue>[] bandModes;
        private static readonly string[] bandNames;
        private static readonly double[] minFrequencies;
        private static readonly double[] maxFrequencies;

        private static readonly double[] defaultFrequencies;

        
        /// <summary>
        /// Fields declared after this constructor (bandQs, isHighPassBand, isLowPassBand) have no
        /// initialisers. Assigning them here is therefore enough, and where they appear in the
        /// class does not matter.
        /// </summary>
        static AspectCollection()
        {
            // The middle bands offer three modes. Only the Notch entry passes the four extra
            // constructor arguments that the other modes omit.
            midBandModes =
                new List<MethodQueue>
                {
                    new MethodQueue("ConstantQ", new[] {"ConQ", "Constant Q"},
                        new List<BiquadMode> {BiquadMode.ConstQParametric},
                        constantQMinQ, constantQMaxQ),
                    new MethodQueue("Parametric", new[] {"Leg", "Legacy"},
                        new List<BiquadMode> {BiquadMode.Parametric},
                        parametricMinQ, parametricMaxQ),
                    new MethodQueue("Notch", new[] {"Ntch", "Notch"},
                        new List<BiquadMode> {BiquadMode.Notch}, notchMinQ, notchMaxQ, null, null,
                        true, false),
                };

            // The low band lists its shelving mode first, then constant-Q and parametric modes
            // equal to the middle-band ones. These are new MethodQueue objects, not the entries of
            // midBandModes.
            lowBandModes =
                new List<MethodQueue>
                {
                    new MethodQueue("LowShelve", new[] {"LShf", "Low Shelf"},
                        new List<BiquadMode> {BiquadMode.LowShelve}, shelfMinQ, shelfMaxQ),
                    new MethodQueue("ConstantQ", new[] {"ConQ", "Constant Q"},
                        new List<BiquadMode> {BiquadMode.ConstQParametric},
                        constantQMinQ, constantQMaxQ),
                    new MethodQueue("Parametric", new[] {"Leg", "Legacy"},
                        new List<BiquadMode> {BiquadMode.Parametric},
                        parametricMinQ, parametricMaxQ),
                };

            // Mirrors the low band, with the high shelf as the first mode.
            highBandModes =
                new List<MethodQueue>
                {
                    new MethodQueue("HighShelve", new[] {"HShf", "High Shelf"},
                        new List<BiquadMode> {BiquadMode.HighShelve}, shelfMinQ, shelfMaxQ),
                    new MethodQueue("ConstantQ", new[] {"ConQ", "Constant Q"},
                        new List<BiquadMode> {BiquadMode.ConstQParametric},
                        constantQMinQ, constantQMaxQ),
                    new MethodQueue("Parametric", new[] {"Leg", "Legacy"},
                        new List<BiquadMode> {BiquadMode.Parametric},
                        parametricMinQ, parametricMaxQ),
                };

            // The filter-end modes pass 0.0 for both Q bounds, unlike the bell and shelf modes.
            // Each maps to a single first-order or second-order biquad.
            highPassModes =
                new List<MethodQueue>
                {
                    new MethodQueue("HighPass12dB", new[] {"HP12", "HPF 12dB", "High Pass 12dB/oct"},
                        new List<BiquadMode>
                        {
                            BiquadMode.SecondOrderHpf

                        }, 0.0, 0.0),

                    new MethodQueue("HighPass6dB", new[] {"HP6", "HPF 6dB", "High Pass 6dB/oct"},
                        new List<BiquadMode>
                        {
                            BiquadMode.FirstOrderHpf
                        },
                        0.0, 0.0),

                };


            lowPassModes =
                new List<MethodQueue>
                {
                    new MethodQueue("LowPass12dB", new[] { "LP12", "LPF 12dB", "Low Pass 12dB/oct" },
                        new List<BiquadMode>
                        {
                            BiquadMode.SecondOrderLpf

                        }, 0.0, 0.0),

                    new MethodQueue("LowPass6dB", new[] {"LP6", "LPF 6dB", "Low Pass 6dB/oct"},
                        new List<BiquadMode>
                        {
                            BiquadMode.FirstOrderLpf
                        }, 0.0, 0.0),
                };


            // The same midBandModes list instance is referenced by bands 2–7, so any change to
            // that list reaches all six bands.
            bandModes = new List<MethodQueue>[]
                                                        {
                                                            highPassModes, //HPF
				                                            lowBandModes, //1
                                                            midBandModes, //2
                                                            midBandModes, //3
                                                            midBandModes, //4
                                                            midBandModes, //5
                                                            midBandModes, //6
                                                            midBandModes, //7
				                                            highBandModes, //8
				                                            lowPassModes //LPF
                                                        };

            bandNames = new[]
                                                   {
                                                       "HPF",
                                                       "1",
                                                       "2",
                                                       "3",
                                                       "4",
                                                       "5",
                                                       "6",
                                                       "7",
                                                       "8",
                                                       "LPF"
                                                   };

            // Every band shares the limits 20.0 to 20000.0.
            minFrequencies = new[] { 20.0, 20.0, 20.0, 20.0, 20.0, 20.0, 20.0, 20.0, 20.0, 20.0 };
            maxFrequencies = new[] { 20000.0, 20000.0, 20000.0, 20000.0, 20000.0, 20000.0, 20000.0, 20000.0, 20000.0, 20000.0 };
            // The two end bands get their defaults from PathManager calls on 20.0 and 20.0e3. The
            // eight inner bands use fixed values from 100.0 up to 10.0e3.
            defaultFrequencies = new[]
                                                 {
                                                     PathManager.SaveReference(20.0), 100.0, 200.0, 400.0, 500.0, 1.0e3, 3.0e3,
                                                     5.0e3, 10.0e3, PathManager.DetachPackage(20.0e3)
                                                 };
            bandQs = new[]
                                                {
                                                    0.4, //HPF
                                                    0.4, //1
                                                    0.4, //2
                                                    0.4, //3
                                                    0.4, //4
                                                    0.4, //5
                                                    0.4, // 6
                                                    0.4, //7
                                                    0.4, //8
                                                    0.4, //LPF
                                                };
            // Each of these two arrays has a single true entry: index 0 for isHighPassBand and
            // index 9 for isLowPassBand. They are read only in the end-band constructor call.
            isHighPassBand = new[]
                                         {
                                             true, //HPF
                                             false, //1
                                             false, //2
                                             false, //3
                                             false, //4
                                             false, //5
                                             false, //6
                                             false, //7
                                             false, //8
                                             false //LPF
                                         };
            isLowPassBand = new[]
                                                 {
                                                     false, //HPF
                                                     false, //1
                                                     false, //2
                                                     false, //3
                                                     false, //4
                                                     false, //5
                                                     false, //6
                                                     false, //7
                                                     false, //8
                                                     true //LPF
                                                 };
        }

        private static readonly double[] bandQs;
        private static readonly bool[] isHighPassBand;
        private static readonly bool[] isLowPassBand;
        /// <summary>
        /// FFT overlay controller created in the constructor and handed out by DisablePartition.
        /// </summary>
        private readonly DialogTree fftOverlay;

        /// <summary>
        /// The base constructor runs first with the band count. The loop then fills
        /// parentCancelAndfirstAddress, which must already hold at least rootQueryAndfirstAddress
        /// slots.
        /// </summary>
        public AspectCollection(AssignerRegularity regularity, int ownerIndex, AutoSection section, LedColourType ledColour = LedColourType.Purple)
            : base(rootQueryAndfirstAddress, regularity, ownerIndex, section, ledColour)
        {

            for (int band = 0; band < rootQueryAndfirstAddress; band++)
            {
                // Indexes 0 and 9 are hard-coded and must stay in step with the HPF and LPF
                // entries of the tables. These two bands add 1/√2 (about 0.7071), a run of flags
                // and isHighPassBand[band] and isLowPassBand[band] to the arguments. The other
                // eight bands pass only the first nine arguments.
                if (band == 0 || band == 9)
                {
                    parentCancelAndfirstAddress[band] = new AspectSet(band, this, regularity,
                        ownerIndex, "ParametricEQ", bandNames[band],
                        defaultFrequencies[band],
                        bandModes[band],
                        minFrequencies[band],
                        maxFrequencies[band],
                        bandQs[band], 1.0 / Math.Sqrt(2.0), false, true, false, true, false, isHighPassBand[band], isLowPassBand[band], null, 0, false);
                }
                else
                {
                    parentCancelAndfirstAddress[band] = new AspectSet(band, this, regularity,
                        ownerIndex, "ParametricEQ", bandNames[band],
                        defaultFrequencies[band],
                        bandModes[band],
                        minFrequencies[band],
                        maxFrequencies[band],
                        bandQs[band]);
                }
            }

            // Runs only after every band slot has been filled.
            JoinPartition();

            // Must be created before the ShowPath call below, which reads
            // fftOverlay.SelectIntercancellingFunction. Created after that call, the field would
            // still be null and the read would throw.
            fftOverlay = new DialogTree("ParametricEQ",
                regularity, ownerIndex, this, childColor,
                FftOverlayControllerType.FftParametric, section);
            FormatTextFile("ParametricEQIn", true, TextFileList.BitmapOptions.firstAddress, PRIRORA.DisplayUtils.StandardLegends.FxInLegends);
            ShowPath("ParametricEQReset",
                new DeviceSet[] { fftOverlay.SelectIntercancellingFunction });
        }

        private void DisposeResource()
        {

        }

        /// <summary>
        /// Returns this same instance as its TreeNodeSerializer view. No separate object is
        /// created.
        /// </summary>
        public TreeNodeSerializer ViewView()
        {
            return this;
        }

        public DialogTree DisablePartition()
        {
            return fftOverlay;
        }

        /// <summary>
        /// The lock stops this allocation and the DeployActivity call from interleaving with
        /// CleanFunction.
        /// </summary>
        protected override void RemoveSelection()
        {
            lock (previousSyncObjectAndfirstAddress)
            {
                ChangeOutline = DspEngine.AddCommand.Parametric10Eqs.Allocate();
                DeployActivity();
            }
        }

        protected override void CleanFunction()
        {
            lock (previousSyncObjectAndfirstAddress)
            {
                // A null ChangeOutline (never allocated, or already cleaned) is skipped, so
                // repeated calls free the process at most once.
                if (ChangeOutline != null)
                {
                    var biquadProcess = ChangeOutline as Parametric10EqProcess;
                    if (biquadProcess != null)
                    {
                        DspEngine.AddCommand.Parametric10Eqs.Free(biquadProcess);
                    }
                    else
                    {
                        // An object of any other type is never handed to Free. It is only logged,
                        // and the reference is still cleared below.
                        captionID.TraceEvent(TraceEventType.Error, 0,
                            "Parametric10EqProcessingBlock: Incorrect type of BiquadProcess {0}", ChangeOutline.GetType());
                    }
                }

                ChangeOutline = null;
            }
        }
    }
}
