/*
 * Holds a polarity-delay LED switch and an all-pass box as children and binds both to assigner
 * controls under a caller-supplied Prefix. LoadInScope builds the button's control under Prefix
 * plus "PolarityDelayButton.", then loads the box under that same prefix. Prefix must be set
 * before LoadInScope runs.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Channel
{
    public class AllPassContextViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public AllPassContextViewModel()
        {
            AddChildren(
                AllPassButton = new LedSwitchAssignerControlViewModel(),
                AllPassBox = new AllPassBoxViewModel());
        }

        public LedSwitchAssignerControlViewModel AllPassButton { get; private set; }
        public AllPassBoxViewModel AllPassBox { get; private set; }
        public string Prefix { get; set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // For example, Prefix "Ch1." gives "Ch1.PolarityDelayButton." for both the button
            // scope and the box scope.
            var buttonPrefix = Prefix + "PolarityDelayButton.";
            using (var scope = assignerScope.Extend(buttonPrefix))
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {AllPassButton, "PolarityDelayButton"}
                });

            // The button's extended scope has already been disposed by the using block, so the box
            // is loaded through a fresh extension of the outer scope.
            assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
            {
                {buttonPrefix, AllPassBox}
            });
        }
    }
}
