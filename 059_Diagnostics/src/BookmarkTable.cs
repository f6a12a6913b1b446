namespace PRIRORA.Diagnostics
{
    using System;

    /// <summary>
    /// Simple class to pair sample instance with a sample time.
    /// </summary>
    /// <remarks>
    /// C# equivalent in namespace Diagnostics
    /// 	class PaneTable
    ///         class Stamp
    /// </remarks>
    internal class BookmarkTable
    {
        /// <summary>
        /// The sample time.
        /// </summary>
        public readonly DateTime currentCategory;

        private ToolboxQueue methodCalls;

        /// <summary>
        /// Pair an instance with a time.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="methodCalls">The instance.</param>
        public BookmarkTable(DateTime time, ToolboxQueue methodCalls)
        {
            // Keeps a reference to the profiler, not a copy, so Free in BuildGroup acts on this
            // same object.
            this.MethodCalls = methodCalls;
            this.currentCategory = time;
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public ToolboxQueue MethodCalls
        {
            get
            {
                return this.methodCalls;
            }
            private set
            {
                this.methodCalls = value;
            }
        }
    }
}
