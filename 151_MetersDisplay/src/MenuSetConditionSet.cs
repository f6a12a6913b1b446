/*
 * View model for one meter display: a signal meter capped at six bars, plus LED, switch and
 * link-mode controls, all built against an assigner scope in LoadInScope. Two paths drive
 * expansion: changes to the auto-expand LED are copied into Expanded, and a double-click or double
 * touch-up calls SearchLineAndPublishAssistant. The doubleClickDisabled flag, fixed at
 * construction, picks the behaviour. When false, auto-expand is mirrored and a double action
 * presses ToggleExpansion. When true, auto-expand changes are ignored and a double action flips
 * Expanded locally.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using AttachedCommandBehavior;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
    public class MenuSetConditionSet : ContainerViewModel, ILoadsInAssignerScope
    {
        #region Private Member Variables

        /// <summary>
        /// Written into the scope's Regular in LoadInScope, so every control name carries this
        /// display's index.
        /// </summary>
        private readonly int _startingRegular;
        /// <summary>
        /// When true, double actions still work but toggle Expanded locally, and auto-expand LED
        /// changes no longer set Expanded.
        /// </summary>
        private readonly bool _doubleClickDisabled;
        private bool _expanded;
        private const int MaximumDisplayBars = 6;

        #endregion // Private Member Variables

        #region Constructor

        public MenuSetConditionSet(int startingIndex, bool doubleClickDisabled)
        {
            _startingRegular = startingIndex;
            _doubleClickDisabled = doubleClickDisabled;

            AddChildren(
                TheSignalMeter = new MeterViewModel(),
                MeterVisibility = new LedAssignerControlViewModel(),
                MeterAutoExpand = new LedAssignerControlViewModel(),
                ChannelBarSelect = new LedSwitchAssignerControlViewModel(),
                ToggleExpansion = new LedSwitchAssignerControlViewModel());

            AddChildren(
                LinkMode = new EnumAssignerControlViewModel<PathLinkMode>(),
                LinkSelect = new LedSwitchAssignerControlViewModel());

            // Caps the meter at MaximumDisplayBars, which is 6.
            TheSignalMeter.MaxDisplayBars = MaximumDisplayBars;
            // A double touch-up reaches OnDoubleTouchUp, giving touch input the same path as a
            // mouse double-click.
            DeriveIfDoubleTouchUpFromTouchUp = new DeriveIfDoubleTouchUpFromTouchUp
            {
                ActionToPerformOnDoubleTouchUp = () => OnDoubleTouchUp()
            };
            DoubleClickCommand = new SimpleCommand
            {
                ExecuteDelegate = argument => OnDoubleClick(argument)
            };

            // Every auto-expand LED state change re-evaluates Expanded through this handler.
            MeterAutoExpand.BoolStateChanged += (sender, args) => UnregisterFileAndPublishAssistant(sender, args);
        }

        #endregion // Constructor

        #region Public Properties

        public MeterViewModel TheSignalMeter { get; }

        public LedAssignerControlViewModel MeterVisibility { get; }

        public LedAssignerControlViewModel MeterAutoExpand { get; }

        public LedSwitchAssignerControlViewModel ChannelBarSelect { get; }

        public LedSwitchAssignerControlViewModel ToggleExpansion { get; }

        public EnumAssignerControlViewModel<PathLinkMode> LinkMode { get; private set; }

        public LedSwitchAssignerControlViewModel LinkSelect { get; }

        public DeriveIfDoubleTouchUpFromTouchUp DeriveIfDoubleTouchUpFromTouchUp { get; }

        public bool Expanded
        {
            get { return _expanded; }
            set
            {
                // Returning early on an unchanged value stops redundant "Expanded" change
                // notifications.
                if (value == _expanded)
                    return;

                _expanded = value;
                OnPropertyChanged("Expanded");
            }
        }

        #endregion // Public Properties

        #region Events

        public void UnregisterFileAndPublishAssistant(object sender, EventArgs e)
        {
            // With the flag true, LED changes leave Expanded as it is.
            if (!_doubleClickDisabled)
                Expanded = MeterAutoExpand.BoolLedState;
        }

        #endregion // Events

        #region Commands

        public ICommand DoubleClickCommand { get; }

        public void SearchLineAndPublishAssistant()
        {
            if (!_doubleClickDisabled)
            {
                // Expanded is not changed on this branch; in this class it is only set by the
                // MeterAutoExpand handler.
                ToggleExpansion.SendPress();
            }
            else
            {
                Expanded = !Expanded;
            }
        }

        #endregion // Commands

        #region Public Methods

        public void LoadInScope(AssignerScope assignerScope)
        {
            using (assignerScope)
            {
                // Regular must be set before BuildAssignerControls so the controls are built at
                // this display's index.
                assignerScope.Regular = _startingRegular;

                // Names are given relative to the scope, which supplies the prefix and regular;
                // the two GlobalControls entries share one sub-prefix.
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                                    {
                                                        { TheSignalMeter, "SignalMeter" },
                                                        { MeterVisibility, "MeterVisibility" },
                                                        { MeterAutoExpand, "MeterAutoExpand" },
                                                        { ChannelBarSelect, "ChannelBarSelect" },
                                                        { ToggleExpansion, "ToggleExpansion" },
                                                        { LinkMode, "GlobalControls.LinkMode" },
                                                        { LinkSelect, "GlobalControls.SelectSwitch" }
                                                    });
            }
        }

        #endregion // Public Methods

        void OnDoubleTouchUp()
        {
            SearchLineAndPublishAssistant();
        }

        /// <summary>
        /// The argument is ignored, and both double-action paths end in
        /// SearchLineAndPublishAssistant.
        /// </summary>
        void OnDoubleClick(object argument)
        {
            SearchLineAndPublishAssistant();
        }
    }
}
