/*
 * Exposes a "FILE" command that takes an action and a file path. The path is passed to an
 * EditorEventArgsConditionInfo built from the router, which calls ReplaceControl for "r" and
 * DisconnectNetwork for "w" and prints a failure line when the call returns false. The persistence
 * object is disposed after each command. Any exception is caught and printed, so nothing escapes
 * the handler.
 */
using System;
using PRIRORA.CmdInterp;
using IRoutingContext = PRIRORA.RoutingEngine.IRoutingContext;

namespace PRIRORA.RoutingEngine
{
    internal sealed class ControlConditionInfo
    {
        private readonly IRoutingContext router;

        public ControlConditionInfo(IRoutingContext router)
        {
            this.router = router;
        }

        public Cmd DisconnectNetwork
        {
            get
            {
                return new Cmd(
                    heading:     "FILE",
                    description:  "Read or write all routes from/to file.",
                    handler:      ReadOrWriteRoutes,
                    arguments: new Argument[]
                    {
                        new MandatoryArgument(
                            name:        "action", 
                            description: "Either 'r' for read or 'w' for write"),

                        new MandatoryArgument(
                            name:        "filepath", 
                            description: "Path of xml file to read from or write to.")
                    });
            }
        }

        /// <summary>
        /// If the file path is missing, the command silently does nothing. The action is matched
        /// exactly and case-sensitively, so "R" reaches the default branch. A missing action leaves
        /// null, and switching on a null string also selects the default branch.
        /// </summary>
        private void ReadOrWriteRoutes(UserArgumentValues args)
        {
            try
            {
                string filepath;
                if (args.GetValueForArgument("filepath", out filepath))
                {
                    string action;
                    args.GetValueForArgument("action", out action);

                    // Constructed even for an unknown action. The using block disposes it whether
                    // the switch completes normally or throws.
                    using (var persistence = new EditorEventArgsConditionInfo(router))
                    {
                        switch (action)
                        {
                            case "r":
                                if (!persistence.ReplaceControl(filepath))
                                    Console.WriteLine("Failed to load routes from path \"{0}\"", filepath);
                                break;
                            case "w":
                                if (!persistence.DisconnectNetwork(filepath))
                                    Console.WriteLine("Failed to write routes to path \"{0}\"", filepath);
                                break;
                            default:
                                Console.WriteLine("Read the manual");
                                break;
                        }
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
