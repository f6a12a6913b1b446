using PRIRORA.BrineLinStageBox.ViewModels.Annotations;

namespace PRIRORA.BrineLinStageBox.ViewModels.Annotations
{
    /// <summary>
    /// A control which can be assigned to a function to facilitate MIDI or control surface control.
    /// </summary>
    public class AssignableParameterAttribute : UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        /// <summary>
        /// The function name is qualified with the namespace of Constants, so "Pad" becomes that
        /// namespace followed by ".Pad".
        /// </summary>
        protected AssignableParameterAttribute(string controlName, string functionName) : base(controlName,
            typeof(Constants).Namespace + "." + functionName)
        {
        }

        /// <summary>
        /// A control which can be assigned to a function to facilitate MIDI or control surface control.
        /// </summary>
        /// <param name="name">The name of the control</param>
        public AssignableParameterAttribute(string name) : this(name, name)
        {
        }
    }

    /// <summary>
    /// A control which can be assigned to a function to facilitate MIDI or control surface control.
    /// </summary>
    public class MP8R_AssignableParameterAttribute :
        UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        /// <summary>
        /// A control which can be assigned to a function to facilitate MIDI or control surface control.
        /// </summary>
        /// <param name="controlName">The name of the control</param>
        /// <param name="functionName">The function this control provides MIDI control to</param>
        public MP8R_AssignableParameterAttribute(string controlName, string functionName) : base(controlName,
            "MP8R." + functionName)
        {
        }

        /// <summary>
        /// A control which can be assigned to a function to facilitate MIDI or control surface control.
        /// </summary>
        /// <param name="name">The name of the control and MIDI function</param>
        public MP8R_AssignableParameterAttribute(string name) : this(name, name)
        {
        }
    }

    /// <summary>
    /// The class whose namespace <see cref="AssignableParameterAttribute"/> qualifies its function names with; it
    /// holds nothing else.
    /// </summary>
    public static class Constants
    {
    }
}
