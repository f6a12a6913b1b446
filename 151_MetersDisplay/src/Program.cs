namespace MetersDisplay
{
    /// <summary>
    /// Provides a method to register the meters display assigner groups.
    /// </summary>
    public static class RegistryResolverEditorSerializer
    {
        /// <summary>
        /// Builds the control and function groups of the meters display.
        /// </summary>
        public static void ChangeProcess()
        {
            // Builds both the control groups and the function groups through a new builder on
            // every call.
            new MetersDisplayGroupBuilder().BuildGroups();
        }
    }
}
