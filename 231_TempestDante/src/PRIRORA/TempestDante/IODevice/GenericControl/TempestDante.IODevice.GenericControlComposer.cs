/*
 * Registers this module's device-control and parameter-controller factories with their shared
 * registries during early server bootstrap. MEF finds the class through its export, and all the
 * work happens in the constructor. It first creates a Dante device monitor, then registers the
 * component factories, and then the parameter-controller factories.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.TempestDante.IODevice.GenericControl.Construction;
using PRIRORA.UtilsLib.Platform.Composition;
using TempestDante.IODevice.GenericControl;

namespace PRIRORA.TempestDante.IODevice.GenericControl
{
	/// <summary>
	/// The shared creation policy gives one instance per container, so the constructor's
	/// registrations run once per container.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerEarlyBootstrapComponent))]
	public class Composer : ServerEarlyBootstrapComponent
	{
        public Composer()
		{
			new DanteDevicesMonitor();
			RegisterDeviceControlComponentFactories();
			RegisterParameterControllerFactories();
		}
        
        private void RegisterParameterControllerFactories()
        { Profiler.Instance.RegisterParameterControllerFactories(
        	new LocalOwnershipStateParameterControllerFactory(),
        	new OwnerNameParameterFactory(),
			new AnalogueInputModeParameterControllerFactory(),
        	new LedColourParameterControllerFactory()
        ); }
		private void RegisterDeviceControlComponentFactories()
		{ DeviceControlComponentFactoryRegistry.Instance.RegisterFactories(
		    new DeviceHasBeenBrowsedFunction.Builder(),
            new DeviceIpAddressesAssignerFunction.Factory(),
			new ManufacturerNameDisplay.Factory(),
			new ModelNameDisplay.Factory(),
            new DeviceSampleRateAssignerFunction.Factory()
		); }
    }
}
