/*
 * Creates the slot's analogue output channels, one driver per channel number. The drivers add only
 * their own trace source to the base audio channel. They carry no naming, ownership or gain
 * handling.
 */
using System;
using System.Linq;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver 
{
	internal sealed class AnalogueOutputChannelDriver : AudioChannel<AnalogueOutputParameterId>
	{
		private static readonly SeverityTraceSource ChannelTrace = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueOutputChannelDriver");
		public static AnalogueOutputChannelDriver[] CreateChannels(ResourceImporter importer, Slot slot, ushort count)
		{
			// Numbering always starts at 1 here, so count 4 gives channels 1 to 4 and count 0
			// gives an empty array.
			return Enumerable.Range(1, (int)count).Select((int number) => new AnalogueOutputChannelDriver(slot, number, importer.ParameterRangeBuilder)).ToArray<AnalogueOutputChannelDriver>();
		}
		private AnalogueOutputChannelDriver(Slot slot, int number, ParameterRangeBuilder parameterRangeBuilder) : base(new AudioChannelDomainsBuilder(slot, number, (ushort)1, IoStyle.Output), parameterRangeBuilder)
		{
		}
		public override SeverityTraceSource Trace
		{
			get
			{
				return AnalogueOutputChannelDriver.ChannelTrace;
			}
		}
	}
}
