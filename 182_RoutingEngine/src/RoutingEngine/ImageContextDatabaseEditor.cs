/*
 * Provides a console command that loads routes from, or saves routes to, an XML file named on the
 * command line. ExtractControl builds the FILE command bound to ReadOrWriteRoutes.
 * ReadOrWriteRoutes opens a ToolbarCollectionDatabaseEditor over the shared routing context and
 * dispatches on the action argument. It reports each failure or exception on the console instead
 * of throwing.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.Args;
using PRIRORA.CmdInterp.CmdHandlers;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
  internal sealed class ImageContextDatabaseEditor
  {
    private readonly IRoutingContext routingContext;

    public ImageContextDatabaseEditor(IRoutingContext routingContext)
    {
      this.routingContext = routingContext;
    }

    public Cmd ExtractControl
    {
      get
      {
        return new Cmd("FILE", "Read or write all routes from/to file.", ReadOrWriteRoutes, new MandatoryArgument("action", "Either 'r' for read or 'w' for write"), new MandatoryArgument("filepath",
          "Path of xml file to read from or write to."));
      }
    }

    private void ReadOrWriteRoutes(UserArgumentValues arguments)
    {
      try
      {
        string filePath;
        // When no filepath value is obtained, the method returns without printing anything.
        if (arguments.GetValueForArgument("filepath", out filePath))
        {
          string action;
          arguments.GetValueForArgument("action", out action);
          // The editor is disposed when the switch ends, whether the action succeeded, failed or
          // threw.
          using (ToolbarCollectionDatabaseEditor routeFile = new ToolbarCollectionDatabaseEditor(routingContext))
          {
            // Matching is exact and case-sensitive, so 'R' or 'read' reach the default branch and
            // print only a hint.
            switch (action)
            {
            case "r":
              if (routeFile.EnableQueue(filePath))
              {
                break;
              }

              Console.WriteLine("Failed to load routes from path \"{0}\"", filePath);
              break;
            case "w":
              if (routeFile.ExtractControl(filePath))
              {
                break;
              }

              Console.WriteLine("Failed to write routes to path \"{0}\"", filePath);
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
