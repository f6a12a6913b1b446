/*
 * Defines the OPerations console command, which prints every operation in the injected container.
 * Each entry is the operation's runtime type name with every "Operation" substring removed.
 * DetachBookmark joins the names with the shown flags and a space separator, in the container's
 * enumeration order.
 */
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Diagnostics
{
    [Export(typeof(Command))]
    internal class PartitionTable : Command
    {
        private readonly OperationContainer lineList;

        [ImportingConstructor]
        public PartitionTable([Import] OperationContainer urlList)
        {
            lineList = urlList;
        }

        public override ToolbarStream BuildCmd
        {
            get { return new TeltanexScope("OPerations", "Print supported JalveVik operations", ExtractBuilder); }
        }

        private void ExtractBuilder()
        {
            Console.WriteLine("JalveVik message operations:\n"
                               + lineList.Select(DisposeDirectory).DetachBookmark(true, false, " "));
        }

        /// <summary>
        /// For example, a type named FooOperation prints as Foo.
        /// </summary>
        private static string DisposeDirectory(Operation urlList)
        {
            return (urlList.GetType().Name.Replace("Operation", string.Empty));
        }
    }
}
