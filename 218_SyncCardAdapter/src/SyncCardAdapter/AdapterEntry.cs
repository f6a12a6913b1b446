/*
 * Connects a sync card to the host's timecode and GPIO services. A composition-exported bootstrap
 * component passes the injected environment to the singleton adapter manager as soon as it is
 * built. The timecode port registers itself with the port manager and forwards frame-rate and
 * source requests to the card through the shared adapter. It also turns incoming timecode data
 * into change events and skips repeats. For GPIO, a wrapper owns an inputs driver that applies
 * states pushed from the card and an outputs driver that sends states back to it; it registers
 * both with the GPI registry and net manager, using device IO from the EAS builder.
 */
#region Using Directives

using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.NetworkTypes.SyncCardLib.Request;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Options.EntityLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

#endregion

namespace SyncCardAdapter
{
    #region SyncCardBootstrapper

    /// <summary>
    /// Discovered through composition as an IServerBootstrapComponent. All its work happens in the
    /// constructor, so composing it is enough to start installation.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal class SyncCardBootstrapper : ServerBootstrapComponent
    {
        #region Private fields

        /// <summary>
        /// The injected environment, kept only so it can be handed to the adapter manager.
        /// </summary>
        private readonly IEnvironment m_environment;

        #endregion

        #region Constructors

        /// <summary>
        /// Private importing constructor, so only composition creates instances, and it can do so
        /// only when an IEnvironment export is available.
        /// </summary>
        [ImportingConstructor]
        private SyncCardBootstrapper( [Import] IEnvironment environment )
        {
            m_environment = environment;

            // Installation runs inside the constructor, so it happens at composition time rather
            // than waiting for a later call.
            InstallEnvironment();
        }

        #endregion

        #region Private methods

        private void InstallEnvironment()
        {
            // Goes through the process-wide singleton, so every bootstrap instance reaches the
            // same manager and environment handling.
            Singleton<SyncCardAdapterManager>.Instance.InstallEnvironmentAndTryRegisterAllIO( m_environment );
        }

        #endregion
    }

    #endregion

    #region SyncCardTimecodePort

    /// <summary>
    /// Timecode port backed by the sync card. Requests to change frame rate or source go to the
    /// card through the shared adapter, and data coming back from the card is raised as events.
    /// </summary>
    internal class SyncCardTimecodePort : ITimecodePort
    {
        #region Private fields

        /// <summary>
        /// Static, so every port instance writes to the same trace source.
        /// </summary>
        private static readonly SeverityTraceSource m_log =
            new SeverityTraceSource( "SyncCardAdaptor.TimecodePort" );

        /// <summary>
        /// Starts at the default source and changes only when the card accepts a new one through
        /// the CurrentSource setter.
        /// </summary>
        private TimecodeSourceNames m_timecodeSource;
        private CFrameRate m_currentFrameRate = CFrameRate.DefaultFrameRate;
        private Timecode m_lastTimecode = new Timecode( CFrameRate.DefaultFrameRate, "00:00:00:00" );
        /// <summary>
        /// Bitwise OR of every supported internal rate, seeded with Undefined. If that list were
        /// empty the mask would stay Undefined, and TrySetFrameRate would refuse every request as
        /// if the source allowed no changes.
        /// </summary>
        private readonly eFrameRate m_syncCardAssignedFrameRates;

        private readonly PRIRORA.SyncCardAdapterLib.SyncCardAdapter m_syncCardAdapter;
        private readonly int m_portUid;
        private readonly string m_portName;
        private event EventHandler<TimecodeInputEventArgs> m_newTimecodeValueArrived;
        private event EventHandler<TimecodeValueEventArgs> m_newTimecodeValueWithFrameRateArrived;
        private event EventHandler<CFrameRate> m_frameRateChanged;
        private event EventHandler<TimecodeSourceValueEventArgs> m_timecodeSourceChanged;

        private readonly TimecodeSourceNames m_validSources;

        #endregion

        #region Constructors

