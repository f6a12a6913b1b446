/*
 * Hosts the focused device details and keeps two read-only flags, ChannelSwitchesEnabled and
 * GpioAvailable, in step with LED-state view models on the device. Subscriptions are chained in
 * three levels. The top level is the DanteFocusViewModel from DataContext, watched for
 * FocusedDevice changes. Below it is that FocusedDevice, watched for ActualDeviceViewModelChanged.
 * The bottom level is its ActualDeviceViewModel, whose channel switch and GPIO fitted states set
 * the flags. Each unsubscribe step first tears down the level below it, and Loaded, Unloaded and
 * DataContextChanged drive the top level.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.SetupMenu.ViewModels.Live;
using PRIRORA.SolraLor.ViewModels.Remotes;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.WpfCustomControls;
using CollectionViewSource = System.Windows.Data.CollectionViewSource;
using FilterEventArgs = System.Windows.Data.FilterEventArgs;
using DependencyPropertyChangedEventArgs = System.Windows.DependencyPropertyChangedEventArgs;

namespace PRIRORA.FrontPanel.IOSetup.DanteDetails
{
    public partial class FocusedDetailsPanel : FocusedContextControl
    {
        #region DependencyProperties

        /// <summary>
        /// Flipped by ToggleOverlay_OnClick and reset to false whenever the focused device changes.
        /// </summary>
        public static readonly DependencyProperty ShowFocusedOverlayProperty =
            DependencyProperty.Register("ShowFocusedOverlay", typeof (bool), typeof (FocusedDetailsPanel), new PropertyMetadata(false));

        /// <summary>
        /// Read-only to bindings. Values are set only through the private setters, which use the
        /// key.
        /// </summary>
        public static readonly DependencyPropertyKey ChannelSwitchesEnabledPropertyKey = DependencyProperty.RegisterReadOnly(
            "ChannelSwitchesEnabled", typeof (bool), typeof (FocusedDetailsPanel), new PropertyMetadata(false));

        public static readonly DependencyPropertyKey GpioAvailablePropertyKey =
            DependencyProperty.RegisterReadOnly("GpioAvailable", typeof (bool), typeof (FocusedDetailsPanel), new PropertyMetadata(false));

        #endregion

        #region Private Members

        /// <summary>
        /// The exact objects that handlers are attached to at each level, kept so the same objects
        /// can be detached later. Null means no subscription at that level.
        /// </summary>
        private DanteFocusViewModel m_subscribedMainViewModel;
        private RemoteDeviceViewModel m_subscribedDeviceViewModel;
        private ViewModel m_subscribedActualDeviceViewModel;

        #endregion

        public FocusedDetailsPanel()
        {
            InitializeComponent();

            // Setup is the starting tab and also the fallback when the selected tab becomes
            // hidden.
            SetupTabItem.IsSelected = true;
        }

        #region Dependency property exposed

        public bool ShowFocusedOverlay
        {
            get { return (bool) GetValue(ShowFocusedOverlayProperty); }
            set { SetValue(ShowFocusedOverlayProperty, value); }
        }

        public bool ChannelSwitchesEnabled
        {
            get { return (bool) GetValue(ChannelSwitchesEnabledPropertyKey.DependencyProperty); }
            private set { SetValue(ChannelSwitchesEnabledPropertyKey, value); }
        }

        public bool GpioAvailable
        {
            get { return (bool) GetValue(GpioAvailablePropertyKey.DependencyProperty); }
            private set { SetValue(GpioAvailablePropertyKey, value); }
        }

        #endregion

        #region Subscription Management

        /// <summary>
        /// The null check on m_subscribedMainViewModel stops a second handler from being attached
        /// when Loaded follows DataContextChanged.
        /// </summary>
        private void SubscribeToDataContextIfNotSubscribed()
        {
            DanteFocusViewModel viewModel = DataContext as DanteFocusViewModel;
            if (viewModel != null && m_subscribedMainViewModel == null)
            {
                viewModel.PropertyChanged += ViewModel_PropertyChanged;
                m_subscribedMainViewModel = viewModel;
                SubscribeToFocusedDevice();
            }
        }

        /// <summary>
        /// Reads the current states before attaching handlers, so the flags are correct even if no
        /// change event ever fires. An actual device without IHasChannelSwitches or IHasGpio leaves
        /// the matching flag false. For example, a fitted GPIO gives GpioAvailable true, and a
        /// later fitted-state change to false drops it to false.
        /// </summary>
        private void SubscribeToActualDevice()
        {
            if (m_subscribedActualDeviceViewModel != null)
            {
                UnsubscribeFromActualDevice();
            }

            var actualVm =  m_subscribedDeviceViewModel?.ActualDeviceViewModel;

            LedAssignerControlViewModel channelSwitches = (actualVm as IHasChannelSwitches)?.ChannelSwitchesEnabled;

            IGpioVm gpio = (actualVm as IHasGpio)?.Gpio;

            ChannelSwitchesEnabled = channelSwitches?.BoolLedState ?? false;

            if (channelSwitches != null)
            {
                channelSwitches.BoolStateChanged += ChannelSwitches_OnStateChanged;
            }

            GpioAvailable = gpio?.Fitted.BoolLedState ?? false;

            if (gpio != null)
            {
                gpio.Fitted.BoolLedStateChanged += Gpio_OnFittedStateChanged;
            }

            m_subscribedActualDeviceViewModel = actualVm;

        }

        /// <summary>
        /// Detaches from the stored object, which is the one the handlers were added to, even if
        /// the device now reports a different actual view model. Both flags go back to false.
        /// </summary>
        private void UnsubscribeFromActualDevice()
        {
            ViewModel viewModel = m_subscribedActualDeviceViewModel;
            
            LedAssignerControlViewModel channelSwitches = (viewModel as IHasChannelSwitches)?.ChannelSwitchesEnabled;

            IGpioVm gpio = (viewModel as IHasGpio)?.Gpio;

            ChannelSwitchesEnabled = false;

            if (channelSwitches != null)
            {
                channelSwitches.BoolStateChanged -= ChannelSwitches_OnStateChanged;
            }

            GpioAvailable = false;

            if (gpio != null)
            {
                gpio.Fitted.BoolLedStateChanged -= Gpio_OnFittedStateChanged;
            }

            m_subscribedActualDeviceViewModel = null;
        }

        /// <summary>
        /// Rebuilds the bottom level when the focused device swaps its actual view model.
        /// </summary>
        private void SubscribedDeviceViewModel_OnActualDeviceViewModelChanged(object sender, EventArgs e)
        {
            UnsubscribeFromActualDevice();
            SubscribeToActualDevice();
        }

        /// <summary>
        /// Runs on the first subscription and on each FocusedDevice change. A null FocusedDevice
        /// leaves both lower levels unsubscribed.
        /// </summary>
        private void SubscribeToFocusedDevice()
        {
            if (m_subscribedDeviceViewModel != null)
            {
                UnsubscribeFromFocusedDevice();
            }

            m_subscribedDeviceViewModel = m_subscribedMainViewModel?.FocusedDevice;

            if (m_subscribedDeviceViewModel != null)
            {
                m_subscribedDeviceViewModel.ActualDeviceViewModelChanged += SubscribedDeviceViewModel_OnActualDeviceViewModelChanged;
                SubscribeToActualDevice();
            }
        }

        private void UnsubscribeFromFocusedDevice()
        {
            UnsubscribeFromActualDevice();

            if (m_subscribedDeviceViewModel != null)
            {
                m_subscribedDeviceViewModel.ActualDeviceViewModelChanged -= SubscribedDeviceViewModel_OnActualDeviceViewModelChanged;
                m_subscribedDeviceViewModel = null;
            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Reacts only to FocusedDevice. The overlay is hidden so a newly focused device opens
        /// without it.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("FocusedDevice"))
            {
                ShowFocusedOverlay = false;

                SubscribeToFocusedDevice();
            }
        }

        private void ChannelSwitches_OnStateChanged(object sender, EventArgs eventArgs)
        {
            // A sender that is not a LedAssignerControlViewModel yields false; the GPIO handler
            // below does the same.
            ChannelSwitchesEnabled = (sender as LedAssignerControlViewModel)?.BoolLedState ?? false;
        }

        private void Gpio_OnFittedStateChanged(object sender, EventArgs eventArgs)
        {
            GpioAvailable = (sender as LedAssignerControlViewModel)?.BoolLedState ?? false;
        }

        /// <summary>
        /// Tears down bottom-up, from actual device to focused device to main view model, so no
        /// lower-level handler is left attached.
        /// </summary>
        private void UnsubscribeFromViewModel()
        {
            UnsubscribeFromFocusedDevice();

            if (m_subscribedMainViewModel != null)
            {
                m_subscribedMainViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                m_subscribedMainViewModel = null;
            }
        }

        #endregion

        #region XAML Event Handling

        private void FocusedDetailsControl_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Drops everything attached to the old context before attaching to the new one, so the
            // old view models stop updating the flags.
            UnsubscribeFromViewModel();
            SubscribeToDataContextIfNotSubscribed();

            FocusedDataContext = null;
        }

        private void FocusedDetailsControl_OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SubscribeToDataContextIfNotSubscribed();
        }

        /// <summary>
        /// Detaching here stops the view models' events from holding references to this control
        /// while it is unloaded; Loaded attaches again.
        /// </summary>
        private void FocusedDetailsControl_OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            UnsubscribeFromViewModel();
        }

        private void ToggleOverlay_OnClick(object sender, EventArgs eventArgs)
        {
            ShowFocusedOverlay = !ShowFocusedOverlay;
        }

        private void TabItem_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TabItem tabItem = sender as TabItem;

            // If the selected tab becomes hidden, selection moves to Setup so the panel is not
            // left on a hidden tab.
            if ( tabItem != null && tabItem.IsSelected && !tabItem.IsVisible)
            {
                SetupTabItem.IsSelected = true;
            }
        }

        /// <summary>
        /// Items that are not IChannelPairVm keep their current Accepted value, which defaults to
        /// true. Pairs are shown only when Enabled, so a disabled pair is filtered out of the view.
        /// </summary>
        private void RensaviaPairs_OnFilter(object sender, FilterEventArgs e)
        {
            if (!(e.Item is IChannelPairVm pair))
            {
                return;
            }

            e.Accepted = pair.Enabled;
        }

        #endregion
    }
}
