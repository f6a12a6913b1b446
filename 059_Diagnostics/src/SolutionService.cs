/*
 * Pairs a sample time with the GroupTree of method call counts recorded for that sample.
 */
using System;

namespace PRIRORA.Diagnostics
{
    class SolutionService
    {
        public readonly DateTime Timestamp;

        public SolutionService(DateTime timestamp, GroupTree methodCalls)
        {
            MethodCalls = methodCalls;
            this.Timestamp = timestamp;
        }

        public GroupTree MethodCalls { get; private set; }
    }
}
