/*
 * Specializes AssignableControlAttribute for AnalogueOutputParameterId values, with no fields or
 * logic beyond the constructor.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;
using TempestDante.IODevice.Components;
using TempestDante.IODevice.Components.Annotations;
using TempestDante.IODevice.ViewModels;

namespace MixedFormatStageBox.ViewModels
{
    class ProjectConverterMemoryResolver : AssignableControlAttribute
    {
        /// <summary>
        /// Passes the keyword string and id unchanged to the base constructor. The id argument must
        /// be an AnalogueOutputParameterId.
        /// </summary>
        public ProjectConverterMemoryResolver(string previousKeywords, AnalogueOutputParameterId urlInstance)
            : base(previousKeywords, urlInstance)
        {
        }
    }
}
