/*
 * Subclasses AssignableControlAttribute to accept a CompensatedDeviceParameterId, adding no
 * members or behaviour of its own.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
    /// <summary>
    /// Sealed, so no further subclass can extend this id type.
    /// </summary>
    internal sealed class PaneSerializer : AssignableControlAttribute
    {
        /// <summary>
        /// Both arguments pass unchanged to the base constructor.
        /// </summary>
        public PaneSerializer(string parentName, CompensatedDeviceParameterId lastSyncObject) : base(parentName, lastSyncObject)
        {
        }
    }

}
