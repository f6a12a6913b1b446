/*
 * Keeps a GPI event source's settings in step with settings that arrive through
 * UpdateFromEventArgs, and commits edited copies of them. Those settings are the input action,
 * inversion, enabled state and the source-status flag. It also ties a routing view model and a
 * routed-domains query to this event's routing ids. Setting RoutedDomainsQueryViewModel stops any
 * query that is running before it stores the new view model and starts a query on it. This query
 * asks about the event's default destination routing point.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.ViewModel.Routing;

namespace PRIRORA.ViewModel.Events
{
    public class GpiEventSourceSettings : EventSourceSettings, IGpiEventModuleSettings<GpiInputAction>
    {
        #region Constructor

        public GpiEventSourceSettings() : base()
        {
        }

        #endregion

        #region Properties and Methods

        public SingleSubjectRoutingViewModel Routing
        {
            get { return routing; }
            // The routing view model is pointed at this event and module as a per-event subject; a
            // null value is stored without any setup, and no change notification is raised.
            set
            {
                routing = value;
                routing?.SetRoutingProperties(AssignerRegularity.PerEvent, EventRoutingId, ModuleRoutingId);
            }
        }
        
        public RoutedDomainsQueryViewModel RoutedDomainsQueryViewModel
        {
            get { return routedDomainsQueryViewModel; }
            // The old query is stopped before the field is replaced, because StopQuery acts on
            // whatever is stored in the field.
            set
            {
                ((IRoutableEventModuleSettings)this).StopQuery();

                routedDomainsQueryViewModel = value;

                ((IRoutableEventModuleSettings)this).StartQuery();
            }
        }

        void IRoutableEventModuleSettings.StartQuery()
        {
            // A null view model means no query runs. Otherwise a single-subject query is started
            // for this event's default destination routing point.
            routedDomainsQueryViewModel?.Run(new SubjectCollection(new[]
            {
                new RoutingSubject(AssignerRegularity.PerEvent, EventRoutingId, ModuleRoutingId,
                    new RoutingAssignerArgs.IoRoutingPoint()
                    {
                        IoStyle = RoutingAssignerArgs.IoStyle.Destination,
                        RoutingPoint = RoutingAssignerArgs.RoutingPoint.Default
                    })
            }, RoutingAssignerArgs.IoStyle.Destination, SubjectStyle.Single, 0));
        }

        void IRoutableEventModuleSettings.StopQuery()
        {
            routedDomainsQueryViewModel?.Stop();
        }

        public GpiInputAction Action
        {
            get { return action; }
            set
            {
                if (value != action)
                {
                    action = value;
                    OnPropertyChanged("Action");
                }
            }
        }

        public bool Inverted
        {
            get { return inverted; }
            set
            {
                if (value != inverted)
                {
                    inverted = value;
                    OnPropertyChanged("Inverted");
                }
            }
        }

        public override bool IsCompatibleWithEventArgs(EventModuleSettingsValueEventArgs eventArgs)
        {
            return eventArgs is GpiEventSourceSettingsValueEventArgs ? true : false;
        }

        public override void UpdateFromEventArgs(EventModuleSettingsValueEventArgs eventArgs)
        {
            base.UpdateFromEventArgs(eventArgs);
            GpiEventSourceSettingsValueEventArgs gpiEventArgs = eventArgs as GpiEventSourceSettingsValueEventArgs;
            if (gpiEventArgs != null)
            {
                Action = gpiEventArgs.Action;
                Inverted = gpiEventArgs.Inverted;
            }
        }

        /// <summary>
        /// Commits the current settings with only the action replaced; the Action property changes
        /// only when UpdateFromEventArgs applies the settings that come back.
        /// </summary>
        public void SendNewSettingsFromNewAction(GpiInputAction newAction)
        {
            GpiEventSourceSettingsValueEventArgs newSettings
                = new GpiEventSourceSettingsValueEventArgs(EventRoutingId, ModuleRoutingId, IsEnabled, State,
                newAction, Inverted, SourceStatusIsIgnored, SourceIsEventTally);
            m_settingsCommitter?.CommitEventModuleSettings(newSettings);
        }

        public void SendNewSettingsFromOptions(bool newInverted)
        {
            GpiEventSourceSettingsValueEventArgs newSettings
                = new GpiEventSourceSettingsValueEventArgs(EventRoutingId, ModuleRoutingId, IsEnabled, State,
                Action, newInverted, SourceStatusIsIgnored, SourceIsEventTally);
            m_settingsCommitter?.CommitEventModuleSettings(newSettings);
        }

        public override void SendNewSettingsAfterSourceStatusIsIgnoredChanged(bool eventIgnoresSourceStatus)
        {
            GpiEventSourceSettingsValueEventArgs newSettings
                = new GpiEventSourceSettingsValueEventArgs(EventRoutingId, ModuleRoutingId, IsEnabled, State,
                Action, Inverted, eventIgnoresSourceStatus, SourceIsEventTally);
            m_settingsCommitter?.CommitEventModuleSettings(newSettings);
        }

        public override void SendNewSettingsAfterDisabledChanged(bool eventModuleDisabled)
        {
            // The committed IsEnabled is the opposite of the flag passed in.
            GpiEventSourceSettingsValueEventArgs newSettings
                = new GpiEventSourceSettingsValueEventArgs(EventRoutingId, ModuleRoutingId, !eventModuleDisabled, State,
                Action, Inverted, SourceStatusIsIgnored, SourceIsEventTally);
            m_settingsCommitter?.CommitEventModuleSettings(newSettings);
        }

        #endregion

        #region Private Members 

        private SingleSubjectRoutingViewModel routing;
        private RoutedDomainsQueryViewModel routedDomainsQueryViewModel;
        
        private GpiInputAction action;
        private bool inverted;

        #endregion
    }
}
