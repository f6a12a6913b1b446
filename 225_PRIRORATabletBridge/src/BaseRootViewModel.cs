/*
 * Abstract root container view model whose supported-features string is empty unless a subclass
 * overrides it.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TabletBridge
{
    public abstract class BaseRootViewModel : ContainerViewModel
    {
        protected BaseRootViewModel()
        {
        }

        public virtual string GetSupportedFeaturesAsString()
        {
            return "";
        }

    }
}
