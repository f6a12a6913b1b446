using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
	/// <summary>
	///     Represents an analogue output channel.
	/// </summary>
	internal sealed class AnalogueOutputChannelDriver : AudioOutputChannel<AnalogueOutputParameterId>
	{
		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource("SB_32_24.Driver.AnalogueOutputChannelDriver");

		/// <summary>
		/// Outputs use unicast routing, whereas every input channel in these drivers is multicast.
		/// </summary>
		private AnalogueOutputChannelDriver(Slot tx, int n)
			: base(new AudioChannelDomainsBuilder(tx, n, 1, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Unicast))
		{
		}

		/// <summary>
		///     Build a set of <see cref="AnalogueOutputChannelDriver" /> for a device.
		/// </summary>
		/// <param name="tx">Tx slot.</param>
		/// <param name="count">Number of channels to create.</param>
		public static AnalogueOutputChannelDriver[] BuildChannelSet(Slot tx, ushort count)
		{
			var slot = tx;
			PriroraAssert.Assert(slot != null, "slot != null");
			// Channel numbers are 1-based, so a count of 8 yields channels 1 to 8; a count of 0
			// gives an empty array.
			var tempResult = Enumerable.Range(1, count)
				.Select(n => new AnalogueOutputChannelDriver(slot, n))
				.ToArray();
			PriroraAssert.Assert(tempResult.Length == count, "returnValue.Length == count");
			PriroraAssert.Assert(tempResult.All(p => p != null), "returnValue.All(!null)");
			return tempResult;
		}

		/// <summary>
		///     Gets the 'Name' device parameter associated with this device IO instance.
		/// </summary>
		/// <returns>The associated parameter.</returns>
		public override StringDeviceParameter NameParameter
		{
			get
			{
				var p = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Name);
				PriroraAssert.Assert(p != null);
				return p;
			}
		}

		/// <summary>
		///     Gets the 'Label' device parameter associated with this device IO instance.
		/// </summary>
		/// <returns>The associated parameter.</returns>
		public override StringDeviceParameter LabelParameter
		{
			get
			{
				var p = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Label);
				PriroraAssert.Assert(p != null);
				return p;
			}
		}

		public override SeverityTraceSource Trace => traceSource;
	}
}
