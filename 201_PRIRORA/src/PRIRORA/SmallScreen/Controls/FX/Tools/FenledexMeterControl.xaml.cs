/*
 * Mirrors the LED states of a FenledexMeterSmallScreenViewModel found in DataContext into two
 * texts on FenledexTextDisplay. Handlers go onto the Uncalibrated LED and the three weighting LEDs
 * when the context changes or the control loads. They come off when the context changes or the
 * control unloads. Each change recomputes the text from the current LED states, not from the event
 * data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.Effects.ViewModels.Tools;

namespace PRIRORA.SmallScreen.Controls.FX.Tools
{
    public partial class FenledexMeterControl : UserControl
    {
        /// <summary>
        /// The view model whose LED events currently hold this control's handlers, or null when
        /// none are attached. Unsubscribing therefore detaches from that same instance even after
        /// DataContext has moved on.
        /// </summary>
        private FenledexMeterSmallScreenViewModel _subscribedViewModel;

        public FenledexMeterControl()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            UpdateFenledexText();
            UpdateFreqWeightText();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Detaching first removes the handlers from the previous view model and clears the
            // field, so the subscribe guard lets the new view model through.
            UnsubscribeFromViewModel();
            SubscribeToViewModel();
            UpdateFenledexText();
            UpdateFreqWeightText();
        }

        private void SubscribeToViewModel()
        {
            var viewModel = DataContext as FenledexMeterSmallScreenViewModel;
            // Skipped when the context is another type or handlers are already attached, so a
            // Loaded after a DataContextChanged adds no duplicate handlers.
            if (viewModel == null || _subscribedViewModel != null)
            {
                return;
            }

            viewModel.Uncalibrated.BoolLedStateChanged += UpdateFenledexText;
            viewModel.ZWeighting.BoolLedStateChanged += UpdateFreqWeightText;
            viewModel.AWeighting.BoolLedStateChanged += UpdateFreqWeightText;
            viewModel.CWeighting.BoolLedStateChanged += UpdateFreqWeightText;
            _subscribedViewModel = viewModel;
        }

        private void UnsubscribeFromViewModel()
        {
            if (_subscribedViewModel == null)
            {
                return;
            }

            _subscribedViewModel.Uncalibrated.BoolLedStateChanged -= UpdateFenledexText;
            _subscribedViewModel.ZWeighting.BoolLedStateChanged -= UpdateFreqWeightText;
            _subscribedViewModel.AWeighting.BoolLedStateChanged -= UpdateFreqWeightText;
            _subscribedViewModel.CWeighting.BoolLedStateChanged -= UpdateFreqWeightText;
            _subscribedViewModel = null;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SubscribeToViewModel();
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            UnsubscribeFromViewModel();
        }

        /// <summary>
        /// The optional parameters let this method serve both as an LED event handler and as a
        /// direct call.
        /// </summary>
        private void UpdateFenledexText(object sender = null, EventArgs eventArgs = null)
        {
            var viewModel = DataContext as FenledexMeterSmallScreenViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Uncalibrated hides the FENLEDEX label by showing an empty text.
            FenledexTextDisplay.FenledexText = viewModel.Uncalibrated.BoolLedState ? "" : "FENLEDEX";
        }

        private void UpdateFreqWeightText(object sender = null, EventArgs e = null)
        {
            var viewModel = DataContext as FenledexMeterSmallScreenViewModel;
            if (viewModel == null)
            {
                return;
            }

            string weightText;
            // The first lit LED wins in the order A, C, Z. With A and C both lit the text is "A",
            // and with none lit it is "Flat".
            if (viewModel.AWeighting.BoolLedState)
            {
                weightText = "A";
            }
            else if (viewModel.CWeighting.BoolLedState)
            {
                weightText = "C";
            }
            else if (viewModel.ZWeighting.BoolLedState)
            {
                weightText = "Z";
            }
            else
            {
                weightText = "Flat";
            }

            FenledexTextDisplay.FrWeightText = weightText;
        }
    }
}
