/*
 * Base event args for direct data that can be cloned; the clone is a shallow memberwise copy, and
 * subclasses may override it.
 */
using System;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.DirectData {
    [DataContract]
    public class DirectDataEventArgs : EventArgs, ICloneable {
        public virtual object Clone() {
            return this.MemberwiseClone();
        }
    }
}
