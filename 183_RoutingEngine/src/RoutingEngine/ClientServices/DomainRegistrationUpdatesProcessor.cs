using System;
using System.Diagnostics;
using System.Collections.Generic;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Querying;

using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;

using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying;

using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Handles domain registration updates: reports unregistered domains to the updates handler.
    /// </summary>
    internal sealed class DomainRegistrationUpdatesProcessor : DomainManagerUpdatesProcessor
    {
        public DomainRegistrationUpdatesProcessor() : base()
        {
        }

        #region UpdatesProcessor overrides

        /// <summary>
        /// Only exact DomainManagerUpdateArgs instances match. Derived types do not, because the
        /// batcher groups updates by their exact runtime type.
        /// </summary>
        public override bool CanProcess(Type type)
        {
            return (type == typeof(DomainManagerUpdateArgs));
        }

        /// <summary>
        /// Only Unregistered updates reach the handler; Registered, Layers and Group updates in the
        /// batch are ignored here. Returns true, which marks the batch as handled, only when every
        /// unregistration was passed on and the finished notification was sent.
        /// </summary>
        protected override bool Process(
            IEnumerable<object> updateArgsList,
            PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance.IHandlesDomainManagerUpdates updatesHandler)
        {
            foreach (var obj in updateArgsList)
            {
                var updateArgs = obj as DomainManagerUpdateArgs;

                if (updateArgs != null && updateArgs.RefreshEventType == DomainManagerUpdateType.Unregistered)
                {
                    // The args are null for Registered, Layers and Group updates. Unregistered
                    // updates carry the RegistrationEventArgs from the event.
                    var regArgs = updateArgs.ArgData as RegistrationEventArgs<Address>;
                    if (regArgs == null)
                    {
                        PriroraAssert.Fail("Invalid args.");
                        // After the assert, the loop stops but the finished notification below is
                        // still sent.
                        break;
                    }

                    // A true result from the handler stops processing at once:
                    // HandleDomainUnregistrationsFinished is not called, and the batch is not
                    // marked as handled.
                    if (updatesHandler.HandleDomainUnregistered(regArgs.Item)) return false;
                }
            }

            updatesHandler.HandleDomainUnregistrationsFinished();

            return true;
        }

        #endregion

        #region types enumeration

        /// <summary>
        /// Flag enumeration representing the possible updates.
        /// </summary>
        [Flags]
        public enum DomainManagerUpdateType
        {
            /// <summary>
            /// No update
            /// </summary>
            None = 0,

            /// <summary>
            /// Domain registered
            /// </summary>
            Registered = 1,

            /// <summary>
            /// Domain unregistered
            /// </summary>
            Unregistered = 2,

            /// <summary>
            /// Domain layers changed
            /// </summary>
            Layers = 4,

            /// <summary>
            /// Domain group changed
            /// </summary>
            Group = 8
        }

		#endregion

        #region DomainManagerUpdateArgs class

        /// <summary>
        /// Used as a container to encapsulate a DM update type(and the domain)
        /// while it's added to the update queue.
        /// </summary>
        public class DomainManagerUpdateArgs
        {
            private readonly DomainManagerUpdateType _domainManagerUpdateType;
            private readonly EventArgs _argData;

            /// <summary>
            /// Initializes a new instance of the <see cref="DomainManagerUpdateArgs"/> class.
            /// </summary>
            public DomainManagerUpdateArgs(DomainManagerUpdateType domainManagerUpdateType, EventArgs domainManagerEventArgs = null)
            {
                _domainManagerUpdateType = domainManagerUpdateType;
                _argData = domainManagerEventArgs;
            }

            /// <summary>
            /// Gets the type of domain manager update.
            /// </summary>
            /// <value>The type of domain manager update.</value>
            public DomainManagerUpdateType RefreshEventType
            {
                get { return _domainManagerUpdateType; }
            }

            /// <summary>
            /// Gets the event data of the update.
            /// </summary>
            /// <value>The event data.</value>
            public EventArgs ArgData
            {
                get { return _argData; }
            }
        }

        #endregion
    }
}
