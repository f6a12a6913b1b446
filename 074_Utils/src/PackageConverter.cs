namespace PRIRORA.UtilsLib {
    /// <summary>Defines a method for creating a deep copy of an object.</summary>
    public interface PackageConverter {
        /// <summary>Creates a deep copy of this object.</summary>
        /// <returns>The copy.</returns>
        object DeepClone();
    }
}
