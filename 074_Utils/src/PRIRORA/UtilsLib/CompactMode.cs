namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Which characters <see cref="StringHelperFunctions.Compact(string, CompactMode, int)"/> removes,
    /// one kind after another, until the text fits.
    /// </summary>
    public enum CompactMode
    {
        RemoveVowels,
        RemoveConsonants,
        RemoveLowercaseVowels,
        RemoveUppercaseVowels,
        RemoveLowercaseConsonants,
        RemoveUppercaseConsonants,
        RemoveLetters,
        RemoveDigits,
        RemoveSpaces
    }
}
