using PRIRORA.Effects.ViewModels.Common;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Effects;

namespace PRIRORA.Effects.ViewModels.Live
{
    /// <summary>
    /// The bay's effects page: its effect content (made under the given prefix), the effects presets,
    /// the racks' configuration, the page's open flag and the FX list (253's FxListDisplayViewModel: the effects
    /// the rack's available blocks allow per channel mode, control "FXList"). Written from its callers, 109's
    /// bay (which makes it with a prefix) and its effects view (which reads these members).
    /// </summary>
    public class EffectsViewModel : ContainerViewModel
    {
        public EffectsViewModel(string prefix)
        {
            AddChildren(
                EffectsPresets = new EffectsPresetsViewModel(),
                EffectContentViewModel = new EffectContentViewModel(prefix, EffectsPresets),
                EffectRacksConfiguration = new EffectRacksConfigurationViewModel(EffectContentViewModel.SelectedFxSlot),
                IsEffectsPageOpen = new LedAssignerControlViewModel(),
                FxList = new FxListDisplayViewModel());
        }

        public EffectContentViewModel EffectContentViewModel { get; private set; }

        public EffectsPresetsViewModel EffectsPresets { get; private set; }

        public EffectRacksConfigurationViewModel EffectRacksConfiguration { get; private set; }

        /// <summary>Lit while the effects page is open (109's selected menu pages control "IsEffectsPageOpen").</summary>
        public LedAssignerControlViewModel IsEffectsPageOpen { get; private set; }

        /// <summary>The effects the rack's available blocks allow per channel mode (109's strip controls' "FXList").</summary>
        public FxListDisplayViewModel FxList { get; private set; }

        /// <summary>
        /// Loads the content and the racks' headers in the page's scope (as the channel details load theirs),
        /// then builds the open flag and the FX list.
        /// </summary>
        public override void Load()
        {
            base.Load();
            using (var assignerScope = new AssignerScope { Regularity = AssignerRegularity.NotSet, Regular = AssignerRegularityHelper.Min(AssignerRegularity.NotSet) })
            {
                assignerScope.Load(EffectContentViewModel, EffectRacksConfiguration);
                assignerScope.BuildAssignerControl(IsEffectsPageOpen, "IsEffectsPageOpen");
                assignerScope.BuildAssignerControl(FxList, "FXList");
            }
        }
    }
}
