/*
 * Registers the ANI22 driver at early server bootstrap. Its constructor adds the parameter id
 * enums to the snapshot known types, registers the device driver factory under the ANI22
 * classification and registers the three parameter factory lookups. All of this runs as a side
 * effect of constructing the component.
 */
using System.ComponentModel.Composition;
using ANI22.Driver;
using PRIRORA.ANI22;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.ANI22.Driver
{
    /// <summary>
    /// Shared creation policy means the composition container creates one instance, so the
    /// registrations run once per container.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerEarlyBootstrapComponent))]
    public class DriverComposer : ServerEarlyBootstrapComponent
    {
        public DriverComposer()
        {
            // The id enums are added to the snapshot known types, presumably so that snapshots
            // holding these ids can be serialized.
            Snapshot.AddKnownTypes
            (
                typeof(DeviceParameterId),
                typeof(AnalogueInputParameterId),
                typeof(AnalogueOutputParameterId)
            );

            GlobalDanteDeviceDriversFactory.Instance.RegisterDeviceDriverFactory(new DeviceDriver.DeviceFactory(new DeviceClassification()));
            // The device, input and output lookups together give the factories used when the
            // device and channel parameters are built.
            ParameterFactoryRepository.Instance.RegisterParameterFactoryLookups
            (
                new DeviceParameterFactoryLookup(),
                new AnalogueInputParameterFactoryLookup(),
                new AnalogueOutputParameterFactoryLookup()
            );
        }
    }
}
