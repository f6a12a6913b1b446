/*
 * Keeps a fader destination-settings view in sync with its FaderEventDestinationSettings view
 * model. While loaded, it subscribes to the model's PropertyChanged and to the shared path-number
 * map's MapChanged, and pushes regularity and gain into child controls. User edits flow back
 * through the model's SendNewSettings methods, from option-button clicks and parsed gain text.
 * Subscription starts on load or data-context change and is dropped on unload or before each
 * data-context change. A flag stops the gain TextChanged handler from echoing the view's own text
 * writes back to the model.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.FrontPanel.Controls.EventManagement.ModuleSettings;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.ViewModel.Events;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls.EventManagement.DestinationSettings
{
    public partial class FaderEventDestinationSettingsView : UserControl
    {
        /// <summary>
        /// The model handlers are attached to; non-null means subscribed, which blocks a second
        /// subscription.
        /// </summary>
        private FaderEventDestinationSettings m_subscribedDataContext = null;
        /// <summary>
        /// True only while RefreshGainValueFromDataContext writes the text box, so
        /// GainTextBox_OnTextChanged ignores that programmatic change.
        /// </summary>
        private bool m_gainTextBoxInputIgnore = false;
        public FaderEventDestinationSettingsView()
        {
            InitializeComponent();
        }

        public void RefreshGainValueFromDataContext(double gainValue)
        {
            m_gainTextBoxInputIgnore = true;
            // Invariant culture writes a dot decimal, matching the invariant parse in
            // GainTextBox_OnTextChanged; 1.5 becomes "1.5".
            GainTextBox.Text = gainValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
            m_gainTextBoxInputIgnore = false;
        }

        private void OptionButton_OnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as FaderEventDestinationSettings;
            var button = sender as PriroraButton;
            if (viewModel != null && button != null)
            {
                // The clicked button's DataContext is the chosen option; the cast throws if it is
                // not a FaderDestinationOption.
                viewModel.SendNewSettingsFromNewOption((FaderDestinationOption)button.DataContext);
            }
        }

        private void SubscribeToDataContextIfNotSubscribed()
        {
            var dataContext = DataContext as FaderEventDestinationSettings;
            // Subscribes only when nothing is subscribed yet, so calls from both OnLoaded and
            // OnDataContextChanged attach handlers once.
            if (dataContext != null && m_subscribedDataContext == null)
            {
                dataContext.PropertyChanged += DataContext_OnPropertyChanged;
                PathNumMapViewer.TheViewer.MapChanged += OnPathNumMapChanged;
                    
                m_subscribedDataContext = dataContext;

                // Initial refresh so the controls show current values without waiting for a
                // property change.
                FaderEventSettings.RefreshRegularFromDataContext(dataContext.Regularity, dataContext.Regular);
                RefreshGainValueFromDataContext(dataContext.GainValue);
            }
        }

        private void UnsubscribeFromDataContextEvents()
        {
            // Removed unconditionally; removing a delegate that was never added has no effect.
            PathNumMapViewer.TheViewer.MapChanged -= OnPathNumMapChanged;
            if (m_subscribedDataContext != null)
            {
                m_subscribedDataContext.PropertyChanged -= DataContext_OnPropertyChanged;
                m_subscribedDataContext = null;
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detach from the old model first; otherwise m_subscribedDataContext stays set and the
            // new model would never be subscribed.
            UnsubscribeFromDataContextEvents();
            SubscribeToDataContextIfNotSubscribed();
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SubscribeToDataContextIfNotSubscribed();
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            UnsubscribeFromDataContextEvents();
        }

        private void DataContext_OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Either property triggers the same refresh, since the child control takes both values
            // together.
            if (propertyChangedEventArgs.PropertyName.Equals("Regularity") || propertyChangedEventArgs.PropertyName.Equals("Regular"))
            {
                FaderEventSettings.RefreshRegularFromDataContext(m_subscribedDataContext.Regularity, m_subscribedDataContext.Regular);
            }
            if (propertyChangedEventArgs.PropertyName.Equals("GainValue"))
            {
                RefreshGainValueFromDataContext(m_subscribedDataContext.GainValue);
            }
        }

        private void OnPathNumMapChanged(object sender, AssignerRegularityEventArgs e)
        {
            // Invoke runs the refresh synchronously on this control's UI thread, whatever thread
            // raised the map change.
            Dispatcher.Invoke(() =>
                              {
                                  var dataContext = DataContext as FaderEventDestinationSettings;
                                  // Refreshes only when the changed map's regularity matches the
                                  // one this destination uses.
                                  if (dataContext != null && dataContext.Regularity == e.Regularity)
                                  {
                                      FaderEventSettings.RefreshRegularFromDataContext(dataContext.Regularity, dataContext.Regular);
                                  }
                              });
        }

        private void GainTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (m_gainTextBoxInputIgnore)
            {
                return;
            }

            var viewModel = DataContext as FaderEventDestinationSettings;
            var textBox = sender as PriroraTextBox;
            double newGain = -1;
            // Unparseable text returns without sending, e.g. "abc" or a half-typed "-"; "1,000.5"
            // parses to 1000.5 because of AllowThousands.
            if (textBox != null && !Double.TryParse(textBox.Text, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out newGain))
            {
                return;
            }
            if (viewModel != null)
            {
                viewModel.SendNewSettingsFromNewGain(newGain);
            }
        }
    }
}
