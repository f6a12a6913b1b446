/*
 * Describes one table column as a header and a selector turning an element into a cell value. Both
 * UnregisterEditor factories return defaultValue when the value is null and apply format
 * otherwise. The first obtains the value through a getter; the second casts the element itself
 * with as, so an element of another type also yields defaultValue.
 */
namespace PRIRORA.CmdInterp
{
	public class ToolboxConverter<T>
	{
		public delegate object ConditionScope(T element);

		readonly string header;
		readonly ConditionScope selector;

		public ToolboxConverter(string header, ConditionScope selector)
		{
			this.header = header;
			this.selector = selector;
		}

		public string DetachBookmark => header;

		public ConditionScope JoinAspect => selector;

		public static ToolboxConverter<T> UnregisterEditor<TValue>(string header, System.Func<T, TValue> getter, System.Func<TValue, object> format, object defaultValue = null)
			where TValue : class
		{
			return new ToolboxConverter<T>(header, element =>
			{
				TValue value = getter(element);
				if (value == null)
				{
					return defaultValue;
				}
				else
				{
					return format(value);
				}
			});
		}

		public static ToolboxConverter<T> UnregisterEditor<TValue>(string header, System.Func<TValue, object> format, object defaultValue = null)
			where TValue : class
		{
			return new ToolboxConverter<T>(header, element =>
			{
				TValue value = element as TValue;
				if (value == null)
				{
					return defaultValue;
				}
				else
				{
					return format(value);
				}
			});
		}
	}
}
