namespace OverviewScreen
{
    /// <summary>
    /// Entry point for the plugin
    /// </summary>
    public static class EntryPoint
    {
        /// <summary>
        /// Starts the plugin.
        /// </summary>
        public static void Start()
        {
            // Plugin startup builds the groups on the object created here.
            StubResolverMemoryResolver m_FPLayers = new StubResolverMemoryResolver();
            m_FPLayers.BuildGroups();
        }
    }
}
