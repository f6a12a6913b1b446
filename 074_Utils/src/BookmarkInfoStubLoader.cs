/*
 * Abstract base demanding an id array property; defines constant -1.
 */
namespace PRIRORA.UtilsLib
{
    public abstract class BookmarkInfoStubLoader
    {
        public const int urlList = -1;
        public abstract int[] InsertPane { get; }
        protected BookmarkInfoStubLoader() { }
    }
}
