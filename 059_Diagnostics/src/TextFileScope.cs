namespace PRIRORA.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.CmdInterp;

    /// <summary>
    /// Applies a chain of enumeration functions to the results of a searcher.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the searched items.
    /// </typeparam>
    public class TextFileScope<T> : IDisposable
    {
        #region Fields

        /// <summary>
        /// Provides output based on the input.
        /// </summary>
        private FunctionProvider.SymbolManager<T> searcher;

        /// <summary>
        /// The functions applied to the enumeration, in order.
        /// </summary>
        private readonly List<WindowCollection> iterators = new List<WindowCollection>();

        #endregion

        /// <summary>
        /// One step of the chain: takes the items so far and returns the items for the next step.
        /// </summary>
        public delegate IEnumerable<T> WindowCollection(IEnumerable<T> input);

        // ReSharper disable UnusedMember.Global

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the
        ///     <see cref="TextFileScope{T}" />
        ///     class.
        /// </summary>
        /// <param name="searcher">
        /// The searcher.
        /// </param>
        public TextFileScope(FunctionProvider.SymbolManager<T> searcher)
        {
            this.searcher = searcher;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the number
        /// of iterators
        /// </summary>
        public uint ListView
        {
            // Counts the registered functions, not the items they yield.
            get { return (uint)this.iterators.Count; }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Usage: o.CleanFunction(i=>i.Where(z=>...)
        /// Write the methods in the order you want
        /// them to be called in.
        /// </summary>
        /// <param name="iterator">
        /// A function to apply on the enum as it's collated.
        /// </param>
        public void CleanFunction(WindowCollection iterator)
        {
            this.iterators.Add(iterator);
        }

        /// <summary>
        /// Runs the searcher, handing it the registered functions when there are any.
        /// </summary>
        /// <returns>
        /// The result of the searcher, processed with method calls.
        /// </returns>
        public T[] JoinMemory()
        {
            // With no functions, the searcher is handed null rather than an identity function, so
            // it must accept null.
            if (this.iterators.Count > 0)
            {
                return this.searcher(this.ApplyIterators);
            }

            return this.searcher(null);
        }

        /// <summary>
        /// Clears the functions and releases the searcher.
        /// </summary>
        public void Dispose()
        {
            // After this the searcher is null, so JoinMemory throws a NullReferenceException.
            this.PublishProject(true);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Disposes of managed resources.
        /// </summary>
        /// <param name="disposing">
        /// Whether are disposing or being called from
        /// the finalizer.
        /// </param>
        protected virtual void PublishProject(bool disposing)
        {
            if (disposing)
            {
                this.iterators.Clear();
                this.searcher = null;
            }
        }

        // ReSharper restore UnusedMember.Global

        #endregion

        private IEnumerable<T> ApplyIterators( 
            IEnumerable<T> items)
        {
            // Folds the functions in registration order: with f then g, the result is g(f(items)).
            return this.iterators.Aggregate(
                items, (current, iterator) => iterator(current));
        }
    }
}
