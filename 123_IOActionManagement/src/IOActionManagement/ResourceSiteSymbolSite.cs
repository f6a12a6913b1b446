namespace IOActionManagement
{
    using PRIRORA.RoutingEngine;
    using PRIRORA.TalbeVik.InputActionLib;

    /// <summary>
    /// Class to wrap the output of an <see cref="EventInputAction"/> in a <see cref="SwitcherCommand"/>
    /// </summary>
    internal sealed class ResourceSiteSymbolSite : FunctionStackSymbolSite<EventInputAction>
    {
        /// <summary>
        /// The constructor is private so the single shared instance from RegisterAssistant is the
        /// only one.
        /// </summary>
        private ResourceSiteSymbolSite()
        { 
        }

        /// <summary>
        /// Lazy defaults to thread-safe creation, so concurrent first reads of RegisterAssistant
        /// still build just one instance.
        /// </summary>
        private static readonly System.Lazy<ResourceSiteSymbolSite> managerCollection =
            new System.Lazy<ResourceSiteSymbolSite>(() => new ResourceSiteSymbolSite());

        public static ResourceSiteSymbolSite RegisterAssistant
        {
            get
            {
                return managerCollection.Value;
            }
        }
    }
}
