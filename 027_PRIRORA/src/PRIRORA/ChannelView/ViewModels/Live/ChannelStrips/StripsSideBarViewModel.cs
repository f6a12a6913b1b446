/*
 * Builds the strips sidebar from a bank selector sized by the per-layer and per-DAW-port regular
 * counts, path list linking, a solo-in-place status LED, a spill button, bus navigation over two
 * page sets and the DAW user key wrapper, all added as children. Changes to the path link mode
 * drive the GUI strip and tile select switch managers: a non-disabled mode assigns "PathLink" to
 * both in multi-select mode once, and Disabled removes it from both. Load binds the children and
 * the two single controls under the per-console regularity.
 */
using PRIRORA.ChannelView.ViewModels.Common;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.ChannelCopy;
using System;

namespace PRIRORA.ChannelView.ViewModels.Live.ChannelStrips
{
    public class StripsSideBarViewModel : ContainerViewModel
    {
        /// <summary>
        /// True after PathLink has been assigned on both managers and until the mode returns to
        /// Disabled; it keeps repeated non-disabled changes from assigning again.
        /// </summary>
        private bool wrapperHandle;
        private BankSelectorViewModel reasonHandle;
        private BusNavigationViewModel filterSet;
        private PathListLinkingAndCopyingViewModel colorHeader;
        private LedSwitchAssignerControlViewModel previousSyncObject;
        private LedAssignerControlViewModel colorList;
        private DawUserKeyControlsWrapperViewModel uri;

        public StripsSideBarViewModel()
        {
            var numStrips = AssignerRegularityHelper.NumRegulars(AssignerRegularity.PerLayer);
            var numCombos = AssignerRegularityHelper.NumRegulars(AssignerRegularity.PerDawControlMidiPort);
            AddChildren(
                BankSelector = new BankSelectorViewModel(numStrips, numStrips, numCombos, numCombos),
                PathListLinking = new PathListLinkingAndCopyingViewModel(),
                SoloInPlaceModeStatus = new LedAssignerControlViewModel(),
                SpillButton = new LedSwitchAssignerControlViewModel(),
                BusNavigation = new BusNavigationViewModel(
                    new[]
                        {
                            new BusPageSetViewModel(8, 6, false),
                            new BusPageSetViewModel(8, 2, true)
                        }, 10000),
                DawUserKeyControlsWrapperViewModel = new DawUserKeyControlsWrapperViewModel()
                );

            // Subscribed after AddChildren because PathListLinking is assigned within that call's
            // arguments.
            PathListLinking.LinkMode.ValueChanged += OnLinkModeChanged;
        }

        public BankSelectorViewModel BankSelector
        {
            get
            { return reasonHandle; }

            private set
            { reasonHandle = value; }
        }

        public BusNavigationViewModel BusNavigation
        {
            get
            { return filterSet; }

            private set
            { filterSet = value; }
        }

        public PathListLinkingAndCopyingViewModel PathListLinking
        {
            get
            { return colorHeader; }

            private set
            { colorHeader = value; }
        }

        public LedSwitchAssignerControlViewModel SpillButton
        {
            get
            { return previousSyncObject; }

            private set
            { previousSyncObject = value; }
        }

        public LedAssignerControlViewModel SoloInPlaceModeStatus
        {
            get
            { return colorList; }

            private set
            { colorList = value; }
        }

        /// <summary>
        /// Unlike the other properties this setter is public; a new instance assigned here is not
        /// passed to AddChildren.
        /// </summary>
        public DawUserKeyControlsWrapperViewModel DawUserKeyControlsWrapperViewModel
        {
            get
            {
                return uri;
            }
            set
            {
                uri = value;
            }
        }

        public override void Load()
        {
            base.Load();

            // The children and the two single controls all load under the console regularity.
            using (var scope = new AssignerScope {Regularity = AssignerRegularity.PerConsole})
            {
                LoadAllScopedChildren(scope);
                // SoloInPlaceModeStatus is bound under the name "SoloInPlaceModeDisplay", not its
                // property name.
                scope.BuildAssignerControls(
                    new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string> {
                        { SoloInPlaceModeStatus, "SoloInPlaceModeDisplay" },
                        { SpillButton, "SpillButton" }
                    });
            }
        }

        private void OnLinkModeChanged(object sender, EventArgs e)
        {
            // Disabled is checked before the flag, so every change to Disabled deassigns from both
            // managers even if nothing was assigned.
            if (PathListLinking.LinkMode.Value == PathLinkMode.Disabled)
            {
                ((SelectSwitchManager)GuiStripSelectSwitchManager.Instance).DeAssign("PathLink", 0);
                ((SelectSwitchManager)TileSelectSwitchManager.Instance).DeAssign("PathLink", 0);
                wrapperHandle = false;
                return;
            }

            // Switching between two non-disabled modes finds the flag set and leaves the existing
            // assignment untouched.
            if (!wrapperHandle)
            {
                ((SelectSwitchManager)GuiStripSelectSwitchManager.Instance).Assign("PathLink", 0, false, SelectSwitchManager.SelectSwitchMode.MultiSelect, AssignerFunctionLocation.Here);
                ((SelectSwitchManager)TileSelectSwitchManager.Instance).Assign("PathLink", 0, false, SelectSwitchManager.SelectSwitchMode.MultiSelect, AssignerFunctionLocation.Here);
                wrapperHandle = true;
            }
        }
    }
}
