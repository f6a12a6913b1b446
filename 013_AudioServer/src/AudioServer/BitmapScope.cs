
/*
 * Holds the request and reply identifiers that handlers register for and that replies are built
 * with, listed as request and reply pairs.
 */
namespace AudioServer
{
    /// <summary>
    /// Message identifiers; a reply has the top bit of its command's identifier set.
    /// </summary>
    class BitmapScope
    {      
        public const ushort nameToken = 0;
        public const ushort reasonCount = 32768;
        public const ushort syncObjectLength = 1;
        public const ushort activeKeywords = 32769;
        public const ushort activeNames = 2;
        public const ushort colorEnabled = 32770;
        public const ushort reasonInstance = 3;
        public const ushort keywords = 32771;
        public const ushort firstId = 5;
        public const ushort parentData = 32773;
        public const ushort wrapperCache = 7;
        public const ushort handlerAvailable = 32775;
        /// <summary>
        /// For example, wrapperLength 8 and optionsCache 32776 (8 + 32768) form the pair used by
        /// the path-count request, and 7 with 32775 form the board-name pair.
        /// </summary>
        public const ushort wrapperLength = 8;
        public const ushort optionsCache = 32776;
        public const ushort nextKeywords = 11;
        public const ushort nameInstance = 32779;
        public const ushort windowCollection = 12;
        public const ushort generatorList = 32780;
        public const ushort managerList = 13;
        public const ushort uriInitialized = 32781;
        /// <summary>
        /// 242 and 243 lie outside the low range but follow the same rule: 242 + 32768 = 33010 and
        /// 243 + 32768 = 33011.
        /// </summary>
        public const ushort activeSyncObject = 242;
        public const ushort lockInitialized = 33010;
        public const ushort previousLine = 243;
        public const ushort propStoreInstance = 33011;
    }
}
