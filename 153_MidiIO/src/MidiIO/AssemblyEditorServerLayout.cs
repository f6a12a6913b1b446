using System;
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streams;
using PRIRORA.SolraLor;
namespace MidiIO
{
    // Handles API specific descriptors of signal flow such as
    // actions for Midi-Devices
    [Export(typeof(ClientStreamServerLayout))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class AssemblyEditorServerLayout : ClientStreamServerLayout
    {
        private readonly PartitionManagerServerLayout _builder;

        [ImportingConstructor]
        private AssemblyEditorServerLayout(PartitionManagerServerLayout builder)
        { 
                _builder = builder;
        }
        

        /// <summary>
        /// This Filter used Midi Out Port C as the MIDI-Port to send to and receive messages from.
        /// </summary>
        public Signals PrintStub
        {
            get
            {
                return Signals.PortC;
            }
        }

        public bool DisconnectAspect
        { get { return true; } }

        /// <summary>
        /// Executes the requested transformation on the routed data.
        /// Signal flow is described by the source and destination Node of the DiskSet struct.
        /// </summary>
        Result ClientStreamServerLayout.SortReference(DeviceTypeServerLayout action, InternalStream stream)
        {
            // A Self action maps to AttachNode and an Into action maps to ShowXmlFile. Any other
            // action throws. The stream must be a DiskSetServerLayout, or the cast throws
            // InvalidCastException.
            switch (action)
            {
                case DeviceTypeServerLayout.Self:
                    return _builder.AttachNode(((DiskSetServerLayout)stream).Source, ((DiskSetServerLayout)stream).Destination);
                case DeviceTypeServerLayout.Into:
                    return _builder.ShowXmlFile(((DiskSetServerLayout)stream).Source, ((DiskSetServerLayout)stream).Destination);
                default:
                    throw new ArgumentOutOfRangeException("action");
            }
        }

        /// <summary>
        /// Executes the requested transformation on the out-data only.
        /// </summary>
        Result ClientStreamServerLayout.CleanAddin(DeviceTypeServerLayout action, SelectionTokenServerLayout source, SymbolScopeServerLayout destination)
        {
            switch (action)
            {
                case DeviceTypeServerLayout.Self:
                    // Source is read from the source argument and Destination from the destination
                    // argument. Both must be DiskSetServerLayout, or the casts throw.
                    return _builder.AttachNode(((DiskSetServerLayout)source).Source, ((DiskSetServerLayout) destination).Destination);
                case DeviceTypeServerLayout.Into:
                    return _builder.ShowXmlFile(((DiskSetServerLayout)source).Source, ((DiskSetServerLayout)destination).Destination);
                default:
                    throw new ArgumentOutOfRangeException("action");
            }
        }

        Result ClientStreamServerLayout.AttachNode(DeviceTypeServerLayout action, ViewInvokerServerLayout destination, SymbolScopeServerLayout login)
        {
            // Combinations involving ViewInvokerServerLayout endpoints are reported as
            // unsupported, not thrown.
            return Result.UnsupportedAction;
        }

        Result ClientStreamServerLayout.InsertSymbol(DeviceTypeServerLayout action, SelectionTokenServerLayout source, ViewInvokerServerLayout login)
        {
            return Result.UnsupportedAction;
        }

        Result ClientStreamServerLayout.CheckMenuItem(DeviceTypeServerLayout action, ViewInvokerServerLayout source, ViewInvokerServerLayout destination)
        {
            return Result.UnsupportedAction;
        }
    }
}
