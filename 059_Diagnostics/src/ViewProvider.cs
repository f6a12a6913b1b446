using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using ConsoleView = System.Console;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Base class for a command that displays the public properties of a type.
    /// </summary>
    public abstract class ViewProvider
    {
        private readonly string commandName;      // Name of the command
        private readonly Type dataType;           // Data type
        /// <summary>
        /// Constructor.
        /// </summary>
        protected ViewProvider(string commandName, Type dataType)
        {
            this.commandName = commandName;
            this.dataType = dataType;
        }

        public TreeNodeInvoker FormatAction
        {
            get
            {
                // The command name and the type shown are fixed at construction; each call builds
                // a new command object bound to this instance's ShowProperties.
                return new StoreEditor(
                    commandName,
                    string.Format("Displays the public properties of {0}", dataType),
                    ShowProperties);
            }
        }

        private IEnumerable<WindowInvoker> SortedProperties
        {
            // Sorting by name keeps the listing order stable across runs, whatever order the
            // properties are returned in.
            get { return BuilderScope.ProcessVector(dataType).OrderBy(property => property.Name); }
        }

        private void ShowProperties()
        {
            ConsoleView.WriteLine(BuilderScope.ConnectStream(SortedProperties));
        }
    }
}
