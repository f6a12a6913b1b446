/*
 * Holds one public static integer field, lockCache, shared process-wide.
 */
namespace AudioEngine
{
	internal class SymbolEditor
	{
        public static int lockCache;
    }
}
