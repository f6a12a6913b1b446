using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.LayerManager
{
    /// <summary>
    /// One side of the layer manager page (the copy source or the paste destination): the layer
    /// and bank structure shown in that section.
    /// </summary>
    public class LayersStructureViewModel : ContainerViewModel
    {
        public LayersStructureViewModel(LayerManagerUtils.SectionName sectionName)
        {
            SectionName = sectionName;
        }

        public LayerManagerUtils.SectionName SectionName { get; private set; }
    }
}
