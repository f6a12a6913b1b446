/*
 * Keeps an event destination type that does nothing: Build, Fire and both configure methods are
 * empty, and every memento and settings accessor returns null. Only its nested memento carries
 * data, a single integer persisted as protobuf member 1.
 */
using System;
using ProtoBuf;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.RoutingEngine.IO;
namespace EventManagement
{
    class FormHelperMethodTree : EventDestinationHost
    {
        /// <summary>
        /// Marked Obsolete, so any use raises a compiler warning; it passes zero routing ids and no
        /// trace source to the base.
        /// </summary>
        [Obsolete("UserKeyTallyEventDestinationHost isn't used anymore")]
        public FormHelperMethodTree() : base(0, 0, null)
        {
        }
        protected override string DebugTracableTypeName => "UserKeyTallyEventDestinationHost";
        public override void Build()
        {
        }
        protected override void Fire()
        {
        }
        public override void ConfigureFromMemento(PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento memento, PRIRORA.EventManagement.Event owner)
        {
        }
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, PRIRORA.EventManagement.Event owner)
        {
        }
        public override PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            // Returns null, so this host offers nothing to persist.
            return null;
        }
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return null;
        }
        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            return null;
        }
        [ProtoContract]
        public class ActivityProviderMethodTree : EventDestinationHostMemento
        {
            [ProtoMember(1)]
            private readonly int userKey;
            /// <summary>
            /// Parameterless constructor for protobuf-net deserialization.
            /// </summary>
            public ActivityProviderMethodTree()
            {
            }
            public ActivityProviderMethodTree(int eventRoutingId, int parentRoutingId, int userKey) : base(eventRoutingId, parentRoutingId)
            {
                this.userKey = userKey;
            }
            public int DisconnectPlugin => userKey;
        }
    }
}
