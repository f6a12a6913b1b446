using JetBrains.Annotations;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Monitoring.Tracing;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;
using static System.Linq.Enumerable;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    ///     A concrete implementation of <see cref="AudioOutputChannel{TParameter}" />.
    /// </summary>
    internal sealed class AspectInvokerDirectoryManager : AudioOutputChannel<DigitalOutputParameterId>
    {
        [NotNull]
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.DigitalOutputChannelDriver");

        /// <summary>
        /// The channel number is cached once, since Number is overridden to return it.
        /// </summary>
        private readonly ushort channelNumber;

        private AspectInvokerDirectoryManager(IProvidesChannelDomains domainsProvider)
            : base(domainsProvider)
        {
            // Number comes from the IO and first component indices, so it must be read after base
            // construction.
            channelNumber = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
        }

        /// <summary>
        ///     Creates the channel drivers for the given slot, one pair at a time.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="count">The number of channels.</param>
        [NotNull, ItemNotNull]
        public static AspectInvokerDirectoryManager[] SortToolboxAndReplaceDomain(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            // Channels are made in pairs that share one provider per pair; an odd count loses its
            // last channel and trips the length assert.
            var returnValue = Range(1, count / 2)
                .SelectMany(n =>
                {
                    // Each pair gets one output provider, and each member of the pair takes its
                    // own domains from it.
                    var provider = new RensaviaAudioChannelDomainsProvider(slot, (uint) n, IoStyle.Output, 1u);
                    return RensaviaAudioHelpers.NumbersInPair
                        .Select(i => new AspectInvokerDirectoryManager(provider.GetDomainsProvider(i)));
                }).ToArray();

            PriroraAssert.Assert(returnValue.Length == count);
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, c => c != null));
            return returnValue;
        }

        /// <summary>
        ///     Gets the mono channel number, derived from the IO and component indices.
        /// </summary>
        /// <value>The channel number.</value>
        public override ushort Number => channelNumber;

        /// <summary>
        ///     Gets the name parameter.
        /// </summary>
        /// <value>The name parameter.</value>
        [NotNull]
        public override StringDeviceParameter NameParameter
        {
            get
            {
                var naming = GetDeviceParameter<StringDeviceParameter>(DigitalOutputParameterId.Name);
                PriroraAssert.Assert(naming != null);
                return naming;
            }
        }

        /// <summary>
        ///     Gets the label parameter.
        /// </summary>
        /// <value>The label parameter.</value>
        [NotNull]
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var tag = GetDeviceParameter<StringDeviceParameter>(DigitalOutputParameterId.Label);
                PriroraAssert.Assert(tag != null);
                return tag;
            }
        }

        [NotNull] public override SeverityTraceSource Trace => trace;
    }
}
