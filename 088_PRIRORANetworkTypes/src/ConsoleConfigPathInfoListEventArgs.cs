/*
 * Wraps a list of ConsoleConfigPathInfo records as a message value.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    [DataContract]
    public class ConsoleConfigPathInfoListEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Reports false because the list can be changed after the message is built.
        /// </summary>
        public override bool CanBeConsideredImmutable { get { return false; } }

        public ConsoleConfigPathInfoListEventArgs(List<ConsoleConfigPathInfo> paths)
        {
            // Stores the caller's list as given, not a copy; the parameterless form starts with an
            // empty list instead.
            PathConfigList = paths;
        }

        public ConsoleConfigPathInfoListEventArgs()
        {
            PathConfigList = new List<ConsoleConfigPathInfo>();
        }

        [DataMember]
        [ProtoMember(1)]
        public List<ConsoleConfigPathInfo> PathConfigList { get; private set; }
    }
}
