using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Matrix.ViewModels.Live
{
    /// <summary>
    /// The matrix panel among the front panel's data root's children. Its one caller (the root)
    /// only makes it and adds it as a child.
    /// </summary>
    public class MatrixPanelVm : ContainerViewModel
    {
    }
}
