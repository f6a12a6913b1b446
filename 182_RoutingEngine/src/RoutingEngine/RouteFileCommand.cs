/*
 * Defines the console FILE command, which loads routes into the router from a file or saves them
 * to one. Execute reads the path and action and opens a RouteFileStore over the router in a using
 * block. It dispatches on the action and reports a false result from Load or Save as a failure
 * line.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    internal sealed class RouteFileCommand
    {
        private readonly Router router;

        public RouteFileCommand(Router router)
        {
            this.router = router;
        }

        public Cmd Command => new Cmd("FILE", "Read or write all routes from/to file.",
            Execute, new MandatoryArgument("action", "Either 'r' for read or 'w' for write"),
            new MandatoryArgument("filepath",
                "Path of xml file to read from or write to."));

        private void Execute(UserArgumentValues arguments)
        {
            try
            {
                // A missing filepath makes the command return silently, with no message.
                if (!arguments.GetValueForArgument("filepath", out string path))
                    return;
                arguments.GetValueForArgument("action", out string action);
                // The store is created and disposed even when the action is not recognised.
                using (var routeFile = new RouteFileStore(this.router))
                {
                    switch (action)
                    {
                            // The match is case-sensitive, so "R" or "read" falls through to the
                            // default case; exceptions from Load or Save reach the outer catch.
                            case "r":
                            if (!routeFile.Load(path))
                                Console.WriteLine("Failed to load routes from path \"{0}\"", path);
                            break;
                        case "w":
                            if (!routeFile.Save(path))
                                Console.WriteLine("Failed to write routes to path \"{0}\"", path);
                            break;
                        default:
                            // Any action other than "r" or "w" ends here without touching the
                            // file.
                            Console.WriteLine("Read the manual");
                            break;
                    }
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(" Encountered an error: {0}", e.Message);
            }
        }
    }
}
