/*
 * Hands the MADI net domains of the driver's first port to the recorder configuration, which is
 * called from the bulk IO controller's FinishInit.
 */
namespace LiveAudioServer
{
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.BulkIO;
    using PRIRORA.DanteBulkIO;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    sealed class DanteRecorderConfigurator
    {
        readonly DanteExpansionMadiDriver madiDriver;

        readonly DanteExpansionRecorderConfiguration recorderConfiguration;

        [ImportingConstructor]
        DanteRecorderConfigurator(DanteExpansionMadiDriver madiDriver, DanteExpansionRecorderConfiguration recorderConfiguration)
        {
            this.madiDriver = madiDriver;
            this.recorderConfiguration = recorderConfiguration;
        }

        public void ConfigureDanteRecorder()
        {
            // First throws InvalidOperationException when the driver has no ports, and the as-cast
            // yields null when the first port is not a MainDspCorePrimaryMadiPortDriver.
            var primaryPort = madiDriver.MadiPorts.First() as MainDspCorePrimaryMadiPortDriver;

            recorderConfiguration.ConfigureDanteRecorder(primaryPort.MadiPortNetDomains);
        }
    }
}
