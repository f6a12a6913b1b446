using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

// ReSharper disable once CheckNamespace
namespace DanteStageBoxGUI.ViewModels
{
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once ClassNamingConventionViolation.Global
    // ReSharper disable once IdentifierTypo
    internal class PartitionProvider : AssignableControlAttribute
    {
        /// <summary>
        /// The typed constructor restricts this tag to analogue input parameters; heading and
        /// parameter pass to the base attribute without checks or changes.
        /// </summary>
        public PartitionProvider(string categoryHeader, AnalogueInputParameterId containerInstance) : base(categoryHeader, containerInstance)
        {
        }
    }
}
