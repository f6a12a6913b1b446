/*
 * Specializes AssignableControlAttribute for AnalogueOutputParameterId in a type that stays
 * unsealed and adds no members.
 */
using DanteStageBoxGUI.ViewModels;
using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
    internal class NodeSerializer : AssignableControlAttribute
    {
        /// <summary>
        /// Passes previousKeywords and urlInstance to the base untouched and leaves its third
        /// argument null.
        /// </summary>
        public NodeSerializer(string previousKeywords, AnalogueOutputParameterId urlInstance) : base(previousKeywords, urlInstance, null)
        {
        }
    }
}
