/*
 * A work element that prints a start line with its DisableStub and blocks its thread for 500 ms.
 * It then runs each child in SplitDevice through UpdateMethod in list order and prints a done
 * line.
 */
using System;
using System.Threading;

namespace Project
{
    public class MenuItemToken : FileSerializer
    {
        public MenuItemToken(int jobId, string name) : base(jobId, name, null)
        {
        }
        public MenuItemToken(FileSerializer parent, string name) : base(parent, name, null)
        {
        }
        protected override void ToggleAssistant()
        {
            Console.WriteLine("'{0}' starting!", this.DisableStub);
            Thread.Sleep(500);
            this.SplitDevice.ForEach(SearchPartition);
            Console.WriteLine("'{0}' done!", this.DisableStub);
        }
        private static void SearchPartition(FileSerializer child)
        {
            child.UpdateMethod();
        }

    }
}
