/*
 * View model for one meter panel: a signal meter capped at six bars, LED controls for visibility
 * and auto-expand, switches for bar select, expansion toggle and link select, and a link-mode
 * selector. LoadInScope binds all of these to assigner names, with the scope's Regular set to the
 * panel number. Double click and double touch-up both lead to ToggleExpanded. A regular panel
 * sends a press on ToggleExpansion and follows the auto-expand LED for its Expanded state. The
 * master flips Expanded locally and ignores auto-expand.
 */
using System.Collections.Generic;
using System.Windows.Input;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;


namespace MetersDisplay
{
    public class DriveDirectoryManager : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Written into scope.Regular by LoadInScope; DeploymentConverterDirectoryManager creates
        /// panels with 0 for the master and 1 to 12 for the rest.
        /// </summary>
        private readonly int m_number;
        private readonly bool m_isMaster;
        private bool m_expanded;
        /// <summary>
        /// Applied once in the constructor as the meter's bar limit.
        /// </summary>
        private const int m_maxDisplayBars = 6;

        private readonly MeterViewModel m_signalMeter;
        private readonly LedAssignerControlViewModel m_meterVisibility;
        private readonly LedAssignerControlViewModel m_meterAutoExpand;
        private readonly LedSwitchAssignerControlViewModel m_channelBarSelect;
        private readonly LedSwitchAssignerControlViewModel m_toggleExpansion;
        private EnumAssignerControlViewModel<PathLinkMode> m_linkMode;
        private readonly LedSwitchAssignerControlViewModel m_linkSelect;
        private readonly DeriveIfDoubleTouchUpFromTouchUp m_deriveIfDoubleTouchUpFromTouchUp;

        public DriveDirectoryManager(int number, bool isMaster)
        {
            m_number = number;
            m_isMaster = isMaster;

            AddChildren(m_signalMeter = new MeterViewModel(),
                m_meterVisibility = new LedAssignerControlViewModel(),
                m_meterAutoExpand = new LedAssignerControlViewModel(),
                m_channelBarSelect = new LedSwitchAssignerControlViewModel(),
                m_toggleExpansion = new LedSwitchAssignerControlViewModel());
            AddChildren(LinkMode = new EnumAssignerControlViewModel<PathLinkMode>(),
                m_linkSelect = new LedSwitchAssignerControlViewModel());

            TheSignalMeter.MaxDisplayBars = m_maxDisplayBars;

            // The touch path and the mouse DoubleClickCommand below both end in ToggleExpanded, so
            // touch and mouse behave the same.
            m_deriveIfDoubleTouchUpFromTouchUp = new DeriveIfDoubleTouchUpFromTouchUp { ActionToPerformOnDoubleTouchUp = OnDoubleTouchUp };

            DoubleClickCommand = new AttachedCommandBehavior.SimpleCommand { ExecuteDelegate = OnDoubleClick };

            // Only the auto-expand LED drives Expanded; no handler for MeterVisibility state is
            // attached here.
            MeterAutoExpand.BoolStateChanged += OnMeterAutoExpandChanged;
        }

        public MeterViewModel TheSignalMeter
        {
            get { return m_signalMeter; }
        }

        public LedAssignerControlViewModel MeterVisibility
        {
            get { return m_meterVisibility; }
        }

        public LedAssignerControlViewModel MeterAutoExpand
        {
            get { return m_meterAutoExpand; }
        }

        public LedSwitchAssignerControlViewModel ChannelBarSelect
        {
            get { return m_channelBarSelect; }
        }

        public LedSwitchAssignerControlViewModel ToggleExpansion
        {
            get { return m_toggleExpansion; }
        }

        public EnumAssignerControlViewModel<PathLinkMode> LinkMode
        {
            get { return m_linkMode; }
            private set { m_linkMode = value; }
        }

        public LedSwitchAssignerControlViewModel LinkSelect
        {
            get { return m_linkSelect; }
        }

        public DeriveIfDoubleTouchUpFromTouchUp DeriveIfDoubleTouchUpFromTouchUp
        {
            get { return m_deriveIfDoubleTouchUpFromTouchUp; }
        }

        public bool Expanded
        {
            get { return m_expanded; }
            set
            {
                // Returning early on an equal value means PropertyChanged is raised only for a
                // real change.
                if (value == m_expanded) return;

                m_expanded = value;
                OnPropertyChanged("Expanded");
            }
        }

        public void OnMeterAutoExpandChanged(object sender, System.EventArgs e)
        {
            // The master's Expanded does not follow the auto-expand LED; it changes only through
            // ToggleExpanded or the setter.
            if (!m_isMaster)
            {
                Expanded = MeterAutoExpand.BoolLedState;
            }
        }

        public ICommand DoubleClickCommand { get; }

        public void ToggleExpanded()
        {
            if (!m_isMaster)
            {
                // Expanded is not changed here. Within this class, a regular panel's Expanded is
                // otherwise set only by OnMeterAutoExpandChanged or the public setter.
                ToggleExpansion.SendPress();
                return;
            }

            Expanded = !Expanded;
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The using disposes the caller's scope once these controls are built, so the scope
            // ends inside this call.
            using (assignerScope)
            {
                // Set before building so every control in the dictionary gets this panel's number.
                // For example, panel 3 builds all seven controls with Regular 3.
                assignerScope.Regular = m_number;

                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {TheSignalMeter,"SignalMeter"},
                    {MeterVisibility,"MeterVisibility"},
                    {MeterAutoExpand,"MeterAutoExpand"},
                    {ChannelBarSelect,"ChannelBarSelect"},
                    {ToggleExpansion,"ToggleExpansion"},
                    {LinkMode,"GlobalControls.LinkMode"},
                    {LinkSelect,"GlobalControls.SelectSwitch"},
                });
            }
        }

        private void OnDoubleTouchUp()
        {
            ToggleExpanded();
        }

        private void OnDoubleClick(object parameter)
        {
            ToggleExpanded();
        }
    }
}
