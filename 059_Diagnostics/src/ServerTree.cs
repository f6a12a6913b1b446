/*
 * Builds the Reset console command with a single mode option. With mode it only prints whether
 * resets are automatic or manual, based on the StubEditor's CheckFile flag. Without it, it resets
 * the profiler through ClearPackage.
 */
using System;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class ServerTree
    {
        private const string ModeOption = "mode";
        private readonly OptionsType profiler;
        private CommandService cmd;

        public ServerTree(OptionsType profiler)
        {
            this.profiler = profiler;
            string name = "Reset";
            string description = "Resets profiling.";
            AssistantQueue handler = new AssistantQueue(Execute);
            PartitionDesigner[] options = new PartitionDesigner[1];
            options[0] = new ActionToken('m', ModeOption, "Displays the reset mode.", new object[0]);
            Cmd = new CommandService(name, description, handler, options);
        }

        public CommandService Cmd
        {
            get
            {
                return cmd;
            }
            private set
            {
                cmd = value;
            }
        }

        private void Execute(PathManager arguments)
        {
            // The mode option only reports; it returns before any reset takes place.
            if (arguments.CheckFile(ModeOption))
            {
                Console.WriteLine("Reset mode is {0}.", profiler.EditBitmap.CheckFile ? "automatic" : "manual");
                return;
            }
            // This clears the collected data whether or not profiling is running.
            profiler.ClearPackage();
            Console.WriteLine("Reset Dispatcher profiling.");
        }
    }
}
