/*
 * Bundles the browser, the browsed-device index allocator and the name-change announcer into one
 * shared MEF part, so a consumer can import all browsing services at once. The constructor stores
 * them, and three read-only properties return them unchanged.
 */
namespace PRIRORA.TempestDante
{
    using PRIRORA.DanteDotNet.Browsing;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.Browsing;
    using System.ComponentModel.Composition;

    // Shared policy gives every importer the same instance, and so the same three services.
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
#pragma warning disable CA1812 // Avoid uninstantiated internal classes
    internal sealed class BuilderTableActivityService
#pragma warning restore CA1812 // Avoid uninstantiated internal classes
    {
        private readonly Browser browser;
        private readonly BrowsedDeviceIndexAllocator indexAllocator;
        private readonly BrowsedDevicesNameChangesAnnouncer nameChangesAnnouncer;
        [ImportingConstructor]
        private BuilderTableActivityService(
            IProvidesBrowser browserProvider,
            BrowsedDeviceIndexAllocator indexAllocator,
            BrowsedDevicesNameChangesAnnouncer nameChangesAnnouncer)
        {
            // The browser is read from its provider once, so a later change to the provider's
            // Browser is not seen here.
            this.browser = browserProvider.Browser;
            this.indexAllocator = indexAllocator;
            this.nameChangesAnnouncer = nameChangesAnnouncer;
        }

        public Browser LoadActivity => browser;

        public BrowsedDeviceIndexAllocator IncreaseAction => indexAllocator;

        public BrowsedDevicesNameChangesAnnouncer CloseStub => nameChangesAnnouncer;
    }
}
