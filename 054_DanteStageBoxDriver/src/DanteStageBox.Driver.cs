/*
 * Several MEF-exported registries map each parameter id of a Stagebox's analogue inputs, analogue
 * outputs, device and GPI channels to the factory type that builds that parameter. A generic
 * factory base passes MEF-imported resources into driver construction, and the 8-channel
 * compensated driver's nested Factory uses it. The AUTOGAIN diagnostic command parses device names
 * and options and builds a GainSweeper. The sweeper's timer sends a repeating up-and-down gain
 * ramp to every ResourceInfo IO of the chosen devices, and the stop switch stops and disposes it.
 * GpiOutputIO adds local ownership enforcement to GPI output channels, and MicGainRangeController
 * recomputes a mic gain range from a mode flag, a pad switch and an optional offset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.DanteStageBox.Driver.Models;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Exported to MEF as a shared ConfigTypeRegistryTree, so one instance serves every importer;
    /// the base class reads the id-to-factory-type map through TestStream.
    /// </summary>
    [Export( typeof( ConfigTypeRegistryTree ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    sealed class AnalogueInputConfigTypes : PageSetRegistryTree< AnalogueInputParameterId >
    {
        public AnalogueInputConfigTypes( ) { }

        /// <summary>
        /// Static and read-only, so all instances share one map; each analogue input parameter id
        /// is looked up here to find the factory type that builds it. Many switch-like ids share
        /// SwitchParameterFactory, and Gain and FineGainDisplay share GainParameterFactory.
        /// </summary>
        private static readonly Dictionary< AnalogueInputParameterId, System.Type > parameterFactories = new Dictionary< AnalogueInputParameterId, System.Type >( )
        {
            {   AnalogueInputParameterId.NameUserDefined, typeof( StringParameterFactory )                    },
            {   AnalogueInputParameterId.NameSlot, typeof( StringParameterFactory )                           },
            {   AnalogueInputParameterId.StatusLedColour, typeof( LedColourDeviceParameter.Factory )          },
            {   AnalogueInputParameterId.Meter, typeof( MeterSlotParameterFactory )                           },
            {   AnalogueInputParameterId.SignalOverload, typeof( SignalOverloadFlagParameterFactory )         },
            {   AnalogueInputParameterId.PhantomPower48VSwitch, typeof( SwitchParameterFactory )              },
            {   AnalogueInputParameterId.Mode, typeof( AnalogueInputModeDeviceParameter.ParameterFactory )   },
            {   AnalogueInputParameterId.Gain, typeof( GainParameterFactory )                                 },
            {   AnalogueInputParameterId.FineGainDisplay, typeof( GainParameterFactory )                      },
            {   AnalogueInputParameterId.Mute, typeof( SwitchParameterFactory )                               },
            {   AnalogueInputParameterId.StartVcaLevelRampOn, typeof( SwitchParameterFactory )                },
            {   AnalogueInputParameterId.StartVcaLevelRampOff, typeof( SwitchParameterFactory )               },
            {   AnalogueInputParameterId.Attack, typeof( SwitchParameterFactory )                             },
            {   AnalogueInputParameterId.Release, typeof( SwitchParameterFactory )                            },
            {   AnalogueInputParameterId.Pad, typeof( SwitchParameterFactory )                                },
            {   AnalogueInputParameterId.NoiseGateThresholdDetect, typeof( SwitchParameterFactory )           },
            {   AnalogueInputParameterId.OwnerName, typeof( OwnerNameDeviceParameter.Factory )                },
            {   AnalogueInputParameterId.OwnershipState, typeof( LocalOwnershipStateDeviceParameter.Factory ) }
        };

        /// <summary>
        /// Supplies the map to the PageSetRegistryTree base; the same static dictionary instance is
        /// returned on every call.
        /// </summary>
        protected override Dictionary< AnalogueInputParameterId, Type > TestStream
        {
            get { return parameterFactories; }
        }
    }

    /// <summary>
    /// Same registration pattern as the input registry, keyed by analogue output parameter ids.
    /// </summary>
    [Export( typeof( ConfigTypeRegistryTree ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    sealed class AnalogueOutputConfigTypes : PageSetRegistryTree< AnalogueOutputParameterId >
    {
        public AnalogueOutputConfigTypes( ) { }

        /// <summary>
        /// Outputs carry no ownership, gain or LED entries, only names, metering, the overload
        /// flag, mute and power.
        /// </summary>
        private static readonly Dictionary< AnalogueOutputParameterId, System.Type > parameterFactories
            = new Dictionary< AnalogueOutputParameterId, System.Type >( )
              {
                  {   AnalogueOutputParameterId.NameUserDefined, typeof( StringParameterFactory )           },
                  {   AnalogueOutputParameterId.NameSlot, typeof( StringParameterFactory )                  },
                  {   AnalogueOutputParameterId.Meter, typeof( MeterSlotParameterFactory )                  },
                  {   AnalogueOutputParameterId.SignalOverload, typeof( SignalOverloadFlagParameterFactory ) },
                  {   AnalogueOutputParameterId.Mute, typeof( SwitchParameterFactory )                      },
                  {   AnalogueOutputParameterId.Power, typeof( SwitchParameterFactory )                     }
              };

        protected override Dictionary< AnalogueOutputParameterId, Type > TestStream
        {
            get { return parameterFactories; }
        }
    }

    /// <summary>
    /// Device-level registry; unlike the channel registries this class is not sealed.
    /// </summary>
    [Export( typeof( ConfigTypeRegistryTree ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    class DeviceConfigTypes : PageSetRegistryTree< DeviceParameterId >
    {
        public DeviceConfigTypes( ) { }

        /// <summary>
        /// Error and failure flags use LogicalOrParameterFactory, and the three bulk ownership ids
        /// map to dedicated device parameter factories alongside owner name and ownership state.
        /// </summary>
        private static readonly Dictionary< DeviceParameterId, System.Type > parameterFactories = new Dictionary< DeviceParameterId, Type >( )
        {
            {   DeviceParameterId.NameUserAssigned, typeof( IntParameterFactory )                                   },
            {   DeviceParameterId.WordClockMaster, typeof( SwitchParameterFactory )                                 },
            {   DeviceParameterId.WordClockNotDetected, typeof( SwitchParameterFactory )                            },
            {   DeviceParameterId.MeterError, typeof( LogicalOrParameterFactory )                                   },
            {   DeviceParameterId.UpdateState, typeof( MultiSwitchStateParameterFactory )                           },
            {   DeviceParameterId.DeviceFailure, typeof( LogicalOrParameterFactory )                                },
            {   DeviceParameterId.OwnerName, typeof( OwnerNameDeviceParameter.Factory )                             },
            {   DeviceParameterId.OwnershipState, typeof( LocalOwnershipStateDeviceParameter.Factory )              },
            {   DeviceParameterId.OwnAllUnownedDomains, typeof( OwnAllUnownedDomainsDeviceParameter.Factory )       },
            {   DeviceParameterId.OwnTakeAllDomains, typeof( OwnOrTakeAllDomainsDeviceParameter.Factory )           },
            {   DeviceParameterId.ReleaseAllOwnedDomains, typeof( ReleaseAllOwnedDomainsDeviceParameter.Factory )   }
        };

        protected override Dictionary< DeviceParameterId, Type > TestStream
        {
            get { return parameterFactories; }
        }
    }

    /// <summary>
    /// GPI input registry with a single entry.
    /// </summary>
    [Export( typeof( ConfigTypeRegistryTree ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    sealed class GpiInputConfigTypes : PageSetRegistryTree< GpiInputParameterId >
    {
        public GpiInputConfigTypes( ) { }

        private static readonly Dictionary< GpiInputParameterId, System.Type > parameterFactories = new Dictionary< GpiInputParameterId, Type >( )
        {
            {   GpiInputParameterId.Description, typeof( SwitchParameterFactory ) }
        };

        protected override Dictionary< GpiInputParameterId, Type > TestStream
        {
            get { return parameterFactories; }
        }
    }

    [Export( typeof( ConfigTypeRegistryTree ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    sealed class GpiOutputConfigTypes : PageSetRegistryTree< GpiOutputParameterId >
    {
        public GpiOutputConfigTypes( ) { }

        /// <summary>
        /// GPI outputs add owner name and ownership state factories, matching the local ownership
        /// enforcement built in GpiOutputIO.
        /// </summary>
        private static readonly Dictionary< GpiOutputParameterId, System.Type > parameterFactories
            = new Dictionary< GpiOutputParameterId, System.Type >( )
            {
                {   GpiOutputParameterId.Description, typeof( SwitchParameterFactory )              },
                {   GpiOutputParameterId.OwnerName, typeof( OwnerNameDeviceParameter.Factory )      },
                {   GpiOutputParameterId.OwnershipState, typeof( LocalOwnershipStateDeviceParameter.Factory ) }
            };

        protected override Dictionary< GpiOutputParameterId, Type > TestStream
        {
            get { return parameterFactories; }
        }
    }

    // Helper base class to avoid repeating the MEF plumbing on each driver factory
    abstract class StageBoxDriverFactory< T > : DeviceDriverFactory
    {
        /// <summary>
        /// Filled in by MEF composition after construction, so it is only set once the part is
        /// composed; CreateDevice passes it into every DeviceDriverConstructionArgs.
        /// </summary>
        [Import]
        private ResourceImporter resourceImporter;
        private readonly DanteDeviceClassification classification;

        /// <summary>
        /// Derived factories build the concrete driver here from the prepared arguments.
        /// </summary>
        protected abstract ContextLayoutRegistryTree CreateDriver( DeviceDriverConstructionArgs args );

        /// <summary>
        /// The classification is supplied by the derived class, which in
        /// CompensatedEightInOut.Factory comes from its importing constructor.
        /// </summary>
        protected StageBoxDriverFactory( DanteDeviceClassification classification )
        {
            this.classification = classification;
        }

        public sealed override DanteDeviceClassification DeviceClassification { get { return classification; } }

        /// <summary>
        /// T is the concrete driver type this factory produces.
        /// </summary>
        public sealed override System.Type DeviceType { get { return typeof( T ); } }

        /// <summary>
        /// Sealed so every derived factory builds its arguments the same way, from the host, the
        /// index on that host and the imported resource importer, before delegating to
        /// CreateDriver.
        /// </summary>
        protected sealed override ContextLayoutRegistryTree CreateDevice( ActionCollectionRegistryTree host, ushort indexOnHost )
        {
            return CreateDriver( new DeviceDriverConstructionArgs( host, indexOnHost, resourceImporter ) );
        }
    }

    /// <summary>
    /// Drives a repeating up-and-down gain ramp: a timer fires every SweepDuration / StepCount
    /// milliseconds and each tick moves the gain by (HighGain - LowGain) / StepCount, reversing
    /// direction at either bound. With the defaults, 10000 ms over 500 steps gives a 20 ms tick and
    /// a 0.002 step between 0 and 1.
    /// </summary>
    sealed class GainSweeper : IDisposable
    {
        public const UInt32 MillisecondsPerSecond = 1000;
        /// <summary>
        /// Volatile because Dispose may run on a different thread from the timer callbacks; once
        /// set, a second Dispose does nothing.
        /// </summary>
        private volatile bool disposed;
        private readonly ComponentInvoker[] devices;
        private Single lowGain;
        private readonly System.Timers.Timer timer;
        /// <summary>
        /// Last value sent by Step; Start resets it to LowGain.
        /// </summary>
        private Single currentGain;
        /// <summary>
        /// Signed increment; Step flips its sign at each bound, and UpdateGainStep resets it to the
        /// positive value derived from the current bounds and count.
        /// </summary>
        private Single gainStep;
        private Double sweepDuration = 10000;
        private UInt32 stepCount = 500;
        private Single highGain = 1;

        public GainSweeper( IEnumerable< ComponentInvoker > devices )
        {
            // Copied into an array so the device set stays fixed for the life of the sweeper.
            this.devices = System.Linq.Enumerable.ToArray( devices );

            // Field initialisers have already run, so StepInterval here uses the default 10000 /
            // 500 = 20 ms.
            System.Timers.Timer a = new System.Timers.Timer( StepInterval );
            // AutoReset keeps the timer firing each interval until Stop, rather than only once.
            a.AutoReset = true;
            timer = a;
            timer.Elapsed += OnTimerElapsed;
            // Initial step from the defaults: (1 - 0) / 500 = 0.002.
            UpdateGainStep( );
        }

        public Double SweepDuration
        {
            get { return sweepDuration; }
            set
            {
                if( timer.Enabled )
                {
                    throw new InvalidOperationException( "Can not change sweep duration while programme is underway" );
                }

                // The interval is recomputed from the new duration and the current step count,
                // e.g. 5000 ms over 500 steps gives 10 ms.
                sweepDuration = value;
                timer.Interval = StepInterval;
            }
        }

        public UInt32 StepCount
        {
            get { return stepCount; }
            set
            {
                // A zero count is stored but leaves the timer interval as it was; the gain step is
                // recomputed from the new count in every case.
                stepCount = value;

                if( stepCount > 0 )
                {
                    timer.Interval = StepInterval;
                }

                UpdateGainStep( );
            }
        }

        public Single LowGain
        {
            get { return lowGain; }
            set
            {
                // Keeps HighGain at least 1 above LowGain: setting LowGain to 5 while HighGain is
                // 1 finds 5 >= 0 and raises HighGain to 6.
                lowGain = value;

                if( lowGain >= highGain - 1 )
                {
                    highGain = lowGain + 1;
                }

                UpdateGainStep( );
            }
        }

        public Single HighGain
        {
            get { return highGain; }
            set
            {
                // Mirror rule: setting HighGain to 3 while LowGain is 5 finds 3 <= 6 and lowers
                // LowGain to 2.
                highGain = value;

                if( highGain <= lowGain + 1 )
                {
                    lowGain = highGain - 1;
                }

                UpdateGainStep( );
            }
        }

        public Boolean IsRunning
        {
            // Timer.Enabled is true between Start and Stop, so it doubles as the running flag.
            get { return timer.Enabled; }
        }

        public Boolean Start()
        {
            // A second Start returns false and leaves the current gain and direction untouched.
            if( IsRunning )
            {
                return false;
            }

            // Each run begins at LowGain; the first tick goes one step above it, or, if a previous
            // run left the step negative, the first tick clamps to LowGain and turns upward.
            currentGain = LowGain;
            timer.Start( );

            return true;
        }

        public Boolean Stop()
        {
            // Returns false when not running; currentGain and the step direction are kept as they
            // were.
            if( !IsRunning )
            {
                return false;
            }

            timer.Stop();

            return true;
        }

        private Double StepInterval
        {
            // Milliseconds between ticks, as a Double because Timer.Interval takes one.
            get { return SweepDuration / StepCount; }
        }

        private void UpdateGainStep()
        {
            // Single-precision division, so the bounds are reached through the clamping in Step
            // rather than by exact accumulation.
            gainStep = ( HighGain - LowGain ) / StepCount;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so Step and the gain
        /// requests run off the thread that called Start.
        /// </summary>
        private void OnTimerElapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            Step( );
        }

        /// <summary>
        /// Produces a triangle wave: with low 0, high 1 and step 0.002, the value after 0.998 is
        /// 1.0, which meets HighGain, is clamped to 1 and turns the step to -0.002; the descent
        /// later clamps at 0 and turns upward again.
        /// </summary>
        private void Step()
        {
            Single a = currentGain + gainStep;

            if( a >= HighGain )
            {
                gainStep *= -1;
                a = HighGain;
            }
            else if( a <= LowGain )
            {
                gainStep *= -1;
                a = LowGain;
            }

            SetGain( a );
            currentGain = a;
        }

        private void SetGain( Single gain )
        {
            // Flattens the IO channels of every device and sends the gain only to those that are
            // ResourceInfo instances; other IO types are skipped.
            foreach( ResourceInfo b in devices.SelectMany( GetDeviceIOs ).OfType< ResourceInfo >( ) )
            {
                b.SplitFormAndTestStream.RequestSet( gain );
            }
        }

        public void Dispose()
        {
            // There is no finalizer, so disposing is always true when the private overload runs.
            Dispose( true );
        }

        private void Dispose( Boolean disposing )
        {
            if( disposing && !disposed )
            {
                // Unhooking first means ticks raised after this point no longer reach Step.
                timer.Elapsed -= OnTimerElapsed;
                timer.Stop( );
                timer.Dispose( );
                disposed = true;
            }
        }

        /// <summary>
        /// Used as the method group for SelectMany in SetGain.
        /// </summary>
        private static IEnumerable< DanteDeviceIO > GetDeviceIOs( ComponentInvoker device )
        {
            return device.DanteDeviceIO;
        }
    }

    /// <summary>
    /// Exported to MEF as a diagnostics command, implementing both ICommand interfaces with the one
    /// class.
    /// </summary>
    [Export( typeof( PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand ) )]
    sealed class AutoGainCommand : PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand, PRIRORA.DanteDotNet.Diagnostics.ICommand
    {
        [Import]
        private DevicesHost devicesHost;
        /// <summary>
        /// Null when no programme runs; Execute creates it and StopProgramme disposes and clears
        /// it, so at most one sweep runs per command instance.
        /// </summary>
        private GainSweeper sweeper;
        private const String CommandName = "AUTOGAIN";
        private const String CommandDescription = "Runs a programme of automatic gain change sweeps across specified Stageboxes";
        private const String DevicesParameter = "Devices";
        private const String StopSwitch = "Stop";
        private const String SweepDurationOption = "Sweep duration ms";
        private const String PeriodOption = "TX period";
        private const String LowGainOption = "Low gain";
        private const String HighGainOption = "High gain";

        public AutoGainCommand() { }

        /// <summary>
        /// Registers AUTOGAIN with Execute as its handler, a Devices quoted parameter, the s stop
        /// switch and the d, c, l and h numeric options; the option names are the constants above,
        /// which Execute uses to read the values back.
        /// </summary>
        public void AddToLevel( SymbolScope level )
        {
            level.HideMethod( ( ToolbarStream )
                new TeltanexScope( CommandName, CommandDescription, Execute,
                                  new PathHelper( DevicesParameter, "Names of Stagebox devices whose gains are to be automated." ),
                                  new SelectionConverter( 's', StopSwitch, "Stops any programme currently running." ),
                                  new DockingPaneEventArgs( 'd', SweepDurationOption, "Duration, in ms, of each complete gain sweep." ),
                                  new DockingPaneEventArgs( 'c', PeriodOption, "Number of steps during a sweep." ),
                                  new DockingPaneEventArgs( 'l', LowGainOption, "Low gain, in dB, to start each sweep at." ),
                                  new DockingPaneEventArgs( 'h', HighGainOption, "High gain, in dB, to sweep to and back down from." ) ) );
        }

        private IEnumerable< ComponentInvoker > StageBoxes
        {
            // Lazily filtered, so each enumeration sees the host's current devices.
            get { return devicesHost.CheckMenuItem.OfType< ComponentInvoker >( ); }
        }

        private void Execute( IconDesigner command )
        {
            #region Stop
            // The stop switch takes priority over every other option on the same command line.
            if( command.LoadControl( StopSwitch ) )
            {
                StopProgramme( );
                return;
            }
            #endregion

            // Already started?
            if( sweeper != null )
            {
                // A second start is refused rather than replacing the running sweeper.
                Console.WriteLine( "Programme already underway." );
                return;
            }

            // Get stageboxes to drive
            ComponentInvoker[] a = FindDevices( command );

            // Null means no names could be parsed or none matched a device.
            if( a == null )
            {
                return;
            }

            // Names come from each device's addressPosition, the same field FindDevice matches
            // against.
            Console.WriteLine( "Using devices: {0}", ProcessEventArgsStubLoader.DetachBookmark( a.Select( GetDeviceName ), false, true, " " ) );

            // Start driving them
            sweeper = new GainSweeper( a );

            #region Sweep duration ms
            Int32 b;

            // A negative value is ignored, so the cast to unsigned cannot wrap. The duration is
            // applied before the step count, and the low gain before the high gain, so the high
            // value wins when the two conflict.
            if( command.DisconnectDialog( SweepDurationOption, out b ) && b >= 0 )
            {
                sweeper.SweepDuration = ( UInt32 ) b;
            }
            #endregion

            #region Period ms
            Int32 c;

            if( command.DisconnectDialog( PeriodOption, out c ) && c >= 0 )
            {
                // The c option, labelled TX period, sets the number of steps, which also changes
                // the tick interval for the current duration.
                sweeper.StepCount = ( UInt32 ) c;
            }
            #endregion

            #region Low gain
            Double d;

            if( command.SplitStore( LowGainOption, out d ) )
            {
                // Parsed as Double and narrowed to Single, so very precise inputs are rounded.
                sweeper.LowGain = ( Single ) d;
            }
            #endregion

            #region High gain
            Double e;

            if( command.SplitStore( HighGainOption, out e ) )
            {
                sweeper.HighGain = ( Single ) e;
            }
            #endregion

            // If the Devices parameter was absent and the host has no Stageboxes, the sweeper
            // starts with an empty device array and its ticks set nothing.
            sweeper.Start( );
        }

        private void StopProgramme()
        {
            #region if not started
            // Reached only through the stop switch.
            if( sweeper == null )
            {
                Console.WriteLine( "No programme underway." );
                return;
            }
            #endregion

            // The sweeper is stopped and disposed, so its timer is released here.
            sweeper.Stop( );
            sweeper.Dispose( );
            sweeper = null;

            Console.WriteLine( "Programme stopped." );
        }

        /// <summary>
        /// Searches the command for the named quotation parameter and attempts to convert it to a list
        /// of device names.
        /// If the automation wants to be applied to all Stageboxes then the parameter will be omitted.
        /// Even if the parameter is present, the device names may well bear no resemblance to devices
        /// seen on the loop.
        /// </summary>
        /// <param name="command">The parsed command.</param>
        /// <returns>
        /// All Stageboxes if no parameter found; otherwise the devices matching the given names.
        /// Null if no device names could be determined or no given name corresponds to any device.
        /// </returns>
        private ComponentInvoker[] FindDevices( IconDesigner command )
        {
            String a;
            #region if not found
            // Absence of the Devices parameter selects every Stagebox currently on the host.
            if( !command.QuoteOptions( DevicesParameter, out a ) )
            {
                return StageBoxes.ToArray( );
            }
            #endregion

            // Names are comma separated and trimmed of spaces only, so "A, B" yields "A" and "B"
            // while a tab stays part of a name.
            String[] b = a.Split( ',' ).Select( TrimName ).ToArray( );

            #region if no names
            if( b.Length == 0 )
            {
                Console.WriteLine( "Unable to determine any device names." );

                return null;
            }
            #endregion

            Console.WriteLine( "Using device names: {0}", ProcessEventArgsStubLoader.DetachBookmark( b, false, true, " " ) );

            // FindDevice yields null for an unmatched name, and the sequence goes through
            // ProcessEventArgsStubLoader.TestStream before the count check.
            ComponentInvoker[] c = ProcessEventArgsStubLoader.TestStream( b.Select( FindDevice ) ).ToArray( );

            if( c.Length == 0 )
            {
                Console.WriteLine( "No matching devices found." );

                return null;
            }

            return c;
        }

        private static String GetDeviceName( ComponentInvoker device )
        {
            return device.addressPosition;
        }

        private static String TrimName( String name )
        {
            // Only the space character is trimmed from either end.
            return name.Trim( ' ' );
        }

        private ComponentInvoker FindDevice( String name )
        {
            // Exact, case-sensitive comparison against addressPosition; the first device with that
            // name is used.
            return StageBoxes.FirstOrDefault( device => device.addressPosition == name );
        }
    }

    /// <summary>
    /// GPI output channel whose domains are built as an output-style GPI channel and whose
    /// ownership is enforced locally in the Gpio domain.
    /// </summary>
    internal sealed class GpiOutputIO : DanteDeviceIO< GpiOutputParameterId >, IOwnable
    {
        public GpiOutputIO( Slot slot, int index, ServerScopeRegistryTree parent )
            : base( new GpiChannelDomainsBuilder( slot, index, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Output ), parent )
        {
            // Built after the base constructor has run, so the enforcer works on a fully
            // constructed channel.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer( );
        }

        /// <summary>
        /// Static, so all GPI outputs log to one named trace source.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource( "DanteStageBox.Driver.GpiOutput", true );

        public override SeverityTraceSource Trace { get { return trace; } }

        public override DomainId? OwnershipDomainId
        {
            get { return DomainId.Gpio; }
        }

        private readonly LocalOwnershipEnforcer< GpiOutputParameterId > ownershipEnforcer;

        /// <summary>
        /// Explicit interface member; ownership state is exposed only through the enforcer's
        /// context.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return ownershipEnforcer.OwnershipContext; }
        }

        protected override void Dispose( Boolean disposing )
        {
            // The finally block makes the base disposal run even if disposing the enforcer throws.
            try
            {
                if( disposing )
                {
                    ownershipEnforcer.Dispose( );
                }
            }
            finally
            {
                base.Dispose( disposing );
            }
        }
    }

    /// <summary>
    /// Keeps a mic gain parameter's range in step with a mode flag, a pad switch and an optional
    /// continuous offset, recomputing through MicGain.ConfigureMicGainRange whenever any of them
    /// changes.
    /// </summary>
    internal sealed class MicGainRangeController : DriveOptionsRegistryTree
    {
        private GainDeviceParameter gain;
        private SwitchDeviceParameter padSwitch;
        private BoolParameter modeParameter;
        /// <summary>
        /// Combines switched shifts, such as the pad, and a continuous offset into one accumulated
        /// shift, and raises AccumulatedRangeShiftChanged when that total changes.
        /// </summary>
        private GainRangeShiftAccumulator rangeShiftAccumulator = new GainRangeShiftAccumulator( );

        public MicGainRangeController( GainDeviceParameter gain, SwitchDeviceParameter padSwitch )
        {
            this.gain = gain;
            this.padSwitch = padSwitch;

            rangeShiftAccumulator.AccumulatedRangeShiftChanged += OnAccumulatedRangeShiftChanged;
            // The pad switch is registered as a switched range shifter with a shift of -20; it is
            // dereferenced here, so it must be supplied.
            rangeShiftAccumulator.AttachSwitchedRangeShifter( padSwitch.ListResourceAndTestStream, -20 );
        }

        private Boolean IsModeActive
        {
            get
            {
                Boolean value;

                // False when no mode parameter is attached, when it has no value yet, or when its
                // value is false.
                return modeParameter != null && modeParameter.GetValue( out value ) && value;
            }
        }

        public BoolParameter ModeParameter
        {
            get { return modeParameter; }
            set
            {
                // Returning on the same instance keeps the handler from being subscribed twice.
                if( ReferenceEquals( modeParameter, value ) )
                {
                    return;
                }

                if( modeParameter != null )
                {
                    modeParameter.ValueUpdated -= OnModeValueUpdated;
                }

                modeParameter = value;

                if( modeParameter != null )
                {
                    modeParameter.ValueUpdated += OnModeValueUpdated;
                }

                // Recomputed even when the new parameter is null, which makes the mode inactive.
                UpdateMode( );
            }
        }

        public void AttachRangeOffsetter( IntParameter offset )
        {
            // The offset feeds the accumulator, so its changes reach UpdateRange through
            // OnAccumulatedRangeShiftChanged.
            rangeShiftAccumulator.SetContinuousRangeOffsetter( offset );
        }

        private void UpdateMode( )
        {
            Boolean a = IsModeActive;

            if( padSwitch != null )
            {
                // The mode state is passed to the pad switch, with this controller as the first
                // argument, before the range is recomputed.
                this.padSwitch.CloseEditorAndTestStream( this, a );
            }

            // While the mode is active, switched shifts such as the pad's are suspended in the
            // accumulator.
            rangeShiftAccumulator.SwitchedRangeShiftingIsSuspended = a;
            UpdateRange( );
        }

        private void UpdateRange()
        {
            if( gain != null )
            {
                // Both paths, a mode change and a shift change, end here, and the range is set
                // from the current mode and accumulated shift together.
                MicGain.ConfigureMicGainRange( gain.Range, IsModeActive, rangeShiftAccumulator.AccumulatedRangeShift );
            }
        }

        private void OnModeValueUpdated( Object sender, ParameterValueEventArgs< bool > e )
        {
            UpdateMode( );
        }

        private void OnAccumulatedRangeShiftChanged( Object sender, System.EventArgs e )
        {
            UpdateRange( );
        }

        protected override void Dispose( Boolean disposing )
        {
            try
            {
                if( disposing )
                {
                    // Read into a local and then cleared, so a second Dispose skips the
                    // accumulator.
                    GainRangeShiftAccumulator a = rangeShiftAccumulator;

                    if( a != null )
                    {
                        a.Dispose( );
                        rangeShiftAccumulator = null;
                    }

                    // With gain cleared, UpdateRange does nothing if it is reached after disposal.
                    padSwitch = null;
                    gain = null;

                    if( modeParameter != null )
                    {
                        // Unhooked so the mode parameter no longer calls into this controller.
                        modeParameter.ValueUpdated -= OnModeValueUpdated;
                        modeParameter = null;
                    }
                }
            }
            finally
            {
                base.Dispose( disposing );
            }
        }
    }

    /// <summary>
    /// The Stagebox 8 channel I/O device driver.
    /// Provides a description of the functionality of the Stagebox 8 channel I/O.
    /// Only the framework should reference or use this class directly.
    /// </summary>
    [DeviceClassification( "8 I/O Dante Stage Box (Compensated)", false )]
    [StageBoxDeviceContracts]
    [StageBoxSpecification( 8, 0, 0, 0 )]
    internal sealed class CompensatedEightInOut : ReferenceList
    {
        public const UInt16 ChannelCount = 8;
        /// <summary>
        /// The first range specifier uses ChannelCount for both arguments and the second uses 0 for
        /// both.
        /// </summary>
        private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges( new RangeSpecifier( ChannelCount, ChannelCount ),
                                                                                           new RangeSpecifier( 0, 0 ) );
        /// <summary>
        /// Private, so instances come only from the nested Factory.
        /// </summary>
        private CompensatedEightInOut(DeviceDriverConstructionArgs args)
            : base(args, channelRanges)
        {
            // Called once the base has been set up with the channel ranges.
            base.EditSolutionAndTestStream();
        }

        /// <summary>
        /// This class defines a <see cref="DeviceDriverFactory"/> for the
        /// <see cref="CompensatedEightInOut"/>.
        /// </summary>
        /// <remarks>
        /// Do not attempt to create instances of this class directly.
        /// Leave it to the framework as it will create them automatically <see cref="N:System.ComponentModel.Composition"/>.
        /// </remarks>
        internal sealed class Factory : StageBoxDriverFactory< CompensatedEightInOut >
        {
            /// <summary>
            /// MEF calls this non-public constructor and supplies the classification part, which
            /// the base then exposes as DeviceClassification.
            /// </summary>
            [ImportingConstructor]
            private Factory( CompensatedEightInOutClassification classification )
                : base( classification ) { }

            protected override ContextLayoutRegistryTree CreateDriver( DeviceDriverConstructionArgs args )
            {
                // Each call produces a new driver for the host and index carried in args.
                return new CompensatedEightInOut( args );
            }
        }
    }
}
