/*
 * Code-behind for the fader event-source settings view. It keeps the regular-selection child
 * control and the gain text box in step with a FaderEventSourceSettings data context, and sends
 * user edits back through that context's SendNewSettings methods. Subscriptions follow the
 * control's lifetime: DataContextChanged swaps them, Loaded subscribes and Unloaded drops them,
 * with m_subscribedDataContext marking whether handlers are attached. Besides the context's
 * PropertyChanged, the view listens to the shared PathNumMapViewer.TheViewer.MapChanged event.
 * Programmatic gain updates set m_gainTextBoxInputIgnore so they are not echoed back as new
 * settings.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.ViewModel.Events;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls.EventManagement.SourceSettings
{
    //========================================================================================================================
    public partial class FaderEventSourceSettingsView : UserControl
    //========================================================================================================================
    {
        //--------------------------------------------------------------------------------------------------------------------
        private FaderEventSourceSettings m_subscribedDataContext;
        /// <summary>
        /// True only while RefreshGainValueFromDataContext writes GainTextBox.Text; setting Text
        /// raises TextChanged at once, and without this flag a value arriving from the model would
        /// be sent straight back as a new trigger gain. m_subscribedDataContext above is the
        /// context the handlers are attached to, and null means none are.
        /// </summary>
        private bool m_gainTextBoxInputIgnore = false;
        //--------------------------------------------------------------------------------------------------------------------

        
        //====================================================================================================================
        public FaderEventSourceSettingsView()
        //--------------------------------------------------------------------------------------------------------------------
        {
            InitializeComponent();
        }

        //--------------------------------------------------------------------------------------------------------------------
        public void RefreshGainValueFromDataContext(double gainValue)
        //--------------------------------------------------------------------------------------------------------------------
        {
            // Invariant culture fixes the decimal point, so -12.5 becomes "-12.5" whatever the
            // system locale, matching the invariant-culture parse in GainTextBox_OnTextChanged.
            m_gainTextBoxInputIgnore = true;
            GainTextBox.Text = gainValue.ToString(CultureInfo.InvariantCulture);
            m_gainTextBoxInputIgnore = false;
        }

        //--------------------------------------------------------------------------------------------------------------------
        private void SubscribeToDataContextIfNotSubscribed()
        //--------------------------------------------------------------------------------------------------------------------
        {
            // The null check on m_subscribedDataContext stops a second subscription when both
            // DataContextChanged and Loaded fire for the same context; a non-fader context
            // subscribes nothing.
            if (DataContext is FaderEventSourceSettings dataContext && m_subscribedDataContext == null)
            {
                dataContext.PropertyChanged += DataContext_OnPropertyChanged;
                // TheViewer is reached through the type, so it is a static shared instance, and
                // this handler keeps the view referenced until UnsubscribeFromDataContextEvents
                // removes it.
                PathNumMapViewer.TheViewer.MapChanged += OnPathNumMapChanged;

                m_subscribedDataContext = dataContext;
                // Both displays are refreshed once from the current values, because
                // PropertyChanged reports only later changes.
                FaderEventSettings.RefreshRegularFromDataContext(dataContext.Regularity, dataContext.Regular);
                
                RefreshGainValueFromDataContext(dataContext.TriggerGainValue);
            }
        }

        //--------------------------------------------------------------------------------------------------------------------
        private void UnsubscribeFromDataContextEvents()
        //--------------------------------------------------------------------------------------------------------------------
        {
            // Removing a handler that is not attached has no effect, so the map handler is removed
            // every time; the context handler is removed from the stored context rather than the
            // current DataContext, which may already be the new one.
            PathNumMapViewer.TheViewer.MapChanged -= OnPathNumMapChanged;
            
            if (m_subscribedDataContext != null)
            {
                m_subscribedDataContext.PropertyChanged -= DataContext_OnPropertyChanged;
                m_subscribedDataContext = null;
            }
        }
        
        //--------------------------------------------------------------------------------------------------------------------
        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        //--------------------------------------------------------------------------------------------------------------------
        {
            // Unsubscribe must run first: subscribing is skipped while m_subscribedDataContext is
            // set, so reversing the order would leave the handlers on the old context.
            UnsubscribeFromDataContextEvents();
            SubscribeToDataContextIfNotSubscribed();
        }
        
        //--------------------------------------------------------------------------------------------------------------------
        void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        //--------------------------------------------------------------------------------------------------------------------
        {
            // Re-subscribes after Unloaded has dropped the handlers, for example when the view is
            // removed and shown again with the same context.
            SubscribeToDataContextIfNotSubscribed();
        }
        
        //--------------------------------------------------------------------------------------------------------------------
        void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        //--------------------------------------------------------------------------------------------------------------------
        {
            UnsubscribeFromDataContextEvents();
        }

        //--------------------------------------------------------------------------------------------------------------------
        private void DataContext_OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        //--------------------------------------------------------------------------------------------------------------------
        {
            // A change to either Regularity or Regular redraws the regular selection,
            // TriggerGainValue goes through the guarded text refresh, and other property names are
            // ignored.
            if (propertyChangedEventArgs.PropertyName.Equals(nameof(FaderEventSourceSettings.Regularity))
                || propertyChangedEventArgs.PropertyName.Equals(nameof(FaderEventSourceSettings.Regular)))
            {
                FaderEventSettings.RefreshRegularFromDataContext(m_subscribedDataContext.Regularity, m_subscribedDataContext.Regular);
            }

            if (propertyChangedEventArgs.PropertyName.Equals(nameof(FaderEventSourceSettings.TriggerGainValue)))
            {
                RefreshGainValueFromDataContext(m_subscribedDataContext.TriggerGainValue);
            }
        }

        //--------------------------------------------------------------------------------------------------------------------
        private void OnPathNumMapChanged(object sender, AssignerRegularityEventArgs e)
        //--------------------------------------------------------------------------------------------------------------------
        {
            // Dispatcher.Invoke runs the refresh on the thread that owns this control and blocks
            // the raising thread until it finishes; the current DataContext is read inside, and
            // only a matching Regularity triggers a refresh.
            Dispatcher.Invoke(() =>
            {
                if (DataContext is FaderEventSourceSettings dataContext)
                {
                    if (dataContext.Regularity == e.Regularity)
                    {
                        FaderEventSettings.RefreshRegularFromDataContext(dataContext.Regularity, dataContext.Regular);
                    }
                }
            });
        }
        
        //--------------------------------------------------------------------------------------------------------------------
        private void GainTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        //--------------------------------------------------------------------------------------------------------------------
        {
            // Skips the echo caused by RefreshGainValueFromDataContext setting the text.
            if (m_gainTextBoxInputIgnore)
                return;

            var dataContext = DataContext as FaderEventSourceSettings;
            var textBox = sender as PriroraTextBox;
            // Every text change is parsed and sent. Text that is not an invariant-culture number
            // such as "-12.5" is not sent. -1.0 is sent only when the sender is not a
            // PriroraTextBox.
            var gainValue = -1.0;
            // Float with AllowThousands accepts a sign, a decimal point, an exponent and group
            // separators, so "1,000.5" gives 1000.5 and "-1e1" gives -10, while an unfinished "-"
            // fails and sends nothing, leaving the setting unchanged while typing.
            if (textBox != null && !double.TryParse(textBox.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out gainValue))
                return;
            // Without a fader context, nothing is sent.
            dataContext?.SendNewSettingsFromNewTriggerGain(gainValue);
        }

        //--------------------------------------------------------------------------------------------------------------------
        private void TriggerAboveButton_OnClick(object sender, RoutedEventArgs e)
        //--------------------------------------------------------------------------------------------------------------------
        {
            var dataContext = DataContext as FaderEventSourceSettings;
            // Sends only when the direction actually changes: clicking Above while
            // TriggerGainAbove is already true sends nothing.
            if (dataContext != null && !dataContext.TriggerGainAbove)
            {
                dataContext.SendNewSettingsFromNewTriggerAbove(true);
            }
        }

        //--------------------------------------------------------------------------------------------------------------------
        private void TriggerBelowButton_OnClick(object sender, RoutedEventArgs e)
        //--------------------------------------------------------------------------------------------------------------------
        {
            var dataContext = DataContext as FaderEventSourceSettings;
            // Mirror of the Above button: a send happens only when TriggerGainAbove is currently
            // true.
            if (dataContext != null && dataContext.TriggerGainAbove)
            {
                dataContext.SendNewSettingsFromNewTriggerAbove(false);
            }
        }

        //--------------------------------------------------------------------------------------------------------------------
        private void IgnoreMuteButton_OnClick(object sender, RoutedEventArgs e)
        //--------------------------------------------------------------------------------------------------------------------
        {
            var dataContext = DataContext as FaderEventSourceSettings;
            if (dataContext != null)
            {
                // No state is checked here; the context method is called on every click.
                dataContext.SendNewSettingsFromTogglingIgnoreMute();
            }
        }
    }
}
