using System;
using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: control.Invoke(method)
    /// </summary>
    internal static class AssistantDictionary
    {
        internal static object ChangeLine(Control control, Delegate method)
        {
            return control.Invoke(method);
        }
    }
}
