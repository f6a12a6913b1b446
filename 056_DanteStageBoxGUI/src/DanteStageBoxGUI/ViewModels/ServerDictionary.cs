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
    internal class ServerDictionary : AssignableControlAttribute
    {
        /// <summary>
        /// Passes both arguments unchanged to the base, but only accepts an
        /// AnalogueOutputParameterId.
        /// </summary>
        public ServerDictionary(string controlName, AnalogueOutputParameterId parameterId)
            : base(controlName, parameterId)
        {
        }
    }
}
