/*
 * Passes a run of network status changes to the session in one call.
 */
using PRIRORA.SolraLor;
using System.Collections.Generic;
namespace RoutingEngine.ClientServices {
    internal sealed class DomainNetworkStatusHandler : UpdateHandler {
        public DomainNetworkStatusHandler() {}
        public override bool CanHandle(System.Type type) {
            return type == typeof(NetworkStatusEventArgs<Address>);
        }
        public override bool SkipAfterRefresh => true;
        /// <summary>
        /// Keeps only items of the exact argument type and returns false, so no refresh is reported
        /// and later runs still go ahead.
        /// </summary>
        public override bool Handle(IEnumerable<object> items, VectorLayoutEditorSerializer session) {
            var changes = new List<NetworkStatusEventArgs<Address>>();
            foreach (var item in items) {
                if (item is NetworkStatusEventArgs<Address> change) {
                    changes.Add(change);
                }
            } 
            session.PrintClientAndReplaceBuilder(changes);
            return false;
        }
    }
} 
