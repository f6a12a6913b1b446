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
            // Broadcast layout is tested first, so when both layout options report true the
            // broadcast map is the one used and the live map is never built.
            if (Options.Options.HasBroadcastFileStructure)
            {
                // Broadcast map: an empty string means the effect type has no icon in this layout.
                // Types such as the Automix and monitoring entries have no key here at all, so
                // callers looking them up must cope with a missing key as well as an empty path.
                UriDictionary = new Dictionary<EffectsRackType, string>
                {
                    { EffectsRackType.Undefined, ""},
                    { EffectsRackType.AdaptiveEQ, ""},
                    { EffectsRackType.AllPassPhase, @"Other\AllPass\AllpassFilter_Icon.png"},
                    { EffectsRackType.AmpCab, ""},
                    { EffectsRackType.AutoBPM, ""},
                    { EffectsRackType.BassAmp, ""},
                    { EffectsRackType.BlitsGenerator, @"Tools\BlitsGenerator\BlitsGenerator_Icon.png"},
                    { EffectsRackType.BusCompressor, @"Dynamics\BusCompressor\BusComp-ico-dropdown.png"},
                    { EffectsRackType.ClaChorusBandSplit, ""},
                    { EffectsRackType.ClaChorusGuitar, ""},
                    { EffectsRackType.ClaChorusStereo, ""},
                    { EffectsRackType.ClaChorusVoice, ""},
                    { EffectsRackType.DeEsser, @"Dynamics\DeEsser\DeEss-ico-dropdown.png"},
                    { EffectsRackType.DeNoiser, @"Other\DeNoiser\DeNois-ico-dropdown.png"},
                    { EffectsRackType.DownMixer2_0, @"Tools\10DownMixer\10DownMixer_Icon.png"},
                    { EffectsRackType.DownMixer5_1, @"Tools\20DownMixer\20DownMixer_Icon.png"},
                    { EffectsRackType.DualChannelContour, ""},
                    { EffectsRackType.DynamicEQ, @"Dynamics\DynamicEQ\DynEq-4-icon.png"},
                    { EffectsRackType.DynamicEQMinPhase, @"Dynamics\DynamicEQ\DynEq-1-icon.png"},
                    { EffectsRackType.DynamicEQLinPhase, @"Dynamics\DynamicEQ\DynEq-2-icon.png"},
                    { EffectsRackType.Enhancer, @"Other\Enhancer\Enhnc-ico-dropdown.png"},
                    { EffectsRackType.FftAnalyser, @"Tools\FftAnalyser\FPPO-ico-dropdown.png"},
                    { EffectsRackType.FlangerBandsplit, ""},
                    { EffectsRackType.FlangerClassic, ""},
                    { EffectsRackType.FlangerEnvelope, ""},
                    { EffectsRackType.FlangerPanning, ""},
                    { EffectsRackType.FunctionGenerator2016, @"Tools\FuncGen\FunctionGenerator2016_Icon.png"},
                    { EffectsRackType.GFlex32Band, @"EQ\GFlex\GFlex-32-icon.png"},
                    { EffectsRackType.GoniometerLRT, @"Tools\PhaseScope\Phs-Scp-ico-dropdown.png"},
                    { EffectsRackType.GoniometerXY, @"Tools\PhaseScope\Phs-Scp-ico-dropdown.png"},
                    { EffectsRackType.HLimiter, ""},
                    { EffectsRackType.LoudnessMeter, @"Tools\LoudnessMeter\LoudnessMeter_Icon.png"},
                    { EffectsRackType.GFlex8Band, @"EQ\GFlex\GFlex-8-icon.png"},
                    { EffectsRackType.GFlex16Band, @"EQ\GFlex\GFlex-16-icon.png"},
                    { EffectsRackType.GFlex24Band, @"EQ\GFlex\GFlex-24-icon.png"},
                    { EffectsRackType.MultiTapDelay500, @"Delay\MultiTapDelay\MTDel-6-icon.png"},
                    { EffectsRackType.MultiTapDelay2K5, @"Delay\MultiTapDelay\MTDel-2-icon.png"},
                    { EffectsRackType.MultiTapDelay1S, @"Delay\MultiTapDelay\MTDel-4-icon.png"},
                    { EffectsRackType.MultiBandDynamics, @"Dynamics\MultiBandCompressor\MBComp-ico-dropdown.png"},
                    { EffectsRackType.ParametricEQ10Band, ""},
                    { EffectsRackType.ParametricEQ6Band, ""},
                    { EffectsRackType.PhaserClassic, ""},
                    { EffectsRackType.PingPongStereoDly, ""},
                    { EffectsRackType.StereoFph, @"Other\PitchShifter\PiShft-ico-dropdown.png"},
                    { EffectsRackType.NoiseGate, @"Dynamics\Gate\Gate-ico-dropdown.png"},
                    { EffectsRackType.LeVerb, @"Reverb\LeVerb\LeVerb-icon.png"},
                    { EffectsRackType.PerformanceReverb, @""},
                    { EffectsRackType.Reverb4, ""},
                    { EffectsRackType.ReverbRoomAmbient, @"Reverb\ReverbHall\ErVrb-Ambient-icon.png"},
                    { EffectsRackType.ReverbRoomCathedral, @"Reverb\ReverbHall\ErVrb-Cathedral-icon.png"},
                    { EffectsRackType.ReverbRoomRecRoom, @"Reverb\ReverbHall\ErVrb-RecRoom-icon.png"},
                    { EffectsRackType.ReverbRoomStadium, @"Reverb\ReverbHall\ErVrb-Stadium-icon.png"},
                    { EffectsRackType.ReverbRoomTight, @"Reverb\ReverbHall\ErVrb-Tight-icon.png"},
                    { EffectsRackType.PlateReverb, string.Empty},
                    { EffectsRackType.SinglelBandDelayLong, @"Delay\BasicDelay\BDel-L-icon.png"},
                    { EffectsRackType.SingleBandDelayShort, @"Delay\BasicDelay\BDel-S-icon.png"},
                    { EffectsRackType.EchoDelayShort, @"Delay\EchoDelay\EchDel-S-icon.png"},
                    { EffectsRackType.EchoDelayLong, @"Delay\EchoDelay\EchDel-L-icon.png"},
                    { EffectsRackType.FenledexMeter, @"Tools\FENLEDEXMeter\FENLEDEX-ico-dropdown.png"},
                    { EffectsRackType.StereoIdentGenerator, @"Tools\StereoIdentGenerator\StereoIdentGenerator_Icon.png"},
                    { EffectsRackType.TapDelay, @"Delay\TapeEcho\TapEch-icon-dropdown.png"},
                    { EffectsRackType.TransientShaper, string.Empty},
                    { EffectsRackType.TruePeakMeter, @"Tools\TruePeakMeter\TruePeak-Rack-Icon.png"},
                    { EffectsRackType.UpMixer102, @"Tools\51UpMixer\51UpMixer_Icon.png"},
                    { EffectsRackType.VHS, string.Empty},
                };
            }

            else if (Options.Options.HasLiveFileStructure)
            {
                // Keep these folders as constants as they don't change ever.
                UriDictionary = new Dictionary<EffectsRackType, string>
                {
                    { EffectsRackType.Undefined, string.Empty},
                    { EffectsRackType.AdaptiveEQ, string.Empty},
                    { EffectsRackType.AmpCab, @"Other\AmpCab\AmpCab-ico-dropdown.png"},
                    { EffectsRackType.AutoBPM, @"Tools\AutoBPM\AutoBPM_ico.png"},
                    { EffectsRackType.Automix16, @"Automix\Automix-icon.png"},
                    { EffectsRackType.Automix32, @"Automix\Automix-icon.png"},
                    { EffectsRackType.Automix64, @"Automix\Automix-icon.png"},
                    { EffectsRackType.BassAmp, @"Other\BassAmp\BassAmp-ico-dropdown.png"},
                    { EffectsRackType.BusCompressor, @"Dynamics\BusCompressor\BusComp-ico-dropdown.png"},
                    { EffectsRackType.ClaChorusVoice, @"Modulation\Chorus\Vocal\VocCho-ico-dropdown.png"},
                    { EffectsRackType.ClaChorusGuitar, @"Modulation\Chorus\Guitar\GtCho-ico-dropdown.png"},
                    { EffectsRackType.ClaChorusStereo, @"Modulation\Chorus\Stereo\STCHo-ico-dropdown.png"},
                    { EffectsRackType.ClaChorusBandSplit, @"Modulation\Chorus\BandSplit\BSCho-ico-dropdown.png"},
                    { EffectsRackType.DeEsser, @"Dynamics\DeEsser\De-Ess-icon.png"},
                    { EffectsRackType.DeNoiser, @"Other\DeNoiser\De-Nois-icon.png"},
                    { EffectsRackType.DualChannelContour, @"EQ\Contour\Cont-EQ-icon.png"},
                    { EffectsRackType.DynamicEQ, @"Dynamics\DynamicEQ\DynEq-4-icon.png"},
                    { EffectsRackType.DynamicEQLinPhase, @"Dynamics\DynamicEQ\DynEq-2-icon.png"},
                    { EffectsRackType.DynamicEQMinPhase, @"Dynamics\DynamicEQ\DynEq-1-icon.png"},
                    { EffectsRackType.Enhancer, @"Other\Enhancer\Enhnc-ico-dropdown.png"},
                    { EffectsRackType.FftAnalyser, @"Tools\FPPO\FPPO-ico-dropdown.png"},
                    { EffectsRackType.FunctionGenerator, @"Tools\FuncGen\FncGen-ico-dropdown.png"},
                    { EffectsRackType.FlangerClassic, @"Modulation\Flanger\Classic\ClaFla-ico-dropdown.png"},
                    { EffectsRackType.FlangerEnvelope, @"Modulation\Flanger\Envelope\EnvFla-ico-dropdown.png"},
                    { EffectsRackType.FlangerBandsplit, @"Modulation\Flanger\BandSplit\BSFla-ico-dropdown.png"},
                    { EffectsRackType.FlangerPanning, @"Modulation\Flanger\Panning\PanFla-ico-dropdown.png"},
                    { EffectsRackType.GFlex32Band, @"EQ\GFlex\Gflex-32-icon.png"},
                    { EffectsRackType.GoniometerLRT, @"Tools\PhaseScope\Phs-Scp-ico-dropdown.png"},
                    { EffectsRackType.GoniometerXY, @"Tools\PhaseScope\Phs-Scp-ico-dropdown.png"},
                    { EffectsRackType.HLimiter, @"Dynamics\LMC\LMC-ico-dropdown.png"},
                    { EffectsRackType.GFlex8Band, @"EQ\GFlex\Gflex-8-icon.png"},
                    { EffectsRackType.GFlex16Band, @"EQ\GFlex\Gflex-16-icon.png"},
                    { EffectsRackType.GFlex24Band, @"EQ\GFlex\Gflex-24-icon.png"},
                    { EffectsRackType.MultiBandDynamics, @"Dynamics\MultiBandCompressor\MBComp-ico-dropdown.png"},
                    { EffectsRackType.MonoMonitoring, @"Tools\Monitoring\MultiCH_Mon_icon.png"},
                    { EffectsRackType.MultiTapDelay500, @"Delay\MultiTap\MTDel-6-icon.png"},
                    { EffectsRackType.MultiTapDelay1S, @"Delay\MultiTap\MTDel-4-icon.png"},
                    { EffectsRackType.MultiTapDelay2K5, @"Delay\MultiTap\MTDel-2-icon.png"},
                    { EffectsRackType.ParametricEQ10Band, @"EQ\Parametric\P-EQ-10-icon.png"},
                    { EffectsRackType.ParametricEQ6Band, @"EQ\Parametric\P-EQ-6-icon.png"},
                    { EffectsRackType.PhaserClassic, @"Modulation\Phaser\Classic\ClaPha-ico-dropdown.png"},
                    { EffectsRackType.PingPongStereoDly, @"Delay\PingPong\PPDel_ico.png"},
                    { EffectsRackType.StereoFph, @"Other\PitchShifter\PiShft-ico-dropdown.png"},
                    { EffectsRackType.NoiseGate, @"Dynamics\Gate\Gate-ico-dropdown.png"},
                    { EffectsRackType.LeVerb, @"Reverb\LeVerb\LeVerb-icon.png"},
                    { EffectsRackType.PerformanceReverb, @"Reverb\Degenerative\DgenVrb-ico-dropdown.png"},
                    { EffectsRackType.Reverb4, @"Reverb\Gated\GatVrb-ico-dropdown.png"},
                    { EffectsRackType.ErReverb, @"Reverb\ER\ERVrb-ico-dropdown.png"},
                    { EffectsRackType.ReverbRoomRecRoom, @"Reverb\ER\ErVrb-RecRoom-icon.png"},
                    { EffectsRackType.ReverbRoomStadium, @"Reverb\ER\ErVrb-Stadium-icon.png"},
                    { EffectsRackType.ReverbRoomCathedral, @"Reverb\ER\ErVrb-Cathedral-icon.png"},
                    { EffectsRackType.ReverbRoomTight, @"Reverb\ER\ErVrb-Tight-icon.png"},
                    { EffectsRackType.ReverbRoomAmbient, @"Reverb\ER\ErVrb-Ambient-icon.png"},
                    { EffectsRackType.PlateReverb, @"Reverb\Plate\PltVrb-icon.png"},
                    { EffectsRackType.EchoDelayLong, @"Delay\EchoDelay\EchDel-L-icon.png"},
                    { EffectsRackType.EchoDelayShort, @"Delay\EchoDelay\EchDel-S-icon.png"},
                    { EffectsRackType.FenledexMeter, @"Tools\FENLEDEXMeter\FENLEDEX-ico-dropdown.png"},
                    { EffectsRackType.StereoMonitoring, @"Tools\Monitoring\StereoMon_icon.png"},
                    { EffectsRackType.TapDelay, @"Delay\TapeEcho\TapEch_Icon_Dropdown.png"},
                    { EffectsRackType.TransientShaper, @"Dynamics\TransientShaper\TrnsShap-ico-dropdown.png"},
                    { EffectsRackType.VHS, @"Other\VHD\VHDsat-ico-dropdown.png"},
                };
            }
            else
            {
                // With neither layout enabled the map is empty rather than null, so lookups find
                // no key instead of failing on a null dictionary.
                UriDictionary = new Dictionary<EffectsRackType, string>();
            }
        }


        /// <summary>
        /// Gets or sets the category to relative URI mapping.
        /// </summary>
        public static Dictionary<EffectsRackType, string> UriDictionary
        {
            // The map is built once in the static constructor and only replaced there. The
            // dictionary itself is handed out, so callers can still change its entries.
            get { return uriDictionary; }
            // The setter is private, so the map cannot be swapped from outside the class, though
            // its contents remain mutable.
            private set { uriDictionary = value; }
        }
    }
}
