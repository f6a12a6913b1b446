namespace PRIRORA.IODevice
{
    /// <summary>
    /// The factory and the remaining attributes associated with a classification.
    /// </summary>
    internal sealed class ClassificationBehaviours
    {
        /// <summary>
        /// Shared instance with no factory and no behaviours, so all users see one object.
        /// </summary>
        public static readonly ClassificationBehaviours Empty = new ClassificationBehaviours();

        public PathContext Factory { get; set; }

        public object[] Behaviours { get; set; }
    }
}
