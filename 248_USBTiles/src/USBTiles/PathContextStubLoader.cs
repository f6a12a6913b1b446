/*
 * Holds seven static read-only DomainScopeStubLoader fields; because they are readonly, each can
 * be set only by a field initializer or the class's static constructor, not later.
 */
namespace USBTiles
{
    public static partial class PathContextStubLoader
    {
        private static readonly DomainScopeStubLoader urlList;
        private static readonly DomainScopeStubLoader cancelInitialized;
        private static readonly DomainScopeStubLoader parentVersion;
        private static readonly DomainScopeStubLoader childUrl;
        private static readonly DomainScopeStubLoader userDataID;
        private static readonly DomainScopeStubLoader categoryID;
        private static readonly DomainScopeStubLoader keywordsCount;
    }
}
