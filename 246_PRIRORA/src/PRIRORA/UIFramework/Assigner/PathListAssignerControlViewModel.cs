using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A list of paths: shows the path list that its function displays.
    /// </summary>
    public class PathListAssignerControlViewModel : AssignerControlViewModel
    {
        private IReadOnlyList<PathListValueEventArgs.PathId> pathIds = new List<PathListValueEventArgs.PathId>();

        public PathListAssignerControlViewModel()
        {
        }

        public IReadOnlyList<PathListValueEventArgs.PathId> PathIds
        {
            get { return pathIds; }
            private set
            {
                pathIds = value;
                OnPropertyChanged(nameof(PathIds));
            }
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is PathListValueEventArgs pathListArgs && pathListArgs.PathIds != null)
                PathIds = pathListArgs.PathIds;
        }
    }
}
