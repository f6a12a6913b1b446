/*
 * Builds the view model for a selectable page of buses. The constructor fixes a name prefix, makes
 * the page console-wide and sets up one panel-select switch for selecting the page. It then
 * creates twelve bus detail panels numbered 1 to 12, seven parameter select switches and a bus
 * navigation model with two page sets. Load binds the navigation under the prefix plus
 * "Navigation." and the select switches under the prefix plus "Detail.". The twelve panels are not
 * bound here: each panel's own Load binds it with its bus number as the scope Index.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SmallScreen.Data
{
    public class SsBusVm : SelectablePanelViewModel
    {
        private LedSwitchAssignerControlViewModel m_panelSelect;
        private BusNavigationViewModel m_busNavigation;
        private LedSwitchAssignerControlViewModel m_selectGain;
        private LedSwitchAssignerControlViewModel m_selectPan;
        private LedSwitchAssignerControlViewModel m_selectWidth;
        private LedSwitchAssignerControlViewModel m_selectDivergence;
        private LedSwitchAssignerControlViewModel m_selectFrontRear;
        private LedSwitchAssignerControlViewModel m_selectDepth;
        private LedSwitchAssignerControlViewModel m_selectLfeGain;
        /// <summary>
        /// Holds the twelve per-bus panels; the collection is created once in the constructor and
        /// its setter is private.
        /// </summary>
        private ObservableCollection<SsBusPanelVm> m_busDetails;
        private readonly string m_regularityPrefix;

        /// <summary>
        /// The prefix is stored first because the selection key, the bus panels and both name paths
        /// in Load are all built from it.
        /// </summary>
        public SsBusVm(string regularityPrefix)
        {
            m_regularityPrefix = regularityPrefix;
            m_rootRegularity = AssignerRegularity.PerConsole;

            // PanelSelect is registered only in SelectableViewControls, under the key prefix plus
            // "Selected", and is not passed to AddChildren.
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>(){{m_regularityPrefix + "Selected", PanelSelect = new LedSwitchAssignerControlViewModel()}};

            // Range(1, 12) gives each panel its 1-based bus number, which becomes that panel's
            // scope Index, and every panel receives the same prefix.
            AddChildren(BusDetailsVm = new ObservableCollection<SsBusPanelVm>(Enumerable.Range(1, 12).Select(busIndex => new SsBusPanelVm(busIndex, m_regularityPrefix))));

            // The seven select switches and the navigation model are registered as children in one
            // call, each assigned to its property as it is created.
            AddChildren(SelectGain = new LedSwitchAssignerControlViewModel(),
                SelectPan = new LedSwitchAssignerControlViewModel(),
                SelectWidth = new LedSwitchAssignerControlViewModel(),
                SelectDivergence = new LedSwitchAssignerControlViewModel(),
                SelectFrontRear = new LedSwitchAssignerControlViewModel(),
                SelectDepth = new LedSwitchAssignerControlViewModel(),
                SelectLfeGain = new LedSwitchAssignerControlViewModel(),
                BusNavigation = new BusNavigationViewModel(new BusPageSetViewModel[]{
                    new BusPageSetViewModel(12, 6, false), 
                    new BusPageSetViewModel(12, 2, true)}, 
                    10000));
        }

        public LedSwitchAssignerControlViewModel PanelSelect 
        { 
            get
            {
                return m_panelSelect;
            }
            private set
            {
                m_panelSelect = value;
            }
        }

        public BusNavigationViewModel BusNavigation
        {
            get
            {
                return m_busNavigation;
            }
            private set
            {
                m_busNavigation = value;
            }
        }

        public LedSwitchAssignerControlViewModel SelectGain
        {
            get
            {
                return m_selectGain;
            }
            private set
            {
                m_selectGain = value;
            }
        }

        public LedSwitchAssignerControlViewModel SelectPan
        {
            get
            {
                return m_selectPan;
            }
            private set
            {
                m_selectPan = value;
            }
        }

        public LedSwitchAssignerControlViewModel SelectWidth
        {
            get
            {
                return m_selectWidth;
            }
            private set
            {
                m_selectWidth = value;
            }
        }

        public LedSwitchAssignerControlViewModel SelectDivergence
        {
            get
            {
                return m_selectDivergence;
            }
            private set
            {
                m_selectDivergence = value;
            }
        }

        public LedSwitchAssignerControlViewModel SelectFrontRear
        {
            get
            {
                return m_selectFrontRear;
            }
            private set
            {
                m_selectFrontRear = value;
            }
        }

        public LedSwitchAssignerControlViewModel SelectDepth
        {
            get
            {
                return m_selectDepth;
            }
            private set
            {
                m_selectDepth = value;
            }
        }

        public LedSwitchAssignerControlViewModel SelectLfeGain
        {
            get
            {
                return m_selectLfeGain;
            }
            private set
            {
                m_selectLfeGain = value;
            }
        }

        public ObservableCollection<SsBusPanelVm> BusDetailsVm
        {
            get
            {
                return m_busDetails;
            }
            private set
            {
                m_busDetails = value;
            }
        }

        /// <summary>
        /// The scope sets no Index, so the navigation and the select switches bind once for the
        /// page and not once per bus.
        /// </summary>
        public override void Load()
        {
            base.Load();

            // m_rootRegularity is set in the constructor, so this page binds at the console-wide
            // regularity its groups are built at.
            using(var assignerScope = new AssignerScope
            {
                Regularity = m_rootRegularity,
                Regular = 1
            })
            {
                // Navigation is loaded under its own "Navigation." path, separate from the
                // "Detail." controls below.
                assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>()
                {
                    {m_regularityPrefix + "Navigation.", BusNavigation}
                });

                // These names share the "Detail." path with the per-bus controls in SsBusPanelVm,
                // which differ from these only by carrying a bus Index in their scope.
                assignerScope.Extend(m_regularityPrefix + "Detail.")
                .BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {SelectGain, "SelectGain"},
                    {SelectPan, "SelectPan"},
                    {SelectWidth, "SelectWidth"},
                    {SelectDivergence, "SelectDivergence"},
                    {SelectFrontRear, "SelectFrontRear"},
                    {SelectDepth, "SelectDepth"},
                    {SelectLfeGain, "SelectLfeGain"},
                });
            }
        }
    }
}
