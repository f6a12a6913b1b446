/*
 * When MEF creates this bootstrap component, it registers the shared Live Recorder driver factory
 * with the global device factory registry.
 */
using System.ComponentModel.Composition;
using LiveRecorder;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.IODevice;


namespace PRIRORA.LiveRecorder
{
	[PartCreationPolicy (CreationPolicy.Shared)]
	[Export (typeof (IServerBootstrapComponent))]
	public class DriverComposer : ServerBootstrapComponent
	{

		[ImportingConstructor]
		DriverComposer (DriverFactory factory)
		{

			DeviceFactoryRegistry.Instance.Register (factory);

		}
	}
}
