/*
 * A selectable panel view model that registers one LED switch under the key "PanSelected" and owns
 * a panner child; Load runs the base load first, then loads the panner in a per-console assigner
 * scope whose Regular is 1.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;
using PRIRORA.NetworkTypes;

namespace PRIRORA.SmallScreen.Data
{
    public class PanVm : SelectablePanelViewModel
    {
        /// <summary>
        /// Hides the base member of the same name; Load reads this value, so the panner's scope is
        /// per-console.
        /// </summary>
        public new const AssignerRegularity Regularity = AssignerRegularity.PerConsole;

        private readonly LedSwitchAssignerControlViewModel panSelectViewModel;
        private PannerViewModel pannerViewModel;

        public PanVm()
        {
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>
                {
                    {"PanSelected", panSelectViewModel = new LedSwitchAssignerControlViewModel()},
                };

            AddChildren(Panner = new PannerViewModel(true, false));
        }

        public LedSwitchAssignerControlViewModel PanelSelect
        {
            get { return panSelectViewModel; }
        }

        public PannerViewModel Panner
        {
            get { return pannerViewModel; }
            set { pannerViewModel = value; }
        }

        public override void Load()
        {
            base.Load();
            using (var scope = new AssignerScope {Regularity = Regularity, Regular = 1})
            {
                scope.Load(Panner);
            }
        }
    }
}
