using System;
using PRIRORA.Assigner;

[assembly: AssemblyInfo("The Assigner handles assigning assignable controls (buttons and wheels etc.) to " +
    "assignable functions (to change pan, start and stop playing, change FX parameters, etc.), storing these " +
    "assignments and sending and recieving messages when the assignments are used. It also provides facilities for " +
    "controlling some assignable functions with buttons or other functions.\n" +
    "To make this work specific 'surfaces' are defined for each desk type. A surface is a grouping of physical controls " +
    "(buttons and wheels etc.) that can be asigned to functions. Each surface descibes one instance of a desk type. I.e. " +
    "if there are two S6L desks there will be two S6L surfaces.")]

namespace PRIRORA.Assigner
{
    /// <summary>
    /// Attribute that wraps a string to provide a static 'comment' on an assembly
    /// </summary>
    internal class AssemblyInfoAttribute : Attribute
    {
        /// <summary>
        /// Accept comment
        /// </summary>
        /// <param name="str">Comment</param>
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
