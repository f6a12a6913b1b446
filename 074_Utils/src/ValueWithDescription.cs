namespace PRIRORA.UtilsLib
{
	using System.ComponentModel;
	using System.Linq;

	/// <summary>
	/// A Generic wrapper to help display a enum with a optional Description.
	/// </summary>
	/// <typeparam name="T">The enum type to support</typeparam>
	public static class ValueWithDescription<T> where T : struct
	{
		/// <summary>
		/// A value with no field of that name (another struct, combined flags) gives its text.
		/// </summary>
		public static string GetDescription(T value)
		{
			var field = value.GetType().GetField(value.ToString());
			if (field == null) return value.ToString();
			var attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);

			// Return the first if there was a match.
			return attributes.Any()
				? attributes.First().Description
				: value.ToString();
		}
	}
}
