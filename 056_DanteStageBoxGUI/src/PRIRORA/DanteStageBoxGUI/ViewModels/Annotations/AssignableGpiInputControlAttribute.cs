/*
 * Tags a control as assignable and passes the base attribute a function name that starts with
 * "DanteStageBox.GpioInput.".
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.DanteStageBoxGUI.ViewModels.Annotations
{
    public class AssignableGpiInputControlAttribute : AssignableControlAttribute
    {
        public AssignableGpiInputControlAttribute(string controlName, string functionName) : base(controlName, $"DanteStageBox.GpioInput.{functionName}")
        {
        }

        /// <summary>
        /// With only a control name, that name is also the function name, e.g. "Mute" gives
        /// "DanteStageBox.GpioInput.Mute".
        /// </summary>
        public AssignableGpiInputControlAttribute(string controlName) : this(controlName, controlName)
        {
        }
    }
}
