/*
 * Links the expansion MADI driver to the recorder configuration. AttachConnection takes the
 * driver's first MADI port, casts it to MainDspCorePrimaryMadiPortDriver and passes that port's
 * net domains to ConfigureDanteRecorder. NodeHelperGroupAttribute calls it from FinishInit.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveAudioServer
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class StoreStackGroupAttribute
    {
        private readonly DanteExpansionMadiDriver danteExpansionMadiDriver;
        private readonly DanteExpansionRecorderConfiguration danteRecorderConfigurer;

        [ImportingConstructor]
        private StoreStackGroupAttribute(DanteExpansionMadiDriver danteExpansionMadiDriver,
                                           DanteExpansionRecorderConfiguration danteRecorderConfigurer)
        {
            this.danteExpansionMadiDriver = danteExpansionMadiDriver;
            this.danteRecorderConfigurer = danteRecorderConfigurer;
        }

        /// <summary>
        /// Must only be called after Live DI setup (which registers Live DI port drivers)
        /// </summary>
        public void AttachConnection()
        {
            // First() throws if there are no ports yet. If the first port is another type, the as
            // cast yields null and the next line throws NullReferenceException.
            var mainDspCoreMadiPortDriver = danteExpansionMadiDriver.MadiPorts.First() as MainDspCorePrimaryMadiPortDriver;
            danteRecorderConfigurer.ConfigureDanteRecorder(mainDspCoreMadiPortDriver.MadiPortNetDomains);
        }
    }
}
