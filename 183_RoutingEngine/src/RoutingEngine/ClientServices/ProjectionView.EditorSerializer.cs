/*
 * Passes a run of domain name changes to the session as one list.
 */
using PRIRORA.SolraLor;
using System.Collections.Generic;
namespace RoutingEngine.ClientServices {
    internal sealed class DomainNameChangedHandler : UpdateHandler {
        public DomainNameChangedHandler() {}
        public override bool SkipAfterRefresh => true;
        public override bool CanHandle(System.Type type) {
            return type == typeof(NameChangedEventArgs<Address>);
        }
        /// <summary>
        /// Returns false, so handling names never suppresses later runs; SkipAfterRefresh makes
        /// Dispatch drop this run once a refresh ran earlier in the batch.
        /// </summary>
        public override bool Handle(IEnumerable<object> items, VectorLayoutEditorSerializer session) {
            var changes = new List<NameChangedEventArgs<Address>>();
            foreach (var item in items) {
                if (item is NameChangedEventArgs<Address> change) {
                    changes.Add(change);
                }
            } 
            session.ConnectCommandAndReplaceBuilder(changes);
            return false;
        }
    }
} 
