using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

// ReSharper disable once CheckNamespace
namespace DanteStageBoxGUI.ViewModels
{
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once ClassNamingConventionViolation.Global
    internal class GroupInfo : AssignableControlAttribute
    {
        /// <summary>
        /// Tags a view model with a category heading and a device parameter; both arguments pass
        /// straight to the base attribute unchanged.
        /// </summary>
        public GroupInfo(string categoryHeader, DeviceParameterId containerInstance) : base(categoryHeader, containerInstance)
        {
        }
    }

}
