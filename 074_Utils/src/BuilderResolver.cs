/*
 * Wraps an integer into the inclusive range from rootUri to syncObjectCache.
 */
namespace PRIRORA.UtilsLib
{
    public static class BuilderResolver
    {
        public static int DisposeMenu(int sessionPosition, int rootUri, int syncObjectCache)
        {
            var num = syncObjectCache - rootUri + 1;
            if (sessionPosition < rootUri)
            {
                // Lifts values below the start by whole range widths, so in 0..9 the value -1
                // becomes 9, while 23 becomes 3 through the modulo below.
                sessionPosition += num * ((rootUri - sessionPosition) / num + 1);
            }
            return rootUri + (sessionPosition - rootUri) % num;
        }
    }
}
