/*
 * Shows the icon for one event source or destination. It builds a PNG file name from the module's
 * type and its Active and Selected states, then binds the image to that name. One field records
 * which module's SettingsChanged and TypeChanged events are subscribed, so only one module is
 * subscribed at a time. That subscription is dropped on unload and before a data context change,
 * then made again. Each of those events, and each change to Selected or Active, reruns UpdateIcon,
 * which clears the image when the context yields no name.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PRIRORA.GUIUtils.Images;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Events;

namespace PRIRORA.FrontPanel.Controls.EventManagement
{
    public partial class EventModuleIconView : UserControl
    {
        /// <summary>
        /// Changing either Selected or Active rebuilds the icon at once, because the file name
        /// encodes both.
        /// </summary>
        public static readonly DependencyProperty SelectedProperty =
            DependencyProperty.Register("Selected", typeof(bool), typeof(EventModuleIconView),
                new PropertyMetadata(false, (o, a) => ((EventModuleIconView)o).UpdateIcon()));

        public static readonly DependencyProperty ActiveProperty =
            DependencyProperty.Register("Active", typeof(bool), typeof(EventModuleIconView),
                new PropertyMetadata(false, (o, a) => ((EventModuleIconView)o).UpdateIcon()));

        /// <summary>
        /// Maps each source type to the base of its image file name.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<EventSourceType, string> m_dictionaryImagePathsByEventSourceType = new System.Collections.Generic.Dictionary<EventSourceType, string>
        {
            { EventSourceType.Auto, "Auto" },
            { EventSourceType.GPIO, "GPIO" },
            { EventSourceType.Midi, "Midi" },
            { EventSourceType.Function, "Function" },
            { EventSourceType.UserKey, "UserKey" },
            { EventSourceType.FaderOpen, "FaderOpen" },
            { EventSourceType.FaderClose, "FaderClose" },
            { EventSourceType.Fader, "Fader" },
        };

        /// <summary>
        /// This is the destination counterpart of the map above. Its names never get the _on
        /// suffix, because only sources show the Active state.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<EventDestinationType, string> m_dictionaryImagePathsByEventDestinationType = new System.Collections.Generic.Dictionary<EventDestinationType, string>
        {
            { EventDestinationType.Auto, "Auto" },
            { EventDestinationType.GPIO, "GPIO" },
            { EventDestinationType.Midi, "Midi" },
            { EventDestinationType.Function, "Function" },
            { EventDestinationType.UserKey, "UserKey" },
            { EventDestinationType.AFV, "AFV" },
            { EventDestinationType.Fader, "Fader" }
        };

        /// <summary>
        /// Holds the module whose events are currently subscribed, or null. It is kept so the
        /// handlers can be removed from that same instance even after DataContext has moved on.
        /// </summary>
        private EventModule subscribedDataContext;

        public EventModuleIconView() => InitializeComponent();

        public bool Selected
        {
            get => (bool)GetValue(SelectedProperty);
            set => SetValue(SelectedProperty, value);
        }

        public bool Active
        {
            get => (bool)GetValue(ActiveProperty);
            set => SetValue(ActiveProperty, value);
        }

        private void SubscribeToDataContextIfNotSubscribed()
        {
            // The null check stops a second Loaded or a repeated call from adding the handlers
            // twice. A context that is not an EventModule subscribes to nothing.
            if (DataContext is EventModule dataContext && subscribedDataContext == null)
            {
                dataContext.SettingsChanged += EventModule_PropertyChanged;
                if (dataContext is EventModule<EventSourceType> sourceDataContext)
                    sourceDataContext.TypeChanged += EventModule_PropertyChanged;

                if (dataContext is EventModule<EventDestinationType> destDataContext)
                    destDataContext.TypeChanged += EventModule_PropertyChanged;

                subscribedDataContext = dataContext;
            }

            // This runs even when nothing was subscribed, so a cleared or unsupported context
            // clears the image.
            UpdateIcon();
        }

        private void UnsubscribeFromDataContextEvents()
        {
            if (subscribedDataContext != null)
            {
                subscribedDataContext.SettingsChanged -= EventModule_PropertyChanged;
                if (subscribedDataContext is EventModule<EventSourceType> sourceListViewModel)
                    sourceListViewModel.TypeChanged -= EventModule_PropertyChanged;

                if (subscribedDataContext is EventModule<EventDestinationType> destListViewModel)
                    destListViewModel.TypeChanged -= EventModule_PropertyChanged;

                subscribedDataContext = null;
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This must run first, because the subscribe step skips while an old module is still
            // recorded. Without it the old module would keep driving the icon and the new one
            // would never be subscribed.
            UnsubscribeFromDataContextEvents();
            SubscribeToDataContextIfNotSubscribed();
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs) => SubscribeToDataContextIfNotSubscribed();

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs) => UnsubscribeFromDataContextEvents();

        private void EventModule_PropertyChanged(object sender, EventArgs e) => UpdateIcon();

        private void UpdateIcon()
        {
            StringBuilder imageFileNameBuilder = new StringBuilder();
            // The lookups pass string.Empty as the fallback, so a type that is not mapped adds
            // nothing and leads to the else branch below.
            if (DataContext is EventSource sourceDataContext)
            {
                imageFileNameBuilder.Append(m_dictionaryImagePathsByEventSourceType.TryGetValueOrDefault(
                    sourceDataContext.Type, string.Empty));
            }

            if (DataContext is EventDestination destDataContext)
            {
                imageFileNameBuilder.Append(m_dictionaryImagePathsByEventDestinationType.TryGetValueOrDefault(
                    destDataContext.Type, string.Empty));
            }

            if (imageFileNameBuilder.Length > 0)
            {
                // Example: a Fader source that is Active but not Selected gives Fader_on0.png, and
                // a selected AFV destination gives AFV1.png.
                if (Active && DataContext is EventSource)
                    imageFileNameBuilder.Append("_on");

                imageFileNameBuilder.Append(Selected ? "1" : "0");
                imageFileNameBuilder.Append(".png");
                // BitmapImageConverter turns the file name into an image in the PriroraControls
                // category, instead of the image being loaded here.
                Binding imageSourceBinding = new Binding
                {
                    Source = imageFileNameBuilder.ToString(),
                    Converter = BitmapImageConverter.Instance,
                    ConverterParameter = BitmapImageCache.ImageCategory.PriroraControls
                };

                IconImage.SetBinding(Image.SourceProperty, imageSourceBinding);
            }
            else
            {
                IconImage.Source = null;
            }
        }
    }
}
