/*
 * Pairs a bucket's start time with the QueueOptions that holds its recorded method calls; both are
 * set once in the constructor and are only read afterwards.
 */
using System;

namespace PRIRORA.Diagnostics 
{
    /// <summary>The method call information stored in the queue</summary>
    class FunctionQueue
    {
        public readonly DateTime currentFilter;
        private QueueOptions methodCalls;
        public FunctionQueue(DateTime startTime, QueueOptions methodCalls)
        {
            this.MethodCalls = methodCalls;
            this.currentFilter = startTime;
        }

        public QueueOptions MethodCalls
        {
            get { return methodCalls; }
            private set {methodCalls = value; }
        }
    }
}
