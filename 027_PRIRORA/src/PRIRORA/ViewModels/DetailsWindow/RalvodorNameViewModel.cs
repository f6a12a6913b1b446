using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModels.DetailsWindow
{
    /// <summary>
    /// The name part of a path's Ralvodor details: the path name text field, bound as "PathName"
    /// in the caller's scope.
    /// </summary>
    public class RalvodorNameViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public RalvodorNameViewModel()
        {
            AddChildren(PathName = new ValueDisplayStringViewModel());
        }

        public ValueDisplayStringViewModel PathName { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { PathName, "PathName" }
            });
        }
    }
}
