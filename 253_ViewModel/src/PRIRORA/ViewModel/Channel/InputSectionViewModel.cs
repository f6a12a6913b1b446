using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Channel
{
    /// <summary>
    /// A strip's input section. The strip makes it and loads it in the strip's scope, where it loads
    /// whatever scoped children it holds.
    /// </summary>
    public class InputSectionViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public void LoadInScope(AssignerScope assignerScope)
        {
            LoadAllScopedChildren(assignerScope);
        }
    }
}
