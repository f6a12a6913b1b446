/*
 * Five attribute classes derive from AssignableControlAttribute, and each constructor accepts one
 * specific DanteStageBox parameter-id type, so every annotation pairs a parent URI string with an
 * id of that type. All five forward the URI and id to the base constructor unchanged and pass null
 * as the third base argument.
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
    class ConnectionStackEditorSerializer : AssignableControlAttribute
    {
        /// <summary>
        /// Only an AnalogueInputParameterId is accepted here, so ids of the other four types cannot
        /// be used with this attribute.
        /// </summary>
        public ConnectionStackEditorSerializer(string parentUri, PRIRORA.DanteStageBox.AnalogueInputParameterId cancelAvailable)
            : base(parentUri, cancelAvailable, null)
        {
        }
    }

    class LineLoaderEditorSerializer : AssignableControlAttribute
    {
        public LineLoaderEditorSerializer(string parentUri, PRIRORA.DanteStageBox.AnalogueOutputParameterId cancelAvailable)
            : base(parentUri, cancelAvailable, null)
        {
        }
    }

    /// <summary>
    /// Being sealed, this attribute cannot be subclassed further, unlike the two non-sealed classes
    /// above it.
    /// </summary>
    internal sealed class TeltanexEditorSerializer : AssignableControlAttribute
    {
        public TeltanexEditorSerializer(string parentUri, PRIRORA.DanteStageBox.CompensatedAudioInputChannelParameterId cancelAvailable)
            : base(parentUri, cancelAvailable, null)
        {
        }
    }

    internal sealed class ContextProviderEditorSerializer : AssignableControlAttribute
    {
        public ContextProviderEditorSerializer(string parentUri, PRIRORA.DanteStageBox.CompensatedDeviceParameterId cancelAvailable)
            : base(parentUri, cancelAvailable, null)
        {
        }
    }

    class DirectoryEditorSerializer : AssignableControlAttribute
    {
        public DirectoryEditorSerializer(string parentUri, PRIRORA.DanteStageBox.DeviceParameterId cancelAvailable)
            : base(parentUri, cancelAvailable, null)
        {
        }
    }
}
