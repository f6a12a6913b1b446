using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.MixedFormatStageBox.Driver
{
	/// <summary>
	/// Functions for set up and composition of driver functionality.
	/// </summary>
    public static class DriverComposer
    {
		/// <summary>
		/// Registers all module parameters and types for composition.
		/// </summary>
	    public static void ComposeDriver()
	    {
		    // Lists every parameter ID type of the module so Snapshot recognises them. A new ID
		    // enum left out here is not known to Snapshot.
		    Snapshot.AddKnownTypes(
				// Parameter IDs
			    typeof (DeviceParameterId),
			    typeof (AnalogueInputParameterId),
			    typeof (AnalogueInputWithMicParameterId),
			    typeof (AnalogueInputWithLineGainParameterId),
			    typeof (AnalogueOutputParameterId),
			    typeof (DigitalInputParameterId),
			    typeof (DigitalOutputParameterId),
			    typeof (DigitalInputPairParameterId),
			    typeof (GpioInputParameterId),
			    typeof (GpioOutputParameterId),
			    typeof (GpioOutputWithoutOwnershipParameterId) );

		    // Tells the parameter builder which factory builds each parameter of these id types.
		    ParameterFactoryRepository.Instance.RegisterParameterFactoryLookups(
			    new DeviceParameterFactoryLookup(),
			    new AnalogueInputParameterFactoryLookup(),
			    new AnalogueInputWithMicParameterFactoryLookup(),
			    new AnalogueInputWithLineGainParameterFactoryLookup(),
			    new AnalogueOutputParameterFactoryLookup(),
			    new DigitalInputParameterFactoryLookup(),
			    new DigitalOutputParameterFactoryLookup(),
			    new DigitalInputPairParameterFactoryLookup(),
			    new GpioInputParameterFactoryLookup(),
			    new GpioOutputParameterFactoryLookup(),
			    new GpioOutputWithoutOwnershipParameterFactoryLookup() );
	    }
    }
}
