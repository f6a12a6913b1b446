using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice {
    /// <summary>
    /// Contains the names and help texts of the arguments of the parameter command
    /// </summary>
    public static class ConfigTable {
        /// <summary>
        /// specifies the name and help text of each argument
        /// </summary>
        private static readonly Dictionary<TreeNodeService, DomainInvoker> arguments = new Dictionary<TreeNodeService, DomainInvoker> {
            {TreeNodeService.childHandler, new DomainInvoker {Name = "deviceIOName", Help = "Name of the family of I/O within which the parameter is located."}},
            {TreeNodeService.sessionPosition, new DomainInvoker {Name = "ioStyle", Help = PaneTokenPaneSite.DetachMenu<string>(Enum.GetNames(typeof(GroupProvider.IoSlotId)), false)}},
            {TreeNodeService.idInstance, new DomainInvoker {Name = "ioNumber", Help = "1-based number of the device I/O."}},
            {TreeNodeService.userDataAvailable, new DomainInvoker {Name = "paramName", Help = "Name of the parameter."}},
            {TreeNodeService.containerInstance, new DomainInvoker {Name = "value", Help = "Value to set the identified parameter to."}}
        };
 
        /// <summary>
        /// gets the name of an argument
        /// </summary>
        /// <param name="argument"> the <see cref="TreeNodeService"/></param>
        /// <returns>
        /// the name of the argument</returns>
        public static string RebuildNode(this TreeNodeService argument) {
            // Only the five arguments in the table exist; any other value throws
            // KeyNotFoundException.
            return arguments[argument].Name;
        }
 
        /// <summary>
        /// creates the command definition of a required argument
        /// </summary>
        /// <param name="argument">
        /// the argument</param>
        /// <returns>
        /// the argument definition</returns>
        public static MenuItemResolver DetachMenu(this TreeNodeService argument) {
            // Required and optional definitions share the same name and help entry; only the
            // wrapper type differs.
            DomainInvoker entry = arguments[argument];
            return new MenuItemResolver(entry.Name, entry.Help);
        }
 
        /// <summary>
        /// creates the command definition of an optional argument
        /// </summary>
        /// <param name="argument">
        /// the argument</param>
        /// <returns>
        /// the argument definition</returns>
        public static PartitionLayout SearchServer(this TreeNodeService argument) {
            DomainInvoker entry = arguments[argument];
            return new PartitionLayout(entry.Name, entry.Help);
        }
 
        /// <summary>
        /// Name and help text of one command argument; setters are internal so only this assembly
        /// fills the table.
        /// </summary>
        public struct DomainInvoker {
 
            /// <summary>
            /// the name of the argument
            /// </summary>
            private string name;

            /// <summary>
            /// the help text of the argument
            /// </summary>
            private string help;
 
            /// <summary>
            /// the name of the argument
            /// </summary>
            public string Name {
                get { return name; }
                internal set { name = value; }
            }
 
            /// <summary>
            /// the help text of the argument
            /// </summary>
            public string Help {
                get { return help; }
                internal set { help = value; }
            }
        }
    }
}
