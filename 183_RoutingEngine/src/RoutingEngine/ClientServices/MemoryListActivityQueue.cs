using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>Responds to domain manager updates.</summary>
    internal sealed class DomainRegistrationUpdatesProcessor : DomainManagerUpdatesProcessor
    {
        /// <summary>
        /// Initializes the instance.
        /// </summary>
        public DomainRegistrationUpdatesProcessor()
        {
        }

        /// <summary>
        /// <see cref="UpdatesProcessor.CanProcess" />
        /// </summary>
        public override bool CanProcess(Type updateType)
        {
            // Only DomainManagerUpdate records are taken here; registered, layer and group changes
            // all arrive as this type and are told apart by RefreshEventType.
            return updateType == typeof (DomainManagerUpdate);
        }

        /// <summary>
        /// Handles a given set of <see cref="DomainManager" /> updates.
        /// </summary>
        /// <param name="updates">Domain manager updates to handle.</param>
        /// <param name="handler">Handles updates.</param>
        /// <returns>
        /// Whether updates remain to be processed by further processors (i.e. false if all updates have been handled)
        /// </returns>
        protected override bool Process(IEnumerable<object> updates, IHandlesDomainManagerUpdates handler)
        {
            foreach (var update in updates)
            {
                var domainUpdate = update as DomainManagerUpdate;
                // Only unregistrations do work here; the other update types in the same run pass
                // through untouched but still lead to the finished call.
                if (domainUpdate != null && domainUpdate.RefreshEventType == UpdateType.DomainUnregistered)
                {
                    var args = domainUpdate.ArgData as RegistrationEventArgs<Address>;
                    if (args == null)
                    {
                        // Args that are not registration args stop the loop at once; any later
                        // updates in the batch are not handled, but the finished call still runs.
                        PriroraAssert.Fail("Invalid args.");
                        break;
                    }

                    // When the handler returns true, the method returns false straight away and
                    // HandleDomainUnregistrationsFinished is not called for this batch.
                    if (handler.HandleDomainUnregistered(args.Item))
                    {
                        return false;
                    }
                }
            }

            // Reached after the loop ends or breaks, including when the batch held no
            // unregistrations at all.
            handler.HandleDomainUnregistrationsFinished();

            return true;
        }

        /// <summary>
        /// Update types, used in <see cref="DomainRegistrationUpdatesProcessor.DomainManagerUpdate" />.
        /// </summary>
        [Flags]
        public enum UpdateType
        {
            /// <summary>
            /// No update.
            /// </summary>
            None = 0,

            /// <summary>
            /// Domain registered update.
            /// </summary>
            DomainRegistered = 1,

            /// <summary>
            /// Domain unregistered update.
            /// </summary>
            DomainUnregistered = 2,

            /// <summary>
            /// Domain layers changed update.
            /// </summary>
            DomainLayersChanged = 4,

            /// <summary>
            /// Domain group changed update.
            /// </summary>
            DomainGroupChanged = 8,
        }

        /// <summary>
        /// Represents a domain manager update.
        /// </summary>
        /// <remarks>To support batching, it is not possible to forward all args to batch in EventArgs - hence we need to
        /// define this new class.</remarks>
        public class DomainManagerUpdate
        {
            private readonly UpdateType updateType;
            /// <summary>
            /// Null for every type except DomainUnregistered, whose args carry the unregistered
            /// address.
            /// </summary>
            private readonly EventArgs args;

            /// <summary>
            /// Initializes the instance.
            /// </summary>
            /// <param name="updateType">Type of the update.</param>
            /// <param name="args">The EventArgs that would have been passed to a <see cref="DomainManager" />
            /// event handler, but is instead stored in this instance</param>
            public DomainManagerUpdate(UpdateType updateType, EventArgs args)
            {
                this.updateType = updateType;
                this.args = args;
            }

            /// <summary>
            /// Gets an enum representing the type of event
            /// </summary>
            public UpdateType RefreshEventType
            {
                get { return updateType; }
            }

            /// <summary>
            /// Gets the args.
            /// </summary>
            /// <value>The args originally passed to a <see cref="DomainManager" /> event handler.</value>
            public EventArgs ArgData
            {
                get { return args; }
            }
        }
    }
}
