/*
 * Represents one digital output channel of the device and builds all of them for a slot in stereo
 * pairs. The static factory makes one domains provider per pair and constructs one channel for
 * each position in the pair through the private constructor. Each channel works out its mono
 * channel number once, at construction, from its net IO index and first net component index. The
 * name and label accessors look their parameters up by ID each time and assert that they exist.
 */
using System.Linq;
using System.Diagnostics;

using PRIRORA.TempestDante.IODevice;
using PRIRORA.IODevice.IO;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.IO;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Uap.NetParameter;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.Network.Parameter;
using PRIRORA.WelveZo;
using PRIRORA.SolraLor;

namespace PRIRORA.SB_32_24.Driver
{
    /// <summary>
    /// This relates to the output.
    /// </summary>
    internal sealed class ReferenceTableDirectoryManager : AudioOutputChannel<DigitalOutputParameterId>
    {
        private readonly ushort number;
        private ReferenceTableDirectoryManager(IProvidesChannelDomains domainsProvider)
            : base(domainsProvider)
        {
            // First() throws if the channel has no net components, so construction needs at least
            // one.
            this.number = RensaviaAudioHelpers.GetMonoChannelNumber
                (
                    this.NetIO.Index,
                    this.NetComponents.First().Index);
        }

        private static readonly SeverityTraceSource trace = 
            new SeverityTraceSource("SB_32_24.Driver.DigitalOutputChannelDriver");

        /// <summary>
        /// Builds the box's digital output channels in stereo pairs: pair numbers run from 1 to
        /// count / 2, and each pair yields one channel per entry in RensaviaAudioHelpers.NumbersInPair.
        /// An odd count drops its last channel to integer division, so the length assertion below
        /// holds only for even counts that match the pair size.
        /// </summary>
        public static ReferenceTableDirectoryManager[] SortToolboxAndReplaceDomain(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            ReferenceTableDirectoryManager[] returnValue =
                Enumerable
                .Range(1, count / 2)
                .SelectMany(pairNumber =>
                {
                    RensaviaAudioChannelDomainsProvider pairProvider =
                        new RensaviaAudioChannelDomainsProvider(slot, (uint)pairNumber, RoutingAssignerArgs.IoStyle.Receiver, 1u);
                    return RensaviaAudioHelpers.NumbersInPair.Select
                        (numberInPair => new ReferenceTableDirectoryManager(pairProvider.GetDomainsProvider(numberInPair)));
                }).ToArray();
            // Checks that pairing produced exactly one channel per requested output.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, e => e != null), "returnValue.All(!null)");
            return returnValue;
        }

        /// <summary>
        /// The value cached at construction, so reading it calls no helper.
        /// </summary>
        public override ushort Number { get { return this.number; } }
        public override StringDeviceParameter NameParameter
        {
            get
            {
                // Looked up again on every access, not cached; the assertion flags a parameter
                // that is missing for the channel.
                StringDeviceParameter returnValue = this.GetDeviceParameter<StringDeviceParameter>
                    (DigitalOutputParameterId.NameParameterId);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                StringDeviceParameter returnValue = this.GetDeviceParameter<StringDeviceParameter>
                    (DigitalOutputParameterId.LabelParameterId);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        public override SeverityTraceSource Trace { get { return trace; } }
    }
}
