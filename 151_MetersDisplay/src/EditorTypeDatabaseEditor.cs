/*
 * Drives one meter display strip. It owns a signal meter plus LED, switch and link-mode assigner
 * controls, and binds them by name when an AssignerScope is passed to LoadInScope. Expansion state
 * is kept in Expanded, and a double touch-up or a double click both call ToggleExpanded. On the
 * master display the toggle flips Expanded directly. On a regular display it sends a press to the
 * ToggleExpansion switch instead, and Expanded follows MeterAutoExpand's LED state through its
 * change handler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using AttachedCommandBehavior;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
    public class EditorTypeDatabaseEditor : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Strip number written into the scope's Regular before the controls are built; the owner
        /// passes 1 to 12, or 0 for the master.
        /// </summary>
        private readonly int _regular;
        /// <summary>
        /// Chooses how ToggleExpanded and the auto-expand handler behave; see those methods.
        /// </summary>
        private readonly bool _isMaster;
        private bool _expanded;
        /// <summary>
        /// Bar limit handed to TheSignalMeter once, in the constructor.
        /// </summary>
        private const int MaxDisplayBars = 6;
        private readonly MeterViewModel _theSignalMeter;
        private readonly LedAssignerControlViewModel _meterVisibility;
        private readonly LedAssignerControlViewModel _meterAutoExpand;
        private readonly LedSwitchAssignerControlViewModel _channelBarSelect;
        private readonly LedSwitchAssignerControlViewModel _toggleExpansion;
        private EnumAssignerControlViewModel<PathLinkMode> _linkMode;
        private readonly LedSwitchAssignerControlViewModel _linkSelect;
        private readonly DeriveIfDoubleTouchUpFromTouchUp _deriveIfDoubleTouchUpFromTouchUp;
        private readonly ICommand _doubleClickCommand;

        public EditorTypeDatabaseEditor(int regular, bool isMaster)
        {
            _regular = regular;
            _isMaster = isMaster;

            // Children are registered in two calls. LinkMode is set through its private setter
            // inside the second call, so the property and the registered child are the same
            // object.
            AddChildren(
                _theSignalMeter = new MeterViewModel(),
                _meterVisibility = new LedAssignerControlViewModel(),
                _meterAutoExpand = new LedAssignerControlViewModel(),
                _channelBarSelect = new LedSwitchAssignerControlViewModel(),
                _toggleExpansion = new LedSwitchAssignerControlViewModel());

            AddChildren(
                LinkMode = new EnumAssignerControlViewModel<PathLinkMode>(),
                _linkSelect = new LedSwitchAssignerControlViewModel());

            TheSignalMeter.MaxDisplayBars = MaxDisplayBars;

            // The touch path and the click path both end in ToggleExpanded, so a double touch-up
            // and a double click have the same effect.
            _deriveIfDoubleTouchUpFromTouchUp = new DeriveIfDoubleTouchUpFromTouchUp
            {
                ActionToPerformOnDoubleTouchUp = OnDoubleTouchUp
            };

            _doubleClickCommand = new SimpleCommand
            {
                ExecuteDelegate = DoubleClickCommandExecuted
            };

            MeterAutoExpand.BoolStateChanged += MeterAutoExpand_BoolStateChanged;
        }

        public MeterViewModel TheSignalMeter
        {
            get { return _theSignalMeter; }
        }

        public LedAssignerControlViewModel MeterVisibility
        {
            get { return _meterVisibility; }
        }

        public LedAssignerControlViewModel MeterAutoExpand
        {
            get { return _meterAutoExpand; }
        }

        public LedSwitchAssignerControlViewModel ChannelBarSelect
        {
            get { return _channelBarSelect; }
        }

        public LedSwitchAssignerControlViewModel ToggleExpansion
        {
            get { return _toggleExpansion; }
        }

        public EnumAssignerControlViewModel<PathLinkMode> LinkMode
        {
            get { return _linkMode; }
            private set { _linkMode = value; }
        }

        public LedSwitchAssignerControlViewModel LinkSelect
        {
            get { return _linkSelect; }
        }

        public DeriveIfDoubleTouchUpFromTouchUp DeriveIfDoubleTouchUpFromTouchUp
        {
            get { return _deriveIfDoubleTouchUpFromTouchUp; }
        }

        public bool Expanded
        {
            get { return _expanded; }
            set
            {
                // Returning early on an unchanged value stops PropertyChanged from firing when the
                // auto-expand LED reports the same state again.
                if (value == _expanded)
                {
                    return;
                }

                _expanded = value;
                OnPropertyChanged("Expanded");
            }
        }

        public void MeterAutoExpand_BoolStateChanged(object sender, EventArgs e)
        {
            // The master ignores auto-expand and keeps Expanded under local control.
            if (!_isMaster)
            {
                Expanded = MeterAutoExpand.BoolLedState;
            }
        }

        public ICommand DoubleClickCommand
        {
            get { return _doubleClickCommand; }
        }

        public void ToggleExpanded()
        {
            // A regular display forwards a press to ToggleExpansion and returns, so this method
            // never changes Expanded on a regular display.
            if (!_isMaster)
            {
                ToggleExpansion.SendPress();
                return;
            }
            Expanded = !Expanded;
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            using (assignerScope)
            {
                // Regular is set before building so every control below is bound for this
                // display's strip number; for example, the third display gets 3.
                assignerScope.Regular = _regular;

                // Each key is bound to the control name on its right. The last two use
                // GlobalControls names rather than the per-display names.
                assignerScope.BuildAssignerControls(
                    new Dictionary<IBuildsAssignerControl, string>()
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

        private void OnDoubleTouchUp()
        {
            ToggleExpanded();
        }

        private void DoubleClickCommandExecuted(object parameter)
        {
            ToggleExpanded();
        }
    }
}
