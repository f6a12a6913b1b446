using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using PRIRORA.UIFramework;
using PRIRORA.AssignerLib;
using PRIRORA.UIFramework.Assigner;
using AttachedCommandBehavior;
using PRIRORA.NetworkTypes;
using System.Windows.Input;

namespace PRIRORA.ViewModel
{
  /// <summary>
  /// View-model for an individual bus page button
  /// </summary>
  public class BusPageViewModel : PRIRORA.UIFramework.ViewModel
  {
    /// <summary>
    /// Initialise a new instance of the BusPageViewModel class
    /// </summary>
    /// <param name="selectCmd">Command to execute when button is pressed</param>
    public BusPageViewModel(SimpleCommand selectCmd)
    {
      SelectCommand = selectCmd;
    }

    /// <summary>
    /// Used to indicate whether the button is available
    /// </summary>
    public bool Exists
    {
      get { return exists; }
      set
      {
        if (exists != value)
        {
          exists = value;
          NotifyPropertyChanged("Exists");
        }
      }
    }
    private bool exists;

    /// <summary>
    /// The name of the navigation page
    /// </summary>
    public string Name
    {
      get { return name; }
      set
      {
        if (name != value)
        {
          name = value;
          NotifyPropertyChanged("Name");
        }
      }
    }
    private string name;

    /// <summary>
    /// Used to indicate whether the page button is selectable
    /// </summary>
    public bool IsSelectable
    {
      get { return isPresent; }
      set
      {
        if (isPresent != value)
        {
          isPresent = value;
          NotifyPropertyChanged("IsSelectable");
        }
      }
    }
    private bool isPresent;

    /// <summary>
    /// Used to indicate whether the navigation page contains the selected bus
    /// </summary>
    public bool IsSelected
    {
      get { return isSelected; }
      set
      {
        if (isSelected != value)
        {
          isSelected = value;
          NotifyPropertyChanged("IsSelected");
        }
      }
    }
    private bool isSelected;

    /// <summary>
    /// Used to force the a selection of the parent tab
    /// </summary>
    public ICommand SelectCommand { get; private set; }
  }

  /// <summary>
  /// View-model for bus tab bar
  /// </summary>
  public class BusNavigationViewModel : PRIRORA.UIFramework.ViewModel, PRIRORA.UIFramework.Assigner.ILoadsWithinAssignerSpace
  {
    #region Construction

    /// <summary>
    /// Initialise a new instance of the BusNavigationPage class
    /// </summary>
    /// <param name="numBusesPerBusPage">Number of buses on each navigation page</param>
    /// <param name="numFullBusPagesPerNavigationPage">Number of full bus pages per navigation page</param>
    /// <param name="numDryBusPagesPerNavigationPage">Number of dry bus pages per navigation page</param>
    /// <param name="dryPageOffset">The index of the first dry bus</param>
    public BusNavigationViewModel(int numBusesPerBusPage, int numFullBusPagesPerNavigationPage, int numDryBusPagesPerNavigationPage, int dryPageOffset)
    {
      Padlock = new LedSwitchAssignerControlViewModel();

      // The command only advances the page; the bus page buttons are refreshed inside
      // SelectNextNavigationPage.
      SelectNextNavigationPageCmd = new SimpleCommand { ExecuteDelegate = SelectNextNavigationPage };

      // Element 0 must be the full set and element 1 the dry set, because FullBusPageSet and
      // DryBusPageSet read them by position.
      paneSets = new[]
        {
          new BusPageSet(this, false) { NumBusesPerBusPage = numBusesPerBusPage, NumBusPagesPerNavigationPage = numFullBusPagesPerNavigationPage },
          new BusPageSet(this, true) { NumBusesPerBusPage = numBusesPerBusPage, NumBusPagesPerNavigationPage = numDryBusPagesPerNavigationPage }
        };

      // Each set sizes its button collection from NumBusPagesPerNavigationPage, so the
      // initialisers above must run first. The collection is never rebuilt afterwards.
      foreach (BusPageSet panes in paneSets)
        panes.CreateBusPages();

      // Set before the updates below, although those do not read it; IndexToBusAndBusType and
      // BusAndBusTypeToIndex depend on it.
      dryBusOffset = dryPageOffset;

      // The page count comes first because the page buttons read CurrentNavigationPage and the bus
      // counts. At construction every bus count is zero, so the count is 0 and every button is
      // marked as not existing.
      UpdateNumNavigationPages();
      UpdateCurrentNavigationPage();
      UpdatePageButtons();
    }
    #endregion

