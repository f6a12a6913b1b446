/*
 * Holds the view model for one meter bank: the constructor creates the child assigner controls,
 * caps the meter at six bars, and routes both double-touch and double-click to FlipExpansionMode.
 * How Expanded changes depends on the onCardMeters flag. When it is true, a flip toggles Expanded
 * locally. When it is false, a flip only sends a press to ToggleExpansion, and Expanded instead
 * copies the MeterAutoExpand LED each time that LED's state changes. LoadInScope binds every child
 * to a named control in the given scope, using the bank as the scope's Regular value.
 */
using System.Collections.Generic;
using System.Windows.Input;
using AttachedCommandBehavior;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.ScreenBroadcast;

namespace MetersDisplay
{
    public class DialogListEditorSerializer : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Bank number that LoadInScope writes into the scope's Regular property before the
        /// controls are built.
        /// </summary>
        private readonly int m_bank;
        /// <summary>
        /// Chooses who owns Expanded: true means this object toggles it, false means the
        /// MeterAutoExpand LED drives it.
        /// </summary>
        private readonly bool m_onCardMeters;
        /// <summary>
        /// Starts false, so every display begins collapsed until a flip or an LED change.
        /// </summary>
        private bool m_expanded;
        private const int m_maxDisplayBars = 6;

        public DialogListEditorSerializer(int bank, bool onCardMeters)
        {
            m_bank = bank;
            m_onCardMeters = onCardMeters;

            AddChildren(TheSignalMeter = new MeterViewModel(),
                MeterVisibility = new LedAssignerControlViewModel(),
                MeterAutoExpand = new LedAssignerControlViewModel(),
                ChannelBarSelect = new LedSwitchAssignerControlViewModel(),
                ToggleExpansion = new LedSwitchAssignerControlViewModel());

            AddChildren(LinkMode = new EnumAssignerControlViewModel<PathLinkMode>(),
                LinkSelect = new LedSwitchAssignerControlViewModel());

            // The constant of 6 limits how many bars the signal meter shows.
            TheSignalMeter.MaxDisplayBars = m_maxDisplayBars;

            // Gives a double touch the same effect as a double click, since both end in
            // FlipExpansionMode.
            DeriveIfDoubleTouchUpFromTouchUp = new DeriveIfDoubleTouchUpFromTouchUp
            {
                ActionToPerformOnDoubleTouchUp = FlipExpansionMode
            };

            DoubleClickCommand = new SimpleCommand {ExecuteDelegate = OnDoubleClick};
            // Subscribed for every instance, but OnLedStateChanged returns at once when
            // m_onCardMeters is true.
            MeterAutoExpand.BoolStateChanged += OnLedStateChanged;
        }

        public MeterViewModel TheSignalMeter { get; }

        public LedAssignerControlViewModel MeterVisibility { get; }

        public LedAssignerControlViewModel MeterAutoExpand { get; }

        public LedSwitchAssignerControlViewModel ChannelBarSelect { get; }

        public LedSwitchAssignerControlViewModel ToggleExpansion { get; }

        public EnumAssignerControlViewModel<PathLinkMode> LinkMode { get; }
        public LedSwitchAssignerControlViewModel LinkSelect { get; }
        public DeriveIfDoubleTouchUpFromTouchUp DeriveIfDoubleTouchUpFromTouchUp { get; }

        public bool Expanded
        {
            get { return m_expanded; }
            set
            {
                // Setting the current value again raises no PropertyChanged, so bindings only see
                // real transitions.
                if (value == m_expanded)
                    return;

                m_expanded = value;
                OnPropertyChanged("Expanded");
            }
        }

        public void OnLedStateChanged(object sender, System.EventArgs e)
        {
            // On-card meters keep their own expansion state, so LED changes must not overwrite it.
            if (m_onCardMeters)
                return;

            // Copies the LED state: a true LED expands the display and a false LED collapses it.
            Expanded = MeterAutoExpand.BoolLedState;
        }

        public ICommand DoubleClickCommand { get; }

        // Called by AttachedCommand when a command is invoked
        private void OnDoubleClick(object parameter)
        {
            FlipExpansionMode();
        }

        public void FlipExpansionMode()
        {
            // Here Expanded is not touched directly; it changes only if the press later alters the
            // MeterAutoExpand LED.
            if (!m_onCardMeters)
            {
                // Toggle the actual button
                ToggleExpansion.SendPress();
                return;
            }

            Expanded = !Expanded;
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            using (assignerScope)
            {
                // Set before BuildAssignerControls so that each control is built for this bank's
                // instance.
                assignerScope.Regular = m_bank;

                // Maps each child to its control name; the two GlobalControls names bind the link
                // mode and select switch.
                assignerScope.BuildAssignerControls(
                    new Dictionary<IBuildsAssignerControl, string>
                    {
                        {TheSignalMeter, "SignalMeter"},
                        {MeterVisibility, "MeterVisibility"},
                        {MeterAutoExpand, "MeterAutoExpand"},
                        {ChannelBarSelect, "ChannelBarSelect"},
                        {ToggleExpansion, "ToggleExpansion"},
                        {LinkMode, "GlobalControls.LinkMode"},
                        {LinkSelect, "GlobalControls.SelectSwitch"}
                    });
            }
        }
    }
}
