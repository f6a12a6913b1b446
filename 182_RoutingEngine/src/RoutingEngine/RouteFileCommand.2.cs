/*
 * Provides the FILE command, which reads routes from, or writes them to, an XML file named by the
 * user. The handler builds a ContextContextDirectoryManager around the router. It calls
 * ConnectToolbox for the "r" action and ReplaceDomain for "w", and reports any false result or
 * exception on the console.
 */
namespace PRIRORA.RoutingEngine
{
    using System;
    using PRIRORA.CmdInterp;

    // Command for reading or writing all routes from or to a file.
    internal sealed class RouteFileCommand
    {
        private readonly Router router;

        public RouteFileCommand(Router router)
        {
            this.router = router;
        }

        public Cmd FileCommand
        {
            get
            {
                return new Cmd(
                    "FILE",
                    "Read or write all routes from/to file.",
                    this.ReadOrWriteRoutes,
                    new MandatoryArgument("action", "Either 'r' for read or 'w' for write"),
                    new MandatoryArgument("filepath", "Path of xml file to read from or write to."));
            }
        }

        /// <summary>
        /// Exceptions are never passed back to the interpreter: any exception, including one from
        /// the lookups or the manager, is caught and only its message is printed.
        /// </summary>
        private void ReadOrWriteRoutes(UserArgumentValues args)
        {
            try
            {
                string filePath;

                // Without a filepath value nothing is done and nothing is printed.
                if (args.GetValueForArgument("filepath", out filePath))
                {
                    string action;
                    // The result of this lookup is not checked; any action other than exactly "r"
                    // or "w" (so "R" as well) reaches the default branch.
                    args.GetValueForArgument("action", out action);

                    // The using block disposes the manager after either branch, and also when a
                    // call inside it throws.
                    using (ContextContextDirectoryManager routeFile = new ContextContextDirectoryManager(this.router))
                    {
                        switch (action)
                        {
                            case "r":
                                if (!routeFile.ConnectToolbox(filePath))
                                {
                                    Console.WriteLine("Failed to load routes from path \"{0}\"", filePath);
                                }

                                break;
                            case "w":
                                if (!routeFile.ReplaceDomain(filePath))
                                {
                                    Console.WriteLine("Failed to write routes to path \"{0}\"", filePath);
                                }

                                break;
                            default:
                                Console.WriteLine("Read the manual");
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(" Encountered an error: {0}", ex.Message);
            }
        }
    }
}
