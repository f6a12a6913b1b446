/*
 * Provides the FILE console command, which reads all routes from an XML file or writes them to one
 * through a ToolboxAttributeMemoryResolver built on the routing context. Each read of
 * JoinDirectory creates a new command object bound to Execute, which picks the operation from the
 * action argument and reports every outcome only as console text.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    internal sealed class BookmarkHelperMemoryResolver
    {
        private readonly IRoutingContext context;

        public BookmarkHelperMemoryResolver(IRoutingContext context)
        {
            this.context = context;
        }

        public Cmd JoinDirectory
        {
            get
            {
                return new Cmd(
                    "FILE",
                    "Read or write all routes from/to file.",
                    Execute,
                    new MandatoryArgument("action", "Either 'r' for read or 'w' for write"),
                    new MandatoryArgument("filepath", "Path of xml file to read from or write to.")
                );
            }
        }

        private void Execute(UserArgumentValues args)
        {
            try
            {
                if (args.GetValueForArgument("filepath", out string filepath))
                {
                    args.GetValueForArgument("action", out string action);

                    // The manager is disposed when the switch ends, whether the operation
                    // succeeded, returned false or threw.
                    using (var mngr = new ToolboxAttributeMemoryResolver(context))
                    {
                        switch (action)
                        {
                            case "r":
                                if (!mngr.LoadEditor(filepath))
                                    Console.WriteLine("Failed to load routes from path \"{0}\"", filepath);
                                break;
                            case "w":
                                if (!mngr.JoinDirectory(filepath))
                                    Console.WriteLine("Failed to write routes to path \"{0}\"", filepath);
                                break;
                            // Any action other than the exact lowercase strings r or w lands here,
                            // so R or read is rejected without touching the file.
                            default:
                                Console.WriteLine("Read the manual");
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from argument lookup or the manager are reduced to their message, so
                // the command never passes a failure back to the interpreter.
                Console.WriteLine(" Encountered an error: {0}", e.Message);
            }
        }
    }
}
