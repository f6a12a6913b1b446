using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.ViewModel.CueAutomation;

namespace PRIRORA.ViewModel.Events
{
    /// <summary>
    /// Contains the settings for a cue event module.
    /// </summary>
    public class CueEventSourceSettings : EventSourceSettings
    {
        private int m_cueUniqueId;
        private int m_outputActionIndex;

        /// <summary>
        /// Requires a Cue List reporter to show available Cues and their properties.
        /// </summary>
        public CueEventSourceSettings()
        {
            // The reporter is static and read only here, so an instance built before
            // CueListReporter is assigned never subscribes and never raises Cue or OutputAction
            // changes when the list changes.
            if (CueListReporter != null)
            {
                CueListReporter.CueListChanged += OnCueListChanged;
            }
        }

        /// <summary>
        /// Gets or sets the object that tells the View Model what the Cue List is.
        /// </summary>
        public static IReportsCueList CueListReporter { get; set; }

        /// <summary>
        /// Removes event handlers.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (CueListReporter != null)
                    {
                        // This unsubscribes from the current static reporter, so if
                        // CueListReporter was replaced after construction, the handler stays
                        // attached to the old one.
                        CueListReporter.CueListChanged -= OnCueListChanged;
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private void OnCueListChanged(object sender, EventArgs e)
        {
            // Both properties are computed from the list on every read, so a list change may alter
            // either one without any stored id or index changing.
            OnPropertyChanged("Cue");
            OnPropertyChanged("OutputAction");
        }

        /// <summary>
        /// Returns the Cue associated with the stored cue unique id. If no Cue matches,
        /// returns null.
        /// </summary>
        public CueValueEventArgs Cue
        {
            get
            {
                if (CueListReporter != null)
                {
                    // The first cue with a matching UniqueId wins; duplicates after it are never
                    // reached.
                    var e = CueListReporter.CueList.Find(MatchesCueUniqueId);
                    return e;
                }
                return null;
            }
        }
        /// <summary>
        /// Returns the <see cref="OutputActionEventArgs"/> associated with the stored output action index. If no OutputAction matches,
        /// returns null.
        /// </summary>
        public OutputActionEventArgs OutputAction
        {
            get 
            {
                CueValueEventArgs e = Cue;
                // OutputActions is looked up by key, so the index is a dictionary key rather than
                // a position; a missing key gives null, not an exception.
                if ((e != null) && e.OutputActions.TryGetValue(m_outputActionIndex, out OutputActionEventArgs i))
                {   
                    return i;
                }    

                return null;
            }
        }

        /// <summary>
        /// Returns whether or not the model is compatible with the provided <see cref="EventModuleSettingsValueEventArgs"/>.
        /// </summary>
        public override bool IsCompatibleWithEventArgs(EventModuleSettingsValueEventArgs eventArgs)
        {
 	        if (eventArgs is CueEventSourceSettingsValueEventArgs)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// <para>Updates settings given a new set of given by <paramref name="eventArgs"/>.</para>
        /// </summary>
        public override void UpdateFromEventArgs(EventModuleSettingsValueEventArgs eventArgs)
        {
            base.UpdateFromEventArgs(eventArgs);

            if (eventArgs is CueEventSourceSettingsValueEventArgs newEventArgs)
            {
                // Each field raises its own notification only when it actually differs, so an
                // identical update raises nothing for Cue or OutputAction.
                if (newEventArgs.CueUniqueId != m_cueUniqueId)
                {
                    m_cueUniqueId = newEventArgs.CueUniqueId;
                    OnPropertyChanged("Cue");
                    OnPropertyChanged("OutputAction");
                }

                if (newEventArgs.OutputActionIndex != m_outputActionIndex)
                {
                    // OutputAction is raised without Cue, because changing only the index leaves
                    // the matched cue the same.
                    m_outputActionIndex = newEventArgs.OutputActionIndex;
                    OnPropertyChanged("OutputAction");
                }
            }
        }

        /// <summary>
        ///  <para>Commits the settings back to the event manager.</para>
        /// </summary>
        public override void SendNewSettingsAfterSourceStatusIsIgnoredChanged(bool eventIgnoresSourceStatus)
        {
            // The requested flag goes out while the stored SourceStatusIsIgnored stays unchanged;
            // it changes only when the committed settings come back through UpdateFromEventArgs.
            CueEventSourceSettingsValueEventArgs newEventArgs =
                new CueEventSourceSettingsValueEventArgs(EventRoutingId,
                                                         ModuleRoutingId,
                                                         IsEnabled,
                                                         State,
                                                         m_cueUniqueId,
                                                         m_outputActionIndex,
                                                         eventIgnoresSourceStatus);
            // Without a committer the new settings are built and then dropped silently.
            m_settingsCommitter?.CommitEventModuleSettings(newEventArgs);
        }

        /// <summary>
        ///  <para>Commits the settings back to the event manager.</para>
        /// </summary>
        public override void SendNewSettingsAfterDisabledChanged(bool eventModuleDisabled)
        {
            CueEventSourceSettingsValueEventArgs newEventArgs =
                new CueEventSourceSettingsValueEventArgs(EventRoutingId,
                                                         ModuleRoutingId,
                                                         !eventModuleDisabled,
                                                         State,
                                                         m_cueUniqueId,
                                                         m_outputActionIndex,
                                                         SourceStatusIsIgnored);
            m_settingsCommitter?.CommitEventModuleSettings(newEventArgs);
        }

        private bool MatchesCueUniqueId(CueValueEventArgs cue)
        {
            return cue.UniqueId == m_cueUniqueId;
        }
    }
}
