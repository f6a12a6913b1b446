/*
 * Drives the analogue output channels of a slot. CreateChannels builds one driver per channel
 * number, each constructed from a domains builder for its slot and number. The drivers expose
 * their name and label parameters by id and share one trace source. There are no gain handlers,
 * ownership enforcer or Dispose override here.
 */
using System;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace SB_32_24.Driver
{
    internal sealed class AnalogueOutputChannelDriver : AudioOutputChannel<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Uses IoStyle.RensaviaAnalogue, unlike the input channels, which use Micbank.
        /// </summary>
        private AnalogueOutputChannelDriver(Slot slot, int channelNumber)
            : base(new AudioChannelDomainsBuilder(slot, channelNumber, 1, IoStyle.RensaviaAnalogue))
        { }

        /// <summary>
        /// One trace source shared by every output channel driver.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_32_24.Driver.AnalogueOutputChannelDriver");

        /// <summary>
        /// Channels are numbered from 1 to count on the given slot, so count 2 gives channels 1 and
        /// 2 and count 0 gives an empty array. The asserts check the length and that no entry is
        /// null.
        /// </summary>
        public static AnalogueOutputChannelDriver[] CreateChannels(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            AnalogueOutputChannelDriver[] returnValue = Enumerable.Range(1, count).Select(channelNumber => new AnalogueOutputChannelDriver(slot, channelNumber)).ToArray();
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "returnValue.All(!null)");
            return returnValue;
        }

        /// <summary>
        /// Looked up by id on each read, and a missing parameter trips the assertion.
        /// </summary>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                var nameParameter = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Name);
                PriroraAssert.Assert(nameParameter != null);
                return nameParameter;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var labelParameter = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Label);
                PriroraAssert.Assert(labelParameter != null);
                return labelParameter;
            }
        }


        public override SeverityTraceSource Trace { get { return trace; } }
    }
}
