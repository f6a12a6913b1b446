/*
 * Wraps one digital input channel on an SB_16_12 slot, where channels are built in pairs.
 * RebuildDevice makes one domains provider per pair and one driver per entry of
 * RensaviaAudioHelpers.NumbersInPair, and each driver takes its domains from that provider. The
 * constructor derives a mono channel number from the network IO index and the first network
 * component, and the Number override reports it. It also builds a local ownership enforcer behind
 * IOwnable.OwnershipContext.
 */
#region Using Directives

using System;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_16_12;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.IO;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;
using DomainId = PRIRORA.WelveZo.Ownership.DomainId;

#endregion

namespace SB_16_12.Driver
{
    /// <summary>
    /// The driver/wrapper for an instance of a digital
    /// <see cref="PRIRORA.SolraLor.Directionality.Input" /> <see cref="PRIRORA.SolraLor.Channels.IAudioChannel" /> on SB_16_12.
    /// </summary>
    internal sealed class DigitalInputChannelDriver
        : AudioInputChannel<DigitalInputParameterId>, ITransmittedChannel, IOwnable
    {
        #region Fields

        /// <summary>
        /// Returned by the Trace override for every digital input driver.
        /// </summary>
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource($"{nameof(SB_16_12)}.{nameof(Driver)}.{nameof(DigitalInputChannelDriver)}");

        /// <summary>
        /// Computed once in the constructor, so Number does not follow later changes to the network
        /// IO or component indices.
        /// </summary>
        private readonly ushort _mono;
        private readonly LocalOwnershipEnforcer<DigitalInputParameterId> _ownership;

        #endregion

        #region Constructors

        /// <summary>
        /// Takes a ready domains provider instead of a slot and number, because the pair provider
        /// in RebuildDevice decides the domains for each member of a pair.
        /// </summary>
        private DigitalInputChannelDriver(
            IProvidesChannelDomains domainsProvider
            )

            : base(domainsProvider)
        {
            // Set before RefreshName, so anything that reads Number during the refresh sees the
            // computed value rather than 0.
            _mono = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
            _ownership = this.BuildLocalOwnershipEnforcer();

            // update the name
            RefreshName();
        }

        /// <summary>
        /// Gets the ownership context associated with this device
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get => _ownership.OwnershipContext;
        }

        #endregion

        #region Properties

        public static DigitalInputChannelDriver[] RebuildDevice(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // Pairs run from 1 to count / 2 with integer division, so count 5 gives pairs 1 and 2
            // only; the length assert below then compares the produced total against count.
            var result =
                Enumerable
                .Range(1, count / 2)
                .SelectMany(pair =>
                {
                    // One provider is created per pair and shared by the drivers built for that
                    // pair; ToArray forces the lazy SelectMany, so every driver is constructed
                    // here.
                    var provider = new RensaviaAudioChannelDomainsProvider(slot, (uint)pair, IoStyle.Input, 1u);
                    return RensaviaAudioHelpers.NumbersInPair
                        .Select(n => new DigitalInputChannelDriver(provider.GetDomainsProvider(n)));
                })
                .ToArray();

            PriroraAssert.Assert(
                result.Length == count
                , "returnValue.Length == count"
            );
            PriroraAssert.Assert(
                PriroraAssert.ForAll(result, x => x != null)
                , "returnValue.All(!null)"
            );

            return result;
        }

        /// <summary>
        /// Replaces the base number with the mono value computed in the constructor.
        /// </summary>
        public override ushort Number => _mono;

        #endregion

        #region Implementation of DanteDeviceIO<WrappedDeviceParameter<DigitalInputParameterId>,DigitalInputParameterId>

        /// <summary>
        /// A string name parameter
        /// </summary>
        [System.Diagnostics.Contracts.Pure]
        public override StringDeviceParameter NameParameter
        {
            get
            {
                var result = GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Name);

                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        /// <summary>
        /// A string label parameter
        /// </summary>
        [System.Diagnostics.Contracts.Pure]
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var result = GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Label);

                PriroraAssert.Assert(result != null);
                return result;
            }
        }
        #endregion

        #region Implementation of AudioInputChannel<WrappedDeviceParameter<DigitalInputParameterId>,DigitalInputParameterId>

        /// Gets the severity trace source to use for this object instance
        public override SeverityTraceSource Trace => Log;

        /// <summary>
        /// Gets the identifier of the ownership domain that this class uses, if any.
        /// </summary>
        public sealed override DomainId? OwnershipDomainId => DomainId.Digital;

        #endregion

    }
}
