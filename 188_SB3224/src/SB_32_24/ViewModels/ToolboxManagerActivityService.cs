/*
 * Sealed subclass tying AssignableControlAttribute to CompensatedDeviceParameterId through one
 * constructor, with no members of its own.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal sealed class ToolboxManagerActivityService : AssignableControlAttribute
    {
        /// <summary>
        /// The base receives the header and id unchanged, and null for its third parameter.
        /// </summary>
        public ToolboxManagerActivityService(string categoryHeader, CompensatedDeviceParameterId containerInstance)
            : base(categoryHeader, containerInstance, null)
        {
        }
    }
}
