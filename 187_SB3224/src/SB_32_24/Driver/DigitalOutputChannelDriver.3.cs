using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
    /// <summary>
    /// RENSAVIA to 2xDigital channel - i.e. 32_24 to Fader Pair
    /// </summary>
    internal sealed class DigitalOutputChannelDriver : 
                                    AudioOutputChannel,
                                    ISnapshottable<DigitalOutputParameterId>
    {
        /// <summary>
        /// con mon device parameters builder
        /// </summary>
        private IBuildsRenraTroDeviceParameters _renraTroDeviceParameters;

        /// <summary>
        /// snapshottable parameters backing field
        /// </summary>
        private EnumeratedParametersCollection<DigitalOutputParameterId> _snapshotParameters;

        /// <summary>
        /// number property backing field
        /// </summary>
        private readonly ushort _number;

        /// <summary>
        /// name parameter backing field
        /// </summary>
        private StringDeviceParameter _nameParameter;

        /// <summary>
        /// label parameter backing field
        /// </summary>
        private StringDeviceParameter _labelParameter;

        /// <summary>
        /// logging source
        /// </summary>
        private static readonly SeverityTraceSource _log = new SeverityTraceSource("SB_32_24.Driver.DigitalOutputChannelDriver");

        /// <summary>
        /// Initializes a new instance of the DigitalOutputChannelDriver class.
        /// </summary>
        ///  <param name="channelDomains">channel domains</param>
        private DigitalOutputChannelDriver(IProvidesChannelDomains channelDomains) : 
                                                                                    base(channelDomains)
        {
            // Derived once from the net IO index and the first net component index, using the same
            // rule as the input channel. NetIO and NetComponents must be set by the base
            // constructor, and NetComponents must not be empty.
            _number = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, this.NetComponents.First().Index);
        }
        
        /// <summary>
        /// Creates and initialises device parameters for a given slot at given offset of given length
        /// </summary>
        /// <param name="slot">slot</param>
        /// <param name="offset">slot offset</param>
        /// <param name="count">number of channels</param>
        /// <returns>new device parameter instances in an array</returns>
        public static DigitalOutputChannelDriver[] CreateAndInitialise(Slot slot, ushort offset, ushort count)
        {
            // The slot is needed to build the domains provider for every pair, so it must not be
            // null.
            PriroraAssert.Assert(slot != null, "slot != null");

            // One RENSAVIA number per pair, from offset up to offset + count/2 - 1. For example, offset
            // 0 and count 8 use RENSAVIA numbers 0 to 3 and yield eight channels. With integer
            // division, an odd count leaves one channel short and the length assertion below
            // fails.
            var result =
                Enumerable.Range(offset, count / 2)
                          .SelectMany(i => MakeCollectionOfChannelWrappers(slot, (uint)i))
                          .ToArray();
            
            // Each RENSAVIA number must give exactly two channels, so NumbersInPair must have two
            // entries for this to hold.
            PriroraAssert.Assert(result.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(result, m => m != null), "returnValue.All(!null)");

            return result;
        }

        /// <summary>
        /// Split IO style, unlike the Single style used for inputs. The provider is shared by both
        /// channels of one RENSAVIA number, and GetDomainsProvider is called once per offset in the
        /// pair.
        /// </summary>
        private static IEnumerable<DigitalOutputChannelDriver> MakeCollectionOfChannelWrappers(Slot slot, uint rensaviaAudioIndex)
        {
            var domainsFactory = new RensaviaAudioChannelDomainsProvider(slot, rensaviaAudioIndex, IoStyle.Split, 1);
            return
                RensaviaAudioHelpers
                    .NumbersInPair
                    .Select(offset => new DigitalOutputChannelDriver(domainsFactory.GetDomainsProvider(offset)));
        }
        
        #region IChannelApi Overrides

        /// <summary>
        /// gets the name or path of this node, used to build the parameter names within
        /// </summary>
        protected override string ParameterNamePrefix
        {
            // Name prefix for all parameters of output channels. It must stay different from the
            // input prefix so that the parameter names stay unique.
            get { return "SB_32_24.DigitalOutput."; }
        }

        /// <summary>
        /// gets the builder to use generating the list of control mon nodes
        /// </summary>
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            // The builder field is never assigned in the shown code, so this can return null.
            return _renraTroDeviceParameters;
        }

        #endregion

        #region Overrides of AudioChannel<DigitalOutputParameters>

        /// <summary>
        /// gets the snapshottable parameters collection
        /// </summary>
        EnumeratedParametersCollection<DigitalOutputParameterId> ISnapshottable<DigitalOutputParameterId>.SnapshotParameters
        {
            get { return _snapshotParameters; }
        }

        /// <summary>
        /// takes a snapshot
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            // Explicit interface members for snapshots hand the call to the public members of this
            // instance, so non-generic ISnapshottable callers and typed callers take the same
            // path.
            return this.TakeSnapshot();
        }

        /// <summary>
        /// applies the snapshot to this device
        /// </summary>
        /// <param name="snapshot">snapshot</param>
        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            return this.ApplySnapshot(snapshot);
        }
        
        #endregion

        #region IAudioChannel Implementation
    
        /// <summary>
        /// number accessor
        /// </summary>
        public override ushort Number { get { return _number; } }

        /// <summary>
        /// name parameter accessor
        /// </summary>
        public override StringDeviceParameter NameParameter { get { return _nameParameter; } }

        /// <summary>
        /// label parameter accessor
        /// </summary>
        public override StringDeviceParameter LabelParameter { get { return _labelParameter; } }

        /// <summary>
        /// trace accessor
        /// </summary>
        public override SeverityTraceSource Trace { get { return _log; } }

        #endregion
    }
}
