/*
 * Presents track-bus and mix-minus details as a selectable panel. It has two LED switches
 * registered as selectable view controls, sixteen detail view models of each kind, and a matching
 * set of paging, level, pan and label controls for each kind. Load first runs the base load, then
 * binds the scoped children and both control sets inside one assigner scope, telling the sets
 * apart by the "TrackBusDetails." and "MixMinusDetails." prefixes. The page and toggle methods
 * only forward to the paging and pan-select controls, so they act through the bindings that Load
 * creates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Channel;

namespace PRIRORA.SmallScreen.Shared.Data.PathDetails
{
    public class TrackMixMinusVm : SelectablePanelViewModel
    {
        public TrackMixMinusVm()
        {
            // The switches are created inside the initializer, so the properties and the
            // dictionary entries refer to the same instances, keyed by the panel-selection state
            // names.
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel> { { "TrackBusSelected", PanelTrackBusSelect = new LedSwitchAssignerControlViewModel() }, { "MixMinusSelected", PanelMixMinusSelect = new LedSwitchAssignerControlViewModel() } };

            // Detail view models are numbered from 1 to TrackBusCount, so with the count of 16 the
            // collection holds buses 1 to 16; the mix-minus collection below follows the same
            // pattern.
            AddChildren(TrackBuses = new ObservableCollection<TrackBusDetailsViewModel>(Enumerable.Range(1, TrackBusCount).Select(number => new TrackBusDetailsViewModel {Number = number})));
            AddChildren(MixMinuses = new ObservableCollection<MixMinusBusDetailsViewModel>(Enumerable.Range(1, MixMinusCount).Select(number => new MixMinusBusDetailsViewModel { Number = number })));

            // The paging controls start at 0, and every control created here is added as a child;
            // Load later binds each one by name under its details prefix.
            AddChildren(
                TrackBusPaging = new IntAssignerControlViewModel(0),
                MixMinusPaging = new IntAssignerControlViewModel(0),

                TrackBusLevel = new RealAssignerControlViewModel(),
                MixMinusLevel = new RealAssignerControlViewModel(),

                TrackBusLevelDisplay = new LabelDisplayViewModel(),
                MixMinusLevelDisplay = new LabelDisplayViewModel(),

                TrackBusPanValue = new RealAssignerControlViewModel(),
                MixMinusPanValue = new RealAssignerControlViewModel(),

                TrackBusPanValueDisplay = new LabelDisplayViewModel(),
                MixMinusPanValueDisplay = new LabelDisplayViewModel(),

                TrackBusPanName = new LabelDisplayViewModel(),
                MixMinusPanName = new LabelDisplayViewModel(),

                TrackBusPanSelect = new LedSwitchAssignerControlViewModel(),
                MixMinusPanSelect = new LedSwitchAssignerControlViewModel()
                );

        }

        public LedSwitchAssignerControlViewModel PanelTrackBusSelect { get; private set; }
        public LedSwitchAssignerControlViewModel PanelMixMinusSelect { get; private set; }

        public ObservableCollection<TrackBusDetailsViewModel> TrackBuses { get; private set; }
        /// <summary>
        /// Fixed at 16 and read by the constructor to size TrackBuses, so changing it changes how
        /// many bus detail view models are built.
        /// </summary>
        public int TrackBusCount { get { return 16; } }
        public ObservableCollection<MixMinusBusDetailsViewModel> MixMinuses { get; private set; }
        public int MixMinusCount { get { return 16; } }

        public IntAssignerControlViewModel TrackBusPaging { get; private set; }
        public IntAssignerControlViewModel MixMinusPaging { get; private set; }

        public RealAssignerControlViewModel TrackBusLevel { get; private set; }
        public LabelDisplayViewModel TrackBusLevelDisplay { get; private set; }

        public RealAssignerControlViewModel TrackBusPanValue { get; private set; }
        public LabelDisplayViewModel TrackBusPanValueDisplay { get; private set; }

        public LabelDisplayViewModel TrackBusPanName { get; private set; }
        public LedSwitchAssignerControlViewModel TrackBusPanSelect { get; private set; }

        public RealAssignerControlViewModel MixMinusLevel { get; private set; }
        public LabelDisplayViewModel MixMinusLevelDisplay { get; private set; }

        public RealAssignerControlViewModel MixMinusPanValue { get; private set; }
        public LabelDisplayViewModel MixMinusPanValueDisplay { get; private set; }

        public LabelDisplayViewModel MixMinusPanName { get; private set; }
        public LedSwitchAssignerControlViewModel MixMinusPanSelect { get; private set; }

        /// <summary>
        /// This class neither creates nor binds this switch; it holds whatever is assigned from
        /// outside.
        /// </summary>
        public LedSwitchAssignerControlViewModel Lock { get; set; }
        
        public override void Load()
        {
            base.Load();
            // The scope covers all regularities and starts at Regular 1 and Index 0 with an empty
            // name prefix, so only the extensions added below qualify the control names; the scope
            // is disposed once binding is done.
            using (var assignScope = new AssignerScope { Regularity = AssignerRegularity.All, Regular = 1, Index = 0, NamePrefix = ""})
            {
                // Scoped children are loaded before the two control dictionaries are built, all
                // within the same scope.
                LoadAllScopedChildren(assignScope);

                // Extend adds a per-kind prefix, so the same seven control names can be reused for
                // the track-bus and mix-minus sets without clashing.
                assignScope.Extend("TrackBusDetails.").BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> { { TrackBusPaging, "Paging" }, { TrackBusLevel, "Level" }, { TrackBusLevelDisplay, "LevelDisplay" }, { TrackBusPanValue, "PanValue" }, { TrackBusPanValueDisplay, "PanValueDisplay" }, { TrackBusPanName, "PanName" }, { TrackBusPanSelect, "PanSelect" }});
                assignScope.Extend("MixMinusDetails.").BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> { { MixMinusPaging, "Paging" }, { MixMinusLevel, "Level" }, { MixMinusLevelDisplay, "LevelDisplay" }, { MixMinusPanValue, "PanValue" }, { MixMinusPanValueDisplay, "PanValueDisplay" }, { MixMinusPanName, "PanName" }, { MixMinusPanSelect, "PanSelect" }});
            }

        }

        /// <summary>
        /// The number goes to the paging control as a request, unchanged and with no check against
        /// TrackBusCount.
        /// </summary>
        public void PageToTrackBusNumber(int trackBusNumber)
        {
            TrackBusPaging.RequestSetValue(trackBusNumber);
        }

        public void PageToMixMinusNumber(int mixMinusNumber)
        {
            MixMinusPaging.RequestSetValue(mixMinusNumber);
        }

        /// <summary>
        /// This only sends a press to the pan-select switch; the resulting state comes from the
        /// bound control.
        /// </summary>
        public void ToggleTrackBusPan()
        {
            TrackBusPanSelect.SendPress();
        }

        public void ToggleMixMinusPan()
        {
            MixMinusPanSelect.SendPress();
        }

    }
}
