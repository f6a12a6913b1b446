/*
 * Ties AssignableControlAttribute to AnalogueOutputParameterId through a single constructor; all
 * behaviour comes from the base class.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal class AssistantTypeActivityService : AssignableControlAttribute
    {
        /// <summary>
        /// The caller supplies only the header and id, and the base's third argument is always
        /// null.
        /// </summary>
        public AssistantTypeActivityService(string categoryHeader, AnalogueOutputParameterId containerInstance)
            : base(categoryHeader, containerInstance, null)
        {
        }
    }
}
