using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModels.DetailsWindow
{
    /// <summary>
    /// A path's Ralvodor details: its name, loaded in the scope the caller gives
    /// ("RalvodorControl." in the channel details and the strips).
    /// </summary>
    public class RalvodorDetailsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public RalvodorDetailsViewModel()
        {
            AddChildren(Name = new RalvodorNameViewModel());
        }

        public RalvodorNameViewModel Name { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            LoadAllScopedChildren(assignerScope);
        }
    }
}
