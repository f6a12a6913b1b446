namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Converts empty object-type collection to bool.
    /// </summary>
    public sealed class EmptyObjectCollectionToBoolConverter : EmptyCollectionToBoolConverter<object>
    {
        /// <summary>
        /// Ctor, singleton.
        /// </summary>
        public EmptyObjectCollectionToBoolConverter()
        {
        }

        /// <summary>
        /// Shared single instance. Because of generic variance, this matches any collection of
        /// reference types, but not one of value types.
        /// </summary>
        private static readonly EmptyObjectCollectionToBoolConverter s_instance = new EmptyObjectCollectionToBoolConverter();
        public static EmptyObjectCollectionToBoolConverter Instance => s_instance;
    }
}
