using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.ZenleLin.Driver
{
    /// <summary>
    /// The init component that composes the ZenleLin drivers: created once by MEF through
    /// ZenleLinInitComponentImporter, it registers the parameter factory lookups of the ZenleLin
    /// parameter ids and the factories of both drivers.
    /// </summary>
    [Export(typeof(IZenleLinInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ZenleLinDriverInitComponent : IZenleLinInitComponent
    {
        public ZenleLinDriverInitComponent()
        {
            ParameterFactoryRepository.Instance.RegisterParameterFactoryLookups(
                new DeviceParameterFactoryLookup(),
                new GpiInputParameterFactoryLookup(),
                new GpiOutputParameterFactoryLookup(),
                new DiagnosticEventParameterFactoryLookup());

            GlobalDanteDeviceDriversFactory.Instance.RegisterDeviceDriverFactories(
                new ZenleLinDeviceDriverFactory(new ZenleLinDeviceClassification()),
                new ZenleLinSrcDeviceDriverFactory(new ZenleLinSrcDeviceClassification()));
        }
    }
}
