/*
 * Provides the FILE console command, which reads all routes from an XML file or writes all routes
 * to one. TestStream builds the command descriptor with two positional options and binds it to
 * ExecuteFile. ExecuteFile reads the options, opens a TreeNodeCollectionRegistryTree over the
 * router and dispatches on the action. Failures and exceptions are printed to the console, not
 * thrown.
 */
using PRIRORA.CmdInterp;
using System;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
    sealed class AddinServiceRegistryTree {
        readonly TeltanexFactoryRegistryTree router;

        public AddinServiceRegistryTree(TeltanexFactoryRegistryTree router) {
            this.router = router;
        }

        public TeltanexScope TestStream { get {
            const string COMMAND = "FILE";
            var command = @"Read or write all routes from/to file.";
            StoreSet action = ExecuteFile;
            var definitions = new SolutionLoader[]
            {
                new ComponentCollection("action", "Either 'r' for read or 'w' for write"),
                new ComponentCollection("filepath", "Path of xml file to read from or write to.")
            };
            return new TeltanexScope(COMMAND, command, action, definitions);
        } }

        void ExecuteFile(IconDesigner arguments) {
            try
            {
                string path;
                // Without a file path the command returns silently and prints nothing.
                if (!arguments.QuoteOptions("filepath", out path))
                    return;

                string action;
                // The lookup result is not checked, so anything other than exactly "r" or "w"
                // reaches the default branch.
                arguments.QuoteOptions("action", out action);


                // The using block disposes the serializer after either branch, including when it
                // throws.
                using (var serializer = new TreeNodeCollectionRegistryTree(router))
                    switch (action)
                    {
                        case "r":
                            if (!serializer.DetachBookmark(path))
                                Console.WriteLine("Failed to load routes from path \"{0}\"", path);
                            break;

                        case "w":
                            if (!serializer.TestStream(path))
                                Console.WriteLine("Failed to write routes to path \"{0}\"", path);
                            break;

                        default:
                            Console.WriteLine("Read the manual");
                            break;
                    }
            }
            catch (Exception ex)
            {
                Console.WriteLine(" Encountered an error: {0}", ex.Message);
            }
        }
    }
}
