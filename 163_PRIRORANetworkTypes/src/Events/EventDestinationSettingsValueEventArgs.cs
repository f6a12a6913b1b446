/*
 * Abstract base for the destination settings of each kind; it adds no fields and only forwards the
 * routing ids, enabled flag, state and creation type to the module settings base. Each concrete
 * kind is listed with a protobuf tag and a KnownType, so a field typed as this base can carry any
 * of them.
 */
using ProtoBuf;
using System.Runtime.Serialization;
using Display = PRIRORA.NetworkTypes.EventManagement.Display;

namespace PRIRORA.NetworkTypes.Events
{
    [ProtoContract]
    [ProtoInclude(100, typeof(CueEventDestinationSettingsValueEventArgs))]
    [ProtoInclude(101, typeof(GpiEventDestinationSettingsValueEventArgs))]
    [ProtoInclude(102, typeof(MidiEventDestinationSettingsValueEventArgs))]
    [ProtoInclude(103, typeof(FunctionEventDestinationSettingsValueEventArgs))]
    [ProtoInclude(105, typeof(AfvEventDestinationSettingsValueEventArgs))]
    [ProtoInclude(106, typeof(FaderEventDestinationSettingsValueEventArgs))]
    [KnownType(typeof(CueEventDestinationSettingsValueEventArgs))]
    [KnownType(typeof(GpiEventDestinationSettingsValueEventArgs))]
    [KnownType(typeof(MidiEventDestinationSettingsValueEventArgs))]
    [KnownType(typeof(FunctionEventDestinationSettingsValueEventArgs))]
    [KnownType(typeof(AfvEventDestinationSettingsValueEventArgs))]
    [KnownType(typeof(FaderEventDestinationSettingsValueEventArgs))]
    [DataContract]
    public abstract class EventDestinationSettingsValueEventArgs : EventModuleSettingsValueEventArgs
    {
        /// <summary>
        /// Creation type defaults to Unknown when a caller omits it; all the subtypes shown except
        /// the MIDI one pass Unknown explicitly.
        /// </summary>
        protected EventDestinationSettingsValueEventArgs(int eventRoutingId, int destinationRoutingId, bool isEnabled, bool state, Display.ModuleCreationType creationType = Display.ModuleCreationType.Unknown) : base(eventRoutingId, destinationRoutingId, isEnabled, state, creationType)
        {
        }

        protected EventDestinationSettingsValueEventArgs()
        {
        }
    }
}
