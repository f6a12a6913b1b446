using System;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib;

using PRIRORA.SB_16_12;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace SB_16_12.Driver
{
    /// <summary>
    ///     A representation of a SB_16_12 digital input channel appropriate for use by DSM devices.
    /// </summary>
    internal sealed class DigitalInputChannelDriver : AudioInputChannel<DigitalInputParameterId>, ITransmittedChannel, IOwnable
    {
        #region Private Fields

        private readonly ushort number;

        private readonly LocalOwnershipEnforcer<DigitalInputParameterId> owner;

        #endregion
        #region Private Constructors

        private DigitalInputChannelDriver(IProvidesChannelDomains outputID) : base(outputID)
        {
            // Number is the mono channel number derived from the stream index and the first
            // component index, not a value passed in by Build.
            number = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);

            // Created after the base constructor has set up the domains, because the enforcer
            // works on them.
            owner = this.BuildLocalOwnershipEnforcer();

            RefreshName();
        }

        #endregion

        #region Private Static Fields

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SB_16_12.Driver.DigitalInputChannelDriver");

        #endregion

        #region IOwnable

        IOwnershipContext IOwnable.OwnershipContext => owner.OwnershipContext;

        #endregion

        #region Public Static Methods

        /// <summary>
        ///    Builds the list of 'count' digital input channels. In this case count is the number of RENSAVIA streams so there is a 2 to 1 relationship with channels.
        /// </summary>
        public static DigitalInputChannelDriver[] Build(Slot slot, ushort count)
        {
            // count is the number of channels. count / 2 gives the number of RENSAVIA streams, each
            // carrying a pair. An odd count drops its last channel and fails the length assert.
            // For example, count 8 gives 4 streams and 8 drivers.
            PriroraAssert.Assert(slot != null, "slot != null");

            DigitalInputChannelDriver[] returnValue = Enumerable.Range(1, count / 2).SelectMany(channelNumber =>
                                                                                                {
                                                                                                    // One provider per stream. Both channels of the pair
                                                                                                    // take their domains from it.
                                                                                                    var domainsProvider = new RensaviaAudioChannelDomainsProvider(slot,
                                                                                                        (uint)channelNumber,
                                                                                                        RoutingAssignerArgs.IoStyle.Input,
                                                                                                        1u);

                                                                                                    // Makes one driver for each number in the pair, so
                                                                                                    // each stream contributes channels in pair order.
                                                                                                    return RensaviaAudioHelpers.NumbersInPair.Select(
                                                                                                        pairNumber =>
                                                                                                            new DigitalInputChannelDriver(domainsProvider.GetDomainsProvider(pairNumber)));
                                                                                                }).ToArray();

            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");

            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "returnValue.All(!null)");

            return returnValue;
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the channel number.
        /// </summary>
        public override ushort Number => number;

        /// <summary>
        ///     Gets the device name parameter.
        /// </summary>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Name);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }


        /// <summary>
        ///     Gets the device label parameter.
        /// </summary>
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Label);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <summary>
        ///     See <see cref="DanteDeviceIO.Trace" />
        /// </summary>
        public override SeverityTraceSource Trace => traceSource;

        /// <summary>
        ///     See <see cref="IOwnable.OwnershipDomainId" />
        /// </summary>
        public sealed override DomainId? OwnershipDomainId => DomainId.Stereo;

        #endregion
    }
}
