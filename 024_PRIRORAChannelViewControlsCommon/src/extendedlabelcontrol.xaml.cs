/*
 * Shows one of two label text blocks for an ExtendedLabelViewModel DataContext, and enables a
 * mouse-over border only when the shown label's input is valid. Handlers on both label values'
 * ValueChanged and validity events are attached on DataContext change and on Loaded, and detached
 * on DataContext change and on Unloaded. The subscribed view model is kept so the handlers are
 * attached once and later removed from that same object. Page 1 is shown whenever LabelValue1 has
 * non-empty display text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;

namespace PRIRORA.ChannelView.Controls.Common
{
    /// <summary>
    /// Interaction logic for ExtendedLabelControl.xaml
    /// </summary>
    public partial class ExtendedLabelControl
    {
        /// <summary>
        /// The view model whose events are currently subscribed, or null when none are; it stops
        /// handlers being added twice.
        /// </summary>
        private ExtendedLabelViewModel eventViewModel;

        public ExtendedLabelControl()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Removing the old subscription first means a replaced view model keeps no handlers
            // pointing at this control.
            UnregisterFromViewModel();
            RegisterWithViewModel();
        }

        private void RegisterWithViewModel()
        {
            var viewModel = DataContext as ExtendedLabelViewModel;
            // When the view model is already subscribed, the null test on eventViewModel makes a
            // Loaded that follows DataContextChanged do nothing.
            if (viewModel != null && (eventViewModel == null))
            {
                viewModel.LabelValue1.ValueChanged += UpdateTextVisibility;
                viewModel.LabelValue2.ValueChanged += UpdateTextVisibility;
                viewModel.LabelValue1.LabelledFunctionInputValidityChanged += LabelledFunctionInputValidityChangedHandler;
                viewModel.LabelValue2.LabelledFunctionInputValidityChanged += LabelledFunctionInputValidityChangedHandler;

                eventViewModel = viewModel;
                // Sets the first visibility right away instead of waiting for a value to change.
                UpdateTextVisibility(this, EventArgs.Empty);
            }
        }

        private void UnregisterFromViewModel()
        {
            if (eventViewModel != null)
            {
                eventViewModel.LabelValue1.ValueChanged -= UpdateTextVisibility;
                eventViewModel.LabelValue2.ValueChanged -= UpdateTextVisibility;
                eventViewModel.LabelValue1.LabelledFunctionInputValidityChanged -= LabelledFunctionInputValidityChangedHandler;
                eventViewModel.LabelValue2.LabelledFunctionInputValidityChanged -= LabelledFunctionInputValidityChangedHandler;
                eventViewModel = null;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            RegisterWithViewModel();
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            UnregisterFromViewModel();
        }

        void UpdateTextVisibility(object o, EventArgs e)
        {
            var isPage1 = IsPage1();
            LabelValue1Block.Visibility = GetVisibility(isPage1);
            // Exactly one block is visible; Hidden keeps the other block's layout space, unlike
            // Collapsed.
            LabelValue2Block.Visibility = GetVisibility(!isPage1);
            UpdateMouseOverEnabled(isPage1);
        }

        private void LabelledFunctionInputValidityChangedHandler(object sender, EventArgs args)
        {
            UpdateMouseOverEnabled(IsPage1());
        }

        private void UpdateMouseOverEnabled(bool isPage1)
        {
            var viewModel = DataContext as ExtendedLabelViewModel;
            if (viewModel != null)
            {
                var labelValue = isPage1 ? viewModel.LabelValue1 : viewModel.LabelValue2;
                var inputValidity = labelValue.LabelledFunctionInputValidity;
                // Any validity other than InputValid disables the border for the label on the
                // current page.
                LabelValueMouseOverBoarder.IsEnabled = inputValidity == InputValidity.InputValid;
            }
        }

        private bool IsPage1()
        {
            var viewModel = DataContext as ExtendedLabelViewModel;
            if (viewModel != null)
            {
                // Example: if LabelValue1 has empty display text, this returns false and
                // LabelValue2Block is shown.
                return viewModel.LabelValue1.LabelDisplayText.Length > 0;
            }
            // When DataContext is some other type, the assertion reports that type and page 2 is
            // assumed.
            PriroraAssert.Fail(string.Format("DataContext should be of type {0} but is of type {1}", typeof(ExtendedLabelViewModel), DataContext.GetType()));
            return false;
        }

        private static Visibility GetVisibility(bool isVisible)
        {
            if (!isVisible)
                return Visibility.Hidden;

            return Visibility.Visible;
        }
    }
}
