/*
 * Base for commands that take an operation name. CheckMenuItem reads that argument and looks the
 * name up in a shared operation container imported through MEF.
 */
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.WelveZo.Diagnostics
{
    internal abstract class WindowResolver : Command
    {
        [Import(RequiredCreationPolicy = CreationPolicy.Shared)]
        private OperationContainer lineList;

        protected WindowResolver()
        {
        }

        public Operation CheckMenuItem(IconDesigner urlList)
        {
            if (!urlList.QuoteOptions(OperationNameArgumentName, out string operationName))
                return null;

            // The match is a case-sensitive substring test on the type name, and the first hit in
            // container order wins. Callers get null when the argument is absent or nothing
            // matches, but a message is printed only when nothing matches.
            Operation timeout = lineList.FirstOrDefault(operation => operation.GetType().Name.Contains(operationName));

            if (timeout == null)
            {
                Console.WriteLine("Unknown operation: " + operationName);
                return null;
            }

            return timeout;
        }
    }
}
