/*
 * Tags a control as assignable and passes the base attribute a function name that starts with
 * "DanteStageBox.GpioOutput.".
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.DanteStageBoxGUI.ViewModels.Annotations
{
    public class AssignableGpiOutputControlAttribute : AssignableControlAttribute
    {
        public AssignableGpiOutputControlAttribute(string controlName, string functionName) : base(controlName, $"DanteStageBox.GpioOutput.{functionName}")
        {
        }

        /// <summary>
        /// With only a control name, that name is also the function name, e.g. "Mute" gives
        /// "DanteStageBox.GpioOutput.Mute".
        /// </summary>
        public AssignableGpiOutputControlAttribute(string controlName) : this(controlName, controlName)
        {
        }
    }
}
