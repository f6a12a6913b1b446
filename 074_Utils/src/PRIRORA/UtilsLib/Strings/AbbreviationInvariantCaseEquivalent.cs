namespace PRIRORA.UtilsLib.Strings
{
    /// <summary>
    /// The case <see cref="StringCompactLibrary.AbbreviateWords"/> gives an abbreviation.
    /// </summary>
    public enum AbbreviationInvariantCaseEquivalent
    {
        None,
        UpperInvariant,
        LowerInvariant,
        PascalInvariant
    }
}
