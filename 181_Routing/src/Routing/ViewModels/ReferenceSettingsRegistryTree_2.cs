/*
 * Overrides TestCommand to run the base step first, then apply the stored subjects through
 * UpdateSession, then raise the service-ready event, so listeners see the session already
 * requested.
 */
namespace Routing.ViewModels
{
    using PRIRORA.RemotingFramework;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.Routing.Remote.Routing;

    public partial class ReferenceSettingsRegistryTree
    {
        /// <summary>
        /// Trigger the ServiceReady state
        /// </summary>
        protected override void TestCommand()
        {
            base.TestCommand();

            UpdateSession();
            OnServiceReady();
        }
    }
}
