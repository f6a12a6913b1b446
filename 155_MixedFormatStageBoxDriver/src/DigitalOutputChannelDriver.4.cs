/*
 * Builds the digital output drivers one slice at a time. Each driver reports a mono channel number
 * computed from its network data, not from its position within the slice.
 */
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Control;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    /// RENSAVIA output channel created in pairs per slice and numbered by its mono channel number.
    /// </summary>
    internal sealed class DigitalOutputChannelDriver : AudioChannel<DigitalOutputParameterId>
    {
        /// <summary>
        /// Slices run from 1 to count / 2 using integer division, so a count of 8 gives slices 1 to
        /// 4 and a count of 7 gives slices 1 to 3. Each slice makes one domains provider, then one
        /// driver for each entry in NumbersInPair.
        /// </summary>
        public static DigitalOutputChannelDriver[] Create(ResourceImporter provider, Slot slot, ushort count)
        {
            return Enumerable.Range(1, count / 2)
                .SelectMany(domSliceNumber =>
                {
                    var domainsProvider = new RensaviaAudioChannelDomainsProvider(slot, (uint)domSliceNumber, IoStyle.Output, 1);
                    return RensaviaAudioHelpers.NumbersInPair.Select(
                        chanNum => new DigitalOutputChannelDriver(domainsProvider.GetDomainsProvider(chanNum), provider.ParameterRangeBuilder));
                })
                .ToArray();
        }

        private readonly ushort monoChannelNumber;

        private DigitalOutputChannelDriver(IProvidesChannelDomains domainsProvider, ParameterRangeBuilder parmRangeBuilder)
            : base(domainsProvider, parmRangeBuilder)
        {
            // First throws if the channel has no network components, so this line depends on the
            // base constructor having set them up.
            this.monoChannelNumber = RensaviaAudioHelpers.GetMonoChannelNumber(this.NetIO, this.NetComponents.First());
        }

        public override ushort Number
        {
            get { return this.monoChannelNumber; }
        }

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MixedFormatStageBox.Driver.DigitalOutputChannelDriver");
    }
}
