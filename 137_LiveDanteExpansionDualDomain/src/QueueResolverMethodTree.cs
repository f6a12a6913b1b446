/*
 * Pushes the provider's stored dual domain configuration into the MADI driver's channel
 * configuration. This happens once at construction, on each ConfigurationChanged event from
 * TeltanexInvokerMethodTree, and when FileEditorMethodTree calls PublishPartition from its changed
 * handler.
 */
using PRIRORA.BulkIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.DualDomain.Config;
using PRIRORA.LiveDanteExpansion.Driver;
using System.ComponentModel.Composition;

namespace LiveDanteExpansion.DualDomain
{
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export]
    sealed class QueueResolverMethodTree : ILiveDanteExpansionInitComponent
    {
        readonly TeltanexInvokerMethodTree configurationProvider;
        readonly DanteExpansionMadiDriver madiDriver;


        [ImportingConstructor]
        QueueResolverMethodTree( 
            TeltanexInvokerMethodTree provider, 
            DanteExpansionMadiDriver driver )
        {
            configurationProvider = provider;
            madiDriver = driver;

            // Subscribing before the first publish ensures that no change raised after this point
            // is missed.
            configurationProvider.ConfigurationChanged += HandleConfigurationChanged;

            PublishPartition();
        }

        void HandleConfigurationChanged( object sender, System.EventArgs e )
        {
            PublishPartition();
        }

        /// <summary>
        /// Reads the stored configuration rather than building a new one, so the driver gets
        /// exactly what the provider last stored. A null value is simply not sent.
        /// </summary>
        internal void PublishPartition()
        {
            DeviceConfiguration configuration = configurationProvider.EnableSelection;

            if( configuration != null )
            {
                madiDriver.ApplyDualDomainChannelsConfiguration( configuration );
            }
        }
    }
}
