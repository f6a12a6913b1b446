/*
 * Holds one process-wide boolean behind a lock, so each read or write from any thread sees the
 * latest value set.
 */
using PRIRORA.RoutingEngine; 
namespace PRIRORA.RoutingEngine.ClientServices.Querying {
    internal static class QuerySessionFlag {
        static bool isSet;
        static readonly object syncRoot = new object();
        public static bool IsSet {
            get {
                lock (syncRoot) {
                    return isSet;
                }
            }
            set {
                lock (syncRoot) {
                    isSet = value;
                }
            }
        } 
    }
} 
