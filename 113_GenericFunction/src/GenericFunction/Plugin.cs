using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// A <see cref="IconDesigner"/> with a simple <see cref="TextValueEventArgs"/> for its
    /// <see cref="ValueEventArgs"/>.
    /// </summary>
    public abstract class Plugin : IconDesigner
    {
        protected Plugin(TextValueEventArgs nextPropStore) : base(nextPropStore) { }

        /// <summary>
        /// Throws InvalidCastException if CurrentValue is not text.
        /// </summary>
        public TextValueEventArgs BatchBuildAssistant { get { return (TextValueEventArgs)CurrentValue; } }
    }
}
