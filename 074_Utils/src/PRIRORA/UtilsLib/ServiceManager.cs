namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// The process's one way to control the operating system's services: null until the
    /// application sets the provider for its platform.
    /// </summary>
    public static class ServiceManager
    {
        private static volatile IServiceManagement serviceManagement;

        public static IServiceManagement ServiceManagement => serviceManagement;

        public static void SetServiceManagementProvider(IServiceManagement provider)
        {
            serviceManagement = provider;
        }
    }
}
