/*
 * Declares five attributes that each pair a control id with one kind of parameter id; every
 * constructor passes both values unchanged to the AssignableControlAttribute base, with null as
 * the third argument, so they differ only in the parameter id type they take.
 */
using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
    class SolutionInvokerDatabaseEditor : AssignableControlAttribute
    {
        /// <summary>
        /// Because the parameter is typed as AnalogueInputParameterId, the compiler rejects ids of
        /// other kinds where this attribute is applied.
        /// </summary>
        public SolutionInvokerDatabaseEditor(string controlId, AnalogueInputParameterId parameterId)
            : base(controlId, parameterId, null)
        {
        }
    }

    class PackageSetDatabaseEditor : AssignableControlAttribute
    {
        public PackageSetDatabaseEditor(string controlId, AnalogueOutputParameterId parameterId)
            : base(controlId, parameterId, null)
        {
        }
    }

    /// <summary>
    /// Sealed, as is StubTableDatabaseEditor, so no type can derive from it.
    /// </summary>
    sealed class PluginSiteDatabaseEditor : AssignableControlAttribute
    {
        public PluginSiteDatabaseEditor(string controlId, CompensatedAudioInputChannelParameterId parameterId)
            : base(controlId, parameterId, null)
        {
        }
    }

    sealed class StubTableDatabaseEditor : AssignableControlAttribute
    {
        public StubTableDatabaseEditor(string controlId, CompensatedDeviceParameterId parameterId)
            : base(controlId, parameterId, null)
        {
        }
    }

    class PartitionDesignerDatabaseEditor : AssignableControlAttribute
    {
        public PartitionDesignerDatabaseEditor(string controlId, DeviceParameterId parameterId)
            : base(controlId, parameterId, null)
        {
        }
    }
}
