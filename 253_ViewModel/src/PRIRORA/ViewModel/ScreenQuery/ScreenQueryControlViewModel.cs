using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.ScreenQuery
{
    /// <summary>
    /// One slot of the screen query grid for a single index: the query switches and the queried
    /// path's name, colour and number, bound to the console's "ScreenQueryControls." controls when
    /// Load runs (the controls the front panel's screen query groups list per slot).
    /// </summary>
    public class ScreenQueryControlViewModel : ContainerViewModel
    {
        private readonly string instanceName;
        private readonly int index;

        public ScreenQueryControlViewModel(string instPrefix, int index)
        {
            this.instanceName = instPrefix;
            this.index = index;

            AddChildren(
                Query = new LedSwitchAssignerControlViewModel(),
                QueryHold = new LedSwitchAssignerControlViewModel(),
                PathName = new LabelDisplayViewModel(),
                PathColour = new LedAssignerControlViewModel(),
                PathDisplayNumberString = new LabelDisplayViewModel()
                );
        }

        public LedSwitchAssignerControlViewModel Query { get; private set; }

        public LedSwitchAssignerControlViewModel QueryHold { get; private set; }

        public LabelDisplayViewModel PathName { get; private set; }

        public LedAssignerControlViewModel PathColour { get; private set; }

        public LabelDisplayViewModel PathDisplayNumberString { get; private set; }

        public override void Load()
        {
            base.Load();

            // The slot's index tells the grid's slots apart; each control name is prefixed with
            // the instance prefix plus "ScreenQueryControls.".
            using (var scope = new AssignerScope {
                Regularity = AssignerRegularity.PerConsole,
                Regular = 0,
                Index = index,
                NamePrefix = instanceName + "ScreenQueryControls."})
            {
                LoadAllScopedChildren(scope);
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {Query, "Query"},
                    {QueryHold, "QueryHold"},
                    {PathName, "Name"},
                    {PathColour, "Colour"},
                    {PathDisplayNumberString, "RegularNo"}
                });
            }
        }
    }
}
