/*
 * Declares two failure policy values, Abort and PersistData.
 */
namespace PRIRORA.RoutingEngine {
    public enum FailurePolicy {
        Abort,
        PersistData
    }
}
