namespace PRIRORA.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.CmdInterp;

    // ========================================================================
    /// <summary>
    /// A template for managing a serializer.
    /// </summary>
    /// <typeparam name="T0">the serializer type</typeparam>
    /// <remarks>
    /// C# equivalent in namespace Diagnostics
    /// 	class ProfileDrySend
    /// </remarks>
    public class DeviceSerializer<T0> : IDisposable
    {
        /// <summary>
        /// A signature for functions which performa a function and output a transformed enumeration.
        /// </summary>
        /// <param name="input">input enumeration</param>
        /// <returns>transformed enumeration</returns>
        public delegate IEnumerable<T0> SymbolDesigner(IEnumerable<T0> input);

        private readonly List<SymbolDesigner> filters = new List<SymbolDesigner>();
        private SymbolTree.PackageSerializer<T0> root;

        /// <summary>
        /// Instantiate a new instance.
        /// </summary>
        /// <param name="root">The serializer root.</param>
        public DeviceSerializer(SymbolTree.PackageSerializer<T0> root)
        {
            this.root = root;
        }

        /// <summary>
        /// Gets the number of filter functions registered.
        /// </summary>
        public uint ResolveCommand
        {
            get
            {
                // The List count is never negative, so the cast to uint keeps its value.
                return (uint)this.filters.Count;
            }
        }

        /// <summary>
        /// Add a filter functio to the end of the list.
        /// </summary>
        /// <param name="filter">The filter function.</param>
        public void AddDrive(SymbolDesigner filter)
        {
            // Filters run in the order they are added. Each one receives the previous filter's
            // output, so the order can change the result.
            this.filters.Add(filter);
        }

        /// <summary>
        /// Invokes the query by invoking the filters in sequence.
        /// </summary>
        /// <returns>Result of query.</returns>
        public T0[] FreeClient()
        {
            // Invoke filters in order registered.
            return this.filters.Count > 0
                ? this.root.Invoke(new SymbolTree.ToolbarCollection<T0>(this.ApplyFilters))
                : this.root.Invoke(null);
        }

        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public void Dispose()
        {
            this.FormatAction(true);
        }

        /// <summary>
        /// Clears all query filters.
        /// </summary>
        /// <param name="disposing">Parameter for allowing derived class to free additional resources.</param>
        protected virtual void FormatAction(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // Drops the filters and the root reference. FreeClient relies on root, so the instance
            // cannot run queries after Dispose.
            this.filters.Clear();
            this.root = null;
        }

        /// <summary>
        /// Passes the input through every registered filter in order.
        /// </summary>
        /// <param name="input">input enumeration</param>
        /// <returns>filtered enumeration</returns>
        private IEnumerable<T0> ApplyFilters(IEnumerable<T0> input)
        {
            // Aggregate feeds each filter the output of the one before it, starting from input.
            // For example, filters f then g give g(f(input)).
            return this.filters.Aggregate(input, (current, filter) => filter(current));
        }
    }
}
