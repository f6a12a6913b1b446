/*
 * Base for commands that print the public static properties of a given type as a table sorted by
 * name; Show reads the values afresh on each run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    public abstract class WindowDictionary
    {
        protected WindowDictionary(string name, Type type)
        {
            this.name = name;
            this.type = type;
        }

        /// <summary>
        /// A new command is created on every read of this property.
        /// </summary>
        public TemplateQueue UncheckSymbol => new AspectResolver(name, string.Format("Displays the public properties of {0}", type), new AddinInfo(Show));

        private IEnumerable<WindowHelper> Properties => DeploymentSettings.UnregisterMemory(type).OrderBy(property => property.Name);

        private void Show()
        {
            Console.WriteLine(DeploymentSettings.RemoveToolbox(Properties));
        }

        private readonly string name;
        private readonly Type type;
    }
}
