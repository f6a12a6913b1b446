/*
 * Groups three assigner child view models, a press switch, a hold switch and a status LED, and
 * exposes them for binding. The constructor subscribes to the two switches' PropertyChanged
 * events. When either one reports a LongFunctionLegend change, the matching LongPressLegend or
 * LongHoldLegend copies that value and raises its own notification. Both legends start as empty
 * strings. LoadInScope must be called with an assigner scope so each child is configured under its
 * control name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.UIFramework.Assigner
{
    public class PressHoldViewModel : ViewModel, ILoadsWithinAssignerSpace
    {
        /// <summary>
        /// The children are created when the field is initialised so the constructor can subscribe
        /// to them, and the getters always return these same instances.
        /// </summary>
        private LedAssignerControlViewModel statusViewModel = new LedAssignerControlViewModel();
        private LedSwitchAssignerControlViewModel pressViewModel = new LedSwitchAssignerControlViewModel();
        private LedSwitchAssignerControlViewModel holdViewModel = new LedSwitchAssignerControlViewModel();
        public LedSwitchAssignerControlViewModel PressViewModel
        {
            get
            {
                return this.pressViewModel;
            }
        }
        public LedSwitchAssignerControlViewModel HoldViewModel
        {
            get
            {
                return this.holdViewModel;
            }
        }
        public LedAssignerControlViewModel StatusViewModel
        {
            get
            {
                return this.statusViewModel;
            }
        }

        private string longPressLegend = "";
        private string longHoldLegend = "";
        public PressHoldViewModel()
        {
            this.PressViewModel.PropertyChanged += new PropertyChangedEventHandler(pressViewModel_PropertyChanged);
            this.HoldViewModel.PropertyChanged += new PropertyChangedEventHandler(holdViewModel_PropertyChanged);
        }

        /// <summary>
        /// Only LongFunctionLegend changes are forwarded and other hold-child changes are ignored;
        /// the string must match the child's property name exactly or the legend never updates.
        /// </summary>
        void holdViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LongFunctionLegend")
            {
                this.LongHoldLegend = this.HoldViewModel.LongFunctionLegend;
            }
        }

        void pressViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LongFunctionLegend")
            {
                this.LongPressLegend = this.PressViewModel.LongFunctionLegend;
            }
        }

        public string LongPressLegend
        {
            get
            {
                return this.longPressLegend;
            }
            set
            {
                // The notification is raised on every set, even when the value is unchanged.
                longPressLegend = value;
                OnPropertyChanged("LongPressLegend");
            }
        }
        public string LongHoldLegend
        {
            get
            {
                return this.longHoldLegend;
            }
            set
            {
                longHoldLegend = value;
                OnPropertyChanged("LongHoldLegend");
            }
        }

        /// <summary>
        /// Pairs each child with the control name it is configured under, for example HoldViewModel
        /// with "PressHoldButton", then passes the same scope to each child in turn. The keys are
        /// three distinct instances, so building the dictionary cannot hit a duplicate key.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Load each assignable control
            Dictionary<AssignerControlViewModel, string> assignableViewModels = new Dictionary<AssignerControlViewModel, string>() {
                { this.PressViewModel, "PressButton"},
                { this.HoldViewModel, "PressHoldButton"},
                { this.StatusViewModel, "StatusLed"},
            };

            foreach (var kvp in assignableViewModels)
            {
                kvp.Key.ConfigureAndLoadAssignerControl(assignerScope, kvp.Value);
            }
        }
    }
}
