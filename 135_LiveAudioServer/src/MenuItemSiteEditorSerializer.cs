/*
 * A shared part that sets up the Dante recorder from the MADI net domains of the first port of the
 * Dante expansion MADI driver.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.DanteBulkIO;
namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    sealed class MenuItemSiteEditorSerializer
    {
        private readonly DanteExpansionMadiDriver madiDriver;
        private readonly DanteExpansionRecorderConfiguration recorderConfiguration;

        [ImportingConstructor]
        private MenuItemSiteEditorSerializer(DanteExpansionMadiDriver madiDriver, DanteExpansionRecorderConfiguration recorderConfiguration)
        {
            this.madiDriver = madiDriver;
            this.recorderConfiguration = recorderConfiguration;
        }

        public void PublishSelection()
        {
            // Requires at least one port, since First throws on an empty set. The first port must
            // be a MainDspCorePrimaryMadiPortDriver for its domains to be read.
            var mainDspCorePrimaryMadiPortDriver = madiDriver.MadiPorts.First() as MainDspCorePrimaryMadiPortDriver;
            recorderConfiguration.ConfigureDanteRecorder(mainDspCorePrimaryMadiPortDriver.MadiPortNetDomains);
        }
    }
}
