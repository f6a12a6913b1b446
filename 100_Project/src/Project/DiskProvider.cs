/*
 * A work element whose work only writes one fixed line to the console.
 */
using System;

namespace Project
{
    public class DiskProvider : FileSerializer
    {
        public DiskProvider(int jobId, string name) : base(jobId, name, null)
        {
        }

        protected override void ToggleAssistant()
        {
            Console.WriteLine("DummyWorkElement.DoTheWork() called.");
        }
    }
}
