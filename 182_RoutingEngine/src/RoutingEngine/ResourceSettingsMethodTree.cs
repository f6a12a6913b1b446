/*
 * Provides the FILE command, which takes an action letter and a file path. It creates a
 * MenuTokenMethodTree formatter for each call. Action "r" calls the formatter's RebuildServer and
 * "w" calls its PublishLine, both with the path. A false result prints a failure line, and any
 * exception is caught and printed, so the command never throws back into the interpreter.
 */
using System;
using System.IO;
using PRIRORA.RoutingEngine;
using PRIRORA.CmdInterp;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Command for loading and saving routes to/from a file.
    /// </summary>
    internal sealed class ResourceSettingsMethodTree
    {
        readonly IRoutingContext context;

        public ResourceSettingsMethodTree(IRoutingContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Each read builds a new Cmd bound to Execute, with both arguments declared mandatory.
        /// </summary>
        public Cmd PublishLine
        {
            get {
                return new Cmd("FILE", "Read or write all routes from/to file.", Execute,
                    new MandatoryArgument("action", "Either 'r' for read or 'w' for write"),
                    new MandatoryArgument("filepath", "Path of xml file to read from or write to."));
            }
        }

        void Execute(UserArgumentValues arguments)
        {
            try
            {
                // Get arguments
                string path;
                // If the path is not obtained, the method does nothing and prints nothing.
                if (arguments.GetValueForArgument("filepath", out path))
                {
                    string action;
                    // The lookup result is not checked, so any value other than exactly "r" or
                    // "w", including "R", reaches the default case.
                    arguments.GetValueForArgument("action", out action);

                    // Process arguments
                    using (MenuTokenMethodTree formatter = new MenuTokenMethodTree(this.context))
                    {
                        // The formatter is created before the action is examined, so it is built
                        // and disposed even when the action is invalid.
                        switch (action)
                        {
                            case "r":
                                // A false return prints a message, while an exception from
                                // RebuildServer or PublishLine lands in the catch below.
                                if (!formatter.RebuildServer(path))
                                    Console.WriteLine("Failed to load routes from path \"" + path + "\"");
                                break;
                            case "w":
                                if (!formatter.PublishLine(path))
                                    Console.WriteLine("Failed to write routes to path \"" + path + "\"");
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
                // Only the exception message is printed; the stack trace and any inner exception
                // are dropped.
                Console.WriteLine(" Encountered an error: {0}", ex.Message);
            }
        }
    }
}
