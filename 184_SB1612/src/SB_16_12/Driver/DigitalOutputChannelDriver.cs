using PRIRORA.TalbeVik.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.SB_16_12;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
    /// <summary>
    /// B16/12 digital output channel device driver.
    /// </summary>
    /// <remarks><p>There is no corresponding driver in B16/12 1.41 to implement the device driver interface.</p>
    /// <p>Analogous to <see cref="AnalogueOutputChannelDriver" />.</p></remarks>
    internal sealed class DigitalOutputChannelDriver
        : AudioOutputChannel, ISnapshottable<DigitalOutputParameterId>
    {
        /// <summary>
        /// Handed back unchanged by GetRenraTroDeviceParametersBuilder.
        /// </summary>
        private IBuildsRenraTroDeviceParameters renraTroDeviceParametersBuilder;

        /// <summary>
        /// Lists the parameters that the snapshot calls save and restore.
        /// </summary>
        private EnumeratedParametersCollection<DigitalOutputParameterId> snapshotParameters;

        private readonly ushort number;

        private StringDeviceParameter defaultNameParameter;

        private StringDeviceParameter nameParameter;

        private DigitalOutputChannelDriver(IProvidesChannelDomains domainsProvider)
            : base(domainsProvider)
        {
            // Needs the NetIO and a non-empty NetComponents from the base constructor; First
            // throws on an empty sequence.
            this.number = RensaviaAudioHelpers.GetMonoChannelNumber(this.NetIO.Index,
                this.NetComponents.First().Index);
        }

        #region instance life cycle

        /// <summary>
        /// Static, so every output driver logs through the same named source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("SB_16_12.Driver.DigitalOutputChannelDriver");

        /// <summary>Constructs device drivers with all their automatically initialised
        /// <see cref="DeviceParameter">DeviceParameters</see>.
        /// </summary>
        /// <param name="slot">The parent domain of this device driver's device.</param>
        /// <param name="firstIndex">The index of the first of the channel numbers offered by multichannel devices
        /// for the pair of device driver instances that this call creates.</param>
        /// <param name="count">The number of device driver instances to create in a multichannel device.</param>
        /// <returns>The array of newly constructed device driver instances representing a multichannel device's channel pairs.</returns>
        public static DigitalOutputChannelDriver[] Create(Slot slot, ushort firstIndex,
                    ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // Walks count / 2 slot indexes, one output pair each; an odd count loses a channel and
            // trips the length check below.
            var returnValue = Enumerable.Range(firstIndex, count / 2)
                .SelectMany(index =>
                {
                    // Transmit-only routing; one provider serves both channels of the pair, told
                    // apart by channel number.
                    var digitalOutputChannelDomainProviders = new RensaviaAudioChannelDomainsProvider(slot,
                        unchecked((uint)index), RoutingAssignerArgs.IoStyle.TxOnly, 1);
                    return RensaviaAudioHelpers.NumbersInPair
                        .Select(channelNumber => new DigitalOutputChannelDriver(
                            digitalOutputChannelDomainProviders.GetDomainsProvider(channelNumber)));
                })
                .ToArray();

            // Holds only when NumbersInPair yields two numbers per index, for example count 4 from
            // indexes firstIndex and firstIndex + 1.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(returnValue.All(driver => driver != null), "returnValue.All(!null)");
            return returnValue;
        }

        #endregion

        #region identification

        /// <seealso cref="AudioOutputChannel.ParameterNamePrefix" />
        protected override string ParameterNamePrefix => "SB_16_12.DigitalOutput.";

        /// <inheritdoc />
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() => this.renraTroDeviceParametersBuilder;

        #endregion

        #region Snapshottable

        EnumeratedParametersCollection<DigitalOutputParameterId> ISnapshottable<DigitalOutputParameterId>.
            SnapshotParameters => this.snapshotParameters;

        /// <summary>
        /// Both snapshot interfaces forward to the base methods so they share one state.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot() => this.TakeSnapshot();

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot) => this.ApplySnapshot(snapshot);

        /// <summary>The number of this output in its device.</summary>
        /// <seealso cref="DigitalOutputParameterId.NUMBER" />
        /// <seealso cref="AudioOutputChannel.Number" />
        public override ushort Number => this.number;

        /// <summary>The device's writable default name for its connector/channel pair.</summary>
        /// <seealso cref="DigitalOutputParameterId.CHANNEL_NAME_BINDING" />
        public override StringDeviceParameter DefaultNameParameter => this.defaultNameParameter;

        /// <summary>The name of the entity currently occupying the output.</summary>
        /// <seealso cref="DigitalOutputParameterId.CHANNEL_NAME" />
        public override StringDeviceParameter NameParameter => this.nameParameter;

        /// <summary>
        ///     <see cref="SeverityTraceSource" /> used by this device driver implementation.
        /// </summary>
        /// <seealso cref="AudioOutputChannel.Trace" />
        public override SeverityTraceSource Trace => traceSource;

        #endregion
    }
}
