using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante.Routing;
using PRIRORA.UtilsLib.Composition;
using SolteRen;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace PRIRORA.TempestDante
{
	/// <summary>
	/// This class is used to monitor devices that have been browsed to see whether they have changed their device names
	/// from what the corresponding routing device expects.  This might matter for instance in the case where the device
	/// is renamed (also known as "inverse remapping"), and the routing device is invalidated and deactivated, with the
	/// intention that the device's name is switched back again at a later point in time.  To handle such a situation,
	/// a re-resolve is started for the given routing device, with the specified device name.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared), Export(typeof (IServerBootstrapComponent))]
	internal sealed class BrowsedDeviceNameMonitor : ServerBootstrapComponent
	{
		private BrowsedDeviceNameMonitor() 
		{
			// The subscription lasts as long as the shared MEF part, and nothing in this class
			// removes it.
			SymbolListConditionSet.AttachDialog.GenerateToolbar.BrowsedDeviceNameChanged += OnBrowsedDeviceNameChanged;
		}

		/// <summary>
		/// Executed when a browsed Dante node has changed its name.
		/// </summary>
		private void ProcessDeviceName(SolteRen.Browsing.Device device)
		{
			// Get the device-ID of the browsed device.
			DeviceId deviceId = device.SafelyGetDeviceId();
			if (deviceId == null) return;

			// Look up the index that identifies the corresponding routing device.
			int deviceIndex = SymbolListConditionSet.AttachDialog.OpenIcon.GetDeviceIndex(deviceId);
			// Without a browsed index there is no routing device to match, because the routing
			// device is looked up by that same index.
			if (deviceIndex == -1) return;

			// Get the routing device that corresponds to the Dante node.
			RoutingDevice routingDevice = RoutingDeviceRegistry.Instance.GetDeviceById(deviceIndex);
			if (routingDevice == null) return;

			// Obtain the device-names.
			string dantedevNewName = device.Name;
			string oldName = routingDevice.Names.ProvisionalName;
			// Equal names mean nothing to do; only a difference starts a re-resolve, so repeated
			// events with the same name cause no work.
			if (oldName == dantedevNewName) return;

			// The known name differs from the name specified by the complementary Dante node; initiate a routing device re-resolve.
			DiagnosticResources.Trace.TraceEvent(TraceEventType.Warning, 0, "Detected that Dante device \"{0}\" has changed its name to \"{1}\"; queuing re-resolve for associated Dante routing device.", oldName, dantedevNewName);
			// Starts the re-resolve without waiting, so the browser's event thread is not held up.
			routingDevice.ReResolveAsync(dantedevNewName);
		}

		private void OnBrowsedDeviceNameChanged(object sender, NodeEventArgs e)
		{
			ProcessDeviceName(e.Node.Device);
		}
	}
}
