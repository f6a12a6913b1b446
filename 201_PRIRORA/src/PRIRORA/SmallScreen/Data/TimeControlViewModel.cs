/*
 * Groups an all-pass view and a delay graph view that load together under one assigner scope.
 * LoadInScope hands both to the scope's ExtendAndLoad, with a name extension for each.
 */
using PRIRORA.Effects.ViewModels.Other;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SmallScreen.Data
{
    public class TimeControlViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private AllPassSmallScreenViewModel _allPassVm;
        private DelayControlGraphViewModel _delayGraphVm;


        public TimeControlViewModel()
        {
            AddChildren(AllPassVm = new AllPassSmallScreenViewModel(),
                        DelayGraphVm = new DelayControlGraphViewModel());
        }

        public AllPassSmallScreenViewModel AllPassVm
        {
            get { return _allPassVm; }
            private set { _allPassVm = value; }
        }

        public DelayControlGraphViewModel DelayGraphVm
        {
            get { return _delayGraphVm; }
            private set { _delayGraphVm = value; }
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The all-pass view gets an empty extension, while the delay graph gets "Delay.". Only
            // the delay controls carry that extra part in their names.
            assignerScope.ExtendAndLoad(new System.Collections.Generic.Dictionary<string, ILoadsInAssignerScope>
            {
                {"", AllPassVm},
                {"Delay.", DelayGraphVm}
            });
        }
    }
}
