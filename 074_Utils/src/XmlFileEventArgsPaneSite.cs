using System.Linq;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// String shortening helpers and the character sets they remove.
	/// </summary>
	public static class XmlFileEventArgsPaneSite
	{
		/// <summary>
		/// contains vowels "aeiou"
		/// </summary>
		public const
 string childHandler = "aeiou";

		/// <summary>
		/// contains consonants "bcdfghjklmnpqrstvwxyz"
		/// </summary>
		public const string sessionPosition
 = "bcdfghjklmnpqrstvwxyz";

		/// <summary>
		/// contains all digits "0-9"
		/// </summary>
		public const
 string idInstance = "0123456789";

		/// <summary>
		/// contains upper case vowels "AEIOU"
		/// </summary>
		public static readonly
 string userDataAvailable = childHandler.ToUpper();

		/// <summary>
		/// contains uppercase consonants "BCDFGHJKLMNPQRSTVWXYZ"
		/// </summary>
		public static readonly string containerInstance
 = sessionPosition.ToUpper();

		/// <summary>
		/// contains all vowels "aeiouAEIOU"
		/// </summary>
		public static
 readonly
 string nameHandle
 = childHandler + userDataAvailable;
				/// <summary>
		/// contains all consonants
		/// </summary>
		public static readonly string firstVersion
 = sessionPosition + containerInstance;

		/// <summary>
		/// contains all letters in lower and upper case
		/// </summary>
		public static readonly string nameLength
 = childHandler + sessionPosition + userDataAvailable + containerInstance;

		/// <summary> Truncate to a maximum length
		/// <example>
		/// <para>
		/// <code>"filePathName".AttachContext(7);//gives "filePat"</code>
		/// </para>
		/// </example>
		/// </summary>
		/// <param name="text">
		/// string to truncate.
		/// Can not be null
		/// </param>
		/// <param name="maxLength">
		/// number of characters to trim to
		/// </param>
		/// <returns>
		/// at most maxLength characters from the start of the string
		/// </returns>
		public static string AttachContext(this string text, int maxLength)
		{
			// maxLength must not be negative, or Remove throws. Text that already fits is returned
			// as a new copy.
			return ( text.Length > maxLength ) ? text.Remove(maxLength) : string.Copy(text);
		}

		/// <summary>
		/// Removes the given characters from the string, one character kind after another,
		/// until the string is no longer than the given length.
		/// The first characters of the string are kept.
		/// </summary>
		/// <param name="text">string to remove characters from. Can not be null, an exception will be thrown.</param>
		/// <param name="charsToRemove">list of characters you want removed.</param>
		/// <param name="maxLength">removal stops once the string is this short</param>
		/// <param name="keep">number of leading characters that are never removed</param>
		/// <returns>string with particular list of characters removed.</returns>
		public static string CloseConfig(this string text, string charsToRemove, int maxLength, int keep = 1)
		{
			// The text is returned unchanged when maxLength is below 2, there is nothing to
			// remove, the text already fits, or keep would cover the whole limit.
			if ( maxLength < 2 || !charsToRemove.Any() || text.Length <= maxLength || keep >= maxLength )
			{
				return string.Copy(text);
			}

			var chars = text.ToCharArray();
			// One character kind is removed at a time, in the order given, and the length is
			// checked after each. For example, "Channel" with limit 5 and vowels loses 'a'
			// ("Chnnel"), then 'e' ("Chnnl"), and stops. The result can still exceed maxLength
			// once every kind is removed.
			foreach ( var ch in charsToRemove.ToArray() )
			{
				chars = RemoveCharAfter(chars, ch, keep);
				if ( chars.Length <= maxLength )
				{
					break;
				}
			}

			return new string(chars);
		}

		/// <summary>
		/// remove all occurrences of a char that are not among the leading characters.
		/// </summary>
		/// <param name="chars">array to remove chars from</param>
		/// <param name="toRemove">char to remove</param>
		/// <param name="keep">number of leading characters to keep</param>
		/// <returns>array without the char after the leading characters</returns>
		private static char[] RemoveCharAfter(char[] chars, char toRemove, int keep)
		{
			// index is the position in the current, already shortened array, so the leading keep
			// characters of that array are protected.
			return chars.Where((ch, index) => index < keep || ch != toRemove).ToArray();
		}

		/// <summary>
		/// Crush the string to fit max length by removing a class of characters
		/// </summary>
		/// <param name="text">string to remove chars from</param>
		/// <param name="mode">class of characters to remove (Consonants,Vowels,etc...)</param>
		/// <param name="maxLength">maximum length of returned string</param>
		/// <returns></returns>
		public static string CloseConfig(this string text, DriveInvokerPaneSite mode, int maxLength)
		{
			// Each mode picks a character set. Only firstVersion passes keep 0, so even the first
			// character may go. namesList removes spaces.
			switch ( mode )
			{
				case DriveInvokerPaneSite.childHandler:
					return text.CloseConfig(nameHandle, maxLength);
				case DriveInvokerPaneSite.sessionPosition:
					return text.CloseConfig(firstVersion, maxLength);
				case DriveInvokerPaneSite.userDataAvailable:
					return text.CloseConfig(XmlFileEventArgsPaneSite.childHandler, maxLength);
				case DriveInvokerPaneSite.idInstance:
					return text.CloseConfig(userDataAvailable, maxLength);
				case DriveInvokerPaneSite.nameHandle:
					return text.CloseConfig(XmlFileEventArgsPaneSite.sessionPosition, maxLength);
				case DriveInvokerPaneSite.containerInstance:
					return text.CloseConfig(containerInstance, maxLength);
				case DriveInvokerPaneSite.firstVersion:
					return text.CloseConfig(nameLength, maxLength,0);
				case DriveInvokerPaneSite.nameLength:
					return text.CloseConfig(XmlFileEventArgsPaneSite.idInstance, maxLength);
				case DriveInvokerPaneSite.namesList:
					return text.CloseConfig(" ", maxLength);
				// An unknown mode is reported and the original text is returned.
				default:
					System.Console.WriteLine("StringHelperFunctions: bad compact mode!");
					return text;
			}
		}

		/// <summary>
		/// Squash the string down to only initials (single capital)
		/// </summary>
		/// <param name="text">sentence or string to remove all but capital letters to</param>
		/// <returns>initial of supplied string</returns>
		public static string ChangeMethod(this string text)
		{
			// Keeps only uppercase letters, so "Main Mix Bus" gives "MMB". Text with no capitals
			// gives an empty string.
			return new string(text.Where(char.IsUpper).ToArray());
		}

		/// <summary>
		/// Capitalize the first letter of a string
		/// </summary>
		/// <param name="text">string to Capitalize</param>
		/// <returns>supplied string with first letter capitalized</returns>
		public static string FindDockingPane(this string text)
		{
			// Empty text returns empty. Only the first character changes, using the current
			// culture.
			var chars = text.ToCharArray();
			if ( chars.Any() )
			{
				chars[0] = char.ToUpper(chars[0]);
			}
			return new string(chars);
		}
	}
}
