namespace PRIRORA.IOCard
{
    /// <summary>
    /// The I/O card variants with a standard channel layout (see <see cref="Configuration"/>).
    /// </summary>
    public enum Variant
    {
        V023,
        V053
    }
}
