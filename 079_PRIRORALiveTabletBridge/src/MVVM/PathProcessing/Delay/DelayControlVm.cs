/*
 * Builds a delay control panel out of eight child controls, binds each to a named assigner control
 * in a scope, and turns the display units reported by the two unit selectors into indicator
 * indexes for the view. The constructor creates the children and subscribes to the unit selectors'
 * prepare events. LoadInScope then connects the children by name. The event handlers later read
 * the selectors' last prepare arguments and update the indicators, and each property raises a
 * change notification only when its value actually differs.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Delay {
    /// <summary>
    /// View model of a delay processor's delay control.
    ///
    /// It holds the delay display and bar, the sample decrement and increment
    /// switches, and the time and distance controls together with their unit
    /// selectors. The time and distance indicators follow the display units
    /// last reported by the unit selectors.
    /// </summary>
    public class DelayControlVm : ContainerViewModel, ILoadsInAssignerScope {
        public LabelDisplayViewModel DelayLabel { get; private set; }
        public RealAssignerControlViewModel Delay { get; private set; }
        public LedSwitchAssignerControlViewModel DecSamples { get; private set; }
        public LedSwitchAssignerControlViewModel IncSamples { get; private set; }
        public LedSwitchAssignerControlViewModel DelayTime { get; private set; }
        public RealAssignerControlViewModel TimeDistanceUnits { get; private set; }
        public LedSwitchAssignerControlViewModel DelayDistance { get; private set; }
        public RealAssignerControlViewModel DelayDistanceUnits { get; private set; }
        /// <summary>
        /// Number of time unit options; both the constructor and LoadInScope set it to 3 (frames,
        /// milliseconds, metres in TimeDotsChanged).
        /// </summary>
        public int TimeNumOptions {
            get { return m_timeNumOptions; }

            set {
                if (m_timeNumOptions == value) {
                    return;
                }

                m_timeNumOptions = value;
                OnPropertyChanged("TimeNumOptions");
            }
        }

        public int DistanceNumOptions {
            get { return m_distanceNumOptions; }

            set {
                if (m_distanceNumOptions == value) {
                    return;
                }

                m_distanceNumOptions = value;
                OnPropertyChanged("DistanceNumOptions");
            }
        }

        /// <summary>
        /// Index of the time unit last reported: 0 for frames, 1 for milliseconds, 2 for metres;
        /// any other unit keeps the previous index.
        /// </summary>
        public int TimeIndicator {
            get { return m_timeIndicator; }

            set {
                if (m_timeIndicator == value) {
                    return;
                }

                m_timeIndicator = value;
                OnPropertyChanged("TimeIndicator");
            }
        }

        /// <summary>
        /// Index of the distance unit last reported: 0 for metres, 1 for feet. Other units
        /// leave it unchanged.
        /// </summary>
        public int DistanceIndicator {
            get { return m_distanceIndicator; }

            set {
                if (m_distanceIndicator == value) {
                    return;
                }

                m_distanceIndicator = value;
                OnPropertyChanged("DistanceIndicator");
            }
        }

        /// <summary>
        /// Each child is assigned to its property inside the AddChildren call, so the property and
        /// the child list always refer to the same instance.
        /// </summary>
        public DelayControlVm() {
            AddChildren(
                DelayLabel = new LabelDisplayViewModel(),
                Delay = new RealAssignerControlViewModel(),
                DecSamples = new LedSwitchAssignerControlViewModel(),
                IncSamples = new LedSwitchAssignerControlViewModel(),
                DelayTime = new LedSwitchAssignerControlViewModel(),
                TimeDistanceUnits = new RealAssignerControlViewModel(),
                DelayDistance = new LedSwitchAssignerControlViewModel(),
                DelayDistanceUnits = new RealAssignerControlViewModel()
            );

            TimeNumOptions = 3;
            DistanceNumOptions = 2;

            // Without these subscriptions the indicators would stay at their initial value of 0,
            // whatever units the selectors report.
            TimeDistanceUnits.LastRealPrepareArgsChanged += TimeDotsChanged;
            DelayDistanceUnits.LastRealPrepareArgsChanged +=
                                                  DistanceDotsChanged;
        }

        /// <summary>
        /// Both unit selectors bind to a control named TimeDistanceUnits and are told apart only by
        /// their DelayTimeCtrl or DelayDistanceCtrl prefix. The option counts are set again after
        /// binding; because the setters ignore equal values, no notification is raised unless the
        /// counts were changed in between.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope) {
            Extensions.BuildAssignerControls(
                assignerScope,
                new Dictionary<IBuildsAssignerControl, string>() {
                    { DelayLabel, "DelayDisplay" },
                    { Delay, "DelayBar" },
                    { DecSamples, "DelayDec" },
                    { IncSamples, "DelayInc" },
                    { DelayTime, "DelayTimeCtrl.DelayTime" },
                    { TimeDistanceUnits, "DelayTimeCtrl.TimeDistanceUnits" },
                    { DelayDistance, "DelayDistanceCtrl.DelayDistance" },
                    { DelayDistanceUnits,
                                      "DelayDistanceCtrl.TimeDistanceUnits" }
                });

            TimeNumOptions = 3;
            DistanceNumOptions = 2;
        }

        /// <summary>
        /// Reads the selector's stored prepare arguments rather than eventArgs; null means nothing
        /// has been prepared yet. For example, a report of milliseconds sets TimeIndicator to 1 and
        /// raises one notification, and a repeated milliseconds report raises none.
        /// </summary>
        void TimeDotsChanged(object sender, EventArgs eventArgs) {
            RealPrepareEventArgs args = TimeDistanceUnits.
                                                         GetLastRealPrepareArgs();
            if (args == null) {
                return;
            }

            switch (args.DisplayUnits) {
                case DisplayUnits.DisplayUnitsFrames:
                    TimeIndicator = 0;
                    break;

                case DisplayUnits.DisplayUnitsMilliseconds:
                    TimeIndicator = 1;
                    break;

                case DisplayUnits.DisplayUnitsMeters:
                    TimeIndicator = 2;
                    break;
            }
        }

        /// <summary>
        /// Metres map to 0 here but to 2 in TimeDotsChanged, so the same unit gives different
        /// indexes in the two indicators.
        /// </summary>
        void DistanceDotsChanged(object sender, EventArgs eventArgs) {
            RealPrepareEventArgs args = DelayDistanceUnits.
                                                  GetLastRealPrepareArgs();
            if (args == null) {
                return;
            }

            switch (args.DisplayUnits) {
                case DisplayUnits.DisplayUnitsMeters:
                    DistanceIndicator = 0;
                    break;

                case DisplayUnits.DisplayUnitsFeet:
                    DistanceIndicator = 1;
                    break;
            }
        }

        /// <summary>
        /// All four start at 0 until the first prepare event or the constructor assigns them.
        /// </summary>
        private int m_timeNumOptions;
        private int m_distanceNumOptions;
        private int m_timeIndicator;
        private int m_distanceIndicator;
    }
}