    #region Properties

    /// <summary>
    /// Viewmodel for padlock control
    /// </summary>
    public LedSwitchAssignerControlViewModel Padlock { get; private set; }

    /// <summary>
    /// First navigation label
    /// </summary>
    public string NavigationLabel1
    {
      get { return navigationLabel1; }
      set
      {
        if (navigationLabel1 != value)
        {
          navigationLabel1 = value;
          NotifyPropertyChanged("NavigationLabel1");
        }
      }
    }
    private string navigationLabel1;

    /// <summary>
    /// Second navigation label
    /// </summary>
    public string NavigationLabel2
    {
      get { return navigationLabel2; }
      set
      {
        if (navigationLabel2 != value)
        {
          navigationLabel2 = value;
          NotifyPropertyChanged("NavigationLabel2");
        }
      }
    }
    private string navigationLabel2;

    /// <summary>
    /// The object that stores the selected value, total buses etc. and the associated buttons for changing the selected bus for a full bus page
    /// </summary>
    private BusPageSet FullBusPageSet
    {
      get { return paneSets[0]; }
    }

    /// <summary>
    /// The object that stores the selected value, total buses etc. and the associated buttons for changing the selected bus for a dry bus page
    /// </summary>
    private BusPageSet DryBusPageSet
    {
      get { return paneSets[1]; }
    }

    /// <summary>
    /// List of bus page viewmodels for full buses
    /// </summary>
    public ReadOnlyObservableCollection<BusPageViewModel> FullBusPageData
    {
      get { return FullBusPageSet.BusPageData; }
    }

    /// <summary>
    /// List of bus page viewmodels for dry buses
    /// </summary>
    public ReadOnlyObservableCollection<BusPageViewModel> DryBusPageData
    {
      get { return DryBusPageSet.BusPageData; }
    }

    /// <summary>
    /// The number of navigation pages
    /// </summary>
    public int NumNavigationPages
    {
      get { return numNavigationPages; }
      set
      {
        if (numNavigationPages != value)
        {
          numNavigationPages = value;
          NotifyPropertyChanged("NumNavigationPages");
        }
      }
    }
    private int numNavigationPages;

    /// <summary>
    /// Index of the current navigation page
    /// </summary>
    public int CurrentNavigationPage
    {
      get { return currentNavigationPage; }
      set
      {
        if (currentNavigationPage != value)
        {
          currentNavigationPage = value;
          NotifyPropertyChanged("CurrentNavigationPage");
        }
      }
    }
    private int currentNavigationPage;

    /// <summary>
    /// A command to cause the next navigation page to be shown
    /// </summary>
    public ICommand SelectNextNavigationPageCmd
    {
      get { return selectNavigationCmd; }
      private set { selectNavigationCmd = value; }
    }
    private ICommand selectNavigationCmd;

    /// <summary>
    /// The colour of the tab
    /// </summary>
    public LedColourType MainColour
    {
      get { return mainColour; }
      set
      {
        if (mainColour != value)
        {
          mainColour = value;
          NotifyPropertyChanged("MainColour");
        }
      }
    }
    private LedColourType mainColour;

    #endregion

    #region Initialisation methods

