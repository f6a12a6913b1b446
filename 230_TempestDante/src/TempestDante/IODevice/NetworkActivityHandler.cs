/*
 * Turns Dante network node notifications into driver updates. A detected node and a modified node
 * are handled the same way: the node's Device is passed to the shared BrowsedDeviceHandler, which
 * builds or updates its drivers. A removed node is only traced, and its drivers are left as they
 * are.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.Severity;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Integrates the DeviceDrivers project with a TempestDante service's user interface
	/// by handling notifications of Dante device activity producing updates to that UI.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class NetworkActivityHandler : IHandlesNetworkActivity
	{
		[ImportingConstructor]
		private NetworkActivityHandler(BrowsedDeviceHandler deviceHandler)
		{
			this.deviceHandler = deviceHandler;
		}
		private readonly BrowsedDeviceHandler deviceHandler;

		#region Implementation
		private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("TempestDante.IODevice.BrowseHandling.NetworkActivityHandler");

		/// <summary>
		/// Tracer is declared as SeverityTraceSource, so each call casts it to TraceSource to reach
		/// the base TraceEvent overload.
		/// </summary>
		void IHandlesNetworkActivity.ProcessNodeDetected(NodeSpecification nodeSpecification)
		{
			((TraceSource)Tracer).TraceEvent(TraceEventType.Information, 0, "{0} detected.", nodeSpecification);
			deviceHandler.UpdateOrBuildDeviceDrivers(nodeSpecification.Device);
		}
		/// <summary>
		/// A modification is traced at Verbose level rather than Information, then handled exactly
		/// like a discovery.
		/// </summary>
		void IHandlesNetworkActivity.ProcessNodeModified(NodeSpecification nodeSpecification)
		{
			((TraceSource)Tracer).TraceEvent(TraceEventType.Verbose, 0, "{0} modified.", nodeSpecification);
			deviceHandler.UpdateOrBuildDeviceDrivers(nodeSpecification.Device);
		}
		void IHandlesNetworkActivity.ProcessNodeRemoved(NodeSpecification nodeSpecification)
		{
			((TraceSource)Tracer).TraceEvent(TraceEventType.Information, 0, "{0} removed.", nodeSpecification);
		}
		#endregion
	}
}
