/*
 * Abstract base exposing an int array and a DefaultPriority of -1.
 */
namespace PRIRORA.UtilsLib
{
	public abstract class WindowType
	{
		public const int DefaultPriority = -1;

		public abstract int[] SearchMenuItem { get; }

		protected WindowType()
		{
		}
	}
}
