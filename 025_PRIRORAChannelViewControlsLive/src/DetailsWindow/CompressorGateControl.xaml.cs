/*
 * Keeps four toggle buttons (compressor and gate, each with a filters button) in a consistent
 * combination, and turns local presses into page-select presses on the channel view model's
 * Dynamics. In the other direction, it listens for the view model's page LED changes and pulls the
 * buttons back in line when a page is selected elsewhere. Both paths end in ResetVisible, which
 * shows or hides the setup panels from the button states. The LED subscription follows the
 * DataContext and the Loaded and Unloaded events, and two fields track the current model and the
 * model holding the handlers.
 */
using ChannelView.ViewModels.Live.DetailsWindow;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.TempestUtils;
using System;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    /// <summary>
    /// Interaction logic for CompressorGateControl.xaml
    /// </summary>
    public partial class CompressorGateControl : UserControl
    {
        /// <summary>
        /// Last DataContext that was a ChannelDetailsViewModel; it is not cleared when DataContext
        /// changes to another type, and the Select and LED methods dereference it unchecked.
        /// </summary>
        private ChannelDetailsViewModel _channelViewModel;
        /// <summary>
        /// Model whose LED events currently hold this control's handlers, or null when none; it
        /// lets unsubscribing reach the old model after DataContext has already changed and blocks
        /// double subscription.
        /// </summary>
        private ChannelDetailsViewModel _subscribedChannelViewModel;

        public CompressorGateControl()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // Starting state is both main buttons checked with no filters, which ResetVisible
            // shows as both setups visible with DynCompControl.
            CompressorCompButton.Checked = true;
            CompressorFiltersButton.Checked = false;

            GateCompButton.Checked = true;
            GateFiltersButton.Checked = false;

            ResetVisible();
        }

        /// <summary>
        /// Unsubscribing first moves the handlers from the old model to the new one, because
        /// Subscribe refuses while a model is still recorded; a non-matching DataContext leaves no
        /// handlers attached.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (DataContext is ChannelDetailsViewModel viewModel)
            {
                _channelViewModel = viewModel;
            }
            UnsubscribeToDynamicsStateChangedEvents();
            SubscribeToDynamicsStateChangedEvents();
        }

        private void SubscribeToDynamicsStateChangedEvents()
        {
            // The null check makes a Loaded that follows a DataContextChanged a no-op instead of
            // adding the handlers a second time.
            if (DataContext is ChannelDetailsViewModel viewModel && _subscribedChannelViewModel == null)
            {
                viewModel.Dynamics.SelectDynCompPage.BoolLedStateChanged += SelectDynCompPage_OnLedStateChanged;
                viewModel.Dynamics.SelectDynGatePage.BoolLedStateChanged += SelectDynGatePage_OnLedStateChanged;
                _subscribedChannelViewModel = viewModel;
            }
        }

        private void UnsubscribeToDynamicsStateChangedEvents()
        {
            if (_subscribedChannelViewModel != null)
            {
                _subscribedChannelViewModel.Dynamics.SelectDynCompPage.BoolLedStateChanged -= SelectDynCompPage_OnLedStateChanged;
                _subscribedChannelViewModel.Dynamics.SelectDynGatePage.BoolLedStateChanged -= SelectDynGatePage_OnLedStateChanged;
                _subscribedChannelViewModel = null;
            }
        }

        /// <summary>
        /// Reattaches after an Unloaded detached the handlers, so a control re-added to the tree
        /// still follows LED changes.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SubscribeToDynamicsStateChangedEvents();
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            UnsubscribeToDynamicsStateChangedEvents();
        }

        /// <summary>
        /// Touch input reaches the press logic only when ProcessUtil.ShouldHandleTouchEvents is
        /// true; otherwise the touch is ignored here.
        /// </summary>
        private void HandleCompButtonTouchUp(object sender, RoutedEventArgs e)
        {
            if (ProcessUtil.ShouldHandleTouchEvents)
            {
                HandleCompButtonPress(sender, e);
            }
        }

        /// <summary>
        /// From both checked, a press turns compressor off and selects the gate page; a second
        /// press turns it back on beside gate. If gate was also off, gate is forced on and inherits
        /// the compressor filters state, so these handlers never leave both main buttons unchecked.
        /// </summary>
        private void HandleCompButtonPress(object sender, RoutedEventArgs e)
        {
            CompressorCompButton.Checked = !CompressorCompButton.Checked;
            if (CompressorCompButton.Checked)
            {
                GateFiltersButton.Checked = false;
                SelectCompPage();
            }
            else
            {
                if (!GateCompButton.Checked)
                {
                    GateCompButton.Checked = true;
                    GateFiltersButton.Checked = CompressorFiltersButton.Checked;
                }
                CompressorFiltersButton.Checked = false;
                SelectGatePage();
            }
            ResetVisible();
        }

        /// <summary>
        /// Turning filters on makes compressor the only selection and clears gate filters, so at
        /// most one filters button is ever checked; turning it off sends no press.
        /// </summary>
        private void HandleCompFiltersButtonPress(object sender, RoutedEventArgs e)
        {
            CompressorFiltersButton.Checked = !CompressorFiltersButton.Checked;
            if (CompressorFiltersButton.Checked)
            {
                CompressorCompButton.Checked = true;
                GateCompButton.Checked = false;
                GateFiltersButton.Checked = false;
                SelectCompPage();
            }
            ResetVisible();
        }

        private void HandleGateButtonTouchUp(object sender, RoutedEventArgs e)
        {
            if (ProcessUtil.ShouldHandleTouchEvents)
            {
                HandleGateButtonPress(sender, e);
            }
        }

        /// <summary>
        /// Mirror of HandleCompButtonPress with the compressor and gate roles swapped.
        /// </summary>
        private void HandleGateButtonPress(object sender, RoutedEventArgs e)
        {
            GateCompButton.Checked = !GateCompButton.Checked;
            if (GateCompButton.Checked)
            {
                CompressorFiltersButton.Checked = false;
                SelectGatePage();
            }
            else
            {
                if (!CompressorCompButton.Checked)
                {
                    CompressorCompButton.Checked = true;
                    CompressorFiltersButton.Checked = GateFiltersButton.Checked;
                }
                GateFiltersButton.Checked = false;
                SelectCompPage();
            }
            ResetVisible();
        }

        /// <summary>
        /// Mirror of HandleCompFiltersButtonPress for the gate side.
        /// </summary>
        private void HandleGateFiltersButtonPress(object sender, RoutedEventArgs e)
        {
            GateFiltersButton.Checked = !GateFiltersButton.Checked;
            if (GateFiltersButton.Checked)
            {
                GateCompButton.Checked = true;
                CompressorCompButton.Checked = false;
                CompressorFiltersButton.Checked = false;
                SelectGatePage();
            }
            ResetVisible();
        }

        /// <summary>
        /// Sends both the page and filters presses on every call, whatever the filters button
        /// state.
        /// </summary>
        private void SelectCompPage()
        {
            _channelViewModel.Dynamics.SelectDynCompPage.SendPress();
            _channelViewModel.Dynamics.SelectDynCompFilters.SendPress();
        }

        private void SelectGatePage()
        {
            _channelViewModel.Dynamics.SelectDynGatePage.SendPress();
            _channelViewModel.Dynamics.SelectDynGateFilters.SendPress();
        }

        private void SelectDynCompPage_OnLedStateChanged(object sender, EventArgs e)
        {
            // Acts only when the comp page LED is on and the button is still off, so a page
            // selected by this control's own press changes nothing; the filters state moves over
            // from gate and only the filters press is resent.
            if (_channelViewModel.Dynamics.SelectDynCompPage.BoolLedState && !CompressorCompButton.Checked)
            {
                CompressorCompButton.Checked = true;
                CompressorFiltersButton.Checked = GateFiltersButton.Checked;
                GateCompButton.Checked = false;
                GateFiltersButton.Checked = false;
                _channelViewModel.Dynamics.SelectDynCompFilters.SendPress();
                ResetVisible();
            }
        }

        /// <summary>
        /// Mirror of the compressor handler: gate becomes the only selection and takes over the
        /// compressor filters state.
        /// </summary>
        private void SelectDynGatePage_OnLedStateChanged(object sender, EventArgs e)
        {
            if (_channelViewModel.Dynamics.SelectDynGatePage.BoolLedState && !GateCompButton.Checked)
            {
                GateCompButton.Checked = true;
                GateFiltersButton.Checked = CompressorFiltersButton.Checked;
                CompressorCompButton.Checked = false;
                CompressorFiltersButton.Checked = false;
                _channelViewModel.Dynamics.SelectDynGateFilters.SendPress();
                ResetVisible();
            }
        }

        /// <summary>
        /// Example: after compressor filters is turned on, CompSetup and CompFiltersGrid show,
        /// CompFilterButtons and GateSetup hide, DynGateControl replaces DynCompControl, and
        /// UpdateDisplayMode receives (true, false). Hidden still reserves layout space, unlike
        /// Collapsed.
        /// </summary>
        private void ResetVisible()
        {
            CompSetup.Visibility = CompressorCompButton.Checked || !GateCompButton.Checked ? Visibility.Visible : Visibility.Hidden;
            CompFiltersGrid.Visibility = CompressorCompButton.Checked ? Visibility.Visible : Visibility.Hidden;
            CompFilterButtons.Visibility = !CompressorCompButton.Checked ? Visibility.Visible : Visibility.Hidden;
            GateSetup.Visibility = GateCompButton.Checked ? Visibility.Visible : Visibility.Hidden;

            // Either filters button switches the dynamics area from DynCompControl to
            // DynGateControl.
            if (CompressorFiltersButton.Checked || GateFiltersButton.Checked)
            {
                DynGateControl.Visibility = Visibility.Visible;
                DynCompControl.Visibility = Visibility.Hidden;
            }
            else
            {
                DynGateControl.Visibility = Visibility.Hidden;
                DynCompControl.Visibility = Visibility.Visible;
            }

            DynCompControl.UpdateDisplayMode(CompressorCompButton.Checked, GateCompButton.Checked);
        }

        /// <summary>
        /// Reports the routing menu's IsVisible to whatever ChannelDetailsViewModel is the current
        /// DataContext, not to the stored field; any other DataContext makes this a no-op.
        /// </summary>
        private void RoutingMenu_VisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            (DataContext as ChannelDetailsViewModel)?.SetRouteMenuVisibility(RoutingMenu.IsVisible);
        }
    }
}
