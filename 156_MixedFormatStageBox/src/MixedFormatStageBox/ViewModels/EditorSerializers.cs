/*
 * Declares eight attribute classes, each deriving from AssignableControlAttribute and differing
 * only in the parameter-id type its constructor accepts. Every constructor passes its string and
 * id unchanged to the base constructor, with null as the third base argument. None of the classes
 * adds state or behavior of its own, so which one applies at a use site depends only on the kind
 * of id at hand.
 */
using PRIRORA.MixedFormatStageBox;

namespace MixedFormatStageBox.ViewModels
{
    class MenuFactoryEditorSerializer : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        /// <summary>
        /// Only an AnalogueInputWithLineGainParameterId, or a value convertible to it, can be
        /// passed here, which keeps the other id kinds out of this attribute.
        /// </summary>
        public MenuFactoryEditorSerializer(string parentUri, AnalogueInputWithLineGainParameterId cancelAvailable) : base(parentUri, cancelAvailable, null)
        {
        }
    }

    class AssistantDesignerEditorSerializer : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        public AssistantDesignerEditorSerializer(string parentUri, AnalogueInputWithMicParameterId cancelAvailable) : base(parentUri, cancelAvailable, null)
        {
        }
    }

    class MenuItemResolverEditorSerializer : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        public MenuItemResolverEditorSerializer(string parentUri, AnalogueInputParameterId cancelAvailable) : base(parentUri, cancelAvailable, null)
        {
        }
    }

    class ActionStackEditorSerializer : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        public ActionStackEditorSerializer(string parentUri, AnalogueOutputParameterId cancelAvailable) : base(parentUri, cancelAvailable, null)
        {
        }
    }

    class XmlFileInfoEditorSerializer : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        public XmlFileInfoEditorSerializer(string parentUri, DeviceParameterId cancelAvailable) : base(parentUri, cancelAvailable, null)
        {
        }
    }

    class PaneConverterEditorSerializer : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        public PaneConverterEditorSerializer(string parentUri, DigitalInputParameterId cancelAvailable) : base(parentUri, cancelAvailable, null)
        {
        }
    }

    class FormDesignerEditorSerializer : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        public FormDesignerEditorSerializer(string parentUri, DigitalInputPairParameterId cancelAvailable) : base(parentUri, cancelAvailable, null)
        {
        }
    }

    class SelectionStreamEditorSerializer : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        /// <summary>
        /// Follows the same pattern for DigitalOutputParameterId; a change to the base
        /// constructor's signature must be made in all eight constructors alike.
        /// </summary>
        public SelectionStreamEditorSerializer(string parentUri, DigitalOutputParameterId cancelAvailable) : base(parentUri, cancelAvailable, null)
        {
        }
    }
}
