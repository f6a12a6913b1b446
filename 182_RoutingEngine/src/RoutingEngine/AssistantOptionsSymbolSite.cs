/*
 * Provides the FILE command, which reads all routes from an xml file or writes them to one.
 * HandleFile takes the file path and the action and passes the path to a new EmulatorSetSymbolSite
 * helper for each call. A false result from the helper prints a failure message, and any exception
 * is reported as a message.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine {
    internal sealed class AssistantOptionsSymbolSite {
        readonly Router router;
        public AssistantOptionsSymbolSite(Router router) => this.router = router;

        public Cmd SaveStream =>
            new Cmd(
                "FILE",
                "Read or write all routes from/to file.",
                HandleFile,
                new MandatoryArgument("action", "Either 'r' for read or 'w' for write"),
                new MandatoryArgument("filepath", "Path of xml file to read from or write to."));

        void HandleFile(UserArgumentValues args) {
            try {
                // If no file path is given, nothing runs and nothing is printed. The result of
                // reading the action is not checked, so any value other than "r" or "w" falls to
                // the default branch.
                if (args.GetValueForArgument("filepath", out string filepath)) {
                    args.GetValueForArgument("action", out string action);
                    // The using block disposes the helper after the switch, whichever branch runs.
                    using (var helper = new EmulatorSetSymbolSite(router))
                        switch (action) {
                        case "r":
                            if (!helper.ChangeMemory(filepath))
                                Console.WriteLine(@"Failed to load routes from path ""{0}""", filepath);

                            break;
                        case "w":
                            if (!helper.SaveStream(filepath))
                                Console.WriteLine(@"Failed to write routes to path ""{0}""", filepath);

                            break;
                        default:
                            Console.WriteLine("Read the manual");
                            break;
                        }
                }
            }
            catch (Exception ex) {
                Console.WriteLine(" Encountered an error: {0}", ex.Message);
            }
        }
    }
}
