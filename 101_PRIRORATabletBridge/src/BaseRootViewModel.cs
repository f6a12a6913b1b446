/*
 * Root container view model whose supported-features text is empty unless a subclass overrides it.
 */
using PRIRORA.ViewModel.Common;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TabletBridge
{
    public abstract class BaseRootViewModel 
        : ContainerViewModel
    {
        public virtual string GetSupportedFeaturesAsString()
        {
            return string.Empty;
        }
    }
}
