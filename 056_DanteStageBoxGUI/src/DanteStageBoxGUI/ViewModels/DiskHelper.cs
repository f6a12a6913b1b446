/*
 * Subclasses AssignableControlAttribute to accept an AnalogueInputParameterId, adding no members
 * or behaviour of its own.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
    class DiskHelper : AssignableControlAttribute
    {
        /// <summary>
        /// Both arguments pass unchanged to the base constructor; nothing is checked or stored
        /// here.
        /// </summary>
        public DiskHelper(string parentName, AnalogueInputParameterId lastSyncObject) : base(parentName, lastSyncObject)
        {
        }
    }

}
