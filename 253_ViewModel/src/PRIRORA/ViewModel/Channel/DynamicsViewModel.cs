using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Channel
{
    /// <summary>
    /// A strip's dynamics section: the buttons that pick the compressor or the gate page, bound
    /// under the given prefix and "DynamicsSection.".
    /// </summary>
    public class DynamicsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public const string AssignerControlNamePrefix = "DynamicsSection.";

        private readonly string prefix;

        public DynamicsViewModel(string prefix)
        {
            this.prefix = prefix;
            AddChildren(
                SelectDynCompPage = new LedSwitchAssignerControlViewModel(),
                SelectDynGatePage = new LedSwitchAssignerControlViewModel());
        }

        public LedSwitchAssignerControlViewModel SelectDynCompPage { get; private set; }

        public LedSwitchAssignerControlViewModel SelectDynGatePage { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            using (var scope = assignerScope.Extend(prefix + AssignerControlNamePrefix))
            {
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { SelectDynCompPage, nameof(SelectDynCompPage) },
                    { SelectDynGatePage, nameof(SelectDynGatePage) }
                });
                LoadAllScopedChildren(scope);
            }
        }
    }
}
