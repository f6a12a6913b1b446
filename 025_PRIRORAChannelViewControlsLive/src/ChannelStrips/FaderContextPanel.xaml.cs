/*
 * Recolours the mute and talkback indicators of a fader context panel from the state of a
 * FaderContextPanelViewModel. The panel subscribes to the model's Mute and TalkBack change events,
 * tracks the subscribed model in m_previousModel, and unsubscribes on unload or on a data context
 * change so an old model stops calling into it. Every handler re-reads the current DataContext and
 * sets brushes directly on the named elements. Grey and highlight brushes are looked up from
 * resources once and shared by all instances.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ChannelView.ViewModels.Live.ChannelStrips;
using PRIRORA.ChannelView.Utils;


namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    /// <summary>
    /// Interaction logic for FaderContextPanel.xaml
    /// </summary>
    public partial class FaderContextPanel : UserControl
    {
        #region Variable Creation
        /// <summary>
        /// Shared by every instance and filled by the first constructor that finds the resource;
        /// TryFindResource yields null when nothing is found, so later instances retry, and a
        /// resource that is not a SolidColorBrush makes the cast throw.
        /// </summary>
        static private Brush GRAYED_COLOUR = null;
        static private Brush HIGHLIGHT_TEXT_COLOUR = null;
        /// <summary>
        /// Model whose events are currently subscribed; null means no handlers are attached, which
        /// is what lets subscription happen at most once.
        /// </summary>
        private FaderContextPanelViewModel m_previousModel = null;
        #endregion Variable Creation
        #region Constructor
        public FaderContextPanel()
        {
            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            InitializeComponent();

            // Runs after InitializeComponent so that resources added by this control's XAML can be
            // found.
            if (GRAYED_COLOUR == null)
            {
                GRAYED_COLOUR = (SolidColorBrush)TryFindResource("GrayedTextBrush");
            }

            if (HIGHLIGHT_TEXT_COLOUR == null)
            {
                HIGHLIGHT_TEXT_COLOUR = (SolidColorBrush)TryFindResource("HighlightTextBrush");
            }
        }
        #endregion Constructor
        #region Event Handlers
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // Order matters: the old model must be cleared first because subscribing is skipped
            // while m_previousModel is set. Example: switching from model A to model B detaches
            // A's handlers, sets the field to null, then attaches B's.
            SubstituteControlWithNull();
            SubstituteControlWithValidController();
            // Before the control has loaded, only the subscriptions change; OnLoaded performs the
            // first visual refresh.
            if (IsLoaded)
            {
                UpdateLedState();
                UpdateTalkBackStub();
            }
        }
        private void SubstituteControlWithValidController()
        {
            FaderContextPanelViewModel model = DataContext as FaderContextPanelViewModel;
            // Subscribes only when nothing is held, so calls from both DataContextChanged and
            // OnLoaded attach each handler once; a DataContext of another type leaves no
            // subscriptions.
            if (model != null && m_previousModel == null)
            {
                model.TalkBack.OutputValidityChanged += HandleTalkbackValidChanged;
                model.Mute.BoolStateChanged += m_mute_LedStateChanged;
                model.TalkBack.BoolStateChanged += m_talkback_LedStateChanged;
                m_previousModel = model;
            }
        }
        private void SubstituteControlWithNull()
        {
            if (m_previousModel != null)
            {
                m_previousModel.TalkBack.OutputValidityChanged -= HandleTalkbackValidChanged;
                m_previousModel.Mute.BoolStateChanged -= m_mute_LedStateChanged;
                m_previousModel.TalkBack.BoolStateChanged -= m_talkback_LedStateChanged;
                m_previousModel = null;
            }
        }
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Restores the subscriptions that OnUnloaded removed when the control loads again; if
            // they are already held, this call does nothing.
            SubstituteControlWithValidController();
            UpdateLedState();
            UpdateTalkBackStub();
        }
        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SubstituteControlWithNull();
        }
        /// <summary>
        /// Talkback validity changes and talkback LED changes both redraw only the talkback
        /// indicator; mute changes redraw only the mute indicator.
        /// </summary>
        private void HandleTalkbackValidChanged(object sender, EventArgs e)
        {
            UpdateTalkBackStub();
        }
        private void m_mute_LedStateChanged(object sender, EventArgs e)
        {
            UpdateLedState();
        }
        private void m_talkback_LedStateChanged(object sender, EventArgs e)
        {
            UpdateTalkBackStub();
        }
        #endregion Event Handlers
        #region Private Functions
        /// <summary>
        /// Lit mute shows a cyan fill with highlight text; unlit shows a cyan outline on a
        /// transparent fill; without a matching model the brushes stay as they were.
        /// </summary>
        private void UpdateLedState()
        {
            FaderContextPanelViewModel model = DataContext as FaderContextPanelViewModel;
            if (model != null)
            {
                if (model.Mute.BoolLedState)
                {
                    MuteBorder.BorderBrush = Brushes.LightCyan;
                    MuteBorder.Background = Brushes.Cyan;
                    MuteText.Foreground = HIGHLIGHT_TEXT_COLOUR;
                }
                else
                {
                    MuteBorder.BorderBrush = Brushes.Cyan;
                    MuteBorder.Background = Brushes.Transparent;
                    MuteText.Foreground = Brushes.Cyan;
                }
            }
        }
        private void UpdateTalkBackStub()
        {
            FaderContextPanelViewModel model = DataContext as FaderContextPanelViewModel;
            if (model != null)
            {
                // Validity is checked before the LED, so an output that is not Valid is drawn grey
                // with a transparent fill even while BoolLedState is true.
                if (model.TalkBack.OutputValid == OutputValidity.Valid)
                {
                    TBText.Foreground = Brushes.Cyan;
                    if (model.TalkBack.BoolLedState == true)
                    {
                        TalkBackBorder.BorderBrush = Brushes.LightCyan;
                        TalkBackBorder.Background = Brushes.Cyan;
                        TBStub.Foreground = HIGHLIGHT_TEXT_COLOUR;
                    }
                    else
                    {
                        TalkBackBorder.BorderBrush = Brushes.Cyan;
                        TalkBackBorder.Background = Brushes.Transparent;
                        TBStub.Foreground = Brushes.Cyan;
                    }
                }
                else
                {
                    TBText.Foreground = GRAYED_COLOUR;
                    TalkBackBorder.BorderBrush = GRAYED_COLOUR;
                    TalkBackBorder.Background = Brushes.Transparent;
                    TBStub.Foreground = GRAYED_COLOUR;

                }
            }
        }
        #endregion Private Functions
    }
}
