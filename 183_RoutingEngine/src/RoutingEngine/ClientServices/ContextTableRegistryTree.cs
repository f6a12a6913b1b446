/*
 * Subclasses the base registry tree so its overridable factory hook returns
 * StreamSettingsRegistryTree instances.
 */
using PRIRORA.RoutingEngine.NetworkServices;

namespace RoutingEngine.ClientServices
{
    public sealed class ContextTableRegistryTree : AssistantHelperRegistryTree
    {
        /// <summary>
        /// Internal, so only this assembly can construct it; both arguments pass unchanged to the
        /// base constructor.
        /// </summary>
        internal ContextTableRegistryTree(DirectoryEventArgsRegistryTree urlList, ConnectionSiteRegistryTree cancelInitialized) : base(urlList, cancelInitialized) { }

        /// <summary>
        /// Each call returns a new StreamSettingsRegistryTree built from the given argument.
        /// </summary>
        protected override AssistantEditorRegistryTree RemoveResourceAndTestStream(DomainInvokerRegistryTree urlList)
        {
            return new StreamSettingsRegistryTree(urlList);
        }
    }
}
