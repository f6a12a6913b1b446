namespace PRIRORA.UtilsLib
{
    /// <summary>
/// "Extension" methods to calculate adjusted buffer sizes
/// </summary>
public static class TemplateAttribute {
    /// <summary>
    /// Calculate a 5% larger buffer size for transport streams
    /// </summary>
    /// <param name="size"></param>
    /// <returns></returns>
    public static long ProcessVector(long size) {
        // The result is truncated toward zero, for example 100 becomes 105 and 10 becomes 10. Very
        // large sizes lose precision through the double.
        return (long)(size*1.05);
    }
}
}
