/*
 * MEF-exported, shared bootstrap component that watches browsed Dante devices for name changes.
 * For each change it follows the device id to its allocated index and then to the routing device
 * with that index. If that routing device's provisional name differs from the browsed name, it
 * logs a warning and requests an asynchronous re-resolve under the new name.
 */
namespace PRIRORA.TempestDante
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using SolteRen;
    using PRIRORA.DanteDotNet.Browsing;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.TempestDante.Routing;
    using PRIRORA.UtilsLib.Composition;

    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ReferenceStackGroupAttribute : ServerBootstrapComponent
    {
    	ReferenceStackGroupAttribute()
    	{
    		SelectionInvokerGroupAttribute.PublishGroup.RemoveDrive.BrowsedDeviceNameChanged += OnBrowsedDeviceNameChanged;
    	}

    	/// <summary>
    	/// Any missing link ends the check without action: no device id, an index of -1, or no
    	/// routing device for the index.
    	/// </summary>
    	void CheckDeviceName(SolteRen.Browsing.Device browsedDevice)
    	{
    		DeviceId deviceId = browsedDevice.SafelyGetDeviceId();
    		if (deviceId == null)
    		{
    			return;
    		}

    		int deviceIndex = SelectionInvokerGroupAttribute.PublishGroup.ShowTreeNode.GetDeviceIndex(deviceId);

    		if (deviceIndex == -1)
    		{
    			return;
    		}

    		RoutingDevice device = RoutingDeviceRegistry.Instance.GetDeviceById(deviceIndex);
    		if (device == null)
    		{
    			return;
    		}

    		string name = browsedDevice.Name;
    		string existing = device.Names.ProvisionalName;

    		if (existing == name)
    		{
    			return;
    		}

    		DiagnosticResources.Trace.TraceEvent(TraceEventType.Warning, 0, "Detected that Dante device \"{0}\" has changed its name to \"{1}\"; queuing re-resolve for associated Dante routing device.", existing, name);
    		device.ReResolveAsync(name);
    	}

    	void OnBrowsedDeviceNameChanged(object sender, NodeEventArgs e)
    	{
    		CheckDeviceName(e.Node.Device);
    	}
    }
}
