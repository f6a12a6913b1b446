/*
 * Provides the FILE console command, which reads or writes the whole route set as an XML file
 * through a LineSiteActivityService built on the routing context. Command builds a new Cmd on each
 * get, binding Execute to the action and filepath arguments. Execute picks LoadActivity for "r" or
 * ClonePane for "w" and prints failures and exceptions to the console instead of throwing them to
 * the interpreter.
 */
using PRIRORA.CmdInterp;
using System;

namespace PRIRORA.RoutingEngine
{
    sealed class RouteFileCommand
    {
        readonly PRIRORA.RoutingEngine.IRoutingContext routingContext;

        public RouteFileCommand(PRIRORA.RoutingEngine.IRoutingContext routingContext)
        {
            this.routingContext = routingContext;
        }

        public Cmd Command
        {
            get {
                return new Cmd("FILE", "Read or write all routes from/to file.",
                                         Execute,
                                         new MandatoryArgument("action", "Either 'r' for read or 'w' for write"),
                                         new MandatoryArgument("filepath", "Path of xml file to read from or write to.")
                                         );
            }
        }

        void Execute(UserArgumentValues args)
        {
            try
            {
                string filepath;
                // Nothing runs unless a file path was supplied; without one, Execute returns with
                // no output.
                if (args.GetValueForArgument("filepath",
                                             out filepath))
                {
                    string action;
                    // The result is ignored because the argument is declared mandatory; any value
                    // other than exactly "r" or "w" reaches the default case.
                    args.GetValueForArgument("action",
                                             out action);

                    // Each invocation creates its own service, and the using block disposes it
                    // even when a case throws.
                    using (LineSiteActivityService routeFile = new LineSiteActivityService(this.routingContext))
                    {
                        switch (action)
                        {
                                case "r":
                                    if (!routeFile.LoadActivity(filepath))
                                        Console.WriteLine("Failed to load routes from path \"{0}\"", filepath);
                                    break;

                                case "w":
                                    if (!routeFile.ClonePane(filepath))
                                        Console.WriteLine("Failed to write routes to path \"{0}\"", filepath);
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
                // Exceptions from argument lookup, the service or its disposal all end here, so a
                // bad file prints its message rather than leaving the command.
                Console.WriteLine(" Encountered an error: {0}",
                        ex.Message);
            }
        }
    }
}
