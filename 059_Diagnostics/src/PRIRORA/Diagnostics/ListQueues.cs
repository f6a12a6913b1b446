using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Commands for drilling into the queue lists.
    /// </summary>
    public static class ListQueues
    {
        /// <summary>
        /// Adds the queue list commands and registers the queue report.
        /// </summary>
        public static void AddCommands()
        {
            Singleton<Interp>.Instance.FindOrAddLevel("QueueList", "The Queue Lister.").AddCmd(new Cmd("List", "List all the Queues showing their depth info...", 
                ListCommand, new OptionalArgument("limit", "Limit for name length (useful if names are long)"), new SwitchArgument('d', "depthOrder", "List the Queues in depth order.")));

            // The report reuses the same printer with no name limit and in list order.
            Singleton<ExportReport>.Instance.RegisterInfoAction("Queues", ReportQueues);
        }

        private static void ReportQueues()
        {
            PrintQueues(QueueManager.GetQueues());
        }

        private static void ListCommand(UserArgumentValues arguments)
        {
            int? nameLengthLimit = null;
            // When the limit is absent or not a number, names are printed at full width.
            if (arguments.GetInt32ValueForArgument("limit", out int limit))
            {
                nameLengthLimit = limit;
            }

            var depthOrder = arguments.ArgumentIsPresent("depthOrder");

            PrintQueues(QueueManager.GetQueues(), nameLengthLimit, depthOrder);
        }

        private static void PrintQueues(System.Collections.Generic.List<QueueManager.QueueInfo> queues, int? nameLengthLimit = null, bool depthOrder = false)
        {
            // Picks the queue with the longest thread name to size the name column. An empty
            // list uses the width of the header label, and a null Queue on any item other than
            // the running best throws.
            var nameWidth = queues.Count == 0 ? "Name:".Length : queues.Aggregate((current, item) => (current.Queue?.ThreadName.Length > item.Queue.ThreadName.Length) ? current : item).Queue.ThreadName.Length;

            if (nameLengthLimit != null)
            {
                // The limit only narrows the column and never widens it. For example, a longest
                // name of 30 with a limit of 12 gives a width of 12.
                nameWidth = nameWidth > nameLengthLimit.Value ? nameLengthLimit.Value : nameWidth;
            }

            if (depthOrder)
            {
                // Sorts ascending, so the queue that has grown deepest is printed last.
                queues = queues.OrderBy(s=> s.Queue.DeepestDepth).ToList();
            }

            // The header label is padded and truncated to the same width as the names, so the
            // columns below line up.
            Console.WriteLine("Idx: " + "Name:".PadRight(nameWidth).Truncate(nameWidth) + " Depth: Deepest:  Max: Running:");
            foreach (var item in queues)
            {
                // A null MaxDepth means the queue is unbounded and prints as "Inf.". Numbers are
                // formatted invariantly so the column reads the same under any culture.
                Console.WriteLine($"{item.QueueIndex,4} {item.Queue.ThreadName.PadRight(nameWidth).Truncate(nameWidth)} {item.Queue.CurrentDepth,6} {item.Queue.DeepestDepth,8} " +
                                  $"{(item.Queue.MaxDepth != null ? item.Queue.MaxDepth.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : "Inf."),5} {(item.Queue.Running?"True":"False").PadRight(8)}");
            }
        }
    }
}
