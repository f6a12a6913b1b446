/*
 * Shows, hides and selects one strip control from LED-style state sources, each of which pairs an
 * on/off state with an output validity. OnLoaded takes the StripViewModel from DataContext,
 * subscribes to the BoolStateChanged and OutputValidityChanged events of its visibility sources
 * and remembers that instance in m_subscribedVm, and DetachViewModelHandlers removes exactly those
 * subscriptions on Unloaded or before the next Loaded. Every handler pair funnels into one
 * recompute method that shows its panel only when the source is Valid and on. Mouse and touch
 * input asks the view model's SwitchCombiner to select the strip, and a second panel press within
 * the system double-click interval also raises FunctionDisplayNeeded. The resulting selection
 * comes back as StripSelectionButton's LED state, which sets Selected, updates the unselected mask
 * and raises SelectionChanged.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.FrontPanel.Data;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.NetworkUtils;
using PRIRORA.BrariTor.Views;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for Strip.xaml
    /// </summary>
    internal partial class Strip : UserControl
    {
        #region "Constants"
        /// <summary>
        /// Collapsed rather than Hidden, so anything set to this constant gives up its layout space
        /// as well as disappearing.
        /// </summary>
        public const Visibility Invisible = System.Windows.Visibility.Collapsed;
        #endregion
        #region "Routed Events"

        // Register routed events
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Strip));

        /// <summary>
        /// Bubbling lets any ancestor listen for strip selection without holding a reference to the
        /// strip.
        /// </summary>
        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>
        /// Called only from the Selected setter when the value becomes true, so deselection raises
        /// nothing.
        /// </summary>
        public void RaiseSelectionChangedEvent()
        {
            RaiseEvent(new RoutedEventArgs(SelectionChangedEvent) { Source = this });
        }

        // Register routed events
        public static readonly RoutedEvent FunctionDisplayNeededEvent = EventManager.RegisterRoutedEvent(
            "FunctionDisplayNeeded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Strip));
        public event RoutedEventHandler FunctionDisplayNeeded
        {
            add { AddHandler(FunctionDisplayNeededEvent, value); }
            remove { RemoveHandler(FunctionDisplayNeededEvent, value); }
        }

        /// <summary>
        /// A null source falls back to this strip; HandlePanelMouseOrTouch passes the pressed panel
        /// instead, so listeners can tell which panel was double-pressed.
        /// </summary>
        public void RaiseFunctionDisplayNeededEvent(object source = null)
        {
            source = source ?? this;
            RaiseEvent(new RoutedEventArgs(FunctionDisplayNeededEvent, source));
        }
        #endregion
        /// <summary>
        /// Stopwatch timestamp of the last panel press, starting at zero; it is written only at the
        /// end of HandlePanelMouseOrTouch, so WasDoubleClicked always measures from the previous
        /// press.
        /// </summary>
        private long m_lastMouseOrTouch;
        /// <summary>
        /// The view model whose events are currently hooked, kept apart from DataContext so
        /// detaching targets the instance that was actually subscribed even if DataContext has
        /// changed since.
        /// </summary>
        private StripViewModel m_subscribedVm;
        private bool m_selected;
        /// <summary>
        /// The private setter runs only from StripSelectionButton_LedStateChanged; it has no change
        /// check, so each assignment of true raises SelectionChanged again.
        /// </summary>
        public bool Selected
        {
            get
            {
                return m_selected;
            }
            private set
            {
                m_selected = value;
                if (m_selected)
                {
                    UnselectedMask.Visibility = System.Windows.Visibility.Collapsed;
                    RaiseSelectionChangedEvent();
                }
                else
                {
                    UnselectedMask.Visibility = System.Windows.Visibility.Visible;
                }

            }
        }

        /// <summary>
        /// Converts the double-click interval, treated as milliseconds, into Stopwatch ticks;
        /// multiplying before dividing keeps precision, e.g. Frequency 10,000,000 and 500 ms gives
        /// 10,000,000 * 500 / 1000 = 5,000,000 ticks.
        /// </summary>
        private static long DoubleClickTime
        {
            get
            {
                return Stopwatch.Frequency * Win32API.GetDoubleClickTime() / 1000;
            }
        }

        /// <summary>
        /// True when fewer ticks than DoubleClickTime have passed since the previous panel press;
        /// with 500 ms as the interval, a press 200 ms after the last one counts, one 700 ms after
        /// does not.
        /// </summary>
        private bool WasDoubleClicked
        {
            get
            {
                return (Stopwatch.GetTimestamp() - m_lastMouseOrTouch) < DoubleClickTime;
            }

        }

        /// <summary>
        /// Selected is not changed here; it follows StripSelectionButton's LED state once the
        /// SwitchCombiner selection is reflected there.
        /// </summary>
        internal void Select()
        {
            var vm = DataContext as StripViewModel;
            vm.SwitchCombiner.PerformSelect();
        }


        /// <summary>
        /// Loaded and Unloaded can each fire more than once over a control's life in WPF, which is
        /// why subscribing and detaching are tied to them rather than to construction.
        /// </summary>
        public Strip()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(OnLoaded);
            this.Unloaded += new RoutedEventHandler(OnUnloaded);
        }


        /// <summary>
        /// Skipped in the designer, where no StripViewModel is present; otherwise DataContext must
        /// already be a StripViewModel, because every step below dereferences vm.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as StripViewModel;

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Hidden keeps the panel's layout space; it only becomes visible again when
                // UpdateVisibilityFromVisibilityLed sees VisibilityLed valid and on.
                ControlsPanel.Visibility = Visibility.Hidden;        //HACK touchscreen is double pressing first strip

                // Handlers are attached on every Loaded and detached on Unloaded.
                DetachViewModelHandlers();
                Scope.SetCtrlRegular(this, vm.Number);
                // Each source is hooked on both events because its visibility depends on the
                // on/off state and on output validity together, and either can change alone.
                vm.MuteGroupsVisible.BoolStateChanged += new EventHandler(MuteGroupsVisible_BoolStateChanged);
                vm.MuteGroupsVisible.OutputValidityChanged += new EventHandler(MuteGroupsVisible_OutputValidChanged);
                vm.VcaVisible.BoolStateChanged += new EventHandler(VcaVisible_BoolStateChanged);
                vm.VcaVisible.OutputValidityChanged += new EventHandler(VcaVisible_OutputValidChanged);
                vm.FaderVisible.BoolStateChanged += new EventHandler(FaderVisible_BoolStateChanged);
                vm.FaderVisible.OutputValidityChanged += new EventHandler(FaderVisible_OutputValidChanged);
                vm.MasterVisible.BoolStateChanged += new EventHandler(MasterVisible_BoolStateChanged);
                vm.MasterVisible.OutputValidityChanged += new EventHandler(MasterVisible_OutputValidChanged);
                vm.StemVisible.BoolStateChanged += new EventHandler(StemVisible_BoolStateChanged);
                vm.StemVisible.OutputValidityChanged += new EventHandler(StemVisible_OutputValidChanged);
                vm.AuxVisible.BoolStateChanged += new EventHandler(AuxVisible_BoolStateChanged);
                vm.AuxVisible.OutputValidityChanged += new EventHandler(AuxVisible_OutputValidChanged);
                vm.AuxPanelVisible.BoolStateChanged += new EventHandler(AuxPanelVisible_BoolStateChanged);
                vm.AuxPanelVisible.OutputValidityChanged += new EventHandler(AuxPanelVisible_OutputValidChanged);
                vm.StemPanelVisible.BoolStateChanged += new EventHandler(StemPanelVisible_BoolStateChanged);
                vm.StemPanelVisible.OutputValidityChanged += new EventHandler(StemPanelVisible_OutputValidChanged);
                vm.MasterPanelVisible.BoolStateChanged += new EventHandler(MasterPanelVisible_BoolStateChanged);
                vm.MasterPanelVisible.OutputValidityChanged += new EventHandler(MasterPanelVisible_OutputValidChanged);
                vm.MuteGroupsPanelVisible.BoolStateChanged += new EventHandler(MuteGroupsPanelVisible_BoolStateChanged);
                vm.MuteGroupsPanelVisible.OutputValidityChanged += new EventHandler(MuteGroupsPanelVisible_OutputValidChanged);
                vm.VcaPanelVisible.BoolStateChanged += new EventHandler(VcaPanelVisible_BoolStateChanged);
                vm.VcaPanelVisible.OutputValidityChanged += new EventHandler(VcaPanelVisible_OutputValidChanged);
                vm.FaderPanelVisible.BoolStateChanged += new EventHandler(FaderPanelVisible_BoolStateChanged);
                vm.FaderPanelVisible.OutputValidityChanged += new EventHandler(FaderPanelVisible_OutputValidChanged);
                // Recorded after every subscription succeeds, so DetachViewModelHandlers unhooks
                // from this same instance.
                m_subscribedVm = vm;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            DetachViewModelHandlers();
        }

        /// <summary>
        /// Must list the same sources and handlers as OnLoaded; a source added there but not here
        /// would keep the strip referenced from the view model after unload.
        /// </summary>
        private void DetachViewModelHandlers()
        {
            var v = m_subscribedVm;
            // With nothing subscribed this is a no-op, so the call at the start of OnLoaded and
            // repeated Unloaded events do nothing extra.
            if (v == null)
            {
                return;
            }
            v.MuteGroupsVisible.BoolStateChanged -= MuteGroupsVisible_BoolStateChanged;
            v.MuteGroupsVisible.OutputValidityChanged -= MuteGroupsVisible_OutputValidChanged;
            v.VcaVisible.BoolStateChanged -= VcaVisible_BoolStateChanged;
            v.VcaVisible.OutputValidityChanged -= VcaVisible_OutputValidChanged;
            v.FaderVisible.BoolStateChanged -= FaderVisible_BoolStateChanged;
            v.FaderVisible.OutputValidityChanged -= FaderVisible_OutputValidChanged;
            v.MasterVisible.BoolStateChanged -= MasterVisible_BoolStateChanged;
            v.MasterVisible.OutputValidityChanged -= MasterVisible_OutputValidChanged;
            v.StemVisible.BoolStateChanged -= StemVisible_BoolStateChanged;
            v.StemVisible.OutputValidityChanged -= StemVisible_OutputValidChanged;
            v.AuxVisible.BoolStateChanged -= AuxVisible_BoolStateChanged;
            v.AuxVisible.OutputValidityChanged -= AuxVisible_OutputValidChanged;
            v.AuxPanelVisible.BoolStateChanged -= AuxPanelVisible_BoolStateChanged;
            v.AuxPanelVisible.OutputValidityChanged -= AuxPanelVisible_OutputValidChanged;
            v.StemPanelVisible.BoolStateChanged -= StemPanelVisible_BoolStateChanged;
            v.StemPanelVisible.OutputValidityChanged -= StemPanelVisible_OutputValidChanged;
            v.MasterPanelVisible.BoolStateChanged -= MasterPanelVisible_BoolStateChanged;
            v.MasterPanelVisible.OutputValidityChanged -= MasterPanelVisible_OutputValidChanged;
            v.MuteGroupsPanelVisible.BoolStateChanged -= MuteGroupsPanelVisible_BoolStateChanged;
            v.MuteGroupsPanelVisible.OutputValidityChanged -= MuteGroupsPanelVisible_OutputValidChanged;
            v.VcaPanelVisible.BoolStateChanged -= VcaPanelVisible_BoolStateChanged;
            v.VcaPanelVisible.OutputValidityChanged -= VcaPanelVisible_OutputValidChanged;
            v.FaderPanelVisible.BoolStateChanged -= FaderPanelVisible_BoolStateChanged;
            v.FaderPanelVisible.OutputValidityChanged -= FaderPanelVisible_OutputValidChanged;
            // Clearing the reference makes the next call return early instead of removing handlers
            // a second time.
            m_subscribedVm = null;
        }

        /// <summary>
        /// Each handler pair from here ignores sender and arguments and recomputes from current
        /// view model state, so the order in which the bool and validity events arrive does not
        /// change the result.
        /// </summary>
        private void MuteGroupsPanelVisible_BoolStateChanged(object sender, EventArgs e)
        {
            HandleMuteGroupsPanelVisibility();
        }

        private void MuteGroupsPanelVisible_OutputValidChanged(object sender, EventArgs e)
        {
            HandleMuteGroupsPanelVisibility();
        }

        private void VcaPanelVisible_BoolStateChanged(object sender, EventArgs e)
        {
            HandleVcaPanelVisibility();
        }

        private void VcaPanelVisible_OutputValidChanged(object sender, EventArgs e)
        {
            HandleVcaPanelVisibility();
        }

        private void FaderPanelVisible_BoolStateChanged(object sender, EventArgs e)
        {
            HandleFaderPanelVisibility();
        }

        private void FaderPanelVisible_OutputValidChanged(object sender, EventArgs e)
        {
            HandleFaderPanelVisibility();
        }

        private void MasterPanelVisible_BoolStateChanged(object sender, EventArgs e)
        {
            HandleMasterPanelVisibility();
        }

        private void MasterPanelVisible_OutputValidChanged(object sender, EventArgs e)
        {
            HandleMasterPanelVisibility();
        }

        private void StemPanelVisible_BoolStateChanged(object sender, EventArgs e)
        {
            HandleStemPanelVisibility();
        }

        private void StemPanelVisible_OutputValidChanged(object sender, EventArgs e)
        {
            HandleStemPanelVisibility();
        }

        private void AuxPanelVisible_BoolStateChanged(object sender, EventArgs e)
        {
            HandleAuxPanelVisibility();
        }

        private void AuxPanelVisible_OutputValidChanged(object sender, EventArgs e)
        {
            HandleAuxPanelVisibility();
        }

        /// <summary>
        /// Aux, Stem, Master, Vca and MuteGroups all feed one shared control, so any of their ten
        /// events reruns the combined check in UpdateAssignedGroupContextVisibility.
        /// </summary>
        private void AuxVisible_BoolStateChanged(object sender, EventArgs e)
        {
            UpdateAssignedGroupContextVisibility();
        }

        private void AuxVisible_OutputValidChanged(object sender, EventArgs e)
        {
            UpdateAssignedGroupContextVisibility();
        }

        private void StemVisible_BoolStateChanged(object sender, EventArgs e)
        {
            UpdateAssignedGroupContextVisibility();
        }

        private void StemVisible_OutputValidChanged(object sender, EventArgs e)
        {
            UpdateAssignedGroupContextVisibility();
        }

        private void MasterVisible_BoolStateChanged(object sender, EventArgs e)
        {
            UpdateAssignedGroupContextVisibility();
        }

        private void MasterVisible_OutputValidChanged(object sender, EventArgs e)
        {
            UpdateAssignedGroupContextVisibility();
        }

        private void VcaVisible_BoolStateChanged(object sender, EventArgs e)
        {
            UpdateAssignedGroupContextVisibility();
        }

        private void VcaVisible_OutputValidChanged(object sender, EventArgs e)
        {
            UpdateAssignedGroupContextVisibility();
        }

        private void MuteGroupsVisible_BoolStateChanged(object sender, EventArgs e)
        {
            UpdateAssignedGroupContextVisibility();
        }

        private void MuteGroupsVisible_OutputValidChanged(object sender, EventArgs e)
        {
            UpdateAssignedGroupContextVisibility();
        }

        private void FaderVisible_BoolStateChanged(object sender, EventArgs e)
        {
            UpdateFaderContextVisibility();
        }

        private void FaderVisible_OutputValidChanged(object sender, EventArgs e)
        {
            UpdateFaderContextVisibility();
        }

        /// <summary>
        /// Panel presses select only when the strip is linked, the opposite of
        /// HandleStripMouseOrTouch, so between them every link mode has a path to selection.
        /// </summary>
        private void HandlePanelMouseOrTouch(object sender)
        {
            var vm = DataContext as StripViewModel;

            // A double press raises the event but does not return, so the selection steps below
            // still run for the same press.
            if (WasDoubleClicked)
            {
                RaiseFunctionDisplayNeededEvent(sender);

            }

            //Check linking/inking
            if (vm != null && vm.SwitchCombiner.LinkMode.Value != PathLinkMode.Unlinked)
            {
                Select();
            }
            else if (Selected && sender is RalvodorPanel)
            {
                // Reached only when the strip is unlinked, already selected and the press came
                // from a RalvodorPanel; an unlinked, unselected strip does nothing here.
                HandleConfigPanelVisibility();
            }

            // Stored after the checks so the next press compares against this one, not against
            // itself.
            m_lastMouseOrTouch = Stopwatch.GetTimestamp();

        }

        private void HandleStripMouseOrTouch()
        {
            var vm = DataContext as StripViewModel;

            // A null DataContext or any linked mode leaves this press without effect; linked
            // strips select through HandlePanelMouseOrTouch instead.
            if (vm != null && vm.SwitchCombiner.LinkMode.Value == PathLinkMode.Unlinked)
            {
                Select();
            }
        }

        /// <summary>
        /// Button release and touch lift share one path, so double-press timing spans both input
        /// kinds.
        /// </summary>
        private void Display_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            HandlePanelMouseOrTouch(sender);


        }

        private void Display_TouchUp(object sender, TouchEventArgs e)
        {
            HandlePanelMouseOrTouch(sender);

        }

        private void ControlsPanel_TouchDown(object sender, TouchEventArgs e)
        {
            HandleStripMouseOrTouch();
        }

        /// <summary>
        /// Keyboard focus counts as interaction too, so reaching the controls without a pointer
        /// also selects the strip.
        /// </summary>
        private void ControlsPanel_GotFocus(object sender, RoutedEventArgs e)
        {
            HandleStripMouseOrTouch();
        }

        private void ControlsPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HandleStripMouseOrTouch();
        }


        #region "Panel Button Events..."
        private void StripSelectionButton_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // Selected mirrors the button's LED state and ignores its output validity.
            Selected = StripSelectionButton.BoolLedState;
        }

        /// <summary>
        /// When the controls are shown, the mask reflects Selected; when they are collapsed, the
        /// mask is forced visible whatever the selection.
        /// </summary>
        private void UpdateVisibilityFromVisibilityLed()
        {
            if (VisibilityLed.OutputValid == OutputValidity.Valid && VisibilityLed.LedState)
            {
                ControlsPanel.Visibility = System.Windows.Visibility.Visible;
                UnselectedMask.Visibility = Selected ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                ControlsPanel.Visibility = System.Windows.Visibility.Collapsed;
                UnselectedMask.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void VisibilityLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            UpdateVisibilityFromVisibilityLed();
        }

        private void VisibilityLed_OutputValidStateChanged(object sender, RoutedEventArgs e)
        {
            UpdateVisibilityFromVisibilityLed();
        }

        /// <summary>
        /// Both conditions are required, so an invalid output counts as off even when its LED state
        /// is true.
        /// </summary>
        private bool IsOutputValidAndOn(LedAssignerControlViewModel ledAssignerControlViewModel)
        {
            return ledAssignerControlViewModel.OutputValid == OutputValidity.Valid &&
                   ledAssignerControlViewModel.BoolLedState == true;
        }

        /// <summary>
        /// With no view model the panel keeps whatever visibility it last had; each of the panel
        /// handlers below follows this same pattern.
        /// </summary>
        private void HandleMuteGroupsPanelVisibility()
        {
            var vm = DataContext as StripViewModel;

            if (vm == null)
            {
                return;
            }
            MgPanel.Visibility = IsOutputValidAndOn(vm.MuteGroupsPanelVisible) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void HandleVcaPanelVisibility()
        {
            var vm = DataContext as StripViewModel;

            if (vm == null)
            {
                return;
            }
            VcaPanel.Visibility = IsOutputValidAndOn(vm.VcaPanelVisible) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void HandleFaderPanelVisibility()
        {
            var vm = DataContext as StripViewModel;

            if (vm == null)
            {
                return;
            }
            FaderPanel.Visibility = IsOutputValidAndOn(vm.FaderPanelVisible) ? Visibility.Visible : Visibility.Collapsed;
        }


        private void HandleMasterPanelVisibility()
        {
            var vm = DataContext as StripViewModel;

            if (vm == null)
            {
                return;
            }
            MasterPanel.Visibility = IsOutputValidAndOn(vm.MasterPanelVisible) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void HandleStemPanelVisibility()
        {
            var vm = DataContext as StripViewModel;
            if (vm == null)
            {
                return;
            }
            StemPanel.Visibility = IsOutputValidAndOn(vm.StemPanelVisible) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void HandleAuxPanelVisibility()
        {
            var vm = DataContext as StripViewModel;

            if (vm == null)
            {
                return;
            }

            AuxPanel.Visibility = IsOutputValidAndOn(vm.AuxPanelVisible) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Config panel visibility is driven by pressing the hidden Ralvodor button, not by setting
        /// Visibility here.
        /// </summary>
        private void HandleConfigPanelVisibility()
        {
            // The panel's state follows whatever RalvodorButton does on each press, so every call
            // is one toggle request rather than a computed visibility.
            RalvodorButton.Press();
        }
        #endregion

        #region "Panel Visiblities..."
        /// <summary>
        /// These handlers read the LED controls directly rather than the view model and run only on
        /// LED state changes, so the output validity is sampled at that moment.
        /// </summary>
        private void PannerViewVisible_LedStateChanged(object sender, RoutedEventArgs e)
        {
            MiniPanControl.Visibility = (PannerViewVisible.OutputValid == OutputValidity.Valid && PannerViewVisible.LedState == true) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void FullEQViewVisible_LedStateChanged(object sender, RoutedEventArgs e)
        {
            EQControl.Visibility = (FullEQVisible.OutputValid == OutputValidity.Valid && FullEQVisible.LedState == true) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void DynamicsVisible_LedStateChanged(object sender, RoutedEventArgs e)
        {
            DynamicsContext.Visibility = (DynamicsVisible.OutputValid == OutputValidity.Valid && DynamicsVisible.LedState == true) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void PolarityDelayVisible_LedStateChanged(object sender, RoutedEventArgs e)
        {
            AllPassControl.Visibility = (PolarityDelayVisible.OutputValid == OutputValidity.Valid && PolarityDelayVisible.LedState == true) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void InsertAVisible_LedStateChanged(object sender, RoutedEventArgs e)
        {
            InsertContextAControl.Visibility = (InsertAVisible.OutputValid == OutputValidity.Valid && InsertAVisible.LedState == true) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void InsertBVisible_LedStateChanged(object sender, RoutedEventArgs e)
        {
            InsertContextBControl.Visibility = (InsertBVisible.OutputValid == OutputValidity.Valid && InsertBVisible.LedState == true) ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region "Input..."

        /// <summary>
        /// Input is recomputed on both LED state and output validity changes, like VisibilityLed.
        /// </summary>
        private void InputVisible_LedStateChanged(object sender, RoutedEventArgs e)
        {
            UpdateInputContextVisibility();
        }

        private void InputVisible_OutputValidStateChanged(object sender, RoutedEventArgs e)
        {
            UpdateInputContextVisibility();
        }

        /// <summary>
        /// With no view model the shared control keeps its previous visibility.
        /// </summary>
        private void UpdateAssignedGroupContextVisibility()
        {
            var vm = DataContext as StripViewModel;

            if (vm == null)
            {
                return;
            }

            // The || chain binds tighter than ?:, so the control is visible when at least one of
            // the five sources is valid and on, e.g. Vca valid and on with the other four off
            // still shows it.
            AssignedGroupControl.Visibility = IsOutputValidAndOn(vm.MuteGroupsVisible) ||
                IsOutputValidAndOn(vm.VcaVisible) ||
                IsOutputValidAndOn(vm.AuxVisible) ||
                IsOutputValidAndOn(vm.MasterVisible) ||
                IsOutputValidAndOn(vm.StemVisible) ? Visibility.Visible : Visibility.Collapsed;

        }

        private void UpdateFaderContextVisibility()
        {
            var vm = DataContext as StripViewModel;

            if (vm == null)
            {
                return;
            }

            // Only FaderVisible decides this, independent of FaderPanelVisible, which drives
            // FaderPanel separately.
            FaderContextPanel.Visibility = IsOutputValidAndOn(vm.FaderVisible) ? Visibility.Visible : Visibility.Collapsed;

        }

        private void UpdateInputContextVisibility()
        {
            // Reads the InputVisible control directly, so this works without a view model and
            // needs no null check.
            InputContextPanel.Visibility = (InputVisible.OutputValid == OutputValidity.Valid && InputVisible.LedState == true) ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion
    }
}