        public SyncCardTimecodePort( string portName, PRIRORA.SyncCardAdapterLib.SyncCardAdapter syncCardAdapter )
        {
            // The UID is requested from the port manager before the port adds itself to that same
            // manager.
            m_portUid = Singleton<TimecodePortManager>.Instance.RequestNewPortUid();
            m_portName = portName;
            m_syncCardAdapter = syncCardAdapter;

            m_timecodeSource = SyncCardConstants.DefaultTimecodeSource;
            m_syncCardAssignedFrameRates =
                SyncCardConstants.SupportedInternalFrameRates.Aggregate(
                    eFrameRate.Undefined, ( aggregate, rate ) => aggregate | rate );
            m_validSources = SyncCardConstants.SupportedSourceNames;

            // Registration is the last step, so the manager only ever sees a port whose fields are
            // all set.
            Singleton<TimecodePortManager>.Instance.Add( this, false );
        }

        #endregion

        #region ITimecodePort interface

        /// <summary>
        ///     UID of this port.
        /// </summary>
        public int TimecodePortUid => m_portUid;

        /// <summary>
        ///     Name of port.
        /// </summary>
        public string TimecodePortName => m_portName;

        /// <summary>
        ///     The current FrameRate.
        /// </summary>
        public CFrameRate CurrentFrameRate => m_currentFrameRate;

        /// <summary>
        ///     Sets the frame rate.  Note: the frame rate is not changed if the port has set a
        ///     timecode source that does not allow changes to frame rate, i.e. the source is
        ///     determined by external hardware.
        /// </summary>
        /// <param name="frameRate">
        ///     The frame rate to set.
        /// </param>
        /// <returns>
        ///     True if the frame rate was set successfully.
        /// </returns>
        public bool TrySetFrameRate( CFrameRate frameRate )
        {
            // A null rate is rejected before anything touches the card, and no event is raised.
            if( frameRate == null )
            {
                m_log.TraceEvent( TraceEventType.Error, 0, $"{nameof( TrySetFrameRate )}: No FrameRate value available" );
                return false;
            }

            var frs = FrameRatesAvailableInCurrentSource();

            // Only the Internal source has selectable rates. Any other source returns Undefined
            // here, so the request is refused whatever rate was asked for.
            if( frs == eFrameRate.Undefined ) // if current source does not support setpoints
            {
                m_log.TraceEvent( TraceEventType.Information, 0, $"{nameof( TrySetFrameRate )}: Current source does not allow changes to frame rate" );
                return false;
            }

            var rate = frameRate.ToEnum();

            // ToEnum may give a flag mask. Requiring a single value ensures the membership check
            // below tests exactly one rate, not a combination.
            if( !rate.HasSingleValue() )
            {
                m_log.TraceEvent( TraceEventType.Error, 0, $"{nameof( TrySetFrameRate )}: FrameRate variable has multiple rates set" );
                return false;
            }

            // The requested rate must be one of the flags in the current source's mask.
            if( !frs.HasValue( rate ) )
            {
                m_log.TraceEvent( TraceEventType.Information, 0, $"{nameof( TrySetFrameRate )}: FrameRate requested not available in current source" );
                return false;
            }

            // When no card is attached, SyncCard is null and the result falls back to false,
            // exactly as if the card had rejected the rate. The stored rate and events stay
            // untouched.
            if( !( m_syncCardAdapter.SyncCard?.SendFrameRate( rate ) ?? false ) )
            {
                return false;
            }

            // The rate is stored and FrameRateChanged raised only once the card accepts it.
            m_currentFrameRate = frameRate;
            m_frameRateChanged?.Invoke( this, frameRate );
            return true;
        }

        /// <summary>
        /// Fired whenever a new timecode value arrives.
        /// </summary>
        public event EventHandler<TimecodeInputEventArgs> NewTimecodeValueArrived
        {
            // The explicit accessors forward to private events, so only this class can raise them.
            add { this.m_newTimecodeValueArrived += value; }
            remove { this.m_newTimecodeValueArrived -= value; }
        }		

        /// <summary>
        /// Fired whenever a new timecode value arrives.
        /// </summary>
        public event EventHandler<TimecodeValueEventArgs> NewTimecodeValueWithFrameRateArrived
        {
            add { this.m_newTimecodeValueWithFrameRateArrived += value; }
            remove { this.m_newTimecodeValueWithFrameRateArrived -= value; }
        }		

