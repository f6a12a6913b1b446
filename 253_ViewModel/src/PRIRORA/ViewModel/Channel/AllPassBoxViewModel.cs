using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Channel
{
    /// <summary>
    /// The box beside a path's polarity/delay button. Its callers make it and load it under the
    /// button's prefix; it loads whatever scoped children it holds there.
    /// </summary>
    public class AllPassBoxViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public void LoadInScope(AssignerScope assignerScope)
        {
            LoadAllScopedChildren(assignerScope);
        }
    }
}
