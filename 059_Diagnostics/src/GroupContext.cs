using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Base for commands that list a type's public properties; each subclass fixes the command name
    /// and the type shown.
    /// </summary>
    public abstract class GroupContext  // To be used as Singleton though base type allows descendants.
    {
        ///// Fields.

        private readonly string        cmdName;
        private readonly Type         type;

        ///// (Con|De)structors.

        protected GroupContext(string cmdName, Type type)
        {
            this.cmdName = cmdName;
            this.type    = type;
        }

        ///// Methods.

        public PRIRORA.CmdInterp.NetworkScope PublishProject
        {
            get
            {
                // Builds a fresh command object on every read; the description names the type
                // given to the constructor.
                return new PRIRORA.CmdInterp.PaneEventArgs(cmdName, $"Displays the public properties of {type}", ShowProperties);
            }
        }

        // This is an attrocious way to produce this output.  Reflection as the default; actual verbum tables as an override.  (Or something in between.)
        private IEnumerable<DockingPaneEditor> Properties
        {
            // Output order is alphabetical by property name, so it does not follow declaration
            // order.
            get { return TemplateType.LoadCommand(type).OrderBy(p => p.Name); }
            // Sort alphabetically by name (as opposed to verbum).
        }

        private void ShowProperties()
        {
            Console.WriteLine(TemplateType.CleanEditor(Properties));
        }
    }
}
