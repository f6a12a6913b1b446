/*
 * Passes the net domains of the Dante Expansion driver's first MADI port to the recorder
 * configuration. The MADI controller calls ConfigureRecorder at the end of its FinishInit, once
 * the driver's ports exist.
 */
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.DanteBulkIO;
using PRIRORA.BulkIO;

namespace LiveAudioServer
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DanteExpansionRecorderConfigurator
    {
        [ImportingConstructor]
        private DanteExpansionRecorderConfigurator(DanteExpansionMadiDriver madiDriver, DanteExpansionRecorderConfiguration recorderConfiguration)
        {
            _madiDriver = madiDriver;
            _recorderConfiguration = recorderConfiguration;
        }

        public void ConfigureRecorder()
        {
            // The driver needs at least one port for First, and that port must be a
            // MainDspCorePrimaryMadiPortDriver. Otherwise the as-cast gives null and the next line
            // throws.
            var firstMadiPort = _madiDriver.MadiPorts.First() as MainDspCorePrimaryMadiPortDriver;

            _recorderConfiguration.ConfigureDanteRecorder(firstMadiPort.MadiPortNetDomains);
        }

        private readonly DanteExpansionMadiDriver _madiDriver;

        private readonly DanteExpansionRecorderConfiguration _recorderConfiguration;
    }
}
