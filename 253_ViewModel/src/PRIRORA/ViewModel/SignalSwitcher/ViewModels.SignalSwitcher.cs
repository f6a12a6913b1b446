namespace PRIRORA.ViewModel.SignalSwitcher
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UtilsLib;

    /// <summary> A view model for the signal switcher detector rack slot selector. </summary>    
    public class SignalSwitcherDetectorSelectViewModel
        :   ContainerViewModel, 
            ILoadsInAssignerScope            
    {
        /// <summary> Constructor. </summary>
        public SignalSwitcherDetectorSelectViewModel()
        {
            // One button more than the number of regulars of TwidgeslNR is created.
            var numSelectButtons = 1 + AssignerRegularityHelper.NumRegulars(AssignerRegularity.PerSignalSwitcher);
            this.rackSlotSelectSwitches = new LedSwitchAssignerControlViewModel[numSelectButtons];
            for (int i = 0; i < numSelectButtons; i++)
            {
                this.RackSlotSelectSwitches[i] = new LedSwitchAssignerControlViewModel();
                // Each switch is watched so that a lit switch updates SelectedRackSlot.
                this.RackSlotSelectSwitches[i].PropertyChanged += this.OnRackSlotSelectChanged;
            }

            // The multi switch groups the select switches so only one is selected at a time.
            this.AddChildren(
                this.multiSwitch = new MultiSwitchViewModel(this.RackSlotSelectSwitches)
            );
        }


        ///-----------------------------------------------------------------------------
        
        /// <summary> The switch set that give us the radio behaviour we want using a mkb structure. </summary>
        MultiSwitchViewModel multiSwitch;

        /// <summary> Gets the multi switch. </summary>
        /// <value> The multi switch. </value>
        public MultiSwitchViewModel MultiSwitch
        {
            get { return this.multiSwitch; }
        }

        // ---------------------------------------------------------------------------
        
        readonly LedSwitchAssignerControlViewModel[] rackSlotSelectSwitches;

        /// <summary> Gets all the rack slot select switches. </summary>        
        public LedSwitchAssignerControlViewModel[] RackSlotSelectSwitches
        {            
            get { return this.rackSlotSelectSwitches; }
        }


        // ---------------------------------------------------------------------------

        string selectedRackSlot;

        /// <summary> Gets or sets the selected rack slot. </summary>        
        public string SelectedRackSlot
        {
            get { return this.selectedRackSlot; }
            set
            {
                // No change notification is raised when the same slot is set again.
                if (this.selectedRackSlot != value)
                {
                    this.selectedRackSlot = value;
                    this.OnPropertyChanged("SelectedRackSlot");
                }
            }
        }                


        // ---------------------------------------------------------------------------
        
        /// <summary> Handles a property change of a rack slot select switch. </summary>        
        void OnRackSlotSelectChanged(object sender, PropertyChangedEventArgs e)
        {
            var button = sender as LedSwitchAssignerControlViewModel;

            // check for a change in type of if it's being selected
            if (button != null)
            {
                // Both a newly lit LED and a new legend on an already lit switch update the
                // selection, so renaming the selected slot updates the shown name.
                if (e.PropertyName == "BoolLedState" || e.PropertyName == "LongFunctionLegend")
                {
                    // Switches turning off are ignored, so the selection keeps the last lit slot.
                    if (button.BoolLedState)
                        this.SelectedRackSlot = button.LongFunctionLegend;
                }
            }
        }


        // ---------------------------------------------------------------------------

        /// <summary> Loads the controls in the specified assigner scope. </summary>
        /// <param name="assignerScope"> The assigner scope. </param>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Children are loaded before the select switches are built, all under the "Detector."
            // prefix.
            var localScope = assignerScope.Extend("Detector.");
            this.LoadAllScopedChildren(localScope);
            // Each switch is named by its array position, for example "Select0" for the first, so
            // the array order decides the hardware mapping.
            localScope.BuildAssignerControls(
                this.RackSlotSelectSwitches.ToDictionary<LedSwitchAssignerControlViewModel,
                IBuildsAssignerControl, string>(
                    q => q,
                    q => "Select" + Array.IndexOf(this.RackSlotSelectSwitches, q)));
        }


        // ---------------------------------------------------------------------------

    }

    /// <summary> The view model for a list of signal switcher routes selectable from the UI. </summary>    
    public class SignalSwitcherRoutesViewModel
        :   ViewModel
    {
        private string name;
        private bool isSelected;
        private RouteNamesAssignerControlViewModel routeNames;

        public SignalSwitcherRoutesViewModel(string name)
        {
            this.name = name;
        }

        ///-----------------------------------------------------------------------------
       
        public string Name { get { return this.name; } }


        // ---------------------------------------------------------------------------
        
        public bool IsSelected
        {
            get { return this.isSelected; } 
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;                        
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }


        // ---------------------------------------------------------------------------
        
        public RouteNamesAssignerControlViewModel RouteNames
        {
            get { return this.routeNames; }
            set
            {
                // Notification is raised on every set, even when the same object is assigned
                // again.
                this.routeNames = value;
                this.OnPropertyChanged("RouteNames");
            }
        }
    }



    /// <summary> The view model for all the signal switchers on the unit.</summary>    
    public class SignalSwitchersViewModel :
        ContainerViewModel,
        ILoadsInAssignerScope
    {
        ReadOnlyObservableCollection<SignalSwitcherViewModel> switchers;

        ///-----------------------------------------------------------------------------

        public SignalSwitchersViewModel()
        {
            var list = new ObservableCollection<SignalSwitcherViewModel>();
            // One switcher view model is created per regular of Snake8S, passing the regular to
            // its constructor.
            foreach (var i in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerSignalSwitcher))
            {
                list.Add(new SignalSwitcherViewModel(i));
            }

            // The read-only wrapper exposes the same list that is registered as children, so both
            // always hold the same switchers.
            this.switchers = new ReadOnlyObservableCollection<SignalSwitcherViewModel>(list);
            this.AddChildren(list);
        }


        // ---------------------------------------------------------------------------

        public ReadOnlyObservableCollection<SignalSwitcherViewModel> Switchers
        {
            get { return this.switchers; }
        }


        public void LoadInScope(AssignerScope assignerScope)
        {
            // All switchers load below the "SignalSwitchers." prefix.
            var localScope = assignerScope.Extend("SignalSwitchers.");
            this.LoadAllScopedChildren(localScope);
        }
    }
}
