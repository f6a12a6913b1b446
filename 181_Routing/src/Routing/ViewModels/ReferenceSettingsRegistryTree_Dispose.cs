/*
 * On explicit disposal, drops event subscribers and the provider. The base Dispose sits in
 * finally, so it runs even if clearing throws.
 */
namespace Routing.ViewModels
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.Routing.Remote.Routing;

    partial class ReferenceSettingsRegistryTree
    {
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.operationCompleted = null;
                    this.serviceReady = null;
                    this.provider = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
