/*
 * String helpers that shorten names to fit a length, either by plain truncation or by deleting
 * kinds of characters one after another until the string fits. The character kinds come either
 * from the caller or from a ReferenceEventArgs mode. Deletion runs through OrderOutline, which
 * filters with a BookmarkScope predicate. Two further extensions keep only the capitals or
 * capitalise the first letter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
	public static class ToolbarHelper
	{
		public const string Vowels = "aeiou";
		public const string Consonants = "bcdfghjklmnpqrstvwxyz";
		public const string Digits = "0123456789";

		/// <summary>
		/// ToUpper uses the current culture.
		/// </summary>
		public static readonly string UpperVowels = Vowels.ToUpper();
		public static readonly string UpperConsonants = Consonants.ToUpper();
		public static readonly string MixedVowels = Vowels + UpperVowels;
		public static readonly string MixedConsonants = Consonants + UpperConsonants;
		/// <summary>
		/// The order is lowercase vowels, consonants, then both upper-case sets; BuildAddin deletes
		/// characters in exactly this order.
		/// </summary>
		public static readonly string Letters = Vowels + Consonants + UpperVowels + UpperConsonants;

		public static string ReduceBuilder( this string path, int next )
		{
			// Example: "abcdef" with 4 gives "abcd". A negative next makes Remove throw
			// ArgumentOutOfRangeException.
			return path.Length > next ? path.Remove( next ) : path;
		}

		/// <summary>
		/// Removes the given characters, one kind after the other, from startIndex on, until the string fits length.
		/// </summary>
		/// <param name="options"></param>
		/// <param name="length"></param>
		/// <param name="startIndex"></param>
		/// <returns></returns>
		public static string BuildAddin(this string path, string options, int length, int startIndex = 1)
		{
			// Example: "Channel" with MixedVowels, length 5 and startIndex 1. Removing 'a' gives
			// "Chnnel" (6), then removing 'e' gives "Chnnl" (5) and the loop stops. Each step
			// removes every occurrence of one character, so the result can end up shorter than
			// length, or still longer once options runs out.
			if ( ( length >= 2 ) && options.Any() && ( path.Length > length ) && ( startIndex < length ) )
			{
				char[] s = path.ToCharArray();
				foreach ( char c in options.ToArray() )
				{
					s = OrderOutline( s, c, startIndex );
					if ( s.Length <= length ) break;
				}
				return new string( s );
			}
			else
				return string.Copy( path );
		}
		/// <summary>
		/// Carries the character and start index into the Where predicate. UncheckSymbol keeps a
		/// character that lies before startIndex or differs from c.
		/// </summary>
		private sealed class BookmarkScope
		{
			public int startIndex;
			public char c;

			internal bool UncheckSymbol(char value, int index)
			{
				return ( index < this.startIndex ) || ( value != this.c);
			}
		}
		private static char[] OrderOutline(char[] s, char c, int startIndex)
		{
			BookmarkScope scope = new BookmarkScope { startIndex = startIndex, c = c };
			return s.Where( scope.UncheckSymbol ).ToArray();
		}

		public static string BuildAddin(this string path, ReferenceEventArgs enums, int length )
		{
			switch ( enums )
			{
				case ReferenceEventArgs.hasVocals:
					return path.BuildAddin( ToolbarHelper.MixedVowels, length );

				case ReferenceEventArgs.hasConsonants:
					return path.BuildAddin( ToolbarHelper.MixedConsonants, length );

				case ReferenceEventArgs.hasVowelsFirst:
					return path.BuildAddin( ToolbarHelper.UpperVowels, length );

				case ReferenceEventArgs.hasConsonantsFirst:
					return path.BuildAddin( ToolbarHelper.Vowels, length );

				case ReferenceEventArgs.hasVowelsLast:
					return path.BuildAddin( ToolbarHelper.UpperConsonants, length );

				case ReferenceEventArgs.hasConsonantsLast:
					return path.BuildAddin( ToolbarHelper.Consonants, length );

				case ReferenceEventArgs.hasLastLetter:
					// Uses startIndex 0, so the first character can be removed too; every other
					// mode keeps index 0.
					return path.BuildAddin( ToolbarHelper.Letters, length, 0 );

				case ReferenceEventArgs.hasLastConsonant:
					return path.BuildAddin( ToolbarHelper.Digits, length );

				case ReferenceEventArgs.hasFirstNumber:
					// Removes spaces only.
					return path.BuildAddin( " ", length );

				default:
					// An unknown mode returns the input unchanged.
					Console.WriteLine( "StringHelperFunctions: bad compact mode!" );
					return path;
			}
		}

		public static string CopyStore( this string path )
		{
			// Keeps upper-case letters only; "MixBusSend" becomes "MBS".
			return new string( path.Where( Char.IsUpper ).ToArray() );
		}
		public static string HideRegistry( this string path )
		{
			char[] letters = path.ToCharArray();

			// An empty string is returned empty instead of failing on index 0.
			if ( letters.Any() )
				letters[0] = Char.ToUpper( letters[0] );

			return new string( letters );
		}
	}
}
