/*
 * Keeps a fader-start event source's settings in step with the settings that arrive through
 * UpdateFromEventArgs, and sends edited copies of them through the shared settings committer. It
 * also shows the name of the linked path. Whenever the path's regularity or number changes,
 * AssignPathNameControl links a per-event name control to that path's label function, and
 * OnPathNameDisplayChanged copies the label into PathName. The name controls sit in a static
 * dictionary shared by all instances, keyed by event and module routing ids, so Dispose must
 * unhook the handler. The Send methods do not change local state; the properties change only when
 * UpdateFromEventArgs applies the settings that come back.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace PRIRORA.ViewModel.Events
{
    public class FaderStartEventSourceSettings : EventSourceSettings
    {
        #region Private Fields

        /// <summary>
        /// Shared across all instances, so two settings objects with the same event and module
        /// routing ids reuse one name control.
        /// </summary>
        private static Dictionary<ControlId, EventAssignerControl> s_pathNameControls =
            new Dictionary<ControlId, EventAssignerControl>();

        #endregion

        #region Public Properties

        public AssignerRegularity Regularity
        {
            get { return regularity; }
            // Setting the regularity also re-links the path name, so UpdateFromEventArgs can
            // re-link once here and once more for Regular.
            private set
            {
                if (regularity != value)
                {
                    regularity = value;
                    OnPropertyChanged("Regularity");

                    // While UpdateFromEventArgs runs, this call sees the new regularity paired
                    // with the old path number; the Regular setter then re-links with both new
                    // values.
                    AssignPathNameControl();
                }
            }
        }

        public int Regular
        {
            get { return regular; }
            private set
            {
                if (regular != value)
                {
                    regular = value;
                    OnPropertyChanged("Regular");

                    AssignPathNameControl();
                }
            }
        }

        public int FaderIndex
        {
            get { return faderIndex; }
            private set
            {
                if (faderIndex != value)
                {
                    faderIndex = value;
                    OnPropertyChanged("FaderIndex");
                }
            }
        }

        public bool IgnoreMute
        {
            get { return ignoreMute; }
            private set
            {
                if (ignoreMute != value)
                {
                    ignoreMute = value;
                    OnPropertyChanged("IgnoreMute");
                }
            }
        }

        #endregion

        #region Implementation of EventFunctionASettingsViewModel

        public string PathName
        {
            get
            {
                return pathName;
            }
            set
            {
                // A null field always takes the new value and raises the event, even when the new
                // value is also null.
                if (pathName == null || !pathName.Equals(value))
                {
                    pathName = value;
                    OnPropertyChanged("PathName");
                }
            }
        }

        /// <summary>
        /// Clears the name first, so a stale label is not shown while the new one is fetched or
        /// when no path is linked.
        /// </summary>
        private void AssignPathNameControl()
        {
            PathName = "";
            ControlId pathNameControlId = new ControlId("FaderStartSourcePathName", AssignerRegularity.PerEvent, EventRoutingId, ModuleRoutingId);
            // The control is created the first time these routing ids are seen and is reused after
            // that.
            if (!s_pathNameControls.ContainsKey(pathNameControlId))
                s_pathNameControls[pathNameControlId] = new EventAssignerControl(pathNameControlId);
            // The flag stops this instance from subscribing more than once, so later calls do not
            // add duplicate handlers.
            if (!displayChangedHandlerSet)
            {
                s_pathNameControls[pathNameControlId].DisplayChanged += OnPathNameDisplayChanged;
                displayChangedHandlerSet = true;
            }

            // NotSet or a path number of zero or less means no path is linked, so the name stays
            // empty; unlinking sends NotSet and 0.
            if (Regularity != AssignerRegularity.NotSet && Regular > 0)
            {
                Assigner.TheAssigner.AssignById(pathNameControlId, new NetworkFunctionId(
                    "PathLabel", Regularity, Regular, 0, AssignerFunctionLocation.AudioServer));
                // Refreshing right after linking asks for the label now rather than waiting for
                // the next display change.
                s_pathNameControls[pathNameControlId].RefreshDisplay();
            }
        }

        private void OnPathNameDisplayChanged(object sender, ValueEventArgs e)
        {
            NameDisplayValueEventArgs nameDisplay = e as NameDisplayValueEventArgs;
            // Display changes that arrive after unlinking are ignored, so PathName keeps the empty
            // string set by AssignPathNameControl.
            if (nameDisplay != null && Regularity != AssignerRegularity.NotSet && Regular > 0)
                PathName = nameDisplay.LongName;
        }

        /// <summary>
        /// Unhooks this object from the shared name control, which would otherwise keep it alive.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && displayChangedHandlerSet)
            {
                // Unsubscribes from every shared control; removing a handler that was never added
                // does nothing.
                foreach (EventAssignerControl control in s_pathNameControls.Values)
                    control.DisplayChanged -= OnPathNameDisplayChanged;
                displayChangedHandlerSet = false;
            }
            base.Dispose(disposing);
        }

        public override bool IsCompatibleWithEventArgs(EventModuleSettingsValueEventArgs eventArgs)
        {
            return eventArgs is FaderStartEventSourceSettingsValueEventArgs ? true : false;
        }

        public override void UpdateFromEventArgs(EventModuleSettingsValueEventArgs eventArgs)
        {
            base.UpdateFromEventArgs(eventArgs);
            FaderStartEventSourceSettingsValueEventArgs fsEventArgs = eventArgs as FaderStartEventSourceSettingsValueEventArgs;
            if (fsEventArgs != null)
            {
                Regularity = fsEventArgs.Regularity;
                Regular = fsEventArgs.Regular;
                FaderIndex = fsEventArgs.FaderIndex;
                IgnoreMute = fsEventArgs.IgnoreMute;
            }
        }

        /// <summary>
        /// Commits the current settings with IgnoreMute flipped; for example, true is sent as
        /// false.
        /// </summary>
        public void SendNewSettingsFromTogglingMute()
        {
            FaderStartEventSourceSettingsValueEventArgs newSettings
                = new FaderStartEventSourceSettingsValueEventArgs(EventRoutingId, ModuleRoutingId, IsEnabled, State,
                Regularity, Regular, FaderIndex, !IgnoreMute, SourceStatusIsIgnored);

            if (m_settingsCommitter != null)
                m_settingsCommitter.CommitEventModuleSettings(newSettings);
        }

        public void SendNewSettingsFromUnlinking()
        {
            // NotSet with path 0 is the unlinked state that AssignPathNameControl treats as having
            // no path name.
            FaderStartEventSourceSettingsValueEventArgs newSettings
                = new FaderStartEventSourceSettingsValueEventArgs(EventRoutingId, ModuleRoutingId, IsEnabled, State,
                AssignerRegularity.NotSet, 0, FaderIndex, IgnoreMute, SourceStatusIsIgnored);

            if (m_settingsCommitter != null)
                m_settingsCommitter.CommitEventModuleSettings(newSettings);
        }

        #endregion

        #region Implementation of EventSourceSettings

        /// <summary>
        /// Override of this method assembles and commits new event module settings after the ignoring of source status has been changed in this source settings object.
        /// </summary>
        /// <param name="eventIgnoresSourceStatus"></param>
        public override void SendNewSettingsAfterSourceStatusIsIgnoredChanged(bool eventIgnoresSourceStatus)
        {
            FaderStartEventSourceSettingsValueEventArgs newSettings
                = new FaderStartEventSourceSettingsValueEventArgs(EventRoutingId, ModuleRoutingId, IsEnabled, State,
                Regularity, Regular, FaderIndex, IgnoreMute, eventIgnoresSourceStatus);

            m_settingsCommitter?.CommitEventModuleSettings(newSettings);
        }

        /// <summary>
        /// Override of this method assembles and commits new event module settings after the IsDisabled property had been changed in this event module settings object.
        /// </summary>
        /// <param name="eventModuleDisabled"></param>
        public override void SendNewSettingsAfterDisabledChanged(bool eventModuleDisabled)
        {
            // The committed IsEnabled is the opposite of the flag, so passing true sends a
            // disabled module.
            FaderStartEventSourceSettingsValueEventArgs newSettings
                = new FaderStartEventSourceSettingsValueEventArgs(EventRoutingId, ModuleRoutingId, !eventModuleDisabled, State,
                Regularity, Regular, FaderIndex, IgnoreMute, SourceStatusIsIgnored);

            m_settingsCommitter?.CommitEventModuleSettings(newSettings);
        }

        #endregion

        #region Private Fields 

        private AssignerRegularity regularity;
        private int regular;
        private int faderIndex;
        private bool ignoreMute;
        private string pathName;
        private bool displayChangedHandlerSet;

        #endregion
    }
}
