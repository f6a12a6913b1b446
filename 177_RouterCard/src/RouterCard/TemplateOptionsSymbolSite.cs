/*
 * Builds multiplexed channel device I/O and the MIDI drivers bound to it. The abstract builder
 * gets its stream signals, first builder value, summing count and per-direction device id from
 * subclasses and passes them to a ContiguousDeviceIOBuilder. When the slot sits on another host,
 * it also registers one stream per network component of each built device. One subclass uses
 * device id 1 for both directions; the other uses 6 for input and 5 for output. The MIDI input and
 * output drivers each wrap one DeviceIO, and the output driver forwards message bytes to a MIDI
 * controller at its daisy-chain index.
 */
namespace RouterCard
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.Madi;
    using PRIRORA.Severity;
    using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

    /// <summary>
    /// Multiplexed Channel I/O connections
    /// </summary>
    internal abstract class TemplateOptionsSymbolSite : DeviceIOBuilder
    {
        /// <summary>
        /// Supplies the NetManager used to tell local slots from remote ones. It is set to null on
        /// disposal, so BuildDeviceIO must not be called after that.
        /// </summary>
        private IEnvironment environment;

        public abstract Signals TestResourceAndSaveStream { get; }

        public abstract ushort UpdateSelectionAndSaveStream { get; }

        public abstract uint syncObjectCountAndoptionsCache { get; }

        protected TemplateOptionsSymbolSite( IEnvironment environment )
        {
            this.environment = environment;
        }

        /// <summary>
        /// The device id is the subclass's value for the profile's direction narrowed to ushort;
        /// for example, an input profile in the split-device builder gives 6. Streams are
        /// registered only for remote slots, and a slot whose host id matches the local id gets the
        /// built I/O unchanged.
        /// </summary>
        public override DeviceIO[] BuildDeviceIO( IoFamilyProfile ioFamilyProfile )
        {
            var deviceId = (ushort)this.IncreaseDomainAndSaveStream( ioFamilyProfile.IoStyle);


            var results = new ContiguousDeviceIOBuilder(
                    this.UpdateSelectionAndSaveStream,
                    this.TestResourceAndSaveStream,
                    deviceId )
            {
                SummingCount = this.syncObjectCountAndoptionsCache
            }.BuildDeviceIO(ioFamilyProfile );

            if ( !this.IsLocalSlot(ioFamilyProfile) )
            {
                foreach( var deviceIO in results )
                {
                    this.RegisterStreams(deviceIO);
                }
            }

            return results;
        }

        protected abstract int IncreaseDomainAndSaveStream( IoStyle ioStyle );

        private bool IsLocalSlot( IoFamilyProfile profile )
        {
            // A slot is local when the host id in its address equals the NetManager's local id.
            return this.environment.Services.Get<NetManager>().LocalId == profile.Slot.Address.HostID;
        }

        /// <summary>
        /// Maps each network component of the device to one stream chosen by direction and
        /// registers them all in one call, so the stream order follows NetComponents.
        /// </summary>
        private void RegisterStreams( DeviceIO deviceIO )
        {
            var hostId = deviceIO.NetIO.Address.HostID;
            Func< Component, Stream > streamFactory;
            switch( deviceIO.NetIO.IOStyle )
            {
                // An uninitialised direction has no stream type, so it throws.
                case IoStyle.NotInitialised:
                    throw new InvalidOperationException();
                case IoStyle.UsedForInput:
                    // Input components become origin streams on terminal 1 of the device's host,
                    // keyed by the component's index and address.
                    streamFactory = activeComponent => new OriginStream(
                            hostId,
                            this.TestResourceAndSaveStream,
                            new TerminalSpecifier(
                                    new Terminal( 
                                            hostId,
                                            1 ), 
                                    (short)activeComponent.Index,
                                    MadiCommunicationsProtocol.Instance, 
                                    activeComponent.Address ) );
                    break;
                case IoStyle.UsedForOutput:
                    // Output components become terminal streams on terminal 0 of the same host.
                    streamFactory = activeComponent => new TerminalStream(
                            hostId,
                            this.TestResourceAndSaveStream,
                            new TerminalSpecifier(
                                    new Terminal(
                                            hostId,
                                            0 ),
                                    (short)activeComponent.Index,
                                    MadiCommunicationsProtocol.Instance, 
                                    activeComponent.Address ) );
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            var streams = deviceIO.NetComponents.Select( streamFactory ).ToArray();

            deviceIO.Components.Register( streams );
        }

        /// <summary>
        /// Clears the environment before base disposal, which runs in the finally block even if the
        /// clearing throws.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            try
            {
                if (disposing)
                {
                    this.environment = null;
                }
            }
            finally
            {
                base.Dispose( disposing );
            }
        }
    }

    /// <summary>
    /// Channel I/O which deploys a single device for both inputs and outputs.
    /// </summary>
    internal sealed class PathStreamSymbolSite : TemplateOptionsSymbolSite
    {
        public PathStreamSymbolSite( IEnvironment environment )
            : base( environment )
        {
        }

        /// <summary>
        /// This builder marks its streams HasDetailedInfo, while the split-device builder uses
        /// HasErrorCounts.
        /// </summary>
        public override Signals TestResourceAndSaveStream
        {
            get
            {
                return Signals.HasDetailedInfo;
            }
        }

        public override ushort UpdateSelectionAndSaveStream
        {
            get
            {
                return 1;
            }
        }

        public override uint syncObjectCountAndoptionsCache
        {
            get
            {
                return uint.MaxValue;
            }
        }

        /// <summary>
        /// The same device id 1 serves both directions, so ioStyle is not consulted.
        /// </summary>
        protected override int IncreaseDomainAndSaveStream( IoStyle ioStyle )
        {
            return 1;
        }
    }

    /// <summary>
    /// Single MIDI input driver for a device I/O.
    /// </summary>
    internal sealed class DockingPaneSetSymbolSite : PRIRORA.MidiIO.InputDriverBase
    {
        private readonly DeviceIO deviceIO;

        /// <summary>
        /// The driver index comes from the device's network I/O index, cast to int.
        /// </summary>
        public DockingPaneSetSymbolSite( DeviceIO deviceIO, SeverityTraceSource trace)
            : base((int)deviceIO.NetIO.Index, trace)
        {
            this.deviceIO = deviceIO;
        }

        public DeviceIO ReplaceProcess
        {
            get
            {
                return this.deviceIO;
            }
        }
    }

    /// <summary>
    /// Single MIDI output driver for a device I/O.
    /// </summary>
    internal sealed class ProjectOptionsSymbolSite : PRIRORA.MidiIO.OutputDriverBase
    {
        private readonly DeviceIO deviceIO;

        private readonly PRIRORA.TalbeVik.IO.MidiController midiController;

        /// <summary>
        /// Passed to the MIDI controller with each outgoing message; it stays 0 until set.
        /// </summary>
        private int daisyChainIndex;

        public ProjectOptionsSymbolSite(
                DeviceIO deviceIO,
                PRIRORA.TalbeVik.IO.MidiController midiController,
                SeverityTraceSource trace)
            : base((int)deviceIO.NetIO.Index, trace)
        {
            this.deviceIO = deviceIO;
            this.midiController = midiController;
        }

        public DeviceIO ReplaceProcess
        {
            get
            {
                return this.deviceIO;
            }
        }

        internal int DaisyChainIndex
        {
            get
            {
                return this.daisyChainIndex;
            }

            set
            {
                this.daisyChainIndex = value;
            }
        }

        /// <summary>
        /// A null message is dropped silently and a message without data is dropped with a warning.
        /// Only a message with data reaches the controller, and it is traced after sending.
        /// </summary>
        protected override void SendMessageToHardware( PRIRORA.NetworkTypes.MidiLib.MidiMessage midiMessage )
        {
            if (midiMessage == null)
            {
                return;
            }

            var data = midiMessage.Message;
            if( data == null )
            {
                this.Trace.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "SendMessageToHardware: empty message");
                return;
            }

            this.midiController.SendData(data, this.DaisyChainIndex);

            this.Trace.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "SendMessageToHardware: sent {0}",
                    midiMessage );
        }
    }

    /// <summary>
    /// Channel I/O which deploys a device for inputs and a different one for outputs
    /// </summary>
    internal sealed class EditorEventArgsSymbolSite : TemplateOptionsSymbolSite
    {
        public EditorEventArgsSymbolSite( IEnvironment environment )
                : base( environment )
        {
        }

        public override Signals TestResourceAndSaveStream
        {
            get
            {
                return Signals.HasErrorCounts;
            }
        }

        public override ushort UpdateSelectionAndSaveStream
        {
            get
            {
                return 1;
            }
        }

        public override uint syncObjectCountAndoptionsCache
        {
            get
            {
                return uint.MaxValue;
            }
        }

        /// <summary>
        /// Input and output get different device ids, 6 and 5. Any other direction throws, matching
        /// the direction cases in RegisterStreams.
        /// </summary>
        protected override int IncreaseDomainAndSaveStream( IoStyle ioStyle )
        {
            switch( ioStyle )
            {
                case IoStyle.NotInitialised:
                    throw new InvalidOperationException();
                case IoStyle.UsedForInput:
                    return 6;
                case IoStyle.UsedForOutput:
                    return 5;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
