/*
 * Provides string extensions that truncate text, or shorten it by deleting characters from given
 * sets until it fits a target length, plus the character set constants those deletions use. The
 * mode-based Compact picks a set and delegates to the set-based Compact. That method removes each
 * character of the set in turn through RemoveChar and stops as soon as the text is short enough.
 */
using System.Linq;

namespace PRIRORA.UtilsLib {
	/// <summary>
	///   Helper functions for manipulation stings.
	/// </summary>
	public static class StringHelperFunctions {
		public const string LowerVowels =
            "aeiou";
		public const string LowerConsonants =
            "bcdfghjklmnpqrstvwxyz";

	    public const
		    string Digits =
                "0123456789";

		public static readonly string UpperVowels =
            "aeiou".ToUpper();
		public static readonly string UpperConsonants =
            "bcdfghjklmnpqrstvwxyz".ToUpper();

	    public static readonly string Vowels =
                                  "aeiou" +                     UpperVowels;

        public static readonly string Consonants =
                                  "bcdfghjklmnpqrstvwxyz" +     UpperConsonants;

        /// <summary>
        /// The order matters to Compact, which walks the set from start to end: lowercase vowels go
        /// first, then lowercase consonants, uppercase vowels and uppercase consonants.
        /// </summary>
        public static readonly string Letters =
                                  "aeioubcdfghjklmnpqrstvwxyz" +
                                                                UpperVowels +
                                                               UpperConsonants;        public static string Truncate(this string text, int maxLength) {
		    // Returns a new string either way; a negative maxLength makes Remove throw.
		    return text.Length > maxLength
		               ? text.Remove(maxLength)
		               : string.Copy(text);
		}

		public static string Compact(
			this string text, string charsToRemove, int targetLength,
			int keepCount = 1) {
			// Returns an unchanged copy when the target is below 2, the removal set is empty, the
			// text is already short enough, or keepCount would protect the whole target.
			if (targetLength < 2 || !charsToRemove.Any() ||
				text.Length <= targetLength ||
				keepCount >= targetLength)
				return string.Copy(text);

            var chars = text.ToCharArray();
			// Worked example with Vowels, target 5 and keep 1: education loses a, keeps its
			// leading e, then loses i, o and u in turn and stops at edctn. If every character of
			// the set has been removed, the result may still be longer than targetLength.
			foreach (char charToRemove in charsToRemove.ToArray()) {
                chars = RemoveChar(chars,
			                           charToRemove, keepCount);
				if (chars.Length <= targetLength)
					break;
			}

			return new string(chars);
		}

	    private static
	        char[]
	        RemoveChar(char
	                       [
	                       ] chars,
	                   char
	                       charToRemove, 
	                   int keepCount) {
             var keep =
	             new{i = keepCount}; var target = new {c =         charToRemove};
             // Keeps a character when its index is below keepCount or it differs from
             // charToRemove. Because removals only happen past those indexes, the first keepCount
             // characters of the text are never removed.
             var filtered = chars.Where((c, i)
	                            =>
                                i <          keep.i ||c !=        target.c);
	        var remaining = filtered;
	        var result = remaining;
	        var array = result.ToArray();
	        return array;
	    }

	    public static
		    string Compact(this string text,
		                           WindowDesignerAspectToken
		                           mode,
		                           int targetLength) {
			switch (mode) {
				case WindowDesignerAspectToken.queryID:
					return text.Compact(Vowels, targetLength);
				case WindowDesignerAspectToken.activeFont:
					return text.Compact(Consonants,
					                               targetLength);
				case WindowDesignerAspectToken.uriHandle:
					return
						text.Compact(
						                           StringHelperFunctions.
						                               LowerVowels,
						                           targetLength);
				case WindowDesignerAspectToken.sessionCache:
					return text.Compact(UpperVowels, targetLength);
				case WindowDesignerAspectToken.uriCache:
					return
						text.Compact(
						                           StringHelperFunctions.
						                               LowerConsonants,
						                           targetLength);
				case WindowDesignerAspectToken.pathCache:
					return text.Compact(UpperConsonants, targetLength);
				// Passes keepCount 0, so even the leading character may be deleted.
				case WindowDesignerAspectToken.previousHandler:
					return text.Compact(Letters,
					                               targetLength, 0);
				case WindowDesignerAspectToken.activePropStore:
					return
						text.Compact(StringHelperFunctions.
						                           Digits,
						                       targetLength);
				case WindowDesignerAspectToken.session:
					return text.Compact(" ", targetLength);

				// An unknown mode returns the original string instance, not a copy as the other
				// paths do.
				default:
					System.Console.WriteLine
                        ("StringHelperFunctions: bad compact mode!");
					return text;
			}
		}

		/// <summary>
		///   Compact a string to its UpperCase characters.
		/// </summary>
		/// <param name = "text"></param>
		/// <returns></returns>
		public static string ToUpperCaseLetters(
			this string text) {
			// char.IsUpper counts any Unicode uppercase letter, not only A to Z.
			return new string(text.Where(char.IsUpper).ToArray());
		}

		/// <summary>
		///   Returns a copy of this string with its first character converted to uppercase.
		/// </summary>
		/// <param name = "text"></param>
		/// <returns></returns>
		public static string CapitalizeFirst(
			this string text) {
			char[] chars = text.ToCharArray();
			// An empty string skips the change and comes back empty; char.ToUpper uses the current
			// culture.
			if (chars.Any())
				chars[0] = char.ToUpper(chars[0]);
			return new string(chars);
		}
	}
}
