/*
 * Represents one GPI input channel of a slot, building its domains as a transmit-style GPI
 * channel. A single static trace source is shared by all inputs.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MadiBridge;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace MadiBridge.Driver
{
	internal sealed class GpiInputDeviceIO : DanteDeviceIO<GpiInputParameterId>
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("MadiBridge.Driver.GpiInput");

		public override SeverityTraceSource Trace
		{
			get { return trace; }
		}

		/// <summary>
		/// When MadiBridgeGpiChannelsBuilder creates these, gpiNumber runs from 1 to 4.
		/// </summary>
		public GpiInputDeviceIO(Slot slot, int gpiNumber) : 
			base(new GpiChannelDomainsBuilder(slot, gpiNumber, IoStyle.Tx))
		{
		}
	}
}
