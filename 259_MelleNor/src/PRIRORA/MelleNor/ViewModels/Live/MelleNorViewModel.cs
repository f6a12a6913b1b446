using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.MelleNor.ViewModels.Live
{
    /// <summary>
    /// The XY routing page among the front panel's data root's children. Its built caller (the
    /// root) only makes it and adds it as a child; the grid view and its menu, which read the grid
    /// data through it, stay out with their views.
    /// </summary>
    public class MelleNorViewModel : ContainerViewModel
    {
    }
}
