/*
 * Builds the audio input channels of a slot and links each channel's serial parameters to the
 * serial connection host. BuildRange makes one channel per number, starting at 1. Each constructor
 * registers the host with every parameter that implements ISerialDeviceParameter. The base class
 * creates those parameters before the constructor body runs. Name and label are looked up by id,
 * and an assertion checks that they were found.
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
    public class AudioInputChannelDriver : AudioInputChannel<AnalogueInputParameterId>
    {
        /// <summary>
        /// Kept so that SerialConnectionHost can hand out the same host that was given to the
        /// parameters.
        /// </summary>
        private readonly IHostsSerialConnection _serialConnectionHost;

        public AudioInputChannelDriver(Slot slot, int number, IHostsSerialConnection serialConnectionHost)
            : base(new AudioChannelDomainsBuilder(slot, number, 1, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Input))
        {
            _serialConnectionHost = serialConnectionHost;
            // This runs after the base constructor has filled ParametersById, so each serial
            // parameter, such as gain or phantom power, gets the host once when the channel is
            // built.
            ParametersById.Values.OfType<ISerialDeviceParameter>().ForEach(RegisterSerialConnectionHost);
        }

        private static readonly SeverityTraceSource _trace = new SeverityTraceSource("ANI22.Driver.AudioInputChannelDriver");

        /// <summary>
        /// Channel numbers are 1-based, so a count of 2 yields channels 1 and 2 and a count of 0
        /// yields an empty array. The assertions after the build check that the length matches and
        /// that no entry is null.
        /// </summary>
        public static AudioInputChannelDriver[] BuildRange(Slot slot, ushort count, IHostsSerialConnection serialConnectionHost)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            var returnValue = Enumerable.Range(1, count).Select(BuildChannel).ToArray();
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, c => c != null), "One or more result entries are null.");
            return returnValue;
            // A local function, so that Select can pass each number from the range straight to the
            // constructor together with the captured slot and host.
            AudioInputChannelDriver BuildChannel(int c)
            {
                return new AudioInputChannelDriver(slot, c, serialConnectionHost);
            }
        }

        public IHostsSerialConnection SerialConnectionHost => _serialConnectionHost;

        public override SeverityTraceSource Trace => _trace;

        /// <summary>
        /// This prefix goes in front of the names of the parameters this channel builds.
        /// </summary>
        protected override string ParameterNamePrefix => "ANI22.AudioInput.";

        /// <summary>
        /// Both properties fetch the parameter on each access and assert that it is not null before
        /// returning it.
        /// </summary>
        public override StringDeviceParameter NameParameter => this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Name).PriroraAssertAndPassThru(p => p != null);
        public override StringDeviceParameter LabelParameter => this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Label).PriroraAssertAndPassThru(p => p != null);

        /// <summary>
        /// Used as the ForEach callback in the constructor.
        /// </summary>
        private void RegisterSerialConnectionHost(ISerialDeviceParameter serialParameter)
        {
            serialParameter.RegisterSerialConnectionHost(_serialConnectionHost);
        }
    }
}
