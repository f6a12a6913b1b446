/*
 * Handles runs of domain name change events from the domain batch by passing all of them to the
 * handler in one call.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// <see cref="DomainManager" />.<see cref="DomainManager.DomainNameChanged" />
    /// </summary>
    internal sealed class DomainNameUpdatesProcessor : DomainManagerUpdatesProcessor
    {
        /// <summary>
        /// Initializes the instance.
        /// </summary>
        public DomainNameUpdatesProcessor()
        {
        }

        /// <summary>
        /// <see cref="UpdatesProcessor.CanProcess" />
        /// </summary>
        public override bool CanProcess(Type updateType)
        {
            // An exact type comparison, matching the runtime type ProcessUpdates groups by; a
            // subclass of these args would not match here.
            return updateType == typeof (NameChangedEventArgs<Address>);
        }

        /// <summary><see cref="DomainManagerUpdatesProcessor.Process(System.Collections.Generic.IEnumerable{object},IHandlesDomainManagerUpdates)" /></summary>
        protected override bool Process(IEnumerable<object> updates, IHandlesDomainManagerUpdates handler)
        {
            var changes = new List<NameChangedEventArgs<Address>>();
            foreach (var update in updates)
            {
                var args = update as NameChangedEventArgs<Address>;
                if (args != null)
                {
                    changes.Add(args);
                }
            }

            // One call per run; every element of a run has the accepted type, so the list holds
            // the whole run.
            handler.HandleDomainNamesChanged(changes);

            // Returning false leaves the claimed flag in ProcessUpdates unchanged.
            return false;
        }
    }
}
