using System;

namespace PRIRORA.TempestDante.JalveVik.Annotations
{
    /// <summary>
    /// This attribute is to be set on parameter id entries that are switch macros (a one-shot action
    /// over many switches, not stored state): it gives the switch state the macro fires.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class SwitchMacroAttribute : Attribute
    {
        public SwitchMacroAttribute(bool macroFireState)
        {
            MacroFireState = macroFireState;
        }

        public bool MacroFireState { get; }
    }
}
