/*
 * Supplies one process-wide hardware configuration built in code rather than read from a file. The
 * static instance field is initialised once with a one-element array from GetTmpValues, and
 * Current returns that element, so every caller of Instance.Current shares the same
 * HardwareConfiguration object and sees changes any other caller makes to it.
 */
using PRIRORA.NetworkTypes;
using System;
using System.Xml.Serialization;

namespace PRIRORA.TalbeVik
{
    [Obsolete("This class is deprecated, please use RalneRen.ConsoleHardwareConfigStore instead")]
    public class HardwareConfigurationFile
    {
        /// <summary>
        /// Written only through the private Configurations property, which the static initialiser
        /// uses.
        /// </summary>
        private HardwareConfiguration[] configurations;

        /// <summary>
        /// Leaves configurations null, so Current on an object made this way throws a
        /// NullReferenceException; callers go through Instance.
        /// </summary>
        public HardwareConfigurationFile()
        {
        }

        /// <summary>
        /// Built during type initialisation, before Instance is first read; an exception inside
        /// GetTmpValues would surface as a TypeInitializationException.
        /// </summary>
        private static readonly HardwareConfigurationFile instance = new HardwareConfigurationFile { Configurations = new[] { GetTmpValues() } };

        private HardwareConfiguration[] Configurations
        {
            get { return configurations; }
            set { configurations = value; }
        }

        public HardwareConfiguration Current
        {
            get
            {
                // Index 0 is the only entry the static instance holds.
                return Configurations[0];
            }
        }

