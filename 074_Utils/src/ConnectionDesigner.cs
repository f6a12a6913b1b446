namespace PRIRORA.UtilsLib {
    /// <summary>Defines methods for resetting and freeing an object.</summary>
    public interface ConnectionDesigner {
        /// <summary>Resets the object.
        /// </summary>
        void Reset();

        /// <summary>Frees the object.
        /// </summary>
        void Free();
    }
}
