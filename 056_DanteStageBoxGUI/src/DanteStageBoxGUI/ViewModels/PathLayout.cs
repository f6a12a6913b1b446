using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

// ReSharper disable once CheckNamespace
namespace DanteStageBoxGUI.ViewModels
{
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once ClassNamingConventionViolation.Global
    internal sealed class PathLayout : AssignableControlAttribute
    {
        /// <summary>
        /// Sealed and typed to compensated device parameters, so the base attribute only ever
        /// receives that kind through this tag.
        /// </summary>
        public PathLayout(string categoryHeader, CompensatedDeviceParameterId containerInstance) : base(categoryHeader, containerInstance)
        {
        }
    }

}
