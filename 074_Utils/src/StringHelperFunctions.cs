using System;
using System.Linq;

namespace PRIRORA.UtilsLib
{
  public static class StringHelperFunctions
  {
    /// <summary>
    /// Constant of vowels.
    /// </summary>
    public const string vowels = "aeiou";

    /// <summary>
    /// Constant of consonants.
    /// </summary>
    public const string consonants = "bcdfghjklmnpqrstvwxyz";

    /// <summary>
    /// Constant of digits.
    /// </summary>
    public const string digits = "0123456789";

    /// <summary>
    /// vowels, uppercase.
    /// </summary>
    public static readonly string vowelsU = vowels.ToUpper();

    /// <summary>
    /// consonants, uppercase.
    /// </summary>
    public static readonly string consonantsU = consonants.ToUpper();

    /// <summary>
    /// vowels + uppercase vowels
    /// </summary>
    public static readonly string vowelsVowelsU = vowels + vowelsU;

    /// <summary>
    /// consonants + uppercase consonants
    /// </summary>
    public static readonly string consonantsConsonantsU = consonants + consonantsU;

    /// <summary>
    /// vowels, consonants, then both uppercase.
    /// </summary>
    public static readonly string vowelsConsonantsVowelsConsonantsU = vowels + consonants + vowelsU + consonantsU;

    /// <summary>
    /// Returns a new string that is this string truncated if the length is greater than maxLength
    /// </summary>
    /// <param name="text">Source string</param>
    /// <param name="maxLength">Maximum length to retain</param>
		/// <returns>
		/// truncate string
		/// </returns>
		public static string Truncate( this string text, int maxLength )
    {
      // Returns a new instance in both branches. Example: "Reverb".Truncate(4) gives "Reve". A
      // negative maxLength throws ArgumentOutOfRangeException.
      return text.Length <= maxLength ? string.Copy( text ) : text.Remove( maxLength );
    }



    /// <summary>
    /// Returns a new string that is a compaction of the orginal--ie. with the given chars removed,
    /// one char at a time in order, until it is no longer than <paramref name="targetLength"/>.
    /// The first <paramref name="keepPrefix"/> chars are never removed.
    /// </summary>
    /// <param name="text">string to compact</param>
    /// <param name="chars">chars to remove in string</param>
    /// <param name="targetLength">length to compact to</param>
    /// <param name="keepPrefix">number of leading chars to keep</param>
    /// <returns></returns>
    public static string Compact( this string text, string chars, int targetLength, int keepPrefix = 1 )
    {
      // Bounds checks.
      if ( ( targetLength < 2 ) || ( chars.Count() == 0 ) || targetLength >= text.Length
            || keepPrefix >= targetLength )
        return string.Copy( text );

      // Reaching here means text is longer than targetLength, chars is non-empty and keepPrefix is
      // below targetLength. Otherwise an unchanged copy has already been returned.
      var retval = text.ToCharArray();

      // Each char removes all of its occurrences past the prefix, so the result can end shorter
      // than targetLength, or stay longer once every char has been tried. Example: "Reverb" with
      // vowels and targetLength 5: 'a' removes nothing, then 'e' gives "Rvrb", length 4.
      foreach ( var ch in chars.ToArray() )
      {
        retval = RemoveChar( retval, ch, keepPrefix );

        if ( retval.Length <= targetLength )
          break;

      }

      return new string( retval );
    }



    static char[] RemoveChar( char[] text, char charToRemove, int keepPrefix )
    {
      // Removals never touch indices below keepPrefix, so those are always the original leading
      // chars.
      return text.Where( ( ch, ix ) => ix < keepPrefix || ch != charToRemove ).ToArray();
    }



    public static string Compact( this string text, CompactMode mode, int targetLength )
    {
      CompactMode compMODE = mode;

      // Every mode keeps the first char except RemoveLetters, which may remove it too.
      switch ( compMODE )
      {
        case CompactMode.RemoveVowels:
          return Compact( text, vowelsVowelsU, targetLength, 1 );

        case CompactMode.RemoveConsonants:
          return Compact( text, consonantsConsonantsU, targetLength, 1 );

        case CompactMode.RemoveLowercaseVowels:
          return Compact( text, vowels, targetLength, 1 );

        case CompactMode.RemoveUppercaseVowels:
          return Compact( text, vowelsU, targetLength, 1 );

        case CompactMode.RemoveLowercaseConsonants:
          return Compact( text, consonants, targetLength, 1 );

        case CompactMode.RemoveUppercaseConsonants:
          return Compact( text, consonantsU, targetLength, 1 );

        case CompactMode.RemoveLetters:
          return Compact( text, vowelsConsonantsVowelsConsonantsU, targetLength, 0 );

        case CompactMode.RemoveDigits:
          return Compact( text, digits, targetLength, 1 );

        case CompactMode.RemoveSpaces:
          return Compact( text, " ", targetLength, 1 );

        // An unknown mode returns text itself rather than a copy.
        default:
          Console.WriteLine( "StringHelperFunctions: bad compact mode!" );
          return text;
      }
    }




    /// <summary>
    /// Reduce a string to just the uppercase letters it contains.
    /// </summary>
    public static string UppercaseOnly( this string text )
    {
			// char.IsUpper also accepts uppercase letters outside A-Z. Example: "FX Rack Preset"
			// gives "FXRP".
			return new string( text.Where( char.IsUpper ).ToArray() );
    }

    /// <summary>
    /// A copy of the string with its first character in uppercase; an empty string stays empty.
    /// </summary>
    public static string FirstToUpper( this string text )
    {
      return text.Length == 0 ? text : char.ToUpper( text[0] ) + text.Substring( 1 );
    }

   



    /// <summary>
    /// Return a copy of the string with its first letter in upper case.
    /// </summary>
    public static string CapitalizeFirst( this string text )
    {
      var ar = text.ToCharArray();
      // An empty string comes back empty. char.ToUpper uses the current culture.
      if ( ar.Count() > 0 )
        ar[0] = char.ToUpper( ar[0] );
      return new string( ar );
    }

  }
}
