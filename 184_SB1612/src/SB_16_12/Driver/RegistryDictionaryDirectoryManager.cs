/*
 * Defines the driver for one digital output channel and a static builder that creates all of a
 * slot's output channels, pair by pair. The builder makes one domains provider per output pair,
 * then one channel driver per position in that pair, each built from the pair provider's
 * per-position domains. Each channel computes its mono channel number once at construction, and
 * its name and label come from its own device parameters.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.Severity;
using PRIRORA.SB_16_12;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;
using System.Linq;

namespace SB_16_12.Driver
{
    internal sealed class RegistryDictionaryDirectoryManager : AudioOutputChannel<DigitalOutputParameterId>
    {
        #region Fields

        /// <summary>
        /// Computed once in the constructor and returned by Number.
        /// </summary>
        private readonly ushort channelNumber;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_16_12.Driver.DigitalOutputChannelDriver");

        #endregion

        #region Constructors

        private RegistryDictionaryDirectoryManager(IProvidesChannelDomains domainsProvider)
            : base(domainsProvider)
        {
            // Derives the mono number from the net IO index and the first net component's index;
            // First throws if there are no components.
            this.channelNumber = RensaviaAudioHelpers.GetMonoChannelNumber(this.NetIO.Index, this.NetComponents.First().Index);
        }

        #endregion

        #region Properties

        public override ushort Number => this.channelNumber;

        public override StringDeviceParameter NameParameter
        {
            get
            {
                // Asserts the parameter exists, so a missing Name parameter fails here rather than
                // later.
                StringDeviceParameter deviceParameter = this.GetDeviceParameter<StringDeviceParameter>(DigitalOutputParameterId.Name);
                PriroraAssert.Assert(deviceParameter != null);
                return deviceParameter;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                StringDeviceParameter deviceParameter = this.GetDeviceParameter<StringDeviceParameter>(DigitalOutputParameterId.Label);
                PriroraAssert.Assert(deviceParameter != null);
                return deviceParameter;
            }
        }

        public override SeverityTraceSource Trace => trace;

        #endregion

        #region Methods

        /// <summary>
        /// Builds <see cref="RegistryDictionaryDirectoryManager"/>s for the slot.
        /// </summary>
        /// <param name="slot">The slot to build the channel drivers for.</param>
        /// <param name="count">The number of channels defined on the audio slot.</param>
        public static RegistryDictionaryDirectoryManager[] SortToolboxAndReplaceDomain(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            // Pair numbers run 1 to count / 2 with integer division. For count 8, pairs 1–4 each
            // get one shared provider, which yields one channel per NumbersInPair entry.
            RegistryDictionaryDirectoryManager[] returnValue = Enumerable.Range(1, count / 2).SelectMany(pairNumber =>
            {
                RensaviaAudioChannelDomainsProvider pairProvider = new RensaviaAudioChannelDomainsProvider(slot, (uint) pairNumber, RoutingAssignerArgs.IoStyle.Output, 1u);
                return RensaviaAudioHelpers.NumbersInPair.Select(numberInPair => new RegistryDictionaryDirectoryManager(pairProvider.GetDomainsProvider(numberInPair)));
            }).ToArray();
            // For an odd count such as 7, only 3 pairs (6 channels) are built and this assertion
            // fails. It also fails if a pair does not yield exactly two channels.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "returnValue.All(!null)");
            return returnValue;
        }

        #endregion
    }
}
