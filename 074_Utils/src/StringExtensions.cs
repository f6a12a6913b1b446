namespace PRIRORA.UtilsLib
{
	using System;
	using System.ComponentModel;
	using System.Linq;

	public static class StringExtensions
	{
		/// <summary>
		/// Get a string from a value, using Description attributes on enum values if available.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static string GetDescription(this Enum value)
		{
			// Combined flag values or undefined numbers have no matching field; their text is
			// returned.
			var field = value.GetType().GetField(value.ToString());
			if (field == null) return value.ToString();
			var attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);

			// Return the first if there was a match.
			return attributes.Any()
				? attributes.First().Description
				: value.ToString();
		}

		/// <summary>
		/// Parse a string value into an T
		/// </summary>
		/// <typeparam name="T">enum type</typeparam>
		/// <param name="value">the test value</param>
		/// <returns></returns>
		public static bool TryParseDescription<T>(this string value, out T result) where T : struct
		{
			// Succeeds only when exactly one member has this description; none or several give
			// false and default(T).
			var matches = Enum.GetValues(typeof(T)).Cast<T>()
				.Where(item => string.Equals(value, ValueWithDescription<T>.GetDescription(item))).ToArray();

			int count = matches.Length;
			bool found = count == 1;
			result = !found ? default(T) : matches.First();

			return found;
		}
	}
}
