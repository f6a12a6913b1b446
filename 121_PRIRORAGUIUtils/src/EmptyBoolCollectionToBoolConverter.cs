namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Converts empty boolean-type collection to bool.
    /// </summary>
    public sealed class EmptyBoolCollectionToBoolConverter : EmptyCollectionToBoolConverter<bool>
    {
        /// <summary>
        /// Ctor, singleton.
        /// </summary>
        public EmptyBoolCollectionToBoolConverter()
        {
        }

        /// <summary>
        /// Created once and shared through Instance. The converter has no state, so sharing it is
        /// harmless.
        /// </summary>
        private static readonly EmptyBoolCollectionToBoolConverter s_instance = new EmptyBoolCollectionToBoolConverter();
        public static EmptyBoolCollectionToBoolConverter Instance => s_instance;
    }
}
