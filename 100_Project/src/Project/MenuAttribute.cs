/*
 * Reorders lists of ControlManager items by component type through two extension methods. Each
 * method builds a new list: matching items first, then all others. Each group keeps its original
 * relative order.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace Project
{
    // Helper methods to order component lists.

    public static class MenuAttribute
    {
        /// <summary>
        /// Returns a new list and leaves the input as it was. Example: [Viewer, Database, Plugin,
        /// Database] becomes [Database, Database, Viewer, Plugin].
        /// </summary>
        public static List<ControlManager> BatchBuildTemplate(this List<ControlManager> items)
        {
            List<ControlManager> list = new List<ControlManager>();
            list.AddRange(items.Where(IsDatabase));
            list.AddRange(items.Where(IsNotDatabase));
            return list;
        }

        /// <summary>
        /// Same two-pass split as BatchBuildTemplate, with Assigner items moved to the front.
        /// </summary>
        public static List<ControlManager> SortPlugin(this List<ControlManager> items)
        {
            List<ControlManager> list = new List<ControlManager>();
            list.AddRange(items.Where(IsAssigner));
            list.AddRange(items.Where(IsNotAssigner));
            return list;
        }
        private static bool IsDatabase(ControlManager item)
        {
            return item.Details.Type == ComponentType.Database;
        }
        private static bool IsNotDatabase(ControlManager item)
        {
            return !(item.Details.Type == ComponentType.Database);
        }

        private static bool IsAssigner(ControlManager item)
        {
            return item.Details.Type == ComponentType.Assigner;
        }
        private static bool IsNotAssigner(ControlManager item)
        {
            return !(item.Details.Type == ComponentType.Assigner);
        }
    }
}
