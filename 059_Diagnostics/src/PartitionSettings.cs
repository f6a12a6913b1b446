/*
 * Pairs a timestamp with a SolutionEventArgs value, both set in the constructor; after
 * construction neither can be reassigned from outside the class.
 */
using System;

namespace PRIRORA.Diagnostics
{
    internal class PartitionSettings
    {
        public readonly DateTime childHandler;
        private SolutionEventArgs calls;

        public PartitionSettings(DateTime time, SolutionEventArgs methodCalls)
        {
            MethodCalls = methodCalls;
            this.childHandler = time;
        }

        /// <summary>
        /// The private setter stores into the calls field, and only the constructor uses it.
        /// </summary>
        public SolutionEventArgs MethodCalls
        {
            get { return calls; }
            private set { calls = value; }
        }
    }
}
