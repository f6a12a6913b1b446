namespace PRIRORA.Diagnostics
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.CmdInterp.QueueDesigner;

    /// <summary>
    /// Encapsulates a list of existing processors and supplies an interface that will allow the passing of inputs to the list.
    /// </summary>
    /// <typeparam name="T0">The type of the processed items.</typeparam>
    public class ConditionTree<T0> : IDisposable
    {
        /// <summary>
        /// Receives the chain runner, or null when no processors are piped, and produces the final
        /// array.
        /// </summary>
        private DockingPaneProvider<T0> defaultProcessor;

        /// <summary>
        /// Any valid method that can take an enumeration of type <typeparamref name="T0"/> and return an enumeration of the same type.
        /// </summary>
        /// <param name="input">Initial input.</param>
        /// <returns>The processed items.</returns>
        public delegate IEnumerable<T0> SolutionInvoker(IEnumerable<T0> input);

        /// <summary>
        /// Private list of chained methods.
        /// </summary>
        private readonly List<SolutionInvoker> pipedProcessors = new List<SolutionInvoker>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionTree{T0}" /> class.
        /// </summary>
        /// <param name="defaultProcessor">The default processor.</param>
        public ConditionTree(DockingPaneProvider<T0> defaultProcessor)
        {
            this.defaultProcessor = defaultProcessor;
        }

        /// <summary>
        /// Gets the number of piped processors.
        /// </summary>
        /// <value>The number of piped processors.</value>
        public uint ProcessorCount
        {
            get
            {
                return (uint)this.pipedProcessors.Count;
            }
        }

        /// <summary>
        /// Appends the specified processor to the end of the chain.
        /// </summary>
        /// <param name="processor">The processor.</param>
        public void AddProcessor(SolutionInvoker processor)
        {
            this.pipedProcessors.Add(processor);
        }

        /// <summary>
        /// Invokes the processors with the given data.
        /// </summary>
        /// <returns>The result of the default processor.</returns>
        public T0[] Process()
        {
            // With an empty chain the default processor gets null instead of a runner, so it must
            // handle a null delegate.
            if (this.pipedProcessors.Count <= 0)
            {
                return this.defaultProcessor(null);
            }

            // The chain is passed as a delegate, so processors run only when the default processor
            // calls it and with the input it chooses.
            return this.defaultProcessor(this.RunProcessors);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// When overridden in a derived class, releases unmanaged resources used by that class and optionally releases managed resources.
        /// </summary>
        /// <param name="disposing">true if this instance is being managed, otherwise false to allow use in unmanaged contexts.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // After disposal Process would call a null delegate, so the instance must not be
                // used again.
                this.pipedProcessors.Clear();
                this.defaultProcessor = null;
            }
        }

        /// <summary>
        /// The method that does all the work of iteratively invoking all the piped processors in the correct order.
        /// </summary>
        /// <param name="input">The input data to start the chain.</param>
        /// <returns>The final result of the the last processor.</returns>
        private IEnumerable<T0> RunProcessors(IEnumerable<T0> input)
        {
            // Processors run in the order added, each taking the previous output; e.g. with A then
            // B the result is B(A(input)). With no processors the input comes back unchanged.
            return this.pipedProcessors.Aggregate(input, InvokeProcessor);
        }

        /// <summary>
        /// Invokes a single processor.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="processor">The processor.</param>
        /// <returns>The result of the processor.</returns>
        private static IEnumerable<T0> InvokeProcessor(IEnumerable<T0> input, SolutionInvoker processor)
        {
            return processor(input);
        }
    }
}