    /// <summary>
    /// Load the bus navigation assigner controls into assignerspace
    /// </summary>
    /// <param name="assignerScope">Scope in which to load controls</param>
    public void LoadInScope(AssignerScope assignerScope)
    {
      Padlock.ConfigureAndLoadAssignerControl(assignerScope, "LockButton");

      // The labels control and the paging control share the scope's prefix. Each bus page set then
      // adds its own "Full" or "Dry" prefix for its controls.
      navigationLabelsControl = new EventAssignerControl(assignerScope.NamePrefix + "NavigationLabels", assignerScope.Regularity, assignerScope.Regular, assignerScope.Index);
      navigationLabelsControl.DisplayChanged += OnNavigationLabelsChanged;

      pagingControl = new EventAssignerControl(assignerScope.NamePrefix + "FullAndDryPaging", assignerScope.Regularity, assignerScope.Regular, assignerScope.Index);
      // One control carries two things: the prepare event gives the tab colour and the display
      // event gives the selected bus index.
      pagingControl.PrepareChanged += OnColourChanged;
      pagingControl.DisplayChanged += OnBusTrackingChanged;

      foreach (BusPageSet panes in paneSets)
        panes.LoadInScope(assignerScope);
    }
    #endregion

    #region Adaptor control notification event handlers

    /// <summary>
    /// Called when the status of the navigation labels changes
    /// </summary>
    /// <param name="sender">Object that fired event</param>
    /// <param name="args">Event arguments</param>
    private void OnNavigationLabelsChanged(object sender, ValueEventArgs args) // Called on another thread
    {
      StringListValueEventArgs tabLabels = args as StringListValueEventArgs;

      // A list with fewer than two entries blanks the missing labels rather than leaving the old
      // text.
      if (tabLabels != null && tabLabels.StringListValue != null)
      {
        PRIRORA.UIFramework.ViewModel.UpdateUI(delegate
          {
            // Reads the captured list on the UI thread; the event args object is kept alive by the
            // closure.
            NavigationLabel1 = tabLabels.StringListValue.Count >= 1 ? tabLabels.StringListValue[0] : string.Empty;
            NavigationLabel2 = tabLabels.StringListValue.Count >= 2 ? tabLabels.StringListValue[1] : string.Empty;
          });
      }
    }

    /// <summary>
    /// Called when the colour of the tab changes
    /// </summary>
    /// <param name="sender">Object that fired event</param>
    /// <param name="args">Event arguments</param>
    private void OnColourChanged(object sender, PrepareEventArgs args) // Called on another thread
    {
      if (args != null)
      {
        PRIRORA.UIFramework.ViewModel.UpdateUI(delegate
          {
            MainColour = args.BaseColour;
          });
      }
    }

    /// <summary>
    /// Called when the status of the bus tracking changes
    /// </summary>
    /// <param name="sender">Object that caused event</param>
    /// <param name="args">Event arguments</param>
    /// <remarks>This method handles amongst other things, indicating which dry/full bus the tab represents</remarks>
    private void OnBusTrackingChanged(object sender, ValueEventArgs args) // Called on another thread
    {
      IntValueEventArgs intArgs = args as IntValueEventArgs;
      if (intArgs != null)
      {
        bool isDry;
        int busPageIndex;
        // currentIndex and ContainsSelectedPage are written on the UI thread together with
        // UpdateSelection, which reads them for display.
        IndexToBusAndBusType(intArgs.IntValue, out busPageIndex, out isDry);

        PRIRORA.UIFramework.ViewModel.UpdateUI(delegate
          {
            currentIndex = busPageIndex;
            // Exactly one set is flagged, so UpdateCurrentNavigationPage's FirstOrDefault finds the
            // set that holds the selection.
            FullBusPageSet.ContainsSelectedPage = !isDry;
            DryBusPageSet.ContainsSelectedPage = isDry;

            UpdateSelection();
          });
      }
    }

    /// <summary>
    /// Show the next navigation page
    /// </summary>
    private void SelectNextNavigationPage(object prm)
    {
      // Guards the modulo against a zero page count before any bus count has arrived. The page
      // index wraps to 0 after the last page.
      if (NumNavigationPages > 0)
        CurrentNavigationPage = (CurrentNavigationPage + 1) % NumNavigationPages;
      UpdatePageButtons();
    }
    #endregion

    #region General methods

