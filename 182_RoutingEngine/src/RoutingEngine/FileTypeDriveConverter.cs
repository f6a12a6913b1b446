/*
 * Provides the FILE console command, which reads or writes all routes through an XML file. The
 * AddCommand property builds a new Cmd on every read, with RunFileCommand as its handler. The
 * handler takes both arguments and opens an AspectEditorDriveConverter over the router. It then
 * dispatches on the action letter and reports any failure on the console instead of throwing.
 */
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine;
using System;

namespace PRIRORA.RoutingEngine
{
    internal sealed class FileTypeDriveConverter
    {
        private readonly Router router;

        public FileTypeDriveConverter(Router router)
        {
            this.router = router;
        }

        public Cmd AddCommand
        {
            get
            {
                return new Cmd("FILE", "Read or write all routes from/to file.", RunFileCommand, new Argument[]
                {
                    new MandatoryArgument("action", "Either 'r' for read or 'w' for write"),
                    new MandatoryArgument("filepath", "Path of xml file to read from or write to.")
                });
            }
        }

        private void RunFileCommand(UserArgumentValues args)
        {
            try
            {
                // If no filepath is given, the command returns silently and prints nothing.
                if (!args.GetValueForArgument("filepath", out string path)) return;

                // The result of this lookup is not checked, so any value other than exactly "r" or
                // "w" reaches the default branch.
                args.GetValueForArgument("action", out string action);

                // The using block disposes the converter after every branch, whether it succeeds
                // or fails.
                using (var converter = new AspectEditorDriveConverter(this.router))
                {
                    switch (action)
                    {
                        case "r":
                            if (!converter.CheckComponent(path))
                            {
                                Console.WriteLine("Failed to load routes from path \"{0}\"", path);
                            }

                            break;

                        case "w":
                            if (!converter.AddCommand(path))
                            {
                                Console.WriteLine("Failed to write routes to path \"{0}\"", path);
                            }

                            break;

                        default:
                            Console.WriteLine("Read the manual");
                            break;
                    }
                }
            }
            catch (Exception err)
            {
                // This catches every exception, including ones from the converter's constructor or
                // disposal, and prints only the message.
                Console.WriteLine(" Encountered an error: {0}", err.Message);
            }
        }
    }
}
