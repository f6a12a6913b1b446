namespace PRIRORA.ProjectLib
{

    /// <summary>
    /// Compress is the first member, so it is the default value.
    /// </summary>
    public enum ZipMode
    {
        Compress,
        Uncompress
    }
}
