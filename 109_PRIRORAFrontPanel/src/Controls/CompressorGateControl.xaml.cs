/*
 * Keeps four toggle buttons (comp, comp filters, gate and gate filters) in step with a
 * DynamicsViewModel and shows the matching setup panels. A button press toggles local state, keeps
 * at least one of comp and gate checked, clears the other section's filters button, and sends
 * page-select presses to the view model. In the other direction, LED state events from the view
 * model's page selectors flip the local buttons when the comp or gate page lights up elsewhere.
 * The subscription is tracked in m_subscribedDynamicsViewModel and follows Loaded, Unloaded and
 * DataContext changes. Each path that changes button state ends in UpdateControlVisibilities.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ViewModel;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for CompressorGateControl.xaml
    /// </summary>
    public partial class CompressorGateControl : UserControl
    {
        public CompressorGateControl()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnLoaded;

            // Starts with both comp and gate checked and both filters off. If DataContext is not
            // yet a DynamicsViewModel, SelectCompPage sends nothing.
            CompButton.Checked = true;
            CompFiltersButton.Checked = false;
            GateButton.Checked = true;
            GateFiltersButton.Checked = false;
            SelectCompPage();

            // With both checked, both setup panels are hidden, both timing panels are visible, and
            // m_compGateControl is shown rather than m_dynEQControl.
            UpdateControlVisibilities();
        }

        private void SubscribeToDataContext()
        {
            var subscribable = DataContext as DynamicsViewModel;
            if (subscribable == null)
                return;

            // OnDataContextChanged unsubscribes first, so this guard only stops a second
            // subscription when Loaded follows an already subscribed context.
            if (m_subscribedDynamicsViewModel != null)
                return;
            
            subscribable.SelectDynCompPage.BoolLedStateChanged += SelectDynCompPage_OnLedStateChanged;
            subscribable.SelectDynGatePage.BoolLedStateChanged += SelectDynGatePage_OnLedStateChanged;

            m_subscribedDynamicsViewModel = subscribable;
        }

        private void UnsubscribeFromDataContex()
        {
            if (m_subscribedDynamicsViewModel == null)
                return;

            m_subscribedDynamicsViewModel.SelectDynCompPage.BoolLedStateChanged -= SelectDynCompPage_OnLedStateChanged;
            m_subscribedDynamicsViewModel.SelectDynGatePage.BoolLedStateChanged -= SelectDynGatePage_OnLedStateChanged;

            // Clearing the field lets the next SubscribeToDataContext attach to whatever
            // DataContext holds then.
            m_subscribedDynamicsViewModel = null;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SubscribeToDataContext();
        }

        private void OnUnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            UnsubscribeFromDataContex();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Moves the LED handlers from the old view model to the new one. If the new
            // DataContext is not a DynamicsViewModel, the control ends up with no subscription.
            UnsubscribeFromDataContex();
            SubscribeToDataContext();
        }

        /// <summary>
        /// Example: comp and gate are both on and comp is pressed. Comp turns off, gate stays on,
        /// comp filters is cleared and the gate page is selected, which leaves the gate setup and
        /// gate timing panels visible.
        /// </summary>
        private void HandleCompButtonPress(object sender, RoutedEventArgs e)
        {
            CompButton.Checked = !CompButton.Checked;

            if (CompButton.Checked)
            {
                GateFiltersButton.Checked = false;
                SelectCompPage();
            }
            // If we're turning the comp button off we need to switch to the gate if not already active.
            else 
            {
                if (!GateButton.Checked)
                {
                    GateButton.Checked = true;
                    // Carries the filters view across, so comp filters on becomes gate filters on
                    // when the control falls back to gate.
                    GateFiltersButton.Checked = CompFiltersButton.Checked;
                }

                CompFiltersButton.Checked = false;
                SelectGatePage();
            }
            
            UpdateControlVisibilities();
        }

        private void HandleCompFiltersButtonPress(object sender, RoutedEventArgs e)
        {
            // Turning filters off changes only visibility: no page press is sent and comp and gate
            // keep their state.
            CompFiltersButton.Checked = !CompFiltersButton.Checked;

            if (CompFiltersButton.Checked)
            {
                CompButton.Checked = true;
                GateButton.Checked = false;
                GateFiltersButton.Checked = false;
                SelectCompPage();
            }

            UpdateControlVisibilities();
        }

        private void HandleGateButtonPress(object sender, RoutedEventArgs e)
        {
            GateButton.Checked = !GateButton.Checked;

            if (GateButton.Checked)
            {
                CompFiltersButton.Checked = false;
                SelectGatePage();
            }
            // If we're turning the Gate button off we need to switch to the comp if not already active.
            else
            {
                if (!CompButton.Checked)
                {
                    CompButton.Checked = true;
                    // Mirror of the comp case: the gate filters state moves over to comp when the
                    // control falls back to comp.
                    CompFiltersButton.Checked = GateFiltersButton.Checked;
                }

                GateFiltersButton.Checked = false;
                SelectCompPage();
            }

            UpdateControlVisibilities();
        }

        private void HandleGateFiltersButtonPress(object sender, RoutedEventArgs e)
        {
            GateFiltersButton.Checked = !GateFiltersButton.Checked;

            if (GateFiltersButton.Checked)
            {
                GateButton.Checked = true;
                CompButton.Checked = false;
                CompFiltersButton.Checked = false;
                SelectGatePage();
            }
            
            UpdateControlVisibilities();
        }

        /// <summary>
        /// Returns without sending anything when DataContext is not a DynamicsViewModel, so local
        /// button state can still change with no model attached.
        /// </summary>
        private void SelectCompPage()
        {
            var dynamicsViewModel = DataContext as DynamicsViewModel;
            if (dynamicsViewModel == null)
                return;

            //If Gate return to Comp, resend "Select DynEQ Filters"  to ensure any possible change occurred while visiting in Gate page becomes effective
            dynamicsViewModel.SelectDynCompPage.SendPress();
            dynamicsViewModel.SelectDynCompFilters.SendPress();
        }

        private void SelectGatePage()
        {
            var dynamicsViewModel = DataContext as DynamicsViewModel;
            if (dynamicsViewModel == null)
                return;

            //If Comp return to Gate, resend "Select DynEQ Filters"  to ensure any possible change occurred while visiting Comp Page becomes effective
            dynamicsViewModel.SelectDynGatePage.SendPress();
            dynamicsViewModel.SelectDynGateFilters.SendPress();
        }

        private void SelectDynCompPage_OnLedStateChanged(object sender, EventArgs e)
        {
            var dynamicsViewModel = DataContext as DynamicsViewModel;
            if (dynamicsViewModel == null)
                return;

            // The check that comp is not already checked makes this ignore the LED echo from this
            // control's own presses, which set CompButton before SelectCompPage sends. Only a page
            // change from elsewhere gets through.
            if (dynamicsViewModel.SelectDynCompPage.BoolLedState && (CompButton.Checked == false))
            {
                CompButton.Checked = true;
                CompFiltersButton.Checked = GateFiltersButton.Checked;
                GateButton.Checked = false;
                GateFiltersButton.Checked = false;
             
                // Resends the filter selection so the device's filter choice matches the newly
                // active comp page.
                dynamicsViewModel.SelectDynCompFilters.SendPress();

                UpdateControlVisibilities();
            }
        }

        private void SelectDynGatePage_OnLedStateChanged(object sender, EventArgs e)
        {
            var dynamicsViewModel = DataContext as DynamicsViewModel;
            if (dynamicsViewModel == null)
                return;

            // Same echo guard as for comp: the handler acts only when the gate LED turns on while
            // GateButton is still unchecked.
            if (dynamicsViewModel.SelectDynGatePage.BoolLedState && (GateButton.Checked == false))
            {
                GateButton.Checked = true;
                GateFiltersButton.Checked = CompFiltersButton.Checked;
                CompButton.Checked = false;
                CompFiltersButton.Checked = false;
             
                dynamicsViewModel.SelectDynGateFilters.SendPress();

                UpdateControlVisibilities();
            }
        }

        private void UpdateControlVisibilities()
        {
            // Each setup panel is shown only when the other section is off, while each timing
            // panel follows its own button. With comp alone, both comp panels are visible and both
            // gate panels are hidden. Hidden keeps each panel's layout space.
            m_compSetup.Visibility = GateButton.Checked ? Visibility.Hidden : Visibility.Visible;
            m_compTimingSetup.Visibility = CompButton.Checked ? Visibility.Visible : Visibility.Hidden;
            m_gateSetup.Visibility = CompButton.Checked ? Visibility.Hidden : Visibility.Visible;
            m_gateTimingSetup.Visibility = GateButton.Checked ? Visibility.Visible : Visibility.Hidden;

            // Either filters button swaps the whole area from m_compGateControl to m_dynEQControl.
            if (CompFiltersButton.Checked || GateFiltersButton.Checked)
            {
                m_dynEQControl.Visibility = Visibility.Visible;
                m_compGateControl.Visibility = Visibility.Hidden;
            }
            else
            {
                m_dynEQControl.Visibility = Visibility.Hidden;
                m_compGateControl.Visibility = Visibility.Visible;
            }

            // m_compGateControl receives both checked states even when hidden, so it is up to date
            // when the filters are switched off.
            m_compGateControl.UpdateDisplayMode(CompButton.Checked, GateButton.Checked);
        }

        /// <summary>
        /// The view model whose LED events are currently hooked, or null when none are. It is kept
        /// so unsubscribing works even after DataContext has already changed.
        /// </summary>
        private DynamicsViewModel m_subscribedDynamicsViewModel;
    }
}
