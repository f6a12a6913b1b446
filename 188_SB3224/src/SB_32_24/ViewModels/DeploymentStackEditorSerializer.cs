/*
 * Subclass of AssignableControlAttribute that adds no members and only passes a parent URI and a
 * DigitalOutputParameterId to the base constructor.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_32_24;

namespace SB_32_24.ViewModels
{
    internal class DeploymentStackEditorSerializer : AssignableControlAttribute
    {
        public DeploymentStackEditorSerializer(string parentUri, DigitalOutputParameterId cancelAvailable) : base(parentUri, cancelAvailable)
        {
        }
    }
}
