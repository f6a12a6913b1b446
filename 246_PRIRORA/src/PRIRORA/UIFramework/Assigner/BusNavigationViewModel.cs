using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>An embedded view model for navigation between bus pages e.g. "Next"</summary>
    public class BusNavigationViewModel : ViewModel, ILoadsInAssignerScope
    {
        private string navigationLabel1;
        private string navigationLabel2;
        private int numNavigationPages;
        private int currentNavigationPage;
        private LedColourType mainColour;
        private LedSwitchAssignerControlViewModel padlock;
        private EventAssignerControl navigationLabelsAssigner;
        private readonly BusPageSetViewModel[] busPageSets;
        private int selectedBusPageIndex;
        private EventAssignerControl fullAndDryPagingAssigner;
        private readonly int dryPageOffset;
        private System.Windows.Input.ICommand selectNextNavigationPageCmd;

        /// <summary>Creates a BusNavigationViewModel</summary>
        public BusNavigationViewModel(BusPageSetViewModel[] busPageSets, int dryPageOffset)
        {
            // The array is kept rather than copied, so later changes to it are seen here; element
            // 0 is the full set and element 1, if present, the dry set.
            this.busPageSets = busPageSets;
            // Fleet numbers above this offset belong to the dry set; it is subtracted before dry
            // page indices are computed.
            this.dryPageOffset = dryPageOffset;
            Padlock = new LedSwitchAssignerControlViewModel();
            SelectNextNavigationPageCmd = new AttachedCommandBehavior.SimpleCommand { ExecuteDelegate = SelectNextNavigationPage };

            // inform child page sets of the bus page data which belongs to them
            foreach (var busPageSet in this.busPageSets)
                busPageSet.BuildPageData(this);

            // Page counts come from each set's numRegulars, which are still zero at construction,
            // so this gives 0 until NumRegulars values arrive.
            UpdateNumNavigationPages();
            // No set has ContainsSelectedPage yet at construction, so this leaves
            // CurrentNavigationPage at 0.
            SelectCurrentSet();

            // inform child page sets to update their page data
            UpdatePageSetData();
        }

        /// <summary>Handles button LED colour/state.</summary>
        /// <remarks>Used to parse colour and state simultaneously.</remarks>
        public LedSwitchAssignerControlViewModel Padlock
        {
            get { return padlock; }
            private set { padlock = value; }
        }

        /// <summary>First text for the Navigation button</summary>
        public string NavigationLabel1
        {
            get { return navigationLabel1; }

            set
            {
                if (navigationLabel1 == value)
                    return;

                navigationLabel1 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Second text for the Navigation button</summary>
        public string NavigationLabel2
        {
            get { return navigationLabel2; }

            set
            {
                if (navigationLabel2 == value)
                    return;

                navigationLabel2 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Throws if the array is empty; the constructor and every paging step assume at least one
        /// set.
        /// </summary>
        private BusPageSetViewModel FullBusPageSet { get { return busPageSets[0]; } }
        /// <summary>
        /// A single-set console has no dry set, so callers must check for null before use.
        /// </summary>
        private BusPageSetViewModel DryBusPageSet { get { return busPageSets.Length <= 1 ? null : busPageSets[1]; } }

        public ReadOnlyObservableCollection<BusPageViewModel> FullBusPageData { get { return FullBusPageSet.BusPageData; } }
        /// <summary>
        /// Unlike the full set, this has no null guard and throws when only one set exists.
        /// </summary>
        public ReadOnlyObservableCollection<BusPageViewModel> DryBusPageData { get { return DryBusPageSet.BusPageData; } }

        /// <summary>The index of current selected bus page</summary>
        public int SelectedBusPageIndex { get { return selectedBusPageIndex; } }

        /// <summary>The total number of navigation pages needed to display all bus page buttons</summary>
        public int NumNavigationPages
        {
            get { return numNavigationPages; }
            set
            {
                if (numNavigationPages == value)
                    return;

                numNavigationPages = value;
                OnPropertyChanged();
            }
        }

        /// <summary>The current navigation page being displayed (zero index)</summary>
        public int CurrentNavigationPage
        {
            get { return currentNavigationPage; }
            set
            {
                if (currentNavigationPage == value)
                    return;

                currentNavigationPage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>The command to switch to the next navigation page</summary>
        public System.Windows.Input.ICommand SelectNextNavigationPageCmd
        {
            get { return selectNextNavigationPageCmd; }
            private set { selectNextNavigationPageCmd = value; }
        }

        /// <summary>The main colour to use for this control</summary>
        public LedColourType MainColour
        {
            get { return mainColour; }
            set
            {
                if (mainColour == value)
                    return;

                mainColour = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Attaches the view model to assigner control(s) based on scope</summary>
        /// <param name="assignerScope">Scope object with information about the local control set</param>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Names built from this scope are prefixed "BusNavigationPanel.", so assigner names
            // such as "BusNavigationPanel.NavigationLabels" must match the console's names.
            AssignerScope extendedScope = assignerScope.Extend("BusNavigationPanel.");

            Padlock.BuildAssignerControl(extendedScope, "LockButton");

            navigationLabelsAssigner = new EventAssignerControl(extendedScope.NamePrefix + "NavigationLabels", extendedScope.Regularity, extendedScope.Regular, extendedScope.Index);
            navigationLabelsAssigner.DisplayChanged += NavigationLabelsAssigner_DisplayChanged;

            fullAndDryPagingAssigner = new EventAssignerControl(extendedScope.NamePrefix + "FullAndDryPaging", extendedScope.Regularity, extendedScope.Regular, extendedScope.Index);
            fullAndDryPagingAssigner.PrepareChanged += FullAndDryPagingAssigner_PrepareChanged;
            fullAndDryPagingAssigner.DisplayChanged += FullAndDryPagingAssigner_DisplayChanged;

            // establish input/output data assigners for each bus page set
            foreach (var busPageSet in busPageSets)
                busPageSet.LoadInScope(extendedScope);
        }

        /// <summary>Handles navigaiton changes when from services endpoint</summary>
        private void NavigationLabelsAssigner_DisplayChanged(object sender, ValueEventArgs e)
        {
            // use argslib get the value called by this Assigner
            var argsLibValue = e as StringListValueEventArgs;

            // if the value is not null then move onto invoking something to the GUI thread
            if (argsLibValue != null && argsLibValue.StringListValue != null)
                UpdateUI(() =>
                {
                    // Missing entries become empty strings rather than keeping the old text, so a
                    // short list clears the unused label.
                    NavigationLabel1 = argsLibValue.StringListValue.Count >= 1 ? argsLibValue.StringListValue[0] : string.Empty;
                    NavigationLabel2 = argsLibValue.StringListValue.Count >= 2 ? argsLibValue.StringListValue[1] : string.Empty;
                });
        }

        /// <summary>Converts a fleet fleet number into a page index</summary>
        /// <param name="fleetFleetNum">Fleet number</param>
        /// <param name="pageIndex">will contain the page index of the given fleetFleetNum</param>
        /// <param name="dryPageSet">will contain 1 if given fleetFleetNum is within the dry page set, or 0 otherwise</param>
        private void FleetNumToPageIndex(int fleetFleetNum, out int pageIndex, out bool dryPageSet)
        {
            // will contain 1 if given fleetFleetNum is within the dry page set, or 0 otherwise
            dryPageSet = fleetFleetNum > dryPageOffset;

            // determine current bus page from index and fleet number (setting positive if dry)
            if (dryPageSet && DryBusPageSet == null)
                pageIndex = 0;
            else
                pageIndex = dryPageSet ? (fleetFleetNum - dryPageOffset - 1) / DryBusPageSet.NumBusesPerBusPage : (fleetFleetNum - 1) / FullBusPageSet.NumBusesPerBusPage;
        }

        /// <summary>Converts a page index into a fleet number</summary>
        /// <param name="index">Page index</param>
        /// <param name="dry">If true, index determines a Dry page, otherwise full page</param>
        private int PageIndexToFleetNum(int index, bool dry)
        {
            if (!dry)
            {
                // Inverse of FleetNumToPageIndex, relative to the current navigation page: with 4
                // buses per page and 3 pages per navigation page, navigation page 1 and index 2
                // give 1 + (3 + 2) * 4 = 21.
                return 1 + (CurrentNavigationPage * FullBusPageSet.NumBusPagesPerNavigationPage + index) * FullBusPageSet.NumBusesPerBusPage;
            }
            // Same calculation shifted by dryPageOffset, so with an offset of 64 the same inputs
            // give 85.
            return 1 + (CurrentNavigationPage * DryBusPageSet.NumBusPagesPerNavigationPage + index) * DryBusPageSet.NumBusesPerBusPage + dryPageOffset;
        }

        /// <summary>Handles out-of-band information for the FullAndDryPagingEP assigner control</summary>
        private void FullAndDryPagingAssigner_PrepareChanged(object sender, PrepareEventArgs e)
        {
            // use argslib to get the prepare data called by this assigner control
            var argsLibPrepare = e;

            // if the prepare is not null then move onto changing colour of BusNavigationViewModel
            if (argsLibPrepare != null)
                UpdateUI(() => MainColour = argsLibPrepare.BaseColour);
        }

        /// <summary>Handles value data for the FullAndDryPagingEP assigner - identifies the current bus page</summary>
        private void FullAndDryPagingAssigner_DisplayChanged(object sender, ValueEventArgs e)
        {
            // use argslib to get the value called by this assigner control
            var argsLibValue = e as IntValueEventArgs;

            // if the value is not null then to check if current page is selected
            if (argsLibValue != null)
            {
                // selectedBusPageIndex and the ContainsSelectedPage flags are written on the UI
                // thread together with UpdateHandler, which reads them.
                FleetNumToPageIndex(argsLibValue.IntValue, out int pageIndex, out bool dryPage);
                UpdateUI(() =>
                {
                    selectedBusPageIndex = pageIndex;
                    // Exactly one set is marked as holding the selection; when there is no dry set,
                    // a dry fleet number leaves neither set marked.
                    FullBusPageSet.ContainsSelectedPage = !dryPage;
                    if (DryBusPageSet != null)
                        DryBusPageSet.ContainsSelectedPage = dryPage;

                    // Reselects the navigation page that holds the new selection and then
                    // refreshes every page's name, selected and selectable state.
                    UpdateHandler();
                });
            }
        }

        /// <summary>Switches to the next navigation page</summary>
        private void SelectNextNavigationPage(object commandParameter)
        {
            // Guards the modulo below against division by zero while no set reports any regulars.
            if (NumNavigationPages <= 0)
                return;

            // Wraps from the last navigation page back to 0.
            CurrentNavigationPage = (CurrentNavigationPage + 1) % NumNavigationPages;

            // inform child page sets to update their page data
            UpdatePageSetData();
        }

        /// <summary>Switches to the navigation page which contains the given bus page</summary>
        /// <param name="pageIndex">The index of the required bus page</param>
        /// <param name="dry">True if pageIndex refers to the dry buses</param>
        public void RequestSelectBusPage(int pageIndex, bool dry)
        {
            // The selection is only requested here; the local highlight changes only when the
            // console echoes the fleet number through DisplayChanged.
            fullAndDryPagingAssigner.Send(new IntValueEventArgs(PageIndexToFleetNum(pageIndex, dry)));
        }

        /// <summary>Updates the navigation pages - either updating the NumNavigationPages property or
        /// - if CurrentNavigationPage is invalid - the CurrentNavigationPage property</summary>
        public void UpdateNumNavigationPages()
        {
            // The set that needs the most pages decides the count, so shorter sets show blank
            // pages on later navigation pages. Max throws if busPageSets is empty.
            NumNavigationPages = busPageSets.Select(p => p.GetRequiredNumNavigationPages()).Max();
        }

        /// <summary>Updates currently selected nav bar</summary>
        private void SelectCurrentSet()
        {
            // Only the first set flagged is used; the paging handler flags at most one.
            BusPageSetViewModel pageSet = busPageSets.FirstOrDefault(busPageSet => busPageSet.ContainsSelectedPage);

            // Shows the navigation page holding the selection: with 3 pages per navigation page,
            // selected page 7 gives navigation page 2.
            if (pageSet != null)
                CurrentNavigationPage = SelectedBusPageIndex / pageSet.NumBusPagesPerNavigationPage;
        }

        /// <summary>Updates all pages within page sets, updating their name text etc</summary>
        private void UpdatePageSetData()
        {
            // The bus page sets must update their page data
            foreach (var busPageSet in busPageSets)
                busPageSet.UpdatePageData();
        }

        /// <summary>Sets currently selected navbar and updates all pages.</summary>
        private void UpdateHandler()
        {
            SelectCurrentSet();
            UpdatePageSetData();
        }
    }
}
