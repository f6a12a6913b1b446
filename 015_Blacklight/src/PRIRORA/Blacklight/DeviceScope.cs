/*
 * Shared composition part that, for each primary port driver handed in, looks up the driver's
 * local terminal and registers source and destination slot assignments there. A DriveLayout built
 * from that driver and the environment supplies the callbacks, and it is disposed as soon as both
 * registration calls return.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DspIO;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.Blacklight
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class DeviceScope
	{
		private readonly LocalHostBlacklightConnectionFactory connectionFactory;
	
		private readonly IBlacklightEnvironment environment;
	
		[ImportingConstructor]
		private DeviceScope (LocalHostBlacklightConnectionFactory connectionFactory, IBlacklightEnvironment environment)
		{
			this.connectionFactory = connectionFactory;
			this.environment = environment;
		}
	
		public void AttachConnection(IEnumerable<PrimaryBlacklightPortDriver> portDrivers)
		{
			PriroraAssert.Assert(portDrivers != null);
			// A null sequence or any null element violates the precondition, checked before any
			// driver is processed.
			PriroraAssert.Assert(PriroraAssert.ForAll(portDrivers, (PrimaryBlacklightPortDriver value) => value != null));
			foreach (PrimaryBlacklightPortDriver portDriver in portDrivers)
			{
				ProcessConnectedDevice(portDriver);
			}
		}
		
		private void ProcessConnectedDevice(PrimaryBlacklightPortDriver portDriver)
		{
			PriroraAssert.Assert(portDriver != null);
			Terminal terminal = connectionFactory.GetLocalBlacklightTerminal(portDriver);
			using (DriveLayout layout = new DriveLayout(portDriver, environment))
			{
				// Sources are registered before destinations at the same terminal, each with a
				// layout method as callback and 0U as the last argument.
				DspAudioSlotAssignmentRegistry.Sources.RegisterIncrementalAssignmentsAtTerminal(terminal, layout.IncreaseProjectAndClearServer, 0U);
				DspAudioSlotAssignmentRegistry.Dests.RegisterIncrementalAssignmentsAtTerminal(terminal, layout.ExtractConditionAndClearServer, 0U);
			}
		}
	}
}
