using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// The route names of a routing point (an insert's sends or returns, an input's sources), as
    /// its function displays them: Any tells whether the point has a route.
    /// </summary>
    public class RouteNamesAssignerControlViewModel : AssignerControlViewModel
    {
        private List<string> routeNames = new List<string>();

        /// <summary>Whether the function displays at least one route name.</summary>
        public bool Any
        {
            get { return routeNames.Count > 0; }
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is StringListValueEventArgs stringListArgs)
            {
                routeNames = new List<string>(stringListArgs.StringListValue ?? new List<string>());
                OnPropertyChanged(nameof(Any));
            }
        }
    }
}
