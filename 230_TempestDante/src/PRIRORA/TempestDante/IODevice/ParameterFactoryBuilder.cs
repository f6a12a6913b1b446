/*
 * Registers the parameter factories for IoDevice parameters with the shared
 * ParameterFactoryRepository when the bootstrap component is created. MEF exports this class as an
 * IServerBootstrapComponent with a shared creation policy, so composition builds one instance per
 * container and the registration is a side effect of its constructor. The class has no other
 * members or state.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.WelveZo.Device;
    using PRIRORA.IODevice.Control;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;
    using PRIRORA.UtilsLib.Platform.Composition;
    using System.ComponentModel.Composition;

    /// <summary>
    /// Builder of Device Parameter Objects classes.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ParameterFactoryBuilder : ServerBootstrapComponent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterFactoryBuilder"/> class.
        /// </summary>
        public ParameterFactoryBuilder()
        {
            // One array is handed over in a single call: general value factories, factories used
            // only for serial parameters, factories nested in TempestDante device parameter types,
            // and ownership parameter factories. The owner name factory is the only one given a
            // dependency, a new OwnershipResolver created here.
            ParameterFactoryRepository.Instance.RegisterParameterFactories(new ParameterFactory[]
            {
                new ComparisonParameterFactory(),
                new CompensatedGainParameterFactory(),
                new CompensatingTrimGainParameterFactory(),
                new GainParameterFactory(),
                new IntParameterFactory(),
                new LogicalOrParameterFactory(),
                new MeterSlotParameterFactory(),
                new MultiSwitchStateParameterFactory(),
                new SignalOverloadFlagParameterFactory(),
                new StringParameterFactory(),
                new SwitchParameterFactory(),
                new SwitchWithMomentaryParameterFactory(),

                // Serial only
                new BoolSerialParameterFactory(),
                new StringSerialParameterFactory(),
                new IntSerialParameterFactory(),
                new GainSerialParameterFactory(),

                // Other TempestDante device parameter factories
                new EventCountDeviceParameter.Factory(),
                new LatchingFlagDeviceParameter.Factory(),
                new LedColourDeviceParameter.Factory(),
                new AnalogueInputModeDeviceParameter.ParameterFactory(),
                new ColourDeviceParameter.ParameterFactory(),
                new ResetDeviceMacroDeviceParameter.Factory(),
                new ResetLabelMacroDeviceParameter.Factory(),

                // Ownership Parameters
                new LocalOwnershipStateDeviceParameter.Factory(),
                new OwnAllUnownedDomainsDeviceParameter.Factory(),
                new OwnerNameDeviceParameter.Factory(new OwnershipResolver()),
                new OwnOrTakeAllDomainsDeviceParameter.Factory(),
                new ReleaseAllOwnedDomainsDeviceParameter.Factory()
            });
        }
    }
}
