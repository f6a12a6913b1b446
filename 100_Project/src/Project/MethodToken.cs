/*
 * IconStream whose work step only writes one fixed line to the console.
 */
using System;

namespace Project
{
    public class MethodToken : IconStream
    {
        public MethodToken(int id, string name)
            : base(id, name)
        {
            
        }
        protected override void UpdatePath()
        {
            Console.WriteLine("DummyWorkElement.DoTheWork() called.");
        }
    }
}
