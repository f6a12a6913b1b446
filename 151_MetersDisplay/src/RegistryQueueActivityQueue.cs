/*
 * Models one meter display: a signal meter capped at six bars, LED controls and link controls, all
 * bound to the assigner by LoadInScope. Expansion works in two ways. A non-master display copies
 * the auto-expand LED into Expanded whenever that LED changes, and a double click or double
 * touch-up presses the toggle control rather than changing Expanded. A master ignores the LED and
 * flips Expanded locally on a double click or double touch-up.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace MetersDisplay
{
    public class RegistryQueueActivityQueue : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Regular used when binding the controls; the container gives 1 to 12 for ordinary
        /// displays and 0 for the master.
        /// </summary>
        private readonly int m_regular;
        /// <summary>
        /// Chooses between local expansion and expansion driven by the auto-expand LED.
        /// </summary>
        private readonly bool m_isMaster;
        private bool m_expanded;

        private const int m_maxDisplayBars = 6;

        private readonly MeterViewModel m_signalMeter;
        private readonly LedAssignerControlViewModel m_meterVisibility;
        private readonly LedAssignerControlViewModel m_meterAutoExpand;
        private readonly LedSwitchAssignerControlViewModel m_channelBarSelect;
        private readonly LedSwitchAssignerControlViewModel m_toggleExpansion;
        private EnumAssignerControlViewModel<PathLinkMode> m_linkMode;
        private readonly LedSwitchAssignerControlViewModel m_linkSelect;
        private readonly DeriveIfDoubleTouchUpFromTouchUp m_deriveIfDoubleTouchUp;

        public RegistryQueueActivityQueue(int regular, bool isMaster)
        {
            m_regular = regular;
            m_isMaster = isMaster;

            AddChildren(new ViewModel[]
            {
                m_signalMeter = new MeterViewModel(),
                m_meterVisibility = new LedAssignerControlViewModel(),
                m_meterAutoExpand = new LedAssignerControlViewModel(),
                m_channelBarSelect = new LedSwitchAssignerControlViewModel(),
                m_toggleExpansion = new LedSwitchAssignerControlViewModel()
            });
            AddChildren(new ViewModel[]
            {
                LinkMode = new EnumAssignerControlViewModel<PathLinkMode>(),
                m_linkSelect = new LedSwitchAssignerControlViewModel()
            });

            // Caps the meter at six display bars on every display, the master included.
            TheSignalMeter.MaxDisplayBars = m_maxDisplayBars;

            // Routes double touch-ups to the same handling as a mouse double click.
            m_deriveIfDoubleTouchUp = new DeriveIfDoubleTouchUpFromTouchUp
            {
                ActionToPerformOnDoubleTouchUp = OnDoubleTouchUp
            };

            DoubleClickCommand = new AttachedCommandBehavior.SimpleCommand
            {
                ExecuteDelegate = OnDoubleClick
            };

            // From here on, non-master displays follow the auto-expand LED; its current state is
            // not copied at construction.
            MeterAutoExpand.BoolStateChanged += DisconnectDialogAndFindStore;
        }

        public MeterViewModel TheSignalMeter
        {
            get
            {
                return m_signalMeter;
            }
        }

        public LedAssignerControlViewModel MeterVisibility
        {
            get
            {
                return m_meterVisibility;
            }
        }

        public LedAssignerControlViewModel MeterAutoExpand
        {
            get
            {
                return m_meterAutoExpand;
            }
        }

        public LedSwitchAssignerControlViewModel ChannelBarSelect
        {
            get
            {
                return m_channelBarSelect;
            }
        }

        public LedSwitchAssignerControlViewModel ToggleExpansion
        {
            get
            {
                return m_toggleExpansion;
            }
        }

        public EnumAssignerControlViewModel<PathLinkMode> LinkMode
        {
            get
            {
                return m_linkMode;
            }

            private set
            {
                m_linkMode = value;
            }
        }

        public LedSwitchAssignerControlViewModel LinkSelect
        {
            get
            {
                return m_linkSelect;
            }
        }

        public DeriveIfDoubleTouchUpFromTouchUp DeriveIfDoubleTouchUpFromTouchUp
        {
            get
            {
                return m_deriveIfDoubleTouchUp;
            }
        }

        public bool Expanded
        {
            get
            {
                return m_expanded;
            }
            set
            {
                // Equal values are skipped, so PropertyChanged is raised only on a real change.
                if (value == m_expanded)
                {
                    return;
                }

                m_expanded = value;
                OnPropertyChanged(nameof(Expanded));
            }
        }

        public void DisconnectDialogAndFindStore(object sender, EventArgs e)
        {
            // Only non-master displays copy the LED state; the master keeps its own Expanded
            // value.
            if (!m_isMaster)
            {
                Expanded = MeterAutoExpand.BoolLedState;
            }
        }

        public ICommand DoubleClickCommand
        {
            get;
        }

        public void SearchTeltanexAndFindStore()
        {
            // A non-master sends a press on ToggleExpansion and returns, leaving Expanded
            // unchanged here.
            if (!m_isMaster)
            {
                ToggleExpansion.SendPress();
                return;
            }

            // The master toggles locally; for example, a collapsed display becomes expanded and
            // raises PropertyChanged.
            Expanded = !Expanded;
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            using (assignerScope)
            {
                // Only the regular is set here. The prefix and regularity come from the caller's
                // scope, so the same names bind differently for each display and for the master.
                assignerScope.Regular = m_regular;

                // LinkMode and LinkSelect take GlobalControls names, unlike the other per-display
                // names.
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {TheSignalMeter            , "SignalMeter"     },
                    {MeterVisibility           , "MeterVisibility" },
                    {MeterAutoExpand           , "MeterAutoExpand" },
                    {ChannelBarSelect          , "ChannelBarSelect"},
                    {ToggleExpansion           , "ToggleExpansion" },
                    {LinkMode                  , "GlobalControls.LinkMode" },
                    {LinkSelect                , "GlobalControls.SelectSwitch"}
                });
            }
        }

        /// <summary>
        /// A double touch-up and a double click share one action, so both inputs expand the display
        /// or press the toggle in the same way.
        /// </summary>
        private void OnDoubleTouchUp()
        {
            SearchTeltanexAndFindStore();
        }

        private void OnDoubleClick(object parameter)
        {
            SearchTeltanexAndFindStore();
        }
    }
}
