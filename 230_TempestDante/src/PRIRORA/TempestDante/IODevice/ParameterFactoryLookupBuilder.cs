namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.IODevice.Control;
    using PRIRORA.UtilsLib.Platform.Composition;
    using System.ComponentModel.Composition;

    /// <summary>
    /// Builder of Device Parameter Factory Lookups.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ParameterFactoryLookupBuilder : ServerBootstrapComponent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterFactoryLookupBuilder"/> class.
        /// </summary>
        public ParameterFactoryLookupBuilder()
        {
            // Registered in the constructor when MEF creates this shared part; PsuDriver's lookup
            // maps PSU status to the switch factory.
            ParameterFactoryRepository.Instance.RegisterParameterFactoryLookups(new ParameterFactoryLookup[]
            {
                new FanDriver.FanParameterFactories(),
                new PsuDriver.PsuParameterFactoryLookup(),
                new TemperatureSensorDriver.PriroraParameterFactoryLookup()
            });
        }
    }
}
