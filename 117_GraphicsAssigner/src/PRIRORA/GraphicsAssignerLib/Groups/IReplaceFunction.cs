namespace PRIRORA.GraphicsAssignerLib.Groups
{
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// The ReplaceFunction interface.
    /// </summary>
    public interface IReplaceFunction
    {
        /// <summary>
        /// Clears all replacement functions and labels.
        /// </summary>
        void Clear();

        /// <summary>
        /// Replaces the function at the given index.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <param name="newId">
        /// The new Id.
        /// </param>
        /// <param name="reapplyFunctions">
        /// The reapply functions.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        bool ReplaceFunction(int index, NetworkFunctionId newId, bool reapplyFunctions = true);

        /// <summary>
        /// Renames the function at the given index.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <param name="functionLabel">
        /// The function label.
        /// </param>
        /// <param name="reapplyFunctions">
        /// The reapply functions.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        bool RenameFunction(int index, string functionLabel, bool reapplyFunctions = true);
    }
}
