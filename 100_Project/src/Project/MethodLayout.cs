/*
 * Work element that logs its start, waits half a second, then runs IncreaseStore on each child in
 * list order on the same thread, and logs when it is done.
 */
using System;
using System.Threading;

namespace Project
{
    public class MethodLayout : IconStream
    {
        public MethodLayout(int id, string name)
            : base(id, name)
        { }

        public MethodLayout(IconStream parent, string name)
            : base(parent, name)
        { }

        protected override void UpdatePath()
        {
            Console.WriteLine("'{0}' starting!", this.ReplaceWindow);
           Thread.Sleep(500);
            // Each child finishes before the next one starts.
            this.ReduceDomain.ForEach(RunChild);
            Console.WriteLine("'{0}' done!", this.ReplaceWindow);
        }

        private static void RunChild(IconStream child)
        {
            child.IncreaseStore();
        }
    }
}
