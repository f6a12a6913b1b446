using System;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Contains a snapshot of <seealso cref="Diagnostics.ComponentList"/> data.
    /// </summary>
    /// <remarks>
    /// <seealso cref="Diagnostics.VectorResolver"/> uses double-buffering to populate 
    /// <seealso cref="Diagnostics.PageHelper"/> instances.
    /// </remarks>
    internal class PageHelper
    {
        /// <summary>
        /// Time of the swap that produced this snapshot, later used as its key in frequency
        /// queries.
        /// </summary>
        public readonly DateTime colorEnabled;

        private ComponentList methodCalls;

        public PageHelper(DateTime timestamp, ComponentList methodCalls)
        {
            MethodCalls = methodCalls;
            colorEnabled = timestamp;
        }

        public ComponentList MethodCalls
        {
            get => methodCalls;
            private set => methodCalls = value;
        }
    }
}