    /// <summary>
    /// Converts a bus index into the index of its bus page and its bus type
    /// </summary>
    /// <param name="index">The bus index</param>
    /// <param name="busPageIndex">The index of the bus page containing the bus</param>
    /// <param name="isDry">True if the bus is a dry bus</param>
    private void IndexToBusAndBusType(int index, out int busPageIndex, out bool isDry)
    {
      // Bus indices are 1-based, and dryBusOffset is the last full bus number. For example, with
      // offset 48 and 8 buses per page, index 57 is dry and falls on dry page (57-48-1)/8 = 1,
      // while index 9 is full and falls on page (9-1)/8 = 1.
      isDry = index > dryBusOffset;
      // Returns the page index across all navigation pages, not the button position within the
      // current navigation page.
      busPageIndex = isDry ? (index - dryBusOffset - 1) / DryBusPageSet.NumBusesPerBusPage : (index - 1) / FullBusPageSet.NumBusesPerBusPage;
    }

    /// <summary>
    /// Converts a page button on the current navigation page into the index of the first bus of that page
    /// </summary>
    /// <param name="busNumInPage">The number of the page button inside the navigation page</param>
    /// <param name="isDry">True if the page button shows dry buses</param>
    /// <returns>The bus index</returns>
    private int BusAndBusTypeToIndex(int busNumInPage, bool isDry)
    {
      // This is the inverse of IndexToBusAndBusType for the first bus of a button. For example,
      // navigation page 1 with 2 pages per navigation page, button 1 and 8 buses per page gives 1
      // + (1*2+1)*8 = 25.
      if (!isDry)
        return 1 + (CurrentNavigationPage * FullBusPageSet.NumBusPagesPerNavigationPage + busNumInPage) * FullBusPageSet.NumBusesPerBusPage;

      return 1 + (CurrentNavigationPage * DryBusPageSet.NumBusPagesPerNavigationPage + busNumInPage) * DryBusPageSet.NumBusesPerBusPage + dryBusOffset;
    }

    /// <summary>
    /// Indicates that the bus has been selected and that the controlling entity should set the selected bus accordingly
    /// </summary>
    /// <param name="busNumInPage">The number of the bus inside the page</param>
    /// <param name="isDryBus">True if the calling page is showing dry buses</param>
    private void SelectBus(int busNumInPage, bool isDryBus)
    {
      // This does not change the selection locally. The paging control's display event reports the
      // new bus back through OnBusTrackingChanged.
      pagingControl.Send(new IntValueEventArgs(BusAndBusTypeToIndex(busNumInPage, isDryBus)));
    }

    /// <summary>
    /// Set the number of pages in the navigation pages control
    /// </summary>
    private void UpdateNumNavigationPages()
    {
      // The two sets share one navigation page index, so the larger page count of the full and dry
      // sets is used.
      NumNavigationPages = paneSets.Select(panes => panes.GetNumNavigationPages()).Max();
    }

    /// <summary>
    /// Sets the currently shown navigation page based on the currently selected bus
    /// </summary>
    /// <remarks>
    /// In the event of a bus being selected not already shown on a page, switch to the page
    /// containing the currently selected bus
    /// </remarks>
    private void UpdateCurrentNavigationPage()
    {
      // If neither set is flagged, which is the case until the first tracking event, the current
      // page is left unchanged.
      BusPageSet panes = paneSets.FirstOrDefault(pane => pane.ContainsSelectedPage);

      if (panes != null)
      {
        // currentIndex is a bus page index, so dividing by the number of pages per navigation page
        // gives the navigation page. For example, bus page 5 with 2 pages each is navigation page
        // 2.
        CurrentNavigationPage = currentIndex / panes.NumBusPagesPerNavigationPage;
      }
    }

    /// <summary>
    /// Sets what pages are selectable and what pages are selected
    /// </summary>
    private void UpdatePageButtons()
    {
      foreach (BusPageSet panes in paneSets)
        panes.UpdatePageButtons();
    }

    /// <summary>
    /// Update the viewmodel since something changed
    /// </summary>
    private void UpdateSelection()
    {
      UpdateCurrentNavigationPage();
      UpdatePageButtons();
    }   
    #endregion

    #region Private fields

    /// <summary>
    /// The full and dry bus page sets
    /// </summary>
    private readonly BusPageSet[] paneSets;

    /// <summary>
    /// The index of the first dry bus
    /// </summary>
    private readonly int dryBusOffset;

    /// <summary>
    /// Index of the bus page containing the selected bus
    /// </summary>
    private int currentIndex;

