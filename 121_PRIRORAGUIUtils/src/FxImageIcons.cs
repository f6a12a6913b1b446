/*
 * Picks, once per AppDomain, a table that maps each EffectsRackType to an icon image path relative
 * to the image cache folder, for the effect category tree view. The static constructor reads two
 * options flags and stores one of three dictionaries: the broadcast layout, the live layout, or an
 * empty map when neither flag is set. All reads go through UriDictionary, which only the static
 * constructor assigns. An empty string value means the type is known in that layout but has no
 * icon. A type that is absent from the chosen table has no key at all, so callers should use
 * TryGetValue and also test for an empty string rather than index directly.
 */
using System.Collections.Generic;


namespace PRIRORA.GUIUtils
{
    using NetworkTypes;

    /// <summary>
    /// Eyeconic thumbnails for effect category tree view.
    /// </summary>
    /// <remarks>
    /// Image file paths are relative to IMAGE_CACHE.
    /// </remarks>
    public static class FxImageIcons
    {
        /// <summary>
        /// Map the following meta type to image file paths
        /// <list type="number">
        /// <item>EffectsRackType</item>
        /// <item>relative image file path</item>
        /// </list>
        /// </summary>
        private static Dictionary<EffectsRackType, string> uriDictionary;


        /// <summary>
        /// Map the product and only the specific product to the appropriately
        /// pathed icon entries.
        /// </summary>
        /// <see cref="UriDictionary"/>
        /// <seealso cref="EffectsRackType"/>
        static FxImageIcons()
        {
            // The broadcast flag is tested first, so if both flags are true the broadcast table
            // wins. Because this runs inside a static constructor, the flags are read only once,
            // on first use of the class. Changes to the options after that are never reflected in
            // the icon map.
            if (Options.Options.HasBroadcastFileStructure)
            {
                // The two tables do not cover the same types. For example, DownMixerMono,
                // LoudnessMeter, TruePeakMeter and UpMixer appear only here, while ReverbHall,
                // Automix32 and StereoMonitoring appear only in the live table.
                // JellyfishPhaseScope and LissajousPhaseScope share one image file. Each key may
                // appear only once in an initializer: a repeated key makes Add throw
                // ArgumentException during type initialization. That surfaces as a
                // TypeInitializationException, and every later access to the class fails the same
                // way.
                UriDictionary = new Dictionary<EffectsRackType, string>
                {
                    { EffectsRackType.NoType, ""},
                    { EffectsRackType.AdaptiveEQ, ""},
                    { EffectsRackType.AllPass, @"Other\AllPass\AllpassFilter_Icon.png"},
                    { EffectsRackType.AmpCab, ""},
                    { EffectsRackType.AutoBpm, ""},
                    { EffectsRackType.BassAmp, ""},
                    { EffectsRackType.BlitsGenerator, @"Tools\BlitsGenerator\BlitsGenerator_Icon.png"},
                    { EffectsRackType.BusComp, @"Dynamics\BusCompressor\BusComp-ico-dropdown.png"},
                    { EffectsRackType.ChorusBandSplit, ""},
                    { EffectsRackType.ChorusGuitar, ""},
                    { EffectsRackType.ChorusStereo, ""},
                    { EffectsRackType.ChorusVocal, ""},
                    { EffectsRackType.DeEsser, @"Dynamics\DeEsser\DeEss-ico-dropdown.png"},
                    { EffectsRackType.DeNoiser, @"Other\DeNoiser\DeNois-ico-dropdown.png"},
                    { EffectsRackType.DownMixerMono, @"Tools\10DownMixer\10DownMixer_Icon.png"},
                    { EffectsRackType.DownMixerStereo, @"Tools\20DownMixer\20DownMixer_Icon.png"},
                    { EffectsRackType.DualChannelContour, ""},
                    { EffectsRackType.DynamicEQ, @"Dynamics\DynamicEQ\DynEq-4-icon.png"},
                    { EffectsRackType.DynamicEQ1, @"Dynamics\DynamicEQ\DynEq-1-icon.png"},
                    { EffectsRackType.DynamicEQ2, @"Dynamics\DynamicEQ\DynEq-2-icon.png"},
                    { EffectsRackType.Enhancer, @"Other\Enhancer\Enhnc-ico-dropdown.png"},
                    { EffectsRackType.FFTAnalyser, @"Tools\FftAnalyser\FPPO-ico-dropdown.png"},
                    { EffectsRackType.FlangerBandsplit, ""},
                    { EffectsRackType.FlangerClassic, ""},
                    { EffectsRackType.FlangerEnvelope, ""},
                    { EffectsRackType.FlangerPanning, ""},
                    { EffectsRackType.FuncGenPlus, @"Tools\FuncGen\FunctionGenerator2016_Icon.png"},
                    { EffectsRackType.GraphicEQ, @"EQ\GFlex\GFlex-32-icon.png"},
                    { EffectsRackType.JellyfishPhaseScope, @"Tools\PhaseScope\Phs-Scp-ico-dropdown.png"},
                    { EffectsRackType.LissajousPhaseScope, @"Tools\PhaseScope\Phs-Scp-ico-dropdown.png"},
                    { EffectsRackType.ListenMicComp, ""},
                    { EffectsRackType.LoudnessMeter, @"Tools\LoudnessMeter\LoudnessMeter_Icon.png"},
                    { EffectsRackType.MEQ8, @"EQ\GFlex\GFlex-8-icon.png"},
                    { EffectsRackType.MEQ16, @"EQ\GFlex\GFlex-16-icon.png"},
                    { EffectsRackType.MEQ24, @"EQ\GFlex\GFlex-24-icon.png"},
                    { EffectsRackType.MultiTapDelay, @"Delay\MultiTapDelay\MTDel-6-icon.png"},
                    { EffectsRackType.Multi2TapDelay, @"Delay\MultiTapDelay\MTDel-2-icon.png"},
                    { EffectsRackType.Multi4TapDelay, @"Delay\MultiTapDelay\MTDel-4-icon.png"},
                    { EffectsRackType.MultiBandComp, @"Dynamics\MultiBandCompressor\MBComp-ico-dropdown.png"},
                    { EffectsRackType.ParametricEQ, ""},
                    { EffectsRackType.Parametric6EQ, ""},
                    { EffectsRackType.PhaserClassic, ""},
                    { EffectsRackType.PingPongDelay, ""},
                    { EffectsRackType.PitchShifter, @"Other\PitchShifter\PiShft-ico-dropdown.png"},
                    { EffectsRackType.RackGate, @"Dynamics\Gate\Gate-ico-dropdown.png"},
                    { EffectsRackType.Reverb, @"Reverb\LeVerb\LeVerb-icon.png"},
                    { EffectsRackType.ReverbDegen, @""},
                    { EffectsRackType.ReverbGated, ""},
                    { EffectsRackType.ReverbHallAmbient, @"Reverb\ReverbHall\ErVrb-Ambient-icon.png"},
                    { EffectsRackType.ReverbHallCathedral, @"Reverb\ReverbHall\ErVrb-Cathedral-icon.png"},
                    { EffectsRackType.ReverbHallRecordingRoom, @"Reverb\ReverbHall\ErVrb-RecRoom-icon.png"},
                    { EffectsRackType.ReverbHallStadium, @"Reverb\ReverbHall\ErVrb-Stadium-icon.png"},
                    { EffectsRackType.ReverbHallTight, @"Reverb\ReverbHall\ErVrb-Tight-icon.png"},
                    { EffectsRackType.ReverbPlate, string.Empty},
                    { EffectsRackType.LongBasicDelay, @"Delay\BasicDelay\BDel-L-icon.png"},
                    { EffectsRackType.ShortBasicDelay, @"Delay\BasicDelay\BDel-S-icon.png"},
                    { EffectsRackType.ShortSimpleDelay, @"Delay\EchoDelay\EchDel-S-icon.png"},
                    { EffectsRackType.SimpleDelay, @"Delay\EchoDelay\EchDel-L-icon.png"},
                    { EffectsRackType.FENLEDEXMeter, @"Tools\FENLEDEXMeter\FENLEDEX-ico-dropdown.png"},
                    { EffectsRackType.StereoIdentGenerator, @"Tools\StereoIdentGenerator\StereoIdentGenerator_Icon.png"},
                    { EffectsRackType.TapeEcho, @"Delay\TapeEcho\TapEch-icon-dropdown.png"},
                    { EffectsRackType.TransientShaper, string.Empty},
                    { EffectsRackType.TruePeakMeter, @"Tools\TruePeakMeter\TruePeak-Rack-Icon.png"},
                    { EffectsRackType.UpMixer, @"Tools\51UpMixer\51UpMixer_Icon.png"},
                    { EffectsRackType.VHD, string.Empty},
                };
            }

            else if (Options.Options.HasLiveFileStructure)
            {
                // Keep these folders as constants as they don't change ever.
                UriDictionary = new Dictionary<EffectsRackType, string>
                {
                    { EffectsRackType.NoType, string.Empty},
                    { EffectsRackType.AdaptiveEQ, string.Empty},
                    { EffectsRackType.AmpCab, @"Other\AmpCab\AmpCab-ico-dropdown.png"},
                    { EffectsRackType.AutoBpm, @"Tools\AutoBPM\AutoBPM_ico.png"},
                    { EffectsRackType.AutoGain16, @"Automix\Automix-icon.png"},
                    { EffectsRackType.Automix32, @"Automix\Automix-icon.png"},
                    { EffectsRackType.Automix64, @"Automix\Automix-icon.png"},
                    { EffectsRackType.BassAmp, @"Other\BassAmp\BassAmp-ico-dropdown.png"},
                    { EffectsRackType.BusComp, @"Dynamics\BusCompressor\BusComp-ico-dropdown.png"},
                    { EffectsRackType.ChorusVocal, @"Modulation\Chorus\Vocal\VocCho-ico-dropdown.png"},
                    { EffectsRackType.ChorusGuitar, @"Modulation\Chorus\Guitar\GtCho-ico-dropdown.png"},
                    { EffectsRackType.ChorusStereo, @"Modulation\Chorus\Stereo\STCHo-ico-dropdown.png"},
                    { EffectsRackType.ChorusBandSplit, @"Modulation\Chorus\BandSplit\BSCho-ico-dropdown.png"},
                    { EffectsRackType.DeEsser, @"Dynamics\DeEsser\De-Ess-icon.png"},
                    { EffectsRackType.DeNoiser, @"Other\DeNoiser\De-Nois-icon.png"},
                    { EffectsRackType.DualChannelContour, @"EQ\Contour\Cont-EQ-icon.png"},
                    { EffectsRackType.DynamicEQ, @"Dynamics\DynamicEQ\DynEq-4-icon.png"},
                    { EffectsRackType.DynamicEQ2, @"Dynamics\DynamicEQ\DynEq-2-icon.png"},
                    { EffectsRackType.DynamicEQ1, @"Dynamics\DynamicEQ\DynEq-1-icon.png"},
                    { EffectsRackType.Enhancer, @"Other\Enhancer\Enhnc-ico-dropdown.png"},
                    { EffectsRackType.FFTAnalyser, @"Tools\FPPO\FPPO-ico-dropdown.png"},
                    { EffectsRackType.FuncGen, @"Tools\FuncGen\FncGen-ico-dropdown.png"},
                    { EffectsRackType.FlangerClassic, @"Modulation\Flanger\Classic\ClaFla-ico-dropdown.png"},
                    { EffectsRackType.FlangerEnvelope, @"Modulation\Flanger\Envelope\EnvFla-ico-dropdown.png"},
                    { EffectsRackType.FlangerBandsplit, @"Modulation\Flanger\BandSplit\BSFla-ico-dropdown.png"},
                    { EffectsRackType.FlangerPanning, @"Modulation\Flanger\Panning\PanFla-ico-dropdown.png"},
                    { EffectsRackType.GraphicEQ, @"EQ\GFlex\Gflex-32-icon.png"},
                    { EffectsRackType.JellyfishPhaseScope, @"Tools\PhaseScope\Phs-Scp-ico-dropdown.png"},
                    { EffectsRackType.LissajousPhaseScope, @"Tools\PhaseScope\Phs-Scp-ico-dropdown.png"},
                    { EffectsRackType.ListenMicComp, @"Dynamics\LMC\LMC-ico-dropdown.png"},
                    { EffectsRackType.MEQ8, @"EQ\GFlex\Gflex-8-icon.png"},
                    { EffectsRackType.MEQ16, @"EQ\GFlex\Gflex-16-icon.png"},
                    { EffectsRackType.MEQ24, @"EQ\GFlex\Gflex-24-icon.png"},
                    { EffectsRackType.MultiBandComp, @"Dynamics\MultiBandCompressor\MBComp-ico-dropdown.png"},
                    { EffectsRackType.MultiFormatMonitoring, @"Tools\Monitoring\MultiCH_Mon_icon.png"},
                    { EffectsRackType.MultiTapDelay, @"Delay\MultiTap\MTDel-6-icon.png"},
                    { EffectsRackType.Multi4TapDelay, @"Delay\MultiTap\MTDel-4-icon.png"},
                    { EffectsRackType.Multi2TapDelay, @"Delay\MultiTap\MTDel-2-icon.png"},
                    { EffectsRackType.ParametricEQ, @"EQ\Parametric\P-EQ-10-icon.png"},
                    { EffectsRackType.Parametric6EQ, @"EQ\Parametric\P-EQ-6-icon.png"},
                    { EffectsRackType.PhaserClassic, @"Modulation\Phaser\Classic\ClaPha-ico-dropdown.png"},
                    { EffectsRackType.PingPongDelay, @"Delay\PingPong\PPDel_ico.png"},
                    { EffectsRackType.PitchShifter, @"Other\PitchShifter\PiShft-ico-dropdown.png"},
                    { EffectsRackType.RackGate, @"Dynamics\Gate\Gate-ico-dropdown.png"},
                    { EffectsRackType.Reverb, @"Reverb\LeVerb\LeVerb-icon.png"},
                    { EffectsRackType.ReverbDegen, @"Reverb\Degenerative\DgenVrb-ico-dropdown.png"},
                    { EffectsRackType.ReverbGated, @"Reverb\Gated\GatVrb-ico-dropdown.png"},
                    { EffectsRackType.ReverbHall, @"Reverb\ER\ERVrb-ico-dropdown.png"},
                    { EffectsRackType.ReverbHallRecordingRoom, @"Reverb\ER\ErVrb-RecRoom-icon.png"},
                    { EffectsRackType.ReverbHallStadium, @"Reverb\ER\ErVrb-Stadium-icon.png"},
                    { EffectsRackType.ReverbHallCathedral, @"Reverb\ER\ErVrb-Cathedral-icon.png"},
                    { EffectsRackType.ReverbHallTight, @"Reverb\ER\ErVrb-Tight-icon.png"},
                    { EffectsRackType.ReverbHallAmbient, @"Reverb\ER\ErVrb-Ambient-icon.png"},
                    { EffectsRackType.ReverbPlate, @"Reverb\Plate\PltVrb-icon.png"},
                    { EffectsRackType.SimpleDelay, @"Delay\EchoDelay\EchDel-L-icon.png"},
                    { EffectsRackType.ShortSimpleDelay, @"Delay\EchoDelay\EchDel-S-icon.png"},
                    { EffectsRackType.FENLEDEXMeter, @"Tools\FENLEDEXMeter\FENLEDEX-ico-dropdown.png"},
                    { EffectsRackType.StereoMonitoring, @"Tools\Monitoring\StereoMon_icon.png"},
                    { EffectsRackType.TapeEcho, @"Delay\TapeEcho\TapEch_Icon_Dropdown.png"},
                    { EffectsRackType.TransientShaper, @"Dynamics\TransientShaper\TrnsShap-ico-dropdown.png"},
                    { EffectsRackType.VHD, @"Other\VHD\VHDsat-ico-dropdown.png"},
                };
            }
            else
            {
                // When neither file-structure flag is set, an empty dictionary is stored rather
                // than null. Lookups then miss through TryGetValue or ContainsKey instead of
                // failing with a null reference. Indexing the map directly would still throw
                // KeyNotFoundException for every type.
                UriDictionary = new Dictionary<EffectsRackType, string>();
            }
        }


        /// <summary>
        /// Gets or sets the category to relative URI mapping.
        /// </summary>
        public static Dictionary<EffectsRackType, string> UriDictionary
        {
            // Returns the single shared dictionary instance itself, not a copy. Anything added or
            // removed through this reference changes the map for every other reader in the
            // process.
            get { return uriDictionary; }
            // The setter is private and is assigned only from the static constructor above.
            // External code cannot replace the map, though it can still modify the entries of the
            // dictionary it gets back.
            private set { uriDictionary = value; }
        }
    }
}
