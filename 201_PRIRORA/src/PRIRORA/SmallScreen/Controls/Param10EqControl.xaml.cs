/*
 * Keeps SelectedGroup in step with the two page selector LEDs of an EqControlViewModel held in
 * DataContext. The LED events are hooked on DataContext change and on Loaded, and unhooked on
 * Unloaded or before rehooking, so at most one view model is subscribed at a time. When Page1's
 * LED turns on, group 1 is selected; when Page2's turns on, group 2; an LED turning off leaves the
 * selection unchanged.
 */
using System;
using System.Windows;
using PRIRORA.FrontPanel.Shared.Controls;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SmallScreen.Controls
{
    /// <summary>
    /// Interaction logic for Param10EqControl.xaml
    /// </summary>
    public partial class Param10EqControl
    {
        /// <summary>
        /// The view model currently subscribed to, or null when none; the null check lets subscribe
        /// and unsubscribe run repeatedly, as Loaded and DataContextChanged both do, without
        /// hooking handlers twice.
        /// </summary>
        private EqControlViewModel _viewModel;

        public Param10EqControl()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;

            Loaded += OnLoaded;

            Unloaded += OnUnloaded;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Detaching from the old view model first stops its LED events from still reaching
            // this control and moving its group.
            UnsubscribeViewModel();

            SubscribeViewModel();
        }

        private void SubscribeViewModel()
        {
            if (DataContext is EqControlViewModel viewModel && _viewModel == null)
            {
                viewModel.Page1.BoolLedStateChanged += OnPage1SelectorCheckedChanged;
                viewModel.Page2.BoolLedStateChanged += OnPage2SelectorCheckedChanged;

                _viewModel = viewModel;
            }
        }

        private void UnsubscribeViewModel()
        {
            if (_viewModel != null)
            {
                _viewModel.Page1.BoolLedStateChanged -= OnPage1SelectorCheckedChanged;
                _viewModel.Page2.BoolLedStateChanged -= OnPage2SelectorCheckedChanged;

                _viewModel = null;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SubscribeViewModel();
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            UnsubscribeViewModel();
        }

        protected override void SetGroup(int index)
        {
        }

        private void OnPage1SelectorCheckedChanged(object sender, EventArgs e)
        {
            if (DataContext is EqControlViewModel viewModel && viewModel.Page1.BoolLedState)
            {
                SelectedGroup = 1;
            }
        }

        private void OnPage2SelectorCheckedChanged(object sender, EventArgs e)
        {
            if (DataContext is EqControlViewModel viewModel && viewModel.Page2.BoolLedState)
            {
                SelectedGroup = 2;
            }
        }
    }
}