    /// <summary>
    /// Control providing the navigation labels
    /// </summary>
    private EventAssignerControl navigationLabelsControl;

    /// <summary>
    /// Control providing the tab colour and the selected bus
    /// </summary>
    private EventAssignerControl pagingControl;
    #endregion

    #region Inner classes

    /// <summary>
    /// Ancillary class that encapsulates data relevant for a particular bus type
    /// </summary>
    private class BusPageSet
    {
      /// <summary>
      /// Initialise a new instance of the BusPageSet class
      /// </summary>
      /// <param name="parent">Used by events to pass messages to other config initialisation methods</param>
      /// <param name="type">True indicates that this object deals with dry buses</param>
      public BusPageSet(BusNavigationViewModel parent, bool type)
      {
        this.parent = parent;
        this.type = type;
      }

      #region Properties

      /// <summary>
      /// The number of buses allocated per page
      /// </summary>
      public int NumBusesPerBusPage
      {
        get { return numBusesPerPage; }
        set { numBusesPerPage = value; }
      }
      private int numBusesPerPage;

      /// <summary>
      /// The number of bus pages per navigation page
      /// </summary>
      public int NumBusPagesPerNavigationPage
      {
        get { return numPagesPerNav; }
        set { numPagesPerNav = value; }
      }
      private int numPagesPerNav;

      /// <summary>
      /// Use to indicate whether this instance manages the currently selected bus type
      /// </summary>
      public bool ContainsSelectedPage
      {
        get { return isSelectPage; }
        set { isSelectPage = value; }
      }
      private bool isSelectPage;

      /// <summary>
      /// List of bus page viewmodels
      /// </summary>
      public ReadOnlyObservableCollection<BusPageViewModel> BusPageData
      {
        get { return busPageData; }
        private set { busPageData = value; }
      }
      private ReadOnlyObservableCollection<BusPageViewModel> busPageData;
      #endregion

      #region Initialisation methods
      /// <summary>
      /// Creates the bus page button models
      /// </summary>
      public void CreateBusPages()
      {
        // One button is created for each bus page slot on a navigation page. The same buttons are
        // reused on every navigation page, with their labels and states recomputed.
        BusPageData = new ReadOnlyObservableCollection<BusPageViewModel>(
          new ObservableCollection<BusPageViewModel>(Enumerable.Range(0, NumBusPagesPerNavigationPage).Select(iter => CreateBusPage(iter))));
      }

      /// <summary>
      /// Called when remote controls are hooked up to the assigner space
      /// </summary>
      /// <param name="assignerScope">Scope in which to load controls</param>
      public void LoadInScope(AssignerScope assignerScope)
      {
        // Produces names such as "<prefix>FullPagesSelectable" or "<prefix>DryNumRegulars".
        AssignerScope scope = assignerScope.CloneWithAddedNamePrefix(type ? "Dry" : "Full");
        busStatusControl = new EventAssignerControl(scope.NamePrefix + "PagesSelectable", scope.Regularity, scope.Regular, scope.Index);
        busStatusControl.DisplayChanged += OnPagesSelectableChanged;

        numBusesControl = new EventAssignerControl(scope.NamePrefix + "NumRegulars", scope.Regularity, scope.Regular, scope.Index);
        numBusesControl.DisplayChanged += OnNumBusesChanged;
      }
      #endregion

      /// <summary>
      /// The number of navigation pages needed to show all buses
      /// </summary>
      /// <returns>The number of navigation pages</returns>
      public int GetNumNavigationPages()
      {
        // Buses are spread across pages and pages across navigation pages. For example, 40 buses
        // at 8 per page and 2 pages each gives ceil(2.5) = 3.
        return (int)Math.Ceiling((double)numBuses / NumBusesPerBusPage / NumBusPagesPerNavigationPage);
      }

      #region Adaptor control notification event handlers

