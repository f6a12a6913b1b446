/*
 * Passes the net domains of the Dante Expansion driver's first MADI port to the shared recorder
 * configuration. The Dante Expansion controller calls ShowNetwork from its FinishInit.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.DanteBulkIO;

namespace LiveAudioServer
{
    /// <summary>
    /// Configures the Dante Expansion recorder with the net domains of the first MADI port.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    sealed class ComponentEditorOutlineAttribute
    {
        private readonly DanteExpansionMadiDriver madiDriver;
        private readonly DanteExpansionRecorderConfiguration recorderConfiguration;

        [ImportingConstructor]
        private ComponentEditorOutlineAttribute(DanteExpansionMadiDriver madiDriver,
            DanteExpansionRecorderConfiguration recorderConfiguration)
        {
            this.madiDriver = madiDriver;
            this.recorderConfiguration = recorderConfiguration;
        }

        [SuppressMessage("ReSharper", "PossibleInvalidCastException")]
        public void ShowNetwork()
        {
            // First requires the driver to have at least one port, and that first port is expected
            // to be a MainDspCorePrimaryMadiPortDriver.
            var mainDspCorePrimaryMadiPortDriver = madiDriver.MadiPorts.First() as MainDspCorePrimaryMadiPortDriver;
            recorderConfiguration.ConfigureDanteRecorder(mainDspCorePrimaryMadiPortDriver.MadiPortNetDomains);
        }
    }
}
