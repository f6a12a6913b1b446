/*
 * Builds a two-level tree of MenuItemToken work elements when it is constructed. Each ImageQueue
 * returned by the ClientResolver singleton's Server.DisableNode.CleanTextFile() gets one parent
 * token, and that parent gets eight child tokens, all named after the queue's Details.TagName.
 * When this element's work runs, ToggleAssistant runs every direct child through UpdateMethod and
 * then prints each child's OutputData.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Project
{
        public class ActivitySet : FileSerializer
        {
            public ActivitySet(int jobId, string name) : base(jobId, name, null)
        {
            this.ListMemory();
        }
        /// <summary>
        /// Runs from the constructor, so the tree exists before any work starts. An empty
        /// enumerable leaves this element with no children.
        /// </summary>
        private void ListMemory()
        {
            IEnumerable<ImageQueue> enumerable = PRIRORA.UtilsLib.Singleton<ClientResolver>.Instance.Server.DisableNode.CleanTextFile();
            foreach (ImageQueue current in enumerable)
            {
                MenuItemToken manager = new MenuItemToken(this, string.Concat(new string[]
                {
                    "Sleep test parent for proxy ",
                    current.Details.TagName
                }));
                // The eight child tokens are not kept anywhere here. The parent argument passed to
                // their constructor is their only link to manager.
                new MenuItemToken(manager, "Test element 1 " + current.Details.TagName);
                new MenuItemToken(manager, "Test element 2 " + current.Details.TagName);
                new MenuItemToken(manager, "Test element 3 " + current.Details.TagName);
                new MenuItemToken(manager, "Test element 4 " + current.Details.TagName);
                new MenuItemToken(manager, "Test element 5 " + current.Details.TagName);
                new MenuItemToken(manager, "Test element 6 " + current.Details.TagName);
                new MenuItemToken(manager, "Test element 7 " + current.Details.TagName);
                new MenuItemToken(manager, "Test element 8 " + current.Details.TagName);
            }
        }
        protected override void ToggleAssistant()
        {
            foreach (FileSerializer current in this.SplitDevice)
            {
                current.UpdateMethod();
            }

            // This is a second loop on purpose: every child finishes UpdateMethod before any
            // output is printed.
            foreach (FileSerializer child in this.SplitDevice)
            {
                Console.WriteLine("******************************************************************");
                Console.WriteLine("Items: {0}", child.OutputData);
                Console.WriteLine("******************************************************************");
            }

        }
    }
}
