/*
 * A shared composition part that connects the imported MADI driver to the Dante recorder
 * configuration. When SearchDevice is called, it takes the driver's first MADI port as the primary
 * port and passes that port's network domains to the recorder configuration.
 */
namespace LiveAudioServer
{
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.BulkIO;
    using PRIRORA.DanteBulkIO;

    [Export,
     PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AssemblyEventArgsBuilderType
    {
        [ImportingConstructor]
        private AssemblyEventArgsBuilderType(DanteExpansionMadiDriver madiDriver, DanteExpansionRecorderConfiguration recorderConfiguration)
        {
            this.madiDriver = madiDriver;
            this.recorderConfiguration = recorderConfiguration;
        }

        public void SearchDevice()
        {
            // First throws when the driver has no ports, and the cast takes the first port to be
            // the primary port driver.
            MainDspCorePrimaryMadiPortDriver primaryPort = this.madiDriver.MadiPorts.First() as MainDspCorePrimaryMadiPortDriver;
            this.recorderConfiguration.ConfigureDanteRecorder(primaryPort.MadiPortNetDomains);
        }

        private readonly DanteExpansionMadiDriver madiDriver;
        
        private readonly DanteExpansionRecorderConfiguration recorderConfiguration;
    }
}