        /// <summary>
        /// Fired whenever frame rate changes.
        /// </summary>
        public event EventHandler<CFrameRate> FrameRateChanged
        {
            add { this.m_frameRateChanged += value; }
            remove { this.m_frameRateChanged -= value; }
        }		

        /// <summary>
        /// Fired whenever timecode source changes.
        /// </summary>
        public event EventHandler<TimecodeSourceValueEventArgs> TimecodeSourceChanged
        {
            add { this.m_timecodeSourceChanged += value; }
            remove { this.m_timecodeSourceChanged -= value; }
        }		

        /// <summary>
        ///     Returns all frame rates supported by the current source.  Used for confirming that
        ///     the frame rate was correctly set after modifying the timecode source.
        /// </summary>
        public eFrameRate FrameRatesAvailableInCurrentSource()
        {
            // Any source other than Internal reports Undefined, meaning its rate is not
            // selectable.
            if( m_timecodeSource != TimecodeSourceNames.Internal )
            {
                return eFrameRate.Undefined;
            }

            return m_syncCardAssignedFrameRates; // For internal sources, rates come from Sync card
        }

        /// <summary>
        ///     The source of timecode that this port accepts.
        /// </summary>
        public TimecodeSourceNames ValidSources => m_validSources;

        /// <summary>
        ///     Sets or returns the current timecode source.
        /// </summary>
        public TimecodeSourceNames CurrentSource
        {
            get
            {
                return m_timecodeSource;
            }
            set
            {
                // The card is asked first. The field and the event change only on success, so a
                // failed set keeps the old source and raises nothing.
                if( SetSource( value ) )
                {
                    m_timecodeSource = value;

                    // ValidFrameRates is computed after the field is updated, so listeners get the
                    // new source's rates: the card's mask for Internal, and Undefined for any
                    // other source.
                    var args = new TimecodeSourceValueEventArgs( new TimecodeSource( TimecodePortUid, TimecodePortName, m_timecodeSource ) )
                    {
                        ValidFrameRates = FrameRatesAvailableInCurrentSource()
                    };
                    m_timecodeSourceChanged?.Invoke( this, args );
                }
                else
                {
                    m_log.TraceEvent( TraceEventType.Warning, 0, "CurrentSource: Failed to set timecode source." );
                }
            }
        }


        /// <summary>
        ///     Sets the source of timecode that this port should use.
        /// </summary>
        /// <param name="source">
        ///     The source of timecode that this port should use.
        /// </param>
        /// <returns>
        ///     True if the source was successfully set; false otherwise.
        /// </returns>
        private bool SetSource( TimecodeSourceNames source )
        {
            // The source is checked against the supported names before the card is contacted, so
            // an unsupported source never reaches the hardware.
            if( !source.ValidSourceToSet( SyncCardConstants.SupportedSourceNames ) )
            {
                m_log.TraceEvent( TraceEventType.Error, 0, $"SetSource: Invalid source to set [{source}]" );
                return false;
            }

            // A missing card yields false, which makes the CurrentSource setter log a warning and
            // keep the old source.
            return m_syncCardAdapter.SyncCard?.SendTimecodeSource( source ) ?? false;
        }

        /// <summary>
        /// Handler for timecode data from the card. It drops repeats, updates the frame rate before
        /// raising timecode events, and records the value last.
        /// </summary>
        public void OnTimecodeDataReceived( object sender, TimecodeDataEventArgs e )
        {
            // A value equal to the last one raised is ignored, so the frame rate and both timecode
            // events stay unchanged.
            if( e.Timecode == m_lastTimecode )
            {
                return;
            }

            // The frame rate is taken from the hardware data whatever the current source is.
            // FrameRateChanged is raised before the timecode events so that subscribers see the
            // new rate first.
            if( e.FrameRate != m_currentFrameRate )
            {
                m_currentFrameRate = e.FrameRate;
                m_frameRateChanged?.Invoke( this, m_currentFrameRate );
            }

            // Listeners receive the clone, and the clone is stored as the last value, rather than
            // the object carried in the incoming arguments.
            var arg = (Timecode)e.Timecode.Clone();

            m_newTimecodeValueWithFrameRateArrived?.Invoke( this, new TimecodeValueEventArgs( new TimeFromTimecode( e.FrameRate, arg ) ) );
            m_newTimecodeValueArrived?.Invoke( this, new TimecodeInputEventArgs( arg ) );
            // Stored only after both events are raised. If a handler throws, the last value is not
            // updated, and the same timecode is not treated as a repeat next time.
            m_lastTimecode = arg;
        }

