/*
 * Event argument type that carries no data of its own beyond ValueEventArgs.
 */
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes {
    [DataContract]
    public class RequestRedisplayValueEventArgs : ValueEventArgs {
        public RequestRedisplayValueEventArgs() { }
    }
}
