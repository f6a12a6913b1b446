/*
 * Groups a stereo input's balance control with its mono left, mono right, mono left-and-right and
 * left-right reverse switches, and binds them by name when loaded into an assigner scope. Binding
 * happens only in LoadInScope, after the constructor has created and registered every child.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;
using AssignerTypes = PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel.Channel
{
    public sealed class StereoInputViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public StereoInputViewModel()
        {
            AddChildren(
                Balance = new SelectableRealAssignerControlData(),
                MonoLeft = new LedSwitchAssignerControlViewModel(),
                MonoRight = new LedSwitchAssignerControlViewModel(),
                MonoLeftAndRight = new LedSwitchAssignerControlViewModel(),
                LeftRightReverse = new LedSwitchAssignerControlViewModel());
        }

        public SelectableRealAssignerControlData Balance { get; private set; }

        public LedSwitchAssignerControlViewModel MonoLeft { get; private set; }

        public LedSwitchAssignerControlViewModel MonoRight { get; private set; }

        public LedSwitchAssignerControlViewModel MonoLeftAndRight { get; private set; }

        public LedSwitchAssignerControlViewModel LeftRightReverse { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Names are bound directly in the scope passed in, with no prefix or index added here.
            // Three keys, MonoL, MonoR and MonoL+R, are short forms that differ from the property
            // names.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { Balance, "Balance" },
                    { MonoLeft, "MonoL" },
                    { MonoRight, "MonoR" },
                    { MonoLeftAndRight, "MonoL+R" },
                    { LeftRightReverse, "LeftRightReverse" },
                });
        }
    }
}
