using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_16_12;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using Component = PRIRORA.SolraLor.Domains.Component;

namespace SB_16_12.Driver
{
    /// <summary>
    /// This driver instance represents a single digital mono output channel, including its names.
    /// </summary>
    internal sealed class DigitalOutputChannelDriver: AudioOutputChannel,
                                                      ISnapshottable<DigitalOutputParameterId>
    {
        /// <summary>
        /// One trace source is shared by all digital output channel drivers.
        /// </summary>
        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("SB_16_12.Driver.DigitalOutputChannelDriver");

        /// <summary>
        /// Prefix of the parameter names of DigitalOutputChannelDriver instances.
        /// </summary>
        protected override string ParameterNamePrefix => "SB_16_12.DigitalOutput.";

        /// <summary>
        /// Builder for the device parameters of this driver.
        /// </summary>
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() => parametersBuilder;

        /// <summary>
        /// Constructor. Takes an input provider to construct the driver with.
        /// </summary>
        /// <param name="provider">Structure containing domains ranges the driver should use.</param>
        private DigitalOutputChannelDriver(IProvidesChannelDomains provider)
            : base(provider)
        {
            // The mono number comes from the network IO index and the first component's index, so
            // the two channels of a pair differ only through their component index.
            number = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
        }

        /// <summary>
        /// Creates a driver for each mono channel of the given range of RENSAVIA channel pairs.
        /// </summary>
        /// <param name="slot">Slot holding the channels.</param>
        /// <param name="firstPairIndex">Index of the first RENSAVIA channel pair.</param>
        /// <param name="count">Number of mono channels; each RENSAVIA pair holds two.</param>
        /// <returns>The created drivers.</returns>
        public static DigitalOutputChannelDriver[] OpenQueueAndFindStore(Slot slot, ushort firstPairIndex, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // count/2 pairs are walked because each RENSAVIA pair yields two mono channels; an odd
            // count drops its last channel and then fails the length check below. Example:
            // firstPairIndex 0, count 12 walks pairs 0 to 5 and returns twelve drivers.
            DigitalOutputChannelDriver[] returnValue = Enumerable.Range(firstPairIndex, count/2)
                                                        .SelectMany(pairIndex =>
                                                                        {
                                                                            // Same construction as the inputs but with the
                                                                            // receive output style; one provider per RENSAVIA pair is
                                                                            // shared by both of its mono channels.
                                                                            var domains = new RensaviaAudioChannelDomainsProvider(slot, (uint)pairIndex, IoStyle.ReceiveOutput, 1u);
                                                                            return RensaviaAudioHelpers.NumbersInPair.Select(
                                                                                    numberInPair => new DigitalOutputChannelDriver(domains.GetDomainsProvider(numberInPair)));
                                                                        }
                                                                   ).ToArray();

            // Holds only when count is even and NumbersInPair yields two entries per pair.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "returnValue.All(!null)");

            return returnValue;
        }

        /// <summary>
        /// The parameters taken into snapshots.
        /// </summary>
        EnumeratedParametersCollection<DigitalOutputParameterId> ISnapshottable<DigitalOutputParameterId>.SnapshotParameters => snapshotParameters;

        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            // Forwards the non-generic interface call to the TakeSnapshot extension for this type,
            // which works over SnapshotParameters.
            return this.TakeSnapshot();
        }

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            // Forwards to the ApplySnapshot extension and passes its result through unchanged.
            return this.ApplySnapshot(snapshot);
        }

        /// <summary>
        /// The mono channel number of this instance.
        /// </summary>
        public override ushort Number => number;

        /// <summary>
        /// The default name for the channel.
        /// </summary>
        public override StringDeviceParameter DefaultNameParameter => defaultNameParameter;

        /// <summary>
        /// The mutable name parameter of the channel.
        /// </summary>
        public override StringDeviceParameter NameParameter => nameParameter;

        /// <summary>
        /// Trace source of this driver.
        /// </summary>
        public override SeverityTraceSource Trace => Logger;

        private readonly ushort number;
        /// <summary>
        /// These fields are never assigned in this class, so the matching properties return null
        /// unless they are set elsewhere in the class.
        /// </summary>
        private EnumeratedParametersCollection<DigitalOutputParameterId> snapshotParameters;
        private StringDeviceParameter defaultNameParameter;
        private StringDeviceParameter nameParameter;
        private IBuildsRenraTroDeviceParameters parametersBuilder;
    }
}
