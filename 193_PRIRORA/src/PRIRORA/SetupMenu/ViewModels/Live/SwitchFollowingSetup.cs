using System.Collections.Generic;
using System.Linq;
using PRIRORA.DisplayUtils.DataProjection;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.SwitchFollowing;
using FunctionSideSetup = PRIRORA.FrontPanel.Shared.SwitchFollowing.SwitchFollowingSetup;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    /// <summary>
    /// Switch following page of the system setup: which switch follows which, per path type. The
    /// switch types and path regularities are those of the front panel's function-side setup
    /// (110's SwitchFollowingSetup, whose "&lt;following&gt;Follows&lt;pressed&gt;&lt;regularity&gt;" functions
    /// the states are assigned to, here on the front panel). DataMatrix shows the states: a row per
    /// path type and pressed switch, a column per following switch.
    /// </summary>
    public sealed class SwitchFollowingSetup : ContainerViewModel, ILoadsInAssignerScope
    {
        private readonly FollowingSetupViewModel followingSetup;

        public SwitchFollowingSetup()
        {
            var switchNames = FunctionSideSetup.FollowingSwitchTypes.Select(t => t.ToString()).ToArray();
            var pathTypes = FunctionSideSetup.FollowRegularities.Select(r => new PathsSpecifier(r) { Name = r.ToString() }).ToArray();
            AddChildren(followingSetup = new FollowingSetupViewModel(switchNames, pathTypes));

            var columns = switchNames.Select(name => new AxisEntry(name)).ToList();
            var rows = new List<AxisEntry>();
            var data = new List<IEnumerable<object>>();
            foreach (var pathType in followingSetup.PathTypesSettings)
            {
                // The states were added pressed switch by pressed switch, a following switch each.
                var states = pathType.FollowingStates.ToList();
                for (int pressed = 0; pressed < switchNames.Length; pressed++)
                {
                    rows.Add(new GroupedAxisEntry(switchNames[pressed]) { Grouping = pathType.PathsSpecifier.Name, Key = switchNames[pressed] });
                    data.Add(states.Skip(pressed * switchNames.Length).Take(switchNames.Length).Cast<object>().ToList());
                }
            }
            DataMatrix = new DataMatrix(data, columns, rows);
        }

        public DataMatrix DataMatrix { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            followingSetup.ConnectToAssignerFunctions(assignerScope, AssignerFunctionLocation.Here);
        }
    }
}
