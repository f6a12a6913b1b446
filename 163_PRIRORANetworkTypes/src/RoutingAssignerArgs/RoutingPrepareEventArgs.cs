/*
 * Prepare event arguments that also list the assigner regularities that are supported.
 */
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.RoutingAssignerArgs {
    [DataContract]
    public class RoutingPrepareEventArgs : PrepareEventArgs {
        [DataMember]
        public AssignerRegularity[] SupportedRegularities { get; set; }

        public override object Clone() {
            // The base clone shares the array reference, so the array is replaced below to keep
            // edits to one copy out of the other.
            var shallowClone = (RoutingPrepareEventArgs)base.Clone();
            var originalSupportedRegularities = SupportedRegularities;
            if(originalSupportedRegularities != null) {
                // Array.Clone makes a shallow copy, so the clone gets a new array that holds the
                // same elements. A null array stays null.
                shallowClone.SupportedRegularities = (AssignerRegularity[])originalSupportedRegularities.Clone();
            }
            return  shallowClone;
        }
    }
}