        /// <summary>
        /// Writes the port's state to the console, with each line indented by the prefix.
        /// </summary>
        public void Dump( string prefix )
        {
            Console.WriteLine( $"{prefix}Port UID: {TimecodePortUid}" );
            Console.WriteLine( $"{prefix}Port name: \"{TimecodePortName}\"" );
            Console.WriteLine( $"{prefix}Current frame rate: {m_currentFrameRate}" );
            Console.WriteLine( $"{prefix}Current timecode source: {m_timecodeSource}" );
            Console.WriteLine( $"{prefix}Valid timecode sources: [{ValidSources}]" );
            Console.WriteLine( $"{prefix}Frame rates supported by internal source: [{m_syncCardAssignedFrameRates}]" );
            Console.WriteLine( $"{prefix}Last timecode value received: {m_lastTimecode?.ToString() ?? "Nothing received"}" );
        }

        #endregion
    }

    #endregion

    #region SyncCardGpioDeviceIOBuilder

    /// <summary>
    /// Builds the GPIO device IO for a slot: one IO carrying one component, both numbered and named
    /// 1 and both given the highest priority.
    /// </summary>
    internal class SyncCardGpioDeviceIOBuilder : DeviceIOBuilder
    {
        #region Constants

        /// <summary>
        /// int.MaxValue is passed as the priority of both the IO and its component.
        /// </summary>
        public const int StandardPriority = int.MaxValue;

        #endregion

        #region Constructors

        public SyncCardGpioDeviceIOBuilder( )
        {
        }

        #endregion

        #region Public methods

        public override DeviceIO[] BuildDeviceIO( IoFamilyProfile ioFamilyProfile )
        {
            // The slot and IO style come from the profile. The IO number and name are fixed at 1
            // and "1".
            var io = new Io( ioFamilyProfile.Slot, 1, ioFamilyProfile.IoStyle, "1", Signals.Gpio, StandardPriority );
            var component = new Component( io, 1, "1", Signals.Gpio, StandardPriority );

            return new[] { new DeviceIO( io, new[] { component } ) };
        }

        #endregion
    }

    #endregion

    #region SyncCardEasDeviceIOBuilder

    /// <summary>
    /// Builds the EAS device IO for a slot: one IO with one component per port, and the port count
    /// depends on the IO style.
    /// </summary>
    internal class SyncCardEasDeviceIOBuilder : DeviceIOBuilder
    {
        #region Constants

        public const int StandardPriority = int.MaxValue;

        #endregion

        #region Constructors

        public SyncCardEasDeviceIOBuilder( )
        {
        }

        #endregion

        #region Public methods

        public override DeviceIO[] BuildDeviceIO( IoFamilyProfile ioFamilyProfile )
        {
            // Worked first so that an unsupported style throws before any IO is created.
            var componentCount = GetNumberOfComponentsPerIo( ioFamilyProfile );
            var io = new Io( ioFamilyProfile.Slot, 1, ioFamilyProfile.IoStyle, "1", Signals.Eas, StandardPriority );
            // Components are numbered from 1. For example, a count of 12 gives components 1 to 12
            // named "1" to "12", formatted with the invariant culture so the names do not depend
            // on locale.
            var components = Enumerable.Range( 1, componentCount )
                                       .Select( index => new Component( io, ( ushort )index, index.ToString( CultureInfo.InvariantCulture ), Signals.Eas, StandardPriority ) )
                                       .ToArray();

            return new[] { new DeviceIO( io, components ) };
        }

        private static int GetNumberOfComponentsPerIo( IoFamilyProfile ioFamilyProfile )
        {
            var count = 0;

            // Balanced and Unbalanced both give 12, the same count the GPI and GPO drivers use.
            // Any other style throws InvalidOperationException, and BuildDeviceIO fails with it.
            switch( ioFamilyProfile.IoStyle )
            {
            case IoStyle.Balanced:
                count = 12;
                break;
            case IoStyle.Unbalanced:
                count = 12;
                break;
            default:
                throw new InvalidOperationException( "Invalid I/O style" );
            }
            return count;
        }

