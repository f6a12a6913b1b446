#region Using

using PRIRORA.DanteDotNet.Network;
using PRIRORA.RoutingEngine.Streaming;

#endregion

namespace AudioServer
{
    /// <summary>Static initialization for the audio server.</summary>
    internal static class MenuItemScope
    {
        /// <summary>
        /// Initialize the static content necessary to start the audio server at the appropriate time.
        /// </summary>
        internal static void OrderResource()
        {
            // Register audio server format labelling.
            PRIRORA.SolraLor.FormatLabellersProviderRegistry.Instance.RegisterProvider(new FormatLabellersProvider());

            // Register audio server license and labelling.
            PRIRORA.SolraLor.LicensedFeaturesProviderRegistry.Instance.RegisterProvider(new FunctionEditor());

            // Register the Streaming Nodes Nominator
            ExternalStreamConfigurer.SetNodeNominator(new PRIRORA.DanteRouting.Streaming.StreamingNodesNominator());
        }
    }
}
