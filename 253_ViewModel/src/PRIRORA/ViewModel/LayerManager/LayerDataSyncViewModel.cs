using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.LayerManager
{
    /// <summary>
    /// The layer manager page's data sync section; the page only makes it.
    /// </summary>
    public class LayerDataSyncViewModel : ContainerViewModel
    {
    }
}
