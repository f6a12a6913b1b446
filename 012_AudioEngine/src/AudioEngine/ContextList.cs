/*
 * Declares a single public static integer field.
 */
namespace AudioEngine
{
	class ContextList
	{
		public static int categoryHeader;
	}
}
