/*
 * The top-level small-screen container that owns Home, the path view model and the DspDeallocated
 * switch, and tracks which selectable panel is current. The constructor gathers the selectable
 * panels into one array and subscribes to each panel's DidBecomeSelected, so CurrentVm follows the
 * last panel selected. Load binds Home and the switch, loads panel selection controls under a
 * "PanelButtons." prefix, and finally makes Home current.
 */
using PRIRORA.SmallScreen.Data;
using System;
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;
using System.Linq;

namespace SmallScreen
{
    sealed class PartitionCollectionDriveConverter : ContainerViewModel
    {
        private PRIRORA.UIFramework.ViewModel currentVm;
        private SelectablePanelViewModel[] selectablePanelViewModels;
        public const AssignerRegularity Regularity = AssignerRegularity.PerConsole;

        private LedSwitchAssignerControlViewModel dspDeallocatedViewModel;
        private Home homeVm;
        private NetworkInfoDriveConverter networkInfoDriveConverter;

        public PartitionCollectionDriveConverter()
        {
            AddChildren(Home = new Home(),
                        Path = new NetworkInfoDriveConverter(),
                        DspDeallocated = new LedSwitchAssignerControlViewModel());

            // Must follow AddChildren because it reads Path and Home through their properties.
            BuildSelectablePanelList();
        }

        public PRIRORA.UIFramework.ViewModel CurrentVm
        {
            get { return currentVm; }
            private set
            {
                if (value != currentVm)
                {
                    currentVm = value;
                    OnPropertyChanged("CurrentVm");
                }
            }
        }

        private SelectablePanelViewModel[] SelectablePanelViewModels
        {
            get { return selectablePanelViewModels; }
            set { selectablePanelViewModels = value; }
        }

        public LedSwitchAssignerControlViewModel DspDeallocated
        {
            get { return dspDeallocatedViewModel; }
            private set { dspDeallocatedViewModel = value; }
        }

        public Home Home
        {
            get { return homeVm; }
            private set { homeVm = value; }
        }

        public NetworkInfoDriveConverter Path
        {
            get { return networkInfoDriveConverter; }
            private set { networkInfoDriveConverter = value; }
        }

        private void BuildSelectablePanelList()
        {
            // Passes Path's panels, Home's panels and a one-element array holding Home to
            // Enumerables.Flatten; ToArray takes a snapshot, so panels added later are not
            // subscribed.
            SelectablePanelViewModels = Enumerables.Flatten(Path.SelectablePanelViewModels, Home.SelectablePanelViewModels, new[]
            {
                Home
            }).ToArray();
            foreach (SelectablePanelViewModel current in SelectablePanelViewModels)
            {
                // A panel present twice in the array gets two handlers; the CurrentVm setter then
                // ignores the repeated value.
                current.DidBecomeSelected += OnPanelDidBecomeSelected;
            }
        }

        private void OnPanelDidBecomeSelected(object sender, EventArgs e)
        {
            // The sender must be a SelectablePanelViewModel or the cast throws
            // InvalidCastException; the setter raises PropertyChanged only when the panel differs.
            CurrentVm = (SelectablePanelViewModel) sender;
        }

        public override void Load()
        {
            base.Load();
            using (var scope = new AssignerScope { Regularity = Regularity, Regular = 1 })
            {
                scope.Load(Home);

                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {DspDeallocated, "Path.DSPDeallocated"},
                });

                // subScope prefixes names with "PanelButtons." and is disposed before CurrentVm is
                // set.
                using (var subScope = scope.Extend("PanelButtons."))
                {
                    foreach (SelectablePanelViewModel current in Children.OfType<SelectablePanelViewModel>())
                    {
                        current.LoadSelectionComponents(subScope);
                    }

                    Path.LoadPanelSelectionComponents(subScope);
                    Home.LoadSelectionComponents(subScope);
                }

                // Set after loading, so Home is the starting panel; running Load again switches
                // back to Home.
                CurrentVm = Home;
            }
        }
    }
}
