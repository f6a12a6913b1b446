namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Converts empty integer-type collection to bool.
    /// </summary>
    public sealed class EmptyIntCollectionToBoolConverter : EmptyCollectionToBoolConverter<int>
    {
        /// <summary>
        /// Ctor, singleton.
        /// </summary>
        public EmptyIntCollectionToBoolConverter()
        {
        }

        /// <summary>
        /// Shared single instance. The converter has no state, so one instance serves all bindings.
        /// </summary>
        private static readonly EmptyIntCollectionToBoolConverter s_instance = new EmptyIntCollectionToBoolConverter();
        public static EmptyIntCollectionToBoolConverter Instance => s_instance;
    }
}
