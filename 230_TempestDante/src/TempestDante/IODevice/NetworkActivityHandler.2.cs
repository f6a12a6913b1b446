using System.ComponentModel.Composition;
using PRIRORA.Severity;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.TempestDante;
using System.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Receives network-activity notifications and consequently updates or
	/// builds the device drivers necessary to support
	/// <see cref="NodeSpecification">Dante nodes</see> detected or modified on the network.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class NetworkActivityHandler : IHandlesNetworkActivity
	{
		private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("TempestDante.IODevice.BrowseHandling.NetworkActivityHandler");

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkActivityHandler"/> class.
        /// </summary>
        [ImportingConstructor]
        private NetworkActivityHandler(BrowsedDeviceHandler browsedDeviceHandler)
        {
            this.browsedDeviceHandler = browsedDeviceHandler;
        }

		/// <summary>
		/// Notifies that a Dante node was detected on the network.
		/// </summary>
		/// <param name="node">The node specification.</param>
		void IHandlesNetworkActivity.ProcessNodeDetected(NodeSpecification node)
		{
			Tracer.TraceEvent(TraceEventType.Information, 0, "{0} detected.", new object[]
			{
				node
			});

			// Detection and modification take the same path, because the update-or-build step
			// handles both new and existing drivers.
			browsedDeviceHandler.UpdateOrBuildDeviceDrivers(node.Device);
		}

		/// <summary>
		/// Notifies that a Dante node was modified on the network.
		/// </summary>
		/// <param name="node">The node specification.</param>
		void IHandlesNetworkActivity.ProcessNodeModified(NodeSpecification node)
		{
			// Modifications are traced at verbose level while detections use information, which
			// keeps frequent changes out of normal logs.
			Tracer.TraceEvent(TraceEventType.Verbose, 0, "{0} modified.", new object[]
			{
				node
			});

			browsedDeviceHandler.UpdateOrBuildDeviceDrivers(node.Device);
		}

		/// <summary>
		/// Notifies that a Dante node has been removed from the network.
		/// </summary>
		/// <param name="node">The node specification.</param>
		void IHandlesNetworkActivity.ProcessNodeRemoved(NodeSpecification node)
		{
			// Removal is only traced here. Existing drivers are neither updated nor destroyed.
			Tracer.TraceEvent(TraceEventType.Information, 0, "{0} removed.", new object[]
			{
				node
			});
		}

		/// <summary>
		/// The device-driver builder.
		/// </summary>
		private readonly BrowsedDeviceHandler browsedDeviceHandler;
	}
}
