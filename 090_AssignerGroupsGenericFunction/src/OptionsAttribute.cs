/*
 * Queues providers in a shared static list, then PublishClient calls SaveImage on each in
 * insertion order and empties the list, all under one lock.
 */
using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;

namespace AssignerGroups.GenericFunction
{
    public static class OptionsAttribute
    {
        private static readonly List<ComponentContext> pendingContexts =
            new List<ComponentContext>();

        private static readonly object syncRoot = new object();

        public static void ReduceSelection<TKey>(
            AddinProvider<TKey> provider) where TKey : struct     
        {
            lock (syncRoot)
                OptionsAttribute.pendingContexts.Add(provider);
        }

        public static void PublishClient()
        {
            lock (syncRoot)
            {
                foreach (ComponentContext context in pendingContexts)
                    context.SaveImage();
                // Clearing after the loop means a throwing SaveImage leaves every context queued.
                pendingContexts.Clear();
            }
        }
    }
}
