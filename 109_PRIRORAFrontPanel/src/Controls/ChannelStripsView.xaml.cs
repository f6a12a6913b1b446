/*
 * Hosts the channel strips in `TheStackPanel`, embeds an external meters window, and acts as a
 * selection manager whose only bank is itself. It tracks at most one `Root` view model at a time
 * in `m_subscribedRootViewModel`. It hooks that model's channel-details visibility and path link
 * mode events so the strip height and last selected strip stay in step. A new `DataContext` swaps
 * the subscription, `Unloaded` drops it and `Loaded` restores it. Strip events select strips and
 * open the channel details bay, and hiding the view asks for link mode to be disabled.
 */
using ChannelView.ViewModels.Live.ChannelStrips;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.AssignerLib;
using PRIRORA.ChannelView.Controls.Common;
using PRIRORA.ChannelView.Controls.Live.ChannelStrips;
using PRIRORA.FrontPanel.Data;
using PRIRORA.FrontPanel.Shared.Helper;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Channel;
using PRIRORA.WpfCustomControls;
using WindowHost = PRIRORA.WpfCustomControls.WindowHost;
using StripViewModel = ChannelView.ViewModels.Live.ChannelStrips.StripViewModel;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for ChannelStripsView.xaml
    /// </summary>
    public partial class ChannelStripsView : ISelectionManager, ISelectionBank
    {
        #region Fields
        /// <summary>
        /// Trace source passed to the top-level exception wrapper when the meters window is
        /// attached.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(ChannelStripsView));

        /// <summary>
        /// Set when a strip raises its Selected event and when channel details are opened for a
        /// strip.
        /// </summary>
        private Strip m_currentSelectedStrip;
        /// <summary>
        /// The strip whose view model has `Number == 1`, recorded as strips finish loading.
        /// </summary>
        private Strip DefaultStrip { get; set; }

        /// <summary>
        /// Null in design mode, because it is only created outside the designer.
        /// </summary>
        private readonly AssignerVariable<IntPtr> m_metersPanelHandle;
        /// <summary>
        /// The root whose events are currently hooked, or null when none are; it guards against
        /// subscribing twice and tells unsubscribe which object to detach from.
        /// </summary>
        private Root m_subscribedRootViewModel;
        #endregion

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelStripsView"/> class.
        /// </summary>
        public ChannelStripsView()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            IsVisibleChanged += OnVisibilityChanged;

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // A change in the `MetersPanelHandle` value is routed to the meters window host.
                m_metersPanelHandle = new AssignerVariable<IntPtr>("MetersPanelHandle", AssignerFunctionLocation.Here);
                m_metersPanelHandle.OnValueChanged += MetersPanelHandle_OnValueChanged;

                Singleton<SpillManager>.Instance.Initialise(SpillManager.DefaultScreenNumber, 12);

                GuiStripSelectSwitchManager.Instance.SetBaseFuncs("StripControls", 0, true, SelectSwitchManager.SelectSwitchMode.SingleSelect, AssignerFunctionLocation.ControlSurface);
            }

            // Runs even in design mode, unlike the setup above.
            SelectionManagerExtensions.ConfigureManagedStrips(this);
        }
        #endregion

        #region Methods (21)

        #region Private Methods (18)

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old root must be detached first; otherwise `m_subscribedRootViewModel` would
            // still be set and the subscribe step would skip the new root.
            UnsubscribeFromSubscribedViewModel();

            SubscribeToDataContextIfNotSubscribed();
        }

        private void SubscribeToDataContextIfNotSubscribed()
        {
            var root = DataContext as Root ;
            // Subscribes only when no root is already hooked, so `Loaded` after a DataContext
            // change does not add duplicate handlers.
            if (root != null && m_subscribedRootViewModel == null)
            {
                root.Bay.ChannelDetails.ChannelDetailsVisibleChanged += UpdateStripSize;
                root.Strips.SideBar.PathListLinking.LinkMode.ValueChanged += LinkMode_ValueChanged;
                m_subscribedRootViewModel = root;
                // Both handlers are run once straight away so height and link state match the new
                // root without waiting for its next event.
                UpdateStripSize(this, EventArgs.Empty);
                LinkMode_ValueChanged(this, EventArgs.Empty);
            }
        }

        private void UnsubscribeFromSubscribedViewModel()
        {
            if (m_subscribedRootViewModel != null)
            {
                m_subscribedRootViewModel.Bay.ChannelDetails.ChannelDetailsVisibleChanged -= UpdateStripSize;
                m_subscribedRootViewModel.Strips.SideBar.PathListLinking.LinkMode.ValueChanged -= LinkMode_ValueChanged;
                m_subscribedRootViewModel = null;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SubscribeToDataContextIfNotSubscribed();
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            UnsubscribeFromSubscribedViewModel();
        }

        private void UpdateStripSize(Object obj, EventArgs ev)
        {
            var root = DataContext as Root;
            if (root != null)
            {
                // The panel takes about half its full height while the details bay is shown: 498
                // when details are visible, 997 when they are hidden.
                TheStackPanel.Height = (root.Bay.ChannelDetails.ChannelDetailsVisible) ? 498 : 997 ;
            }
        }

        private void LinkMode_ValueChanged(object sender, EventArgs e)
        {
            var root = DataContext as Root;
            // Turning link mode off clears the remembered last selected strip.
            if (root != null && root.Strips.SideBar.PathListLinking.LinkMode.Value == PathLinkMode.Disabled)
                ((ISelectionManager)this).LastSelectedStrip = null;
        }

        private void MetersPanelHandle_OnValueChanged(string name, IntPtr value)
        {
            // The handle can change off the UI thread; in that case this method re-enters itself
            // synchronously through the dispatcher, takes the first branch there, and attaches the
            // window under the exception wrapper.
            if (CheckAccess())
            {
                TopLevelExceptionHandling.Invoke((() => MetersWindowHost.SetGuestWindow(value)), s_trace);
            }
            else
            {
                Dispatcher.Invoke((() => MetersPanelHandle_OnValueChanged(name, value)));
            }
        }

        private void Strip_Selected(object sender, RoutedEventArgs e)
        {
            PriroraAssert.Assert(sender is Strip);
            m_currentSelectedStrip = (Strip)sender;
        }

        private void Strip_ChanDetailsDisplayNeeded(object sender, RoutedEventArgs e)
        {
            PriroraAssert.Assert(sender is Strip);

            // Uses the strip's view model from the event source; if its selected bar button LED is
            // off, a press is sent so the strip becomes selected before its details are shown.
            var strip = (e.Source as Strip)?.DataContext as StripViewModel;
            if (strip != null && ! strip.SelectedBarButton.BoolLedState)
            {
                strip.SelectedBarButton.SendPress();
            }
            // Details requested from an RalvodorPanel bring the config section into the bay. All
            // other requests bring the channel view section.
            DisplayChannelDetails((Strip)sender, e.OriginalSource is RalvodorPanel);
        }

        private void Strip_Loaded(object sender, RoutedEventArgs e)
        {
            var strip = sender as Strip;
            PriroraAssert.Assert(strip != null);
            var vm = strip.DataContext as StripViewModel;

            if (vm != null && vm.Number == 1)
                DefaultStrip = strip;
        }

        /// <summary>
        /// Does nothing when the details bay is already visible, so a request made while it is open
        /// changes neither the section nor `m_currentSelectedStrip`.
        /// </summary>
        private void DisplayChannelDetails(Strip stripView, bool selectConfigSectionIntoBay = false)
        {
            var root = DataContext as Root;
            if (root != null && !root.Bay.ChannelDetails.ChannelDetailsVisible)
            {
                m_currentSelectedStrip = stripView;
                if (selectConfigSectionIntoBay)
                {
                    root.Strips.BaySectionSelector.SelectConfigSectionIntoBay();
                } else
                {
                    root.Strips.BaySectionSelector.SelectChannelViewSectionIntoBay();
                }
                root.Bay.ChannelDetails.ChannelDetailsVisible = true;
            }
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The meters host follows this view's visibility because the window it hosts is
            // separate from the view.
            MetersWindowHost.Visibility = Visibility;
            // When the screen is no longer visible then switch link mode off
            var root = DataContext as Root;
            PriroraAssert.Assert(root != null);
            // Only a change to hidden (`NewValue` false) requests disabling; becoming visible
            // leaves link mode as it is.
            if (e.NewValue is bool && ! ((bool) e.NewValue))
                root.Strips.SideBar.PathListLinking.LinkMode.RequestSetValue(PathLinkMode.Disabled);
        }
        #endregion Private Methods

        #region Explicit Interface Methods (3)

        /// <summary>
        /// This view is its own single bank, so the sequence yields exactly one item.
        /// </summary>
        IEnumerable<ISelectionBank> ISelectionManager.Banks
        {
            [SuppressMessage("ReSharper", "InconsistentNaming")]
            get
            {
                yield return this;
            }
        }

        ISelectionStrip ISelectionManager.LastSelectedStrip { get; set; }

        IEnumerable<ISelectionStrip> ISelectionBank.Strips
        {
            // Evaluated lazily on each access over the panel's current children, keeping only
            // those that implement `ISelectionStrip`.
            get { return TheStackPanel.Children.OfType<ISelectionStrip>(); }
        }

        #endregion Explicit Interface Methods
        #endregion Methods
    }
}
