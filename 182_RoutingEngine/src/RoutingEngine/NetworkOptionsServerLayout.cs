/*
 * Implements the FILE command, which reads all routes from an XML file or writes them to one. Each
 * call creates a store over the router, runs the single chosen action and disposes the store.
 */
using PRIRORA.CmdInterp;
using System;

namespace PRIRORA.RoutingEngine
{
   internal sealed class NetworkOptionsServerLayout
   {
      readonly TemplateListServerLayout router;

      public NetworkOptionsServerLayout(TemplateListServerLayout router)
      {
         this.router = router;
      }

      public TreeNodeSerializer LoadPage
      {
         get
         {
            return new TreeNodeSerializer("FILE", "Read or write all routes from/to file.", new MethodAttribute(ReadOrWriteFile),
                                         new TextFileManager("action", "Either 'r' for read or 'w' for write"),
                                         new TextFileManager("filepath", "Path of xml file to read from or write to."));
         }
      }

      private void ReadOrWriteFile(DriveInfo args)
      {
         try
         {
            string path;

            // Without a file path the command does nothing and prints nothing.
            if (args.UncheckMethod("filepath", out path))
            {
               string action;
               // The success result for action is ignored, so a missing action falls through to
               // the switch below.
               args.UncheckMethod("action", out action);
               // The using block disposes the store after the action, even if the action throws.
               using (GroupTypeServerLayout store = new GroupTypeServerLayout(this.router))
               {
                  // Only exact lowercase "r" or "w" selects an action; "R" or any other value
                  // prints the manual hint.
                  switch (action)
                  {
                     case "r":
                        // A false result is reported as a message, not as an exception.
                        if (!store.SearchPartition(path))
                           Console.WriteLine("Failed to load routes from path \"{0}\"", path);
                        break;

                     case "w":
                        if (!store.LoadPage(path))
                           Console.WriteLine("Failed to write routes to path \"{0}\"", path);
                        break;

                     default:
                        Console.WriteLine("Read the manual");
                        break;
                  }
               }
            }
         }
         catch (Exception x)
         {
            // Exceptions from the store are caught here and only their message is shown.
            Console.WriteLine(" Encountered an error: {0}", x.Message);
         }
      }
   }
}
