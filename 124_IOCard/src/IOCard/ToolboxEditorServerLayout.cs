namespace PRIRORA.IOCard
{
// ReSharper disable InconsistentNaming

    public enum Variant
    {
        /// <summary>
        /// Explicit values; code may depend on them as numbers.
        /// </summary>
        V023 = 0,
        V053 = 1,
    }
// ReSharper restore InconsistentNaming
}
