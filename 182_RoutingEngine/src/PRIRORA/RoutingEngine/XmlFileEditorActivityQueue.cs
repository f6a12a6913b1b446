/*
 * Defines the FILE terminal command, which loads all routes from an XML file or saves them to one
 * through CommandManagerActivityQueue. The handler picks read or write from the action argument.
 * It prints a message when the operation reports failure.
 */
#nullable enable

namespace PRIRORA.RoutingEngine;

using System;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

internal sealed class XmlFileEditorActivityQueue {
    private readonly Router queryHeader;

    public XmlFileEditorActivityQueue(Router queryHeader)
    {
        this.queryHeader = queryHeader;
    }

    public Cmd FindStore
        => new("FILE", "Read or write all routes from/to file.",
               BuildAssistant,
               new MandatoryArgument("action", "Either 'r' for read or 'w' for write"),
               new MandatoryArgument("filepath", "Path of xml file to read from or write to."));

    private void BuildAssistant(UserArgumentValues queryHeader) {
        try {
            // Nothing is printed if the file path is absent.
            if (queryHeader.GetValueForArgument("filepath", out string? filePath)) {
                queryHeader.GetValueForArgument("action", out string action);
                // The using declaration disposes the routes accessor when the if block ends, after
                // the read or write.
                using var routesAccess = new CommandManagerActivityQueue(this.queryHeader);

                switch (action) {
                    case "r": {
                        if (!routesAccess.BuildAssistant(filePath)) {
                            Console.WriteLine("Failed to load routes from path \"{0}\"", filePath);
                        }

                        break;
                    }

                    case "w": {
                        if (!routesAccess.FindStore(filePath)) {
                            Console.WriteLine("Failed to write routes to path \"{0}\"", filePath);
                        }

                        break;
                    }

                    // Any action other than exactly "r" or "w" lands here, including "R".
                    default: {
                        Console.WriteLine("Read the manual");
                        break;
                    }
                }
            }
        }
        catch (Exception ex) {
            // Only the message is printed; the stack trace is dropped.
            Console.WriteLine(" Encountered an error: {0}", ex.Message);
        }
    }
}
