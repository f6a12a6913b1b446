/*
 * The FILE command reads the "filepath" and "action" arguments and hands the path to a helper
 * built from the routing context. "r" calls AttachConnection and "w" calls ClearServer, and a
 * false return from either prints a failure message. Any other action prints a hint. Exceptions
 * are caught and only their message is printed.
 */
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine;
using System;

namespace PRIRORA.RoutingEngine
{
  internal sealed class RouteFileCommand
  {
    private readonly IRoutingContext _context;

    public RouteFileCommand(IRoutingContext context)
    {
      _context = context;
    }

    /// <summary>
    /// Command used to read or write all routes from/to an xml file.
    /// </summary>
    public Cmd ClearServer =>
      new Cmd("FILE", "Read or write all routes from/to file.", ExecuteFileCommand,
        new MandatoryArgument("action", "Either 'r' for read or 'w' for write"),
        new MandatoryArgument("filepath", "Path of xml file to read from or write to."));

    private void ExecuteFileCommand(UserArgumentValues argumentValues)
    {
      try
      {
        // If no filepath was supplied, the command does nothing and prints nothing.
        if (argumentValues.GetValueForArgument("filepath", out string filepath))
        {
          string action;
          argumentValues.GetValueForArgument("action", out action);
          // The helper is disposed once the switch finishes, whichever branch ran.
          using (var fileHelper = new FunctionGroupAttribute(_context))
          {
            switch (action)
            {
              case "r":
                if (!fileHelper.AttachConnection(filepath))
                  Console.WriteLine("Failed to load routes from path \"{0}\"", filepath);
                break;
              case "w":
                if (!fileHelper.ClearServer(filepath))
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
        // This also covers exceptions thrown while creating or disposing the helper.
        Console.WriteLine(" Encountered an error: {0}", e.Message);
      }
    }
  }
}
