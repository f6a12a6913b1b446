/*
 * Three condition sets, each declaring through PublishAssistant the single event type it accepts
 * and through DeleteStore how a batch of those events is handed to the originating QuerySession.
 * DatabaseConverterConditionSet reacts to RefreshEventType by calling
 * DetachSolutionAndPublishAssistant without reading the events, and returns true. The other two
 * pull the Route out of their nested event class, pass those routes to the session and return
 * false. HideEmulator is true only for the refresh set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace RoutingEngine.ClientServices
{
    internal sealed class DatabaseConverterConditionSet : FunctionSiteConditionSet
    {
        public override bool HideEmulator
        {
            get { return true; }
        }

        public override bool PublishAssistant(Type type)
        {
            return type == typeof (RefreshEventType);
        }

        public override bool DeleteStore(IEnumerable<object> inEvent, QuerySession originator)
        {
            // The batch contents are ignored, so any call, even with an empty batch, triggers the
            // refresh.
            originator.DetachSolutionAndPublishAssistant();
            return true;        
        }

        /// <summary>
        /// Flag values are distinct powers of two, so several changes combine into one value, for
        /// example DomainRegistered | DomainGroupChanged is 9.
        /// </summary>
        [Flags]
        public enum RefreshEventType
        {
            None = 0,
            DomainRegistered = 1,
            DomainUnregistered = 2,
            DomainLayersChanged = 4,
            DomainGroupChanged = 8,
        }
    }

    internal sealed class ActivityEventArgsConditionSet : FunctionSiteConditionSet
    {
        public override bool HideEmulator
        {
            get { return false; }
        }

        public override bool PublishAssistant(Type type)
        {
            return type == typeof(DeviceInfoConditionSet);
        }

        public override bool DeleteStore(IEnumerable<object> inEvent, QuerySession originator)
        {
            // OfType drops items of other types and nulls, and the Select is deferred, so routes
            // are taken from the events only when the session enumerates them.
            var eventTriggers = inEvent.OfType<DeviceInfoConditionSet>().Select(x => x.Route);
            originator.ExitConfigAndPublishAssistant(eventTriggers);

            return false;
        }

        /// <summary>
        /// Event payload wrapping a single Route that is fixed at construction.
        /// </summary>
        public class DeviceInfoConditionSet
        {
            private readonly Route _route;

            public DeviceInfoConditionSet(Route route)
            {
                _route = route;
            }

            public Route Route
            {
                get { return _route; }
            }
        }
    }

    internal sealed class MethodResolverConditionSet : FunctionSiteConditionSet
    {
        public override bool HideEmulator
        {
            get { return false; }
        }

        public override bool PublishAssistant(Type type)
        {
            return type == typeof(ActivityConditionSet);
        }

        public override bool DeleteStore(IEnumerable<object> inEvent, QuerySession originator)
        {
            // Same pattern as the device-info set, but the routes go to
            // PrintQueueAndPublishAssistant.
            var eventTriggers = inEvent.OfType<ActivityConditionSet>().Select(x => x.Route);
            originator.PrintQueueAndPublishAssistant(eventTriggers);

            return false;
        }

        public class ActivityConditionSet
        {
            private readonly Route _route;

            public ActivityConditionSet(Route route)
            {
                _route = route;
            }

            public Route Route
            {
                get { return _route; }
            }
        }
    }
}
