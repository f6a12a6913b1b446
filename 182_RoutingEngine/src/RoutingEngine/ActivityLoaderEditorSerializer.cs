/*
 * Registers the FILE command, which reads or writes the router's routes through an XML file path.
 * The command object wraps ActHandler, which takes the action and path arguments, opens a
 * ProcessTypeEditorSerializer over the shared Router and sends the path to its read or write call.
 */
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine;
using System;

namespace PRIRORA.RoutingEngine
{
    internal sealed class ActivityLoaderEditorSerializer
    {
        private readonly Router _routingEngine;

        public ActivityLoaderEditorSerializer(Router routingEngine)
        {
            _routingEngine = routingEngine;
        }

        /// <summary>
        /// A fresh Cmd is built on each access; both arguments are mandatory, so the interpreter is
        /// expected to supply them before ActHandler runs.
        /// </summary>
        public Cmd ReplaceBuilder => new Cmd(
            "FILE",
            "Read or write all routes from/to file.",
            ActHandler,
            new MandatoryArgument(
                "action",
                "Either 'r' for read or 'w' for write"),
            new MandatoryArgument(
                "filepath",
                "Path of xml file to read from or write to."));

        private void ActHandler(UserArgumentValues arguments)
        {
            try
            {
                // With no file path the handler returns silently, printing nothing.
                if (!arguments.GetValueForArgument(
                    "filepath",
                    out var filePath))
                {
                    return;
                }

                // The result is not checked: the switch below decides, and any action other than
                // "r" or "w" reaches the default branch.
                arguments.GetValueForArgument(
                    "action",
                    out var action);

                // The using block disposes the serializer after either branch, including when an
                // exception escapes to the catch below.
                using (var io = new ProcessTypeEditorSerializer(_routingEngine))
                {
                    // The string match is case-sensitive, so "R" or "W" falls to the default
                    // branch.
                    switch (action)
                    {
                        case "r"  :
                            // A true result means success; only a false result prints the failure
                            // message.
                            if (io.PublishSelection(filePath))
                                break;
                            Console.WriteLine(
                                "Failed to load routes from path \"{0}\"",
                                filePath);
                            break;
                        case "w"  :
                            if (io.ReplaceBuilder(filePath))
                                break;
                            Console.WriteLine(
                                "Failed to write routes to path \"{0}\"",
                                filePath);
                            break;
                        default   :
                            Console.WriteLine("Read the manual");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is reduced to its message on the console, so a failed command
                // never propagates out of the interpreter call.
                Console.WriteLine(" Encountered an error: {0}", ex.Message);
            }
        }
    }
}
