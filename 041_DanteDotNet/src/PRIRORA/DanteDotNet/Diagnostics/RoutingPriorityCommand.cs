/*
 * Provides the RoutingPriority command, which reports or changes the priority of the shared
 * Processor's processing thread. With no priority argument, it prints the current priority when
 * the processor returns one. With an argument, it parses a ThreadPriority name and applies it.
 * GetEnumOptions builds the help text from the ThreadPriority enum names each time Cmd is read.
 */
using System;
using System.ComponentModel.Composition;
using System.Text;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{

    [Export(typeof(Command))]
    internal sealed class RoutingPriorityCommand : Command
    {
        private readonly IProvidesProcessor processorProvider;

        [ImportingConstructor]
        private RoutingPriorityCommand([Import(RequiredCreationPolicy = CreationPolicy.Shared)]IProvidesProcessor processorProvider)
        {
            this.processorProvider = processorProvider;
        }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "RoutingPriority",
                    "Set Diagnostic Routing Priority.",
                    SetRoutingPriority,
                    new OptionalArgument("priority", "Priority mode to use (" + GetEnumOptions(typeof(ThreadPriority)) + ")"));
            }
        }

        private void SetRoutingPriority(UserArgumentValues args)
        {
            // The processor is fetched from the shared provider on every run rather than held from
            // construction.
            Processor processor = processorProvider.Processor;

            if (!args.ArgumentIsPresent("priority"))
            {
                var priority = processor.GetProcessingThreadPriority();
                // A null result from the processor means nothing is printed.
                if (priority != null)
                {
                    Console.WriteLine("Current priority: {0}", priority.Value);
                    return;
                }
            }
            else
            {
                ThreadPriority priority;
                args.GetEnumValueForArgument("priority", out priority);
                processor.SetProcessingThreadPriority(priority);
            }
        }

        private string GetEnumOptions(Type enumType)
        {
            string[] values = Enum.GetNames(enumType);
            var builder = new StringBuilder();
            foreach (var value in values)
            {
                // Every name is followed by a bar, which gives
                // "Lowest|BelowNormal|Normal|AboveNormal|Highest|".
                builder.Append(value);
                builder.Append("|");
            }
            return builder.ToString();
        }
    }
}
