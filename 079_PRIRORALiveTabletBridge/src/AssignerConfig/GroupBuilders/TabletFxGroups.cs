/*
 * Builds the assigner control groups and function groups for the tablet's live on-screen effects
 * screen. The base GroupBuilder calls the two overrides, and each hands off to a small-screen
 * builder that walks one shared list of effects rack types and asks TabletEffectsGroups for the
 * group of each type. Control groups are built on every call with the instance prefix on their
 * names. Function groups carry no prefix and are created once per process behind a static flag.
 * Both passes add a DSPDeallocated entry ahead of the per-type groups.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.LiveTabletBridge.AssignerConfig.GroupBuilders;
using PRIRORA.NetworkTypes;
using System.Diagnostics.CodeAnalysis;

namespace PRIRORA.LiveTabletBridge.AssignerConfig.GroupBuilders
{
    /// <summary>
    /// Instances share the static function state, so only the first instance to build function
    /// groups creates them.
    /// </summary>
    internal class TabletFxGroups : GroupBuilder
    {
        /// <summary>
        /// Prepended to every control and control group name built here, so several tablet
        /// instances get distinct controls.
        /// </summary>
        private readonly string m_instancePrefix;

        /// <summary>
        /// Public so other code can find the top-level function groups by the same name used when
        /// they are created below.
        /// </summary>
        public const string TopLevelFunctionGroupName = "TabletFXFunctions";

        /// <summary>
        /// Static, so it guards function creation across all instances rather than per object;
        /// nothing in this class resets it.
        /// </summary>
        private static bool s_functionsCreated;

        /// <summary>
        /// Holds the toggle's id from the first build; later builds leave it unchanged.
        /// </summary>
        private static FunctionId s_spectralyserModeFunctionId;

        /// <summary>
        /// Sets which effects get groups and in what order; control and function groups are both
        /// added in this order, and an entry listed twice would get two groups.
        /// </summary>
        private static readonly EffectsRackType[] s_effectsRackTypes = {
            EffectsRackType.AutoGain4,
            EffectsRackType.AutoGain8,
            EffectsRackType.AutoGain12,
            EffectsRackType.AutoGain16,
            EffectsRackType.AutoGain24,
            EffectsRackType.AutoPan,
            EffectsRackType.BassAmp,
            EffectsRackType.Blitzer,
            EffectsRackType.BusComp,
            EffectsRackType.ChorusBandSplit,
            EffectsRackType.ChorusGuitar,
            EffectsRackType.ChorusStereo,
            EffectsRackType.ChorusVocal,
            EffectsRackType.DeEsser,
            EffectsRackType.DeNoiser,
            EffectsRackType.AmpCab,
            EffectsRackType.DrawEQ,
            EffectsRackType.DynamicEQ,
            EffectsRackType.DynamicEQ2,
            EffectsRackType.DynamicEQ1,
            EffectsRackType.Enhancer,
            EffectsRackType.FFTAnalyser,
            EffectsRackType.FlangerBandsplit,
            EffectsRackType.FlangerClassic,
            EffectsRackType.FlangerEnvelope,
            EffectsRackType.FlangerPanning,
            EffectsRackType.FuncGen,
            EffectsRackType.Fusion,
            EffectsRackType.GraphicEQ,
            EffectsRackType.JellyfishPhaseScope,
            EffectsRackType.ListenMicComp,
            EffectsRackType.LissajousPhaseScope,
            EffectsRackType.MultiTapDelay,
            EffectsRackType.Multi4TapDelay,
            EffectsRackType.Multi2TapDelay,
            EffectsRackType.MultiBandComp,
            EffectsRackType.MEQ8,
            EffectsRackType.MEQ16,
            EffectsRackType.MEQ24,
            EffectsRackType.MultiFormatMonitoring,
            EffectsRackType.ParametricEQ,
            EffectsRackType.Parametric6EQ,
            EffectsRackType.PhaserClassic,
            EffectsRackType.PitchShifter,
            EffectsRackType.PrimarySourceExpander,
            EffectsRackType.RackGate,
            EffectsRackType.ReverbHall,
            EffectsRackType.ReverbHallRecordingRoom,
            EffectsRackType.ReverbHallStadium,
            EffectsRackType.ReverbHallCathedral,
            EffectsRackType.ReverbHallTight,
            EffectsRackType.ReverbHallAmbient,
            EffectsRackType.Reverb,
            EffectsRackType.ReverbGated,
            EffectsRackType.ReverbPlate,
            EffectsRackType.ReverbDegen,
            EffectsRackType.FENLEDEXMeter,
            EffectsRackType.StereoMonitoring,
            EffectsRackType.SubSynth,
            EffectsRackType.TapeEcho,
            EffectsRackType.TransferFunctionAnalyser,
            EffectsRackType.TransientShaper,
            EffectsRackType.PingPongDelay,
            EffectsRackType.VHD,
            EffectsRackType.SimpleDelay,
            EffectsRackType.ShortSimpleDelay,
        };

        /// <summary>
        /// The prefix is stored as given; an empty string leaves control names unprefixed.
        /// </summary>
        public TabletFxGroups(string instPrefix)
        {
            m_instancePrefix = instPrefix;
        }

        protected override void BuildControlGroups()
        {
            BuildSmallScreenOnscreenFxControlGroups();
        }

        protected override void BuildFunctionGroups()
        {
            BuildSmallScreenOnscreenFxFunctionGroups();
        }

        private void BuildSmallScreenOnscreenFxControlGroups()
        {
            // The screen group is PerConsole in the Live effects category with no display purpose;
            // the child specifier below reuses these three values so the per-type groups match
            // their parent.
            var smallScreenFxGroup = new ControlGroup(new ControlGroupId(m_instancePrefix + "TabletFXScreen", AssignerRegularity.PerConsole, (int)EffectsCategory.Live, (int)DisplayPurpose.NotSet));
            // Added before the loop, so it comes ahead of every per-type group.
            smallScreenFxGroup.AddControl(m_instancePrefix + "DSPDeallocated");

            var cgsGroupSpec = new ControlGroupSpecifier(AssignerRegularity.PerConsole, (int)EffectsCategory.Live, (int)DisplayPurpose.NotSet);

            // Each child group gets the same prefix, which keeps the per-type control names unique
            // to this instance.
            foreach (var effectsRackType in s_effectsRackTypes)
            {
                smallScreenFxGroup.AddControlGroup(BuildControlGroupForLive(effectsRackType, cgsGroupSpec, m_instancePrefix));
            }
        }

        private void BuildSmallScreenOnscreenFxFunctionGroups()
        {
            // Later calls, from this or any other instance, skip the whole block.
            if (s_functionsCreated == false)
            {
                // A PerConsole toggle with two state labels; only its Id is kept.
                s_spectralyserModeFunctionId = new ToggleSwitchFunction("SpectralyserMode",
                                                                      AssignerRegularity.PerConsole,
                                                                      0,
                                                                      0,
                                                                      new[] { "Spectr", "Spectrogram" },
                                                                      false).Id;

                s_functionsCreated = true;

                // Asks for PerRackSlot specifiers with the null criteria left open, so the number
                // of function groups built depends on what GetFunctionGroupSpecifiers returns.
                var screen1GroupSpecifiers = GetFunctionGroupSpecifiers(AssignerRegularity.PerRackSlot,
                                                                        null,
                                                                        null,
                                                                        (int)DisplayPurpose.NotSet,
                                                                        null);

                foreach (FunctionGroupSpecifier fgSpecifier in screen1GroupSpecifiers)
                {
                    // Each specifier turns the shared top-level name into its own group id, so the
                    // groups differ by specifier rather than by name.
                    var fg = new FunctionGroup(fgSpecifier.ToFunctionGroupId(TopLevelFunctionGroupName));
                    // Goes first in each group, PerRackSlot and located on the audio server, with
                    // no instance prefix.
                    GroupBuilderNetworkLocationHelpers.AddFunction(fg,
                                             "DSPDeallocated",
                                             AssignerRegularity.PerRackSlot,
                                             null,
                                             0,
                                             AssignerFunctionLocation.AudioServer);

                    // Same list and order as the control side, so each function group gets a child
                    // for every effects type that has a control group.
                    foreach (EffectsRackType effectsRackType in s_effectsRackTypes)
                    {
                        fg.AddFunctionGroup(BuildFunctionGroupForLive(effectsRackType, fgSpecifier));
                    }
                }
            }
        }

        /// <summary>
        /// Passes the tablet prefix through so TabletEffectsGroups can name the controls per
        /// instance.
        /// </summary>
        private ControlGroup BuildControlGroupForLive(EffectsRackType effectsRackType, ControlGroupSpecifier groupSpec, string tabletPrefix)
        {
            return TabletEffectsGroups.BuildControlGroup(effectsRackType, groupSpec, tabletPrefix);
        }

        /// <summary>
        /// Takes no prefix, matching the once-per-process function groups.
        /// </summary>
        private FunctionGroup BuildFunctionGroupForLive(EffectsRackType effectsRackType, FunctionGroupSpecifier groupSpec)
        {
            return TabletEffectsGroups.BuildFunctionGroup(effectsRackType, groupSpec);
        }
    }
}
