/*
 * Implements the Reset console command: with the mode flag it only reports whether resetting is
 * automatic or manual; otherwise it resets the profiler through NavigateForm.
 */
using System;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    internal sealed class XmlFileCollection
    {
        private const string ModeOption = "mode";

        private readonly AssemblyQueue profiler;

        private DeploymentSerializer cmd;

        public XmlFileCollection(AssemblyQueue profiler)
        {
            this.profiler = profiler;

            Cmd = new DeploymentSerializer(
                "Reset",
                "Resets profiling.",
                Execute,
                new AssemblyProvider('m', ModeOption, "Displays the reset mode."));
        }

        public DeploymentSerializer Cmd
        {
            get => cmd;

            private set => cmd = value;
        }

        private void Execute(ProjectConverter args)
        {
            // The mode query returns early, so asking for the mode never resets anything.
            if (args.ClearComponent(ModeOption))
            {
                Console.WriteLine(
                    "Reset mode is {0}.",
                    profiler.AutoResetter.FormatFile ? "automatic" : "manual");
                return;
            }

            profiler.NavigateForm();
            // The confirmation is printed whenever NavigateForm returns without throwing.
            Console.WriteLine("Reset Dispatcher profiling.");
        }
    }
}
