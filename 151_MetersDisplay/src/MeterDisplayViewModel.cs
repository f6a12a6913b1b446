/*
 * Represents one meter strip on the meters display: a signal meter capped at six bars, plus LED,
 * switch and link-mode controls. All of these are added as children and later bound to named
 * assigner controls through LoadInScope. A double touch or a double click both lead to
 * ToggleExpanded, which behaves differently for the master strip and for regular strips. A regular
 * strip sends a press on its toggle-expansion switch and takes its Expanded state from the
 * auto-expand LED. The master ignores that LED and flips Expanded locally.
 */
using System;
using System.Windows.Input;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
    public class MeterDisplayViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Index written into the assigner scope in LoadInScope; the parent view model uses 1 to 12
        /// for regular strips and 0 for the master.
        /// </summary>
        private readonly int regular;
        /// <summary>
        /// Selects the expansion behaviour: when true, Expanded is toggled locally and changes of
        /// the auto-expand LED are ignored.
        /// </summary>
        private readonly bool isMaster;
        private bool expanded;

        public MeterDisplayViewModel(int regular, bool isMaster)
        {
            this.regular = regular;
            this.isMaster = isMaster;
            AddChildren(signalMeter = new MeterViewModel(), meterVisibility = new LedAssignerControlViewModel(), meterAutoExpand = new LedAssignerControlViewModel(), channelBarSelect = new LedSwitchAssignerControlViewModel(), toggleExpansion = new LedSwitchAssignerControlViewModel());
            AddChildren(LinkMode = new EnumAssignerControlViewModel<PathLinkMode>(), linkSelect = new LedSwitchAssignerControlViewModel());
            // Caps the meter at m_maxDisplayBars, which is 6.
            TheSignalMeter.MaxDisplayBars = m_maxDisplayBars;
            // Double touch and double click both end in ToggleExpanded, so touch input and mouse
            // input give the same result.
            deriveIfDoubleTouchUpFromTouchUp = new DeriveIfDoubleTouchUpFromTouchUp
            {
                ActionToPerformOnDoubleTouchUp = OnDoubleTouchUp
            };
            DoubleClickCommand = new AttachedCommandBehavior.SimpleCommand {ExecuteDelegate = OnDoubleClick};
            MeterAutoExpand.BoolLedStateChanged += OnMeterAutoExpandStateChanged;
        }

        public MeterViewModel TheSignalMeter => signalMeter;
        private const int m_maxDisplayBars = 6;
        private readonly MeterViewModel signalMeter;
        private readonly LedAssignerControlViewModel meterVisibility;
        public LedAssignerControlViewModel MeterVisibility => meterVisibility;
        private readonly LedAssignerControlViewModel meterAutoExpand;
        public LedAssignerControlViewModel MeterAutoExpand => meterAutoExpand;
        private readonly LedSwitchAssignerControlViewModel channelBarSelect;
        public LedSwitchAssignerControlViewModel ChannelBarSelect => channelBarSelect;
        private readonly LedSwitchAssignerControlViewModel toggleExpansion;
        public LedSwitchAssignerControlViewModel ToggleExpansion => toggleExpansion;

        public EnumAssignerControlViewModel<PathLinkMode> LinkMode
        {
            get => linkMode;
            private set => linkMode = value;
        }

        private EnumAssignerControlViewModel<PathLinkMode> linkMode;
        private readonly LedSwitchAssignerControlViewModel linkSelect;
        public LedSwitchAssignerControlViewModel LinkSelect => linkSelect;
        private readonly DeriveIfDoubleTouchUpFromTouchUp deriveIfDoubleTouchUpFromTouchUp;
        public DeriveIfDoubleTouchUpFromTouchUp DeriveIfDoubleTouchUpFromTouchUp => deriveIfDoubleTouchUpFromTouchUp;

        public bool Expanded
        {
            get => expanded;
            set
            {
                // Returning early on an unchanged value keeps PropertyChanged from firing when
                // nothing changed, for example when the auto-expand LED repeats the state it
                // already had.
                if (value == expanded)
                {
                    return;
                }

                expanded = value;
                OnPropertyChanged(nameof(Expanded));
            }
        }

        /// <summary>
        /// For a regular strip this is the only place in this class where Expanded is set, so a
        /// regular strip follows whatever state MeterAutoExpand reports.
        /// </summary>
        public void OnMeterAutoExpandStateChanged(object sender, EventArgs e)
        {
            if (!isMaster)
            {
                Expanded = MeterAutoExpand.BoolLedState;
            }
        }

        public ICommand DoubleClickCommand { get; }

        public void ToggleExpanded()
        {
            if (!isMaster)
            {
                ToggleExpansion.SendPress();
            }
            else
            {
                Expanded = !Expanded;
            }
        }

        /// <summary>
        /// Sets the scope's Regular to this strip's index, then binds each child control to its
        /// name in a single BuildAssignerControls call. LinkMode and LinkSelect use GlobalControls
        /// names, and the other controls use their property names. The scope is disposed when this
        /// method returns.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            using (assignerScope)
            {
                assignerScope.Regular = regular;
                assignerScope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string> {
                    {TheSignalMeter, "SignalMeter"}, {
                        MeterVisibility, $"{nameof (MeterVisibility)}"}, {MeterAutoExpand, $"{nameof (MeterAutoExpand)}"}, {
                        ChannelBarSelect, $"{nameof(ChannelBarSelect)}"}, {
                        ToggleExpansion, $"{nameof (ToggleExpansion)}"}, {LinkMode, $"GlobalControls.{nameof(LinkMode)}"}, {LinkSelect, "GlobalControls.SelectSwitch"}});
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
