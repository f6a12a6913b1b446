/*
 * Publishes MADI as a sync source and reports which MADI ports are available through a monitor.
 * The single shared instance collects the primary port drivers of every port range controller in
 * the global buffer card controller. It hands them to the monitor, which also serves as the
 * resource availability.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.Madi;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;

namespace Madi.GenericControl
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IProvidesSyncSourceAvailability))]
	internal sealed class MadiSyncSourceAvailabilityProvider : IProvidesSyncSourceAvailability
	{
		readonly MadiSyncSourcesMonitor _madiSyncSourcesMonitor;
		public SyncSource SyncSource => SyncSource.MADI;

		public IProvidesResourceAvailability<int> ResourceAvailability => _madiSyncSourcesMonitor;

		[ImportingConstructor]
		MadiSyncSourceAvailabilityProvider([Import]GlobalMadiBufferCardsController globalController )
		{
            // SelectMany joins the ranges in controller order, so all ports of the first range
            // come before any port of the next range in the sequence the monitor gets.
            _madiSyncSourcesMonitor = new MadiSyncSourcesMonitor(globalController.MadiPortRangeControllers.SelectMany (controller => controller.MadiPortRangeDriver.PrimaryMadiPortDrivers));
		}
	}

	internal class AssemblyInfoAttribute : Attribute { public AssemblyInfoAttribute(string str) { } }
}
