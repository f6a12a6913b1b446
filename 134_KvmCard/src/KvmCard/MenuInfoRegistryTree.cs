/*
 * Holds eight ushort constants: 404 and then 409 through 415. The class has no other members.
 */
namespace KvmCard
{
    class MenuInfoRegistryTree
    {
        public const ushort urlList           = 404;
        public const ushort cancelInitialized = 409;
        public const ushort parentVersion     = 410;
        public const ushort childUrl          = 411;
        public const ushort userDataID        = 412;
        public const ushort categoryID        = 413;
        public const ushort keywordsCount     = 414;
        public const ushort queryCache        = 415;
    }
}
