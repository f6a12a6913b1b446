/*
 * Builds the audio output channels of a slot, numbered from 1, and registers the serial connection
 * host with each channel parameter that implements ISerialDeviceParameter. The constructor is
 * private, so channels can only be created through BuildRange. Name and label are fetched by id
 * and asserted to be non-null. The mapping gives outputs only string parameters, so the
 * registration step may find no serial parameters.
 */
using System.Linq;

using PRIRORA.ANI22;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.ANI22.Driver
{
    public class AudioOutputChannelDriver : AudioOutputChannel<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Returned unchanged by SerialConnectionHost.
        /// </summary>
        private readonly IHostsSerialConnection _serialConnectionHost;

        private AudioOutputChannelDriver(Slot slot, int number, IHostsSerialConnection serialConnectionHost)
            : base(new AudioChannelDomainsBuilder(slot, number, 1, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Output))
        {
            _serialConnectionHost = serialConnectionHost;
            // ParametersById is already filled by the base constructor at this point, so every
            // serial parameter present gets the host here.
            ParametersById.Values.OfType<ISerialDeviceParameter>().ForEach(RegisterSerialConnectionHost);
        }

        private static readonly SeverityTraceSource _trace = new SeverityTraceSource("ANI22.Driver.AudioOutputChannelDriver");

        /// <summary>
        /// Makes count channels numbered 1 to count, so a count of 0 gives an empty array. It then
        /// asserts that the slot is not null, that the length matches count and that no entry is
        /// null.
        /// </summary>
        public static AudioOutputChannelDriver[] BuildRange(Slot slot, ushort count, IHostsSerialConnection serialConnectionHost)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            var returnValue = Enumerable.Range(1, count).Select(BuildChannel).ToArray();
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, c => c != null), "PriroraAssert.ForAll(returnValue, c => c != null)");
            return returnValue;
            // The local function lets Select map each channel number to a new channel that shares
            // the captured slot and host.
            AudioOutputChannelDriver BuildChannel(int c)
            {
                return new AudioOutputChannelDriver(slot, c, serialConnectionHost);
            }
        }

        public IHostsSerialConnection SerialConnectionHost => _serialConnectionHost;

        public override SeverityTraceSource Trace => _trace;

        /// <summary>
        /// This prefix goes in front of the parameter names of output channels.
        /// </summary>
        protected override string ParameterNamePrefix => "ANI22.AudioOutput.";

        /// <summary>
        /// Each access looks up the parameter again and asserts that it is not null.
        /// </summary>
        public override StringDeviceParameter NameParameter => this.GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Name).PriroraAssertAndPassThru(p => p != null);
        public override StringDeviceParameter LabelParameter => this.GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Label).PriroraAssertAndPassThru(p => p != null);

        private void RegisterSerialConnectionHost(ISerialDeviceParameter serialParameter)
        {
            serialParameter.RegisterSerialConnectionHost(_serialConnectionHost);
        }
    }
}
