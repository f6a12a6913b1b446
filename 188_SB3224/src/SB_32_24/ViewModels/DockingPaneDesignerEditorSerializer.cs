/*
 * Subclass of AssignableControlAttribute whose constructor only forwards a parent URI and a
 * DigitalInputParameterId to the base, with nothing else added here.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.SB_32_24;

namespace SB_32_24.ViewModels
{
    internal class DockingPaneDesignerEditorSerializer : AssignableControlAttribute
    {
        public DockingPaneDesignerEditorSerializer(string parentUri, DigitalInputParameterId cancelAvailable) : base(parentUri, cancelAvailable)
        {
        }
    }
}
