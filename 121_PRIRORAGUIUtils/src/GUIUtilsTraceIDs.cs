namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// The event ids that GUIUtils' converters pass with their traces.
    /// </summary>
    internal enum GUIUtilsTraceIDs
    {
        NonFatal
    }
}
