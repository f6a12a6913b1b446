/*
 * Drives the tablet's screen-query page: a row of query controls, bus selection buttons, bus
 * navigation and a fader for the queried path. The constructor builds the controls and starts
 * listening to the queried-path control right away. Load then binds the navigation, the count and
 * selection controls, and the per-slot controls under separate name prefixes, and finally assigns
 * the page's control group to its function group. Each time the queried path changes, the fader's
 * control group is reassigned to that path's fader functions, or to an empty function group when
 * no path is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.ScreenQuery;

namespace PRIRORA.LiveTabletBridge.MVVM.ScreenQuery
{
    public class ScreenQueryPageVm : ContainerViewModel
    {
        /// <summary>
        /// Reports which path is being queried; its display changes drive QueriedPathChanged.
        /// </summary>
        private readonly EventAssignerControl m_queriedPathControl;

        /// <summary>
        /// Mirror the two integer assigner controls so views can bind to FullRegularCount and
        /// DryRegularCount with change notification.
        /// </summary>
        private int m_fullRegularCount;
        private int m_dryRegularCount;

        private readonly int m_ScreenQueryControlCount;
        private readonly string m_instPrefix;

        public BusNavigationViewModel Navigation { get; private set; }
        public LedSwitchAssignerControlViewModel Auxes { get; private set; }
        public LedSwitchAssignerControlViewModel Stems { get; private set; }
        public LedSwitchAssignerControlViewModel Masters { get; private set; }
        public LedSwitchAssignerControlViewModel Channels { get; private set; }
        public LedSwitchAssignerControlViewModel Vcas { get; private set; }
        public ObservableCollection<ScreenQueryControlViewModel> ScreenQueryControls { get; private set; }
        public IntAssignerControlViewModel NumFullRegulars { get; private set; }
        public IntAssignerControlViewModel NumDryRegulars { get; private set; }
        public PathFader PathFader { get; private set; }

        public int FullRegularCount
        {
            get { return m_fullRegularCount; }
            set
            {
                // Returning early on an equal value avoids a notification when a control event
                // repeats the current count.
                if (m_fullRegularCount == value) 
                    return;
                m_fullRegularCount = value;
                OnPropertyChanged("FullRegularCount");
            }
        }

        public int DryRegularCount
        {
            get { return m_dryRegularCount; }
            set
            {
                if (m_dryRegularCount == value) 
                    return;
                m_dryRegularCount = value;
                OnPropertyChanged("DryRegularCount");
            }
        }


        public ScreenQueryPageVm(string instPrefix, int ScreenQueryControlCount = 16)
        {
            m_ScreenQueryControlCount = ScreenQueryControlCount;
            m_instPrefix = instPrefix;
            // Creates one query control for each index from 0 to count minus 1 (default 16),
            // passing each the prefix and its index.
            AddChildren(ScreenQueryControls = new ObservableCollection<ScreenQueryControlViewModel>(Enumerable.Range(0,m_ScreenQueryControlCount).Select(n => new ScreenQueryControlViewModel(instPrefix,n))));
            AddChildren(Auxes = new LedSwitchAssignerControlViewModel());
            AddChildren(Stems = new LedSwitchAssignerControlViewModel());
            AddChildren(Masters = new LedSwitchAssignerControlViewModel());
            AddChildren(Channels = new LedSwitchAssignerControlViewModel());
            AddChildren(Vcas = new LedSwitchAssignerControlViewModel());
            Navigation = new BusNavigationViewModel(new []{new BusPageSetViewModel(36, 12, false), new BusPageSetViewModel(36, 12, true) }, 10000);
            NumFullRegulars = new IntAssignerControlViewModel(0);
            NumDryRegulars = new IntAssignerControlViewModel(0);
            // Created and assigned in the constructor, not in Load, so queried-path changes are
            // handled from construction onward. It uses NotSet regularity with regular and index
            // 0.
            m_queriedPathControl = new EventAssignerControl(instPrefix + "QueryManager.QueriedPath", AssignerRegularity.NotSet, 0, 0);
            m_queriedPathControl.DisplayChanged += QueriedPathChanged;
            Assigner.TheAssigner.AssignByName(m_queriedPathControl, "QueryManager.QueriedPathFunc", AssignerRegularity.NotSet, 0, 0, AssignerFunctionLocation.FrontPanel);
            
            // Appending Queried to the prefix keeps this fader's names apart from the
            // path-processing page's fader, which uses the bare instance prefix.
            PathFader = new PathFader(instPrefix + "Queried");
            AddChildren(PathFader);
        }
        public override void Load()
        {
            base.Load();
            // Navigation loads in its own per-console scope with regular 1, with its names
            // extended by the prefix plus Navigation.
            new AssignerScope
            {
                Regularity = AssignerRegularity.PerConsole,
                Regular = 1,
            }.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
            {
                {m_instPrefix + "Navigation.", Navigation},
            });
            // This scope uses regular 0, unlike the navigation scope's 1, and prefixes names with
            // ScreenQueryControls.
            var scope = new AssignerScope
            {
                Regularity = AssignerRegularity.PerConsole,
                Regular = 0,
                Index = 0,
                NamePrefix = m_instPrefix + "ScreenQueryControls."
            };
            scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {NumFullRegulars, "FullRegularCount"},
                {NumDryRegulars, "DryRegularCount"},
                {Auxes, "SelectAux"},
                {Stems, "SelectStem"},
                {Masters, "SelectMaster"},
                {Channels, "SelectChannel"},
                {Vcas, "SelectVca"},
            });
            // These subscriptions are made only in Load, so FullRegularCount and DryRegularCount
            // keep their initial 0 until the first change event after Load.
            NumFullRegulars.IntValueChanged += FullRegularCountChanged;
            NumDryRegulars.IntValueChanged += DryRegularCountChanged;
            scope = new AssignerScope
            {
                Regularity = AssignerRegularity.PerConsole,
                Regular = 0,
                Index = 0,
                NamePrefix = m_instPrefix + "ScreenQueryControlsSwapPoint.ScreenQueryControls."
            };
            // The scoped children load under the swap-point prefix, which differs from the prefix
            // used for the count and selection controls above.
            LoadAllScopedChildren(scope);
            // Binds this instance's screen-query control group to the shared
            // TabletScreenQueryFunctions group at per-console regular 1.
            Singleton<GroupManager>.Instance.Assign(new ControlGroupId(m_instPrefix + "TabletScreenQueryControls", AssignerRegularity.PerConsole, 1, 0), new FunctionGroupId("TabletScreenQueryFunctions", AssignerRegularity.PerConsole, 1, 0));
        }
        

        private void FullRegularCountChanged(object sender, EventArgs e)
        {
            FullRegularCount = NumFullRegulars.IntValue;
        }
        private void DryRegularCountChanged(object sender, EventArgs e)
        {
            DryRegularCount = NumDryRegulars.IntValue;
        }

        private void QueriedPathChanged(object sender, ValueEventArgs e)
        {
            // Only RegularityRegularValueEventArgs carry a path; any other argument type is
            // ignored and the current fader assignment is left in place.
            var eventArgs = e as RegularityRegularValueEventArgs;
            if (eventArgs == null)
                return;
            var controlGroupId = new ControlGroupId(m_instPrefix + "QueriedPathFader", AssignerRegularity.PerConsole, 1, 0);
            // A non-default regularity means a path is being queried. For example, a regularity R
            // with regular 5 assigns PathFaderControlFunctions at (R, 5, 0). With the enum's
            // default value, the fader gets EmptyQueriedFaderFunctions instead.
            if (eventArgs.Regularity != default(AssignerRegularity))
            {
                Singleton<GroupManager>.Instance.Assign(controlGroupId, new FunctionGroupId("PathFaderControlFunctions", eventArgs.Regularity, eventArgs.Regular, 0));
                return;
            }
            Singleton<GroupManager>.Instance.Assign(controlGroupId, new FunctionGroupId("EmptyQueriedFaderFunctions", AssignerRegularity.PerConsole, 0, 0));
        }
    }
}
