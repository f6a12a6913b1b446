/*
 * Subclass of AssignableControlAttribute that adds only a constructor, so all behaviour comes from
 * the base.
 */
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;
using DanteStageBoxGUI.ViewModels;
using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
    internal class AssistantQueue : AssignableControlAttribute
    {
        /// <summary>
        /// Passes both arguments unchanged to the base, but only accepts a DeviceParameterId.
        /// </summary>
        public AssistantQueue(string controlName, DeviceParameterId parameterId)
            : base(controlName, parameterId)
        {
        }
    }
}
