using System;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.OutputActionLib;
using ProtoBuf;
using PRIRORA.Severity;

namespace EventManagement
{
    /// <summary>
    /// Obsolete destination kept only so stored events that name it can still be loaded. Every
    /// operation does nothing or returns null.
    /// </summary>
    internal class MethodConverterEditorSerializer : EventDestinationHost
    {
        /// <summary>
        /// NEVER USE THIS CONSTRUCTOR. It exists for serialization
        /// </summary>
        [Obsolete("UserKeyTallyEventDestinationHost isn't used anymore")]
        public MethodConverterEditorSerializer()
            : base(0, 0, null)
        {
        }

        /// <summary>
        /// Used in TraceEvents.
        /// </summary>
        protected override string DebugTracableTypeName
        {
            get
            {
                return "UserKeyTallyEventDestinationHost";
            }
        }

        /// <summary>
        /// Initalizes the local resources needed by an EventSource
        /// </summary>
        public override void Build()
        {
        }

        /// <summary>
        /// This IO does nothing.
        /// </summary>
        protected override void Fire()
        {
        }

        /// <summary>
        /// Build the module according to a serialized set of data.
        /// </summary>
        /// <param name="memento"></param>
        /// <param name="owner"></param>
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            //Do nothing...
        }

        /// <summary>
        /// Build the module according to <see cref="EventModuleSettingsValueEventArgs"/>.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="owner"></param>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            //Do nothing...
        }

        /// <summary>
        /// Creates a serializable memento of the Module
        /// </summary>
        /// <returns></returns>
        public override EventModuleHostMemento CreateMemento()
        {
            // Returns null, so nothing is stored for this module. Callers must accept a null
            // memento.
            return null;
        }

        /// <summary>
        /// Collate the settings from the EventModuleHost into an EventModuleSettingsValueEventArgs
        /// </summary>
        /// <returns></returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            // Also returns null, as do the duplication args below. Code that collates settings
            // must handle a missing result.
            return null;
        }

        /// <summary>
        /// Collate the settings from the EventModuleHost into an EventModuleSettingsValueEventArgs for use with a Duplicate Event.
        /// Because some settings may need to to be changed when duplicating.
        /// </summary>
        /// <returns></returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // Returning null here means a duplicated event carries no settings for this module.
            return null;
        }

        /// <summary>
        /// Serializable memento containing all fields which need to be stored / transferred
        /// for a UserKeyTallyEventDestinationHost
        /// </summary>
        [ProtoContract]
        public class FunctionHelperEditorSerializer : EventDestinationHostMemento
        {
            /// <summary>
            /// Field number 1 must stay fixed so older stored data still reads. The value is kept
            /// only to be read back and is never used to configure the host.
            /// </summary>
            [ProtoMember(1)]
            private readonly int _userKeyIndex;

            /// <summary>
            /// This constructor is needed so protobuf-net can create the memento when reading
            /// stored data.
            /// </summary>
            public FunctionHelperEditorSerializer()
            {
            }

            /// <summary>
            /// FunctionHelperEditorSerializer constructor.
            /// </summary>
            /// <param name="eventRoutingId"></param>
            /// <param name="parentRoutingId"></param>
            /// <param name="userKeyIndex">The index of the user key</param>
            public FunctionHelperEditorSerializer(int eventRoutingId, int parentRoutingId, int userKeyIndex)
                : base(eventRoutingId, parentRoutingId)
            {
                _userKeyIndex = userKeyIndex;
            }

            /// <summary>
            /// The index of the user key
            /// </summary>
            public int SaveAction
            {
                get
                {
                    return _userKeyIndex;
                }
            }
        }
    }
}