        #endregion
    }

    #endregion

    #region SyncCardGpio

    /// <summary>
    /// Owns the card's GPI inputs driver and GPO outputs driver, registers them with the host's
    /// services, and disposes both.
    /// </summary>
    internal sealed class SyncCardGpio : IDisposable
    {
        #region Constructors

        public SyncCardGpio( PRIRORA.SyncCardAdapterLib.SyncCardAdapter syncCardAdapter )
        {
            PriroraAssert.Assert( syncCardAdapter != null );

            // The inputs driver does not need the adapter: the card's data reaches it through
            // OnGpiInputDataReceived. Only the outputs driver sends to the card.
            m_gpiInput = new SyncCardGpiInputsDriver();
            m_gpiOutput = new SyncCardGpoOutputsDriver( syncCardAdapter );
        }

        #endregion

        #region Public properties

        public SyncCardGpiInputsDriver GpiInput
        {
            get
            {
                PriroraAssert.Assert( m_gpiInput != null );
                return m_gpiInput;
            }
        }

        public SyncCardGpoOutputsDriver GpiOutput
        {
            get
            {
                PriroraAssert.Assert( m_gpiOutput != null );
                return m_gpiOutput;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The inputs driver becomes a source on the first input's NetIO and the outputs driver a
        /// destination on the first output's NetIO. First() throws if the built collection has no
        /// inputs or no outputs.
        /// </summary>
        public void RegisterIO( IEnvironment environment, SubHost handle )
        {
            PriroraAssert.Assert( environment != null );
            PriroraAssert.Assert( handle != null );

            // Device IO comes from the EAS builder, so registration uses the 12-component layout
            // for the slot's style.
            var deviceIoCollection = new DeviceIOCollection( handle, new SyncCardEasDeviceIOBuilder() );

            var gpiIoRegistry = environment.Services.Get<GpiIoRegistry>();
            gpiIoRegistry.Sources.Register( m_gpiInput, deviceIoCollection.Inputs.First().NetIO );
            gpiIoRegistry.Dests.Register( m_gpiOutput, deviceIoCollection.Outputs.First().NetIO );

            // The collection's domains are registered with the net manager only after both drivers
            // are registered with the GPI registry.
            environment.Services.Get<NetManager>().Domains.Register( deviceIoCollection.NetDomains.ToArray() );
        }

        /// <summary>
        /// Builds a fresh device IO collection from the subhost and sets the given status on each
        /// of its net domains.
        /// </summary>
        public void SetNetworkStatus( IEnvironment environment, 
                                      SubHost handle, 
                                      NetworkStatus status )
        {
            PriroraAssert.Assert( environment != null );
            PriroraAssert.Assert( handle != null );
            // Undefined is not an allowed status to set.
            PriroraAssert.Assert( status != NetworkStatus.Undefined );

            var deviceIoCollection = new DeviceIOCollection( handle, new SyncCardEasDeviceIOBuilder() );

            foreach( var domain in deviceIoCollection.NetDomains )
            {
                domain.NetStatus = status;
            }
        }

        public void Dump( string prefix )
        {
            Console.WriteLine( $"{prefix}Inputs Driver:" );
            GpiInput.Dump( prefix + "  " );
            Console.WriteLine( $"{prefix}Outputs Driver:" );
            GpiOutput.Dump( prefix + "  " );
        }

        #endregion

        #region Private fields

        private readonly SyncCardGpiInputsDriver m_gpiInput;
        private readonly SyncCardGpoOutputsDriver m_gpiOutput;

        #endregion

        #region IDisposable 

        /// <summary>
        /// The inputs driver is disposed before the outputs driver.
        /// </summary>
        public void Dispose()
        {
            m_gpiInput.Dispose();
            m_gpiOutput.Dispose();
        }

        #endregion
    }

    #endregion

    #region SyncCardGpiInputsDriver

    /// <summary>
    /// Inputs driver for the card's 12 GPI ports. States arrive from the card and are applied
    /// through the base class.
    /// </summary>
    internal sealed class SyncCardGpiInputsDriver : InputDriverBase
    {
        #region Constants

        /// <summary>
        /// Passed to the base constructor as the number of ports.
        /// </summary>
        public const int SyncCardNumberOfGpiPorts = 12;


        #endregion
        #region Public properties

        public override int Index => 1;

        #endregion

        #region Constructors

        public SyncCardGpiInputsDriver() : base (SyncCardNumberOfGpiPorts)
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Keeps the latest arguments for Dump and then applies the card's input states through the
        /// base ApplyStates.
        /// </summary>
        public void OnGpiInputDataReceived( object sender, GpiInputDataEventArgs e )
        {
            m_log.TraceInformation( $"Received GPI Input data from Sync card {e.GpiInputData}" );
            m_gpiInputData = e;
            ApplyStates( e.GpiInputData );
        }

        public void Dump( string prefix )
        {
            Console.WriteLine( $"{prefix}Index: {Index}" );
            Console.WriteLine( $"{prefix}Route name: {RouteName}" );
            Console.WriteLine( $"{prefix}Routing point: {RoutingPoint}" );
            Console.WriteLine( $"{prefix}Last GPI Input data received: {m_gpiInputData?.ToString() ?? "Nothing received"}" );
            Console.WriteLine( $"{prefix}States: {this}" );
        }

        #endregion

        #region Private fields

        private static readonly SeverityTraceSource m_log =
            new SeverityTraceSource( "SyncCardAdapter.Gpio.InputsDriver", SourceLevels.Information );

        /// <summary>
        /// Null until the first data arrives, which is why Dump prints "Nothing received" in that
        /// case.
        /// </summary>
        private PRIRORA.SyncCardInterface.GpiInputDataEventArgs m_gpiInputData;

        #endregion
    }

    #endregion

    /// <summary>
    /// Outputs driver for the card's 12 GPO ports. The base class decides when UpdateHardware is
    /// called, and this class pushes the current states to the card.
    /// </summary>
    internal sealed class SyncCardGpoOutputsDriver : OutputDriverBase
    {
        #region Constants

        public const int SyncCardNumberOfGpoPorts = 12;


        #endregion
        #region Public properties

        public override int Index => 1;

        #endregion

        #region Constructors

        /// <summary>
        /// The port count goes to the base class. The adapter is kept so that each hardware update
        /// can reach the currently attached card.
        /// </summary>
        public SyncCardGpoOutputsDriver( PRIRORA.SyncCardAdapterLib.SyncCardAdapter syncCardAdapter ) : base ( SyncCardNumberOfGpoPorts )
        {
            PriroraAssert.Assert( syncCardAdapter != null );

            m_syncCardAdapter = syncCardAdapter;
        }

        #endregion

        #region Public methods

        public void Dump( string prefix )
        {
            Console.WriteLine( $"{prefix}Index: {Index}" );
            Console.WriteLine( $"{prefix}Route name: {RouteName}" );
            Console.WriteLine( $"{prefix}Routing point: {RoutingPoint}" );
            // m_gpoStates is null until the first hardware update, so before then this line prints
            // "Nothing sent".
            Console.WriteLine( $"{prefix}Last sent states: {m_gpoStates?.ToString() ?? "Nothing sent"}" );
            Console.WriteLine( $"{prefix}States: {this}" );
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Logs the states, stores them as the last sent, then sends them. With no card attached
        /// the send is skipped, but the states are still recorded.
        /// </summary>
        protected override void UpdateHardware()
        {
            m_log.TraceInformation( $"Updating Sync card GPO states with {States}" );
            m_gpoStates = States;
            m_syncCardAdapter.SyncCard?.SendGpiOutputStates( m_gpoStates );
        }

        #endregion

        #region Private fields

        private static readonly SeverityTraceSource m_log =
            new SeverityTraceSource( "SyncCardAdapterLib.Gpio.OutputsDriver", SourceLevels.Information );

        /// <summary>
        /// Holds whatever States was at the last hardware update.
        /// </summary>
        private GpioCollection m_gpoStates;
        private readonly PRIRORA.SyncCardAdapterLib.SyncCardAdapter m_syncCardAdapter;

        #endregion
    }
}