      /// <summary>
      /// Called when the selectable pages change
      /// </summary>
      /// <param name="sender">Object that caused event</param>
      /// <param name="args">Event arguments</param>
      private void OnPagesSelectableChanged(object sender, ValueEventArgs args) // Called on another thread
      {
        IntValueEventArgs intArgs = args as IntValueEventArgs;
        if (intArgs != null)
        {
          // This is a bitmask of selectable bus pages: bit n corresponds to absolute bus page n,
          // not to the button position.
          busStatusVal = intArgs.IntValue;
          PRIRORA.UIFramework.ViewModel.UpdateUI(UpdatePageButtons);
        }
      }

      /// <summary>
      /// Called when the number of buses in the system changes
      /// </summary>
      /// <param name="sender">Object that caused event</param>
      /// <param name="args">Event arguments</param>
      private void OnNumBusesChanged(object sender, ValueEventArgs args) // Called on another thread
      {
        IntValueEventArgs intArgs = args as IntValueEventArgs;
        if (intArgs != null)
        {
          // The count is written here on the event thread. Both the page count and the buttons are
          // recomputed on the UI thread.
          numBuses = intArgs.IntValue;
          PRIRORA.UIFramework.ViewModel.UpdateUI(RefreshPages);
        }
      }

      /// <summary>
      /// Change the state of the availability of the standard and default navigation pages buttons
      /// </summary>
      public void UpdatePageButtons()
      {
        for (int iter = 0; iter < BusPageData.Count; ++iter)
        {
          // This is the absolute bus page index behind button iter on the current navigation page.
          // It is compared with currentIndex and used for the selectable bit.
          int index = parent.CurrentNavigationPage * NumBusPagesPerNavigationPage + iter;
          int firstBusNum = 1 + index * NumBusesPerBusPage;

          // A button whose first bus is past the bus count is hidden, and its name, selection and
          // selectable state are cleared.
          BusPageData[iter].Exists = firstBusNum <= numBuses;
          if (BusPageData[iter].Exists)
          {
            // The last page is shortened to the actual count. For example, 20 buses at 8 per page
            // shows "17-20".
            int lastBusNum = Math.Min(firstBusNum + NumBusesPerBusPage - 1, numBuses);
            // Dry pages are prefixed with "*" to tell them apart from full pages that have the
            // same numbers.
            BusPageData[iter].Name = string.Format((type ? "*" : string.Empty) + "{0}-{1}", firstBusNum, lastBusNum);
            BusPageData[iter].IsSelected = ContainsSelectedPage && parent.currentIndex == index;

            // Only bus pages 0 to 31 can be read from the int mask; higher pages have no
            // selectable bit.
            BusPageData[iter].IsSelectable = index < 32 && (busStatusVal & (1 << index)) != 0;
          }
          else
          {
            BusPageData[iter].Name = string.Empty;
            BusPageData[iter].IsSelected = false;

            BusPageData[iter].IsSelectable = false;
          }
        }
      }

      /// <summary>
      /// Configures a model for a bus page button
      /// </summary>
      /// <param name="iter">Number of button</param>
      /// <returns>The model</returns>
      private BusPageViewModel CreateBusPage(int iter)
      {
        return new BusPageViewModel(new SimpleCommand
        {
          ExecuteDelegate = prm => parent.SelectBus(iter, type)
        });
      }
      
      /// <summary>
      /// Recalculate the number of navigation pages and update the page buttons
      /// </summary>
      private void RefreshPages() // Called on ui thread (via OnNumBusesChanged)
      {
        // The parent recomputes its count from both sets, but only this set's buttons are
        // refreshed here.
        parent.UpdateNumNavigationPages();
        UpdatePageButtons();
      }
      #endregion

      #region Properties

      /// <summary>
      /// Parent of this object instance
      /// </summary>
      private readonly BusNavigationViewModel parent;

      /// <summary>
      /// Indicates whether this object refers to a dry or full bus
      /// </summary>
      private readonly bool type;

      /// <summary>
      /// Total number of buses
      /// </summary>
      private int numBuses;

      /// <summary>
      /// Control used to indicate the number of buses
      /// </summary>
      private EventAssignerControl numBusesControl;

      /// <summary>
      /// Current selectable state of the pages
      /// </summary>
      private int busStatusVal;

      /// <summary>
      /// Control used to indicate which pages are selectable
      /// </summary>
      private EventAssignerControl busStatusControl;      
      #endregion
    }
    #endregion
  }
}
