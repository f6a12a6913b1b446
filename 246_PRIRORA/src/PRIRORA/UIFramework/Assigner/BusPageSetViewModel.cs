using System;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>An embedded view model for bus pages</summary>
    public class BusPageSetViewModel : ViewModel, ILoadsInAssignerScope
    {
        private readonly bool isDry;
        private int numBusesPerBusPage;
        private int numBusPagesPerNavigationPage;
        private bool containsSelectedPage;
        private int numRegulars;
        private EventAssignerControl numRegularsAssigner;
        private int pagesSelectable;
        private EventAssignerControl pagesSelectableAssigner;
        private BusNavigationViewModel parentNavigationViewModel;
        private ReadOnlyObservableCollection<BusPageViewModel> busPageData;

        /// <summary>Creates a BusPageSetViewModel</summary>
        /// <param name="numBusesPerBusPage">The number of buses per bus page</param>
        /// <param name="numBusesPerNavPage">The number of bus pages per navigation page</param>
        public BusPageSetViewModel(int numBusesPerBusPage, int numBusesPerNavPage, bool isDry)
        {
            NumBusesPerBusPage = numBusesPerBusPage;
            NumBusPagesPerNavigationPage = numBusesPerNavPage;
            this.isDry = isDry;
        }

        /// <summary>The number of buses to be shown per bus page</summary>
        public int NumBusesPerBusPage
        {
            get { return numBusesPerBusPage; }
            set { numBusesPerBusPage = value; }
        }

        /// <summary>The number of bus pages per navigation page</summary>
        public int NumBusPagesPerNavigationPage
        {
            get { return numBusPagesPerNavigationPage; }
            set { numBusPagesPerNavigationPage = value; }
        }

        /// <summary>True if this bus page set contains the currently selected page</summary>
        public bool ContainsSelectedPage
        {
            get { return containsSelectedPage; }
            set { containsSelectedPage = value; }
        }

        public ReadOnlyObservableCollection<BusPageViewModel> BusPageData
        {
            get
            {
                return busPageData;
            }

            private set
            {
                busPageData = value;
            }
        }

        /// <summary>
        /// Builds page data for this set
        /// </summary>
        /// <param name="parentViewModel">Bus navigation parent view model - used by child pages to fetch current page index</param>
        public void BuildPageData(BusNavigationViewModel parentViewModel)
        {
            parentNavigationViewModel = parentViewModel;
            BusPageData = new ReadOnlyObservableCollection<BusPageViewModel>(
                new ObservableCollection<BusPageViewModel>(
                    Enumerable.Range(0, NumBusPagesPerNavigationPage).Select(CreateBusPageViewModel)));
        }

        /// <summary>Attaches the view model to assigner control(s) based on scope</summary>
        /// <param name="assignerScope">Scope object with information about the local control set</param>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // "Dry" or "Full" is appended to the parent scope prefix, so both sets use the same
            // assigner names under different prefixes.
            AssignerScope extendedScope = assignerScope.Extend(isDry ? "Dry" : "Full");

            pagesSelectableAssigner = new EventAssignerControl(extendedScope.NamePrefix + "PagesSelectable", extendedScope.Regularity, extendedScope.Regular, extendedScope.Index);
            pagesSelectableAssigner.DisplayChanged += PagesSelectableAssigner_DisplayChanged;

            numRegularsAssigner = new EventAssignerControl(extendedScope.NamePrefix + "NumRegulars", extendedScope.Regularity, extendedScope.Regular, extendedScope.Index);
            numRegularsAssigner.PrepareChanged += NumRegularsAssigner_PrepareChanged;
            numRegularsAssigner.DisplayChanged += NumRegularsAssigner_DisplayChanged;
        }

        /// <summary>Gets the minimum number of navigation pages required to show all buses in this bus set</summary>
        public int GetRequiredNumNavigationPages()
        {
            // With 20 regulars, 4 buses per page and 3 pages per navigation page: 20 / 4 / 3 =
            // 1.67, rounded up to 2. A zero page size gives a non-finite quotient here.
            return (int)Math.Ceiling(numRegulars / (double)NumBusesPerBusPage / NumBusPagesPerNavigationPage);
        }

        /// <summary>Handles changes to indicators for buttons being selectable</summary>
        private void PagesSelectableAssigner_DisplayChanged(object sender, ValueEventArgs e)
        {
            IntValueEventArgs intValue = e as IntValueEventArgs;

            if (intValue != null)
            {
                // Bit n of this mask marks absolute bus page n as selectable; UpdatePageData tests
                // it with a shift.
                pagesSelectable = intValue.IntValue;
                UpdateUI(() => UpdatePageData());
            }
        }

        /// <summary>Handles change to number of regular buses</summary>
        private void NumRegularsAssigner_PrepareChanged(object sender, PrepareEventArgs e)
        {
            // An invalid output empties the set, but pages are not refreshed until the next value
            // or navigation update.
            if (e.OutputValid == OutputValidity.OutputInvalid)
                numRegulars = 0;
        }

        /// <summary>Handles change to number of regular buses</summary>
        private void NumRegularsAssigner_DisplayChanged(object sender, ValueEventArgs e)
        {
            IntValueEventArgs intValue = e as IntValueEventArgs;

            if (intValue != null)
            {
                numRegulars = intValue.IntValue;
                UpdateUI(() => NumRegularChanged());
            }
        }
		
        /// <summary>
        /// Updates the page data (so called when a parent bus nav view model has been updated)
        /// </summary>
        public void UpdatePageData()
        {
            // loop through each page in this page set
            for (int pageIndex = 0; pageIndex < BusPageData.Count; pageIndex++)
            {
                // This is the absolute bus page index across all navigation pages, not the first
                // bus number: navigation page 1 with 3 pages per navigation page and pageIndex 2
                // gives 5.
                int navigationPageFirstBusIndex = (parentNavigationViewModel.CurrentNavigationPage * NumBusPagesPerNavigationPage) + pageIndex;
                // For bus page 5 with 4 buses per page this is fleet number 21; dry labels do not
                // add dryPageOffset.
                int navigationPageFirstFleetNum = 1 + (navigationPageFirstBusIndex * NumBusesPerBusPage);

                // A page exists only if its first bus is within the regulars count, so with 0
                // regulars every page is blank.
                BusPageData[pageIndex].Exists = (navigationPageFirstFleetNum <= numRegulars);

                if (BusPageData[pageIndex].Exists)
                {
                    // The last page is cut short at numRegulars; 22 regulars label page 5 as
                    // "21-22".
                    int navigationPageLastFleetNum = Math.Min(navigationPageFirstFleetNum + NumBusesPerBusPage - 1, numRegulars);
                    BusPageData[pageIndex].Name = string.Format((isDry ? "*" : string.Empty) + "{0}-{1}",
                                                                navigationPageFirstFleetNum, navigationPageLastFleetNum);

                    BusPageData[pageIndex].IsSelected =
                        ContainsSelectedPage && (parentNavigationViewModel.SelectedBusPageIndex == navigationPageFirstBusIndex);

                    // The mask only holds 32 bits, so bus pages from 32 on have no selectable bit.
                    BusPageData[pageIndex].IsSelectable = navigationPageFirstBusIndex < 32 && (pagesSelectable & (1 << navigationPageFirstBusIndex)) != 0;
                }
                else
                {
                    BusPageData[pageIndex].Name = string.Empty;
                    BusPageData[pageIndex].IsSelected = false;
                    BusPageData[pageIndex].IsSelectable = false;
                }
            }
        }

        /// <summary>Loads bus page view models</summary>
        private BusPageViewModel CreateBusPageViewModel(int busPageIndex)
        {
            // busPageIndex is captured per button, so each button always sends its position within
            // the navigation page and the current navigation page is read when pressed.
            return new BusPageViewModel(
                new AttachedCommandBehavior.SimpleCommand { ExecuteDelegate = commandParameter => parentNavigationViewModel.RequestSelectBusPage(busPageIndex, isDry) });
        }

        /// <summary>Handles change to number of regular buses</summary>
        private void NumRegularChanged()
        {
            // The number of regulars has changed, so update the total number of pages
            parentNavigationViewModel.UpdateNumNavigationPages();

            // Then update this set's pages
            UpdatePageData();
        }
    }
}
