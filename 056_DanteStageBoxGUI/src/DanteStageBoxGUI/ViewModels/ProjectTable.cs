using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

// ReSharper disable once CheckNamespace
namespace DanteStageBoxGUI.ViewModels
{
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once ClassNamingConventionViolation.Global
    internal sealed class ProjectTable : AssignableControlAttribute
    {
        /// <summary>
        /// Sealed, unlike some siblings. Its constructor accepts only a compensated audio input
        /// channel parameter, so the compiler rejects any other parameter kind.
        /// </summary>
        public ProjectTable(string categoryHeader, CompensatedAudioInputChannelParameterId containerInstance) : base(categoryHeader, containerInstance)
        {
        }
    }
    
}
