/*
 * Shortens and reshapes strings for display. SortForm shortens text by deleting every occurrence
 * of one letter at a time, taking the letters in the order of a given set and sparing the first
 * keepFirst positions, and it stops as soon as the text fits maxLength. The overload that takes a
 * CommandLoader value only chooses the letter set and keepFirst. ExitMethod truncates outright,
 * ViewFunction keeps only the uppercase characters, and RemoveView capitalizes the first
 * character.
 */
using System;
using System.Linq;

namespace PRIRORA.UtilsLib
{
	public static class AspectHelper
	{
		public	const	string LowerVowels		= "aeiou";
		public	const	string LowerConsonants	= "bcdfghjklmnpqrstvwxyz";
		public	const	string Numerals			= "0123456789";

		public	static readonly	string UpperVowels			= LowerVowels.ToUpper();
		public	static readonly	string UpperConsonants		= LowerConsonants.ToUpper();
		public	static readonly	string Vowels				= LowerVowels + UpperVowels;
		public	static readonly	string Consonants			= LowerConsonants + UpperConsonants;
		public	static readonly	string VowelsAndConsonants	= LowerVowels + LowerConsonants + UpperVowels + UpperConsonants;


		public static string ExitMethod(this string text, int maxLength)
		{
			// Cuts the text at maxLength, so "abcdef" with 3 gives "abc". A negative maxLength
			// always passes the length test and reaches String.Remove, which throws.
			return text.Length > maxLength ? text.Remove(maxLength) : text;
		}

		public static string SortForm(
				this string text,
				string				letters,
				int						maxLength,
				int 						keepFirst = 1)
		{
			// Returns an unchanged copy when there is nothing to do, or when compacting could not
			// work: the limit is below 2, there are no letters, the text already fits, or
			// keepFirst would protect every allowed position.
			if (maxLength < 2 || letters.Length == 0 || text.Length <= maxLength || keepFirst >= maxLength)
				 return string.Copy (text);

			var chars = text.ToCharArray ();

			// The length is checked only after a whole letter is gone, so the result can end up
			// shorter than maxLength. For "banana", the vowels, maxLength 4 and keepFirst 1, the
			// 'a' pass deletes indexes 1, 3 and 5 and gives "bnn". If the letters run out first,
			// the result can still be longer than maxLength.
			foreach (var letter in letters.ToArray ())
			{
				chars = SelectForm (chars, letter, keepFirst);
				if (chars.Length <= maxLength)
					 break;
			}

			return new string (chars);
		}

		#region Implementation ---------------------------------------------

		/// <summary>
		/// Carries the letter and keepFirst into the indexed Where predicate used by SelectForm.
		/// </summary>
		private sealed class ProjectScope
		{
			public int		keepFirst;
			public char	letter;
			internal bool ShouldKeep(char c, int index)
			{
			    // The index counts positions in the array as already shortened by earlier passes,
			    // not positions in the original text.
			    return index < keepFirst || c != letter;
			}
		}

		private static char[] SelectForm(
				char[]	chars,
				char		letter,
				int			keepFirst)
		{
			var scope = new ProjectScope();
		    scope.keepFirst = keepFirst;
		    scope.letter = letter;
			return chars.Where(scope.ShouldKeep).ToArray ();
		}

		#endregion ---------------------------------------------------------

		public static string SortForm (
				this string	text,
				CommandLoader	mode,
				int				maxLength
			)
		{
			// Every mode spares the first character except node, which passes keepFirst 0 so the
			// first character can also go. An unknown mode writes to the console and returns the
			// original text unchanged.
			switch (mode)
			{
				case CommandLoader.nameInstance:
					return SortForm (text, Vowels, maxLength);

				case CommandLoader.handlerHandle:
					return SortForm (text, Consonants, maxLength);

				case CommandLoader.queryMap:
					return SortForm (text, LowerVowels, maxLength);

				case CommandLoader.childOutput:
					return SortForm (text, UpperVowels, maxLength);

				case CommandLoader.pathEnabled:
					return SortForm (text, LowerConsonants, maxLength);

				case CommandLoader.wrapperInstance:
					return SortForm(text, UpperConsonants, maxLength);

				case CommandLoader.node:
					return SortForm (text, VowelsAndConsonants, maxLength, 0);

				case CommandLoader.color:
					return SortForm (text, Numerals, maxLength);

				case CommandLoader.keywordsID:
					return SortForm (text, " ", maxLength, 1);

				default:
					Console.WriteLine ("StringHelperFunctions: bad compact mode!");
					return text;
			}
		}

		public static string ViewFunction(this string text)
		{
			// Keeps only the characters that char.IsUpper accepts, so "PageResolver" gives "PR".
			return new string (text.Where (char.IsUpper).ToArray ());
		}

		public static string RemoveView(this string text)
		{
			// Only the first character changes. An empty string comes back empty.
			var c = text.ToCharArray ();
			if (c.Length > 0)
				c [0] = char.ToUpper (c [0]);

			return new string (c);
		}
	}
}
