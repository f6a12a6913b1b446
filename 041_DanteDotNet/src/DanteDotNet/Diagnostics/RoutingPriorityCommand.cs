/*
 * Shows or sets the thread priority of the shared processor's processing thread. Without a
 * priority argument the current priority is printed, and nothing is printed when the processor
 * reports none. With one, the argument is parsed as a ThreadPriority and passed to the processor.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class RoutingPriorityCommand : Command
    {
        readonly IProvidesProcessor processorProvider;

        /// <summary>
        /// MEF supplies a shared IProvidesProcessor, and its Processor is read again at each
        /// execution instead of being stored.
        /// </summary>
        [ImportingConstructor]
        RoutingPriorityCommand([Import(RequiredCreationPolicy = CreationPolicy.Shared)]
                    IProvidesProcessor routingDeviceManager) 
            => processorProvider = routingDeviceManager;

        public override Cmd Cmd => new Cmd(
            "RoutingPriority",
            "Set Diagnostic Routing Priority.",
            Execute,
            new OptionalArgument("priority", "Priority mode to use (" 
                                             + GetEnumNames(typeof(ThreadPriority)) + ")"));

        void Execute(UserArgumentValues args)
        {
            Processor processor = processorProvider.Processor;

            // The presence check uses the literal "priority", which has to match the name given to
            // the OptionalArgument in Cmd.
            if (!args.ArgumentIsPresent("priority"))
            {
                ThreadPriority? priority = processor.GetProcessingThreadPriority();
                if (priority.HasValue)
                {
                    Console.WriteLine("Current priority: {0}", priority.Value);
                    return;
                }
            }
            else
            {
                args.GetEnumValueForArgument("priority", out ThreadPriority priority);
                processor.SetProcessingThreadPriority(priority);
            }
        }

        /// <summary>
        /// Joins enum names with a bar after each one, so ThreadPriority yields
        /// "Lowest|BelowNormal|Normal|AboveNormal|Highest|", trailing bar included.
        /// </summary>
        string GetEnumNames(Type type)
        {
            string[] names = Enum.GetNames(type);
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            foreach (string n in names)
            {
                builder.Append(n);
                builder.Append("|");
            }
            return builder.ToString();
        }
    }
}