        public static HardwareConfigurationFile Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Creates a static version of the hardware file.
        /// </summary>
        private static HardwareConfiguration GetTmpValues()
        {
            // Version 2 equals HardwareConfiguration.CurrentVersion, so the version 1 upgrade
            // never applies here; Model is set beside Name because otherwise it is derived from
            // Name only during that upgrade.
            var newItem = new HardwareConfiguration();

            newItem.Name = "L500";
            newItem.Model = Model.L500;
            newItem.Version = 2;
            // The five tiles and one screen fill a grid of two rows by three columns: row 1 holds
            // columns 0 to 2, and row 0 has tiles at columns 0 and 2 with the screen at column 1.
            // OrderedTiles yields Fader Tile 2, Fader Tile 1, Master Tile, then Fader Tile 3,
            // Control Tile.
            newItem.Tiles = new Tile[]
                                {
                                    new Tile { HexID = "0100", Row = 1, Column = 1, Name = "Fader Tile 1" },
                                    new Tile { HexID = "0101", Row = 1, Column = 0, Name = "Fader Tile 2" },
                                    new Tile { HexID = "0102", Row = 0, Column = 0, Name = "Fader Tile 3" },
                                    new Tile { HexID = "0201", Row = 1, Column = 2, Name = "Master Tile" },
                                    new Tile { HexID = "0300", Row = 0, Column = 2, Name = "Control Tile" }
                                };
            newItem.Screens = new Screen[]
                                  {
                                      new Screen { Row = 0, Column = 1 }
                                  };
            // Every DSP figure is a fixed literal passed unchanged through Instance.Current, so
            // editing one changes what each user of the singleton sees. HardwareVariant is
            // Standard, the value the version 1 upgrade also assigns.
            newItem.DSP = new DSP
            {
                HardwareVariant = TileHardwareVariant.Standard,
                NumSampleMeters = 1771,
                NumAdders = 239,
                NumFaders = 241,
                NumEQs = 382,
                NumAllPasses = 191,
                NumComps = 155,
                NumGates = 155,
                NumLongDelays = 191,
                NumBuses = 239,

                TotalAvailableResource = 7,
                NoType = 0,
                FuncGen = 0.06,
                GraphicEQ = 0.0729,
                Reverb = 0.269,
                DeEsser = 0.15,
                ParametricEQ = 0.033,
                Parametric6EQ = 0.0277,
                BusComp = 0.06,
                SimpleDelay = 0.11,
                ShortSimpleDelay = 0.11,
                MultiTapDelay = 0.465,
                Multi4TapDelay = 0.335,
                Multi2TapDelay = 0.21,
                DynamicEQ = 0.499,
                DynamicEQ2 = 0.368,
                DynamicEQ1 = 0.26,
                ChorusVocal = 0.46,
                ChorusGuitar = 0.42,
                ChorusStereo = 0.38,
                ChorusBandSplit = 0.37,
                DeNoiser = 0.51,
                PhaserClassic = 0.225,
                FlangerClassic = 0.165,
                FlangerEnvelope = 0.15,
                FlangerBandsplit = 0.47,
                FlangerPanning = 0.27,
                ListenMicComp = 0.125,
                PitchShifter = 0.115,
                VHD = 0.075,
                TransientShaper = 0.065,
                Enhancer = 0.115,
                RTA = 0.33,
                FFTAnalyser = 0.29,
                ReverbGated = 0.874,
                ReverbHall = 0.699,
                ReverbHallRecordingRoom = 0.583,
                ReverbHallStadium = 0.699,
                ReverbHallCathedral = 0.699,
                ReverbHallTight = 0.583,
                ReverbHallAmbient = 0.466,
                ReverbPlate = 0.349,
                FENLEDEXMeter = 0.085,
                AutoGain4 = 0.14,
                AutoGain8 = 0.14,
                AutoGain12 = 0.14,
                DrawEQ = 0.0448,
                MultiBandComp = 0.205,
                RackGate = 0.14,
                ReverbDegen = 0.269,
                LissajousPhaseScope = 0.2,
                JellyfishPhaseScope = 0.25,
                AmpCab = 0.375,
                BassAmp = 0.425,
                TapeEcho = 0.425,
                MEq8 = 0.0307,
                MEq16 = 0.0448,
                MEq24 = 0.0603,
                PingPongDelay = 0.1,
                StereoMonitoring = 0.07,
                MultiFormatMonitoring = 0.2,

                NumFuncGens = 48,
                NumGraphicEQs = 96,
                NumReverbs = 26,
                NumDeEssers = 46,
                NumParametricEQs = 212,
                NumParametric6EQs = 252,
                NumBusComps = 48,
                NumShortSimpleDelays = 63,
                NumSimpleDelays = 16,
                NumMultiTapDelays = 8,
                NumMulti4TapDelays = 8,
                NumMulti2TapDelays = 8,
                NumDynamicEQs = 14,
                NumDynamicEQ2s = 19,
                NumDynamicEQ1s = 26,
                NumChorusVocals = 15,
                NumChorusGuitars = 16,
                NumChorusStereos = 18,
                NumChorusBandSplits = 18,
                NumDeNoisers = 13,
                NumPhaserClassics = 31,
                NumFlangerClassics = 42,
                NumFlangerEnvelopes = 46,
                NumFlangerBandsplits = 14,
                NumFlangerPannings = 25,
                NumListenMicComps = 48,
                NumPitchShifters = 48,
                NumVHDs = 48,
                NumTransientShapers = 48,
                NumEnhancers = 48,
                NumRTAs = 21,
                NumFFTAnalysers = 8,
                NumReverbGateds = 8,
                NumReverbHalls = 4,
                NumReverbHallRecordingRooms = 12,
                NumReverbHallStadiums = 10,
                NumReverbHallCathedrals = 10,
                NumReverbHallTights = 12,
                NumReverbHallAmbients = 15,
                NumReverbPlates = 20,
                NumFENLEDEXMeters = 8,
                NumAutoGain4s = 12,
                NumAutoGain8s = 6,
                NumAutoGain12s = 4,
                NumDrawEQs = 156,
                NumMultiBandComps = 34,
                NumRackGates = 48,
                NumReverbDegens = 26,
                NumLissajousPhaseScopes = 8,
                NumJellyfishPhaseScopes = 8,
                NumAmpCabs = 18,
                NumBassAmps = 16,
                NumTapeEchos = 8,
                NumMEq8s = 228,
                NumMEq16s = 156,
                NumMEq24s = 116,
                NumPingPongDelays = 16,
                NumStereoMonitorings = 96,
                NumMultiFormatMonitorings = 32
            };

            // A new object is built on each call, but this private method runs only from the
            // static initialiser, so one configuration exists per process.
            return newItem;
        }
    }
}
