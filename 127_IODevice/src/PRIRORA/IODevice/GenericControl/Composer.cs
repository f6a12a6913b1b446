using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.IODevice.GenericControl
{
	/// <summary>
	/// Registers the device control component factories during early server bootstrap.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared), Export(typeof(IServerEarlyBootstrapComponent))]
	public class Composer: ServerEarlyBootstrapComponent
	{
		/// <summary>
		/// Initializes a new instance of the 'Composer' class
		/// </summary>
		public Composer()
		{
			// Factories registered here are the ones each DeviceControlTree builds components from
			// when it is constructed, so only trees created after this runs get these components.
			DeviceControlComponentFactoryRegistry.Instance.RegisterFactories(new IBuildsDeviceControlComponent[]
			{
				new DeviceClassificationAssignerFunction.Factory(),
				new DeviceIsOnlineAssignerFunction.Factory(),
				new DeviceNameAssignerFunction.Factory()
			});
		}
	}
}
