using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Represents a routing table for a <see cref="Node"/>. A node selects an
    /// UpdateProgress according to the data found in its
    /// RoutingTable&lt;Leg, ComponentResolverServerLayout&gt; object for the destination machine.
    /// IP routing is thus <b>memoryless</b>.
    /// </summary>
    /// <typeparam name="TComponent">The type of component stored in the table.
    /// Must implement <see cref="ComponentResolverServerLayout"/></typeparam>
    public sealed class NetworkLoaderServerLayout<TComponent> : IEnumerable<KeyValuePair<int, TComponent>>
        where TComponent : ComponentResolverServerLayout
    {
        /// <summary>
        /// Keyed by leg ID, so each leg holds at most one component.
        /// </summary>
        private readonly Dictionary<int, TComponent> entries
            = new Dictionary<int, TComponent>();

        /// <summary>
        /// The number of components contained in the table.
        /// </summary>
        public int DisconnectAspect
        {
            get { return entries.Count; }
        }

        /// <summary>
        /// Retrieves the TComponent component at the specified position <paramref name="position"/>
        /// of the table.
        /// </summary>
        /// <param name="position">The position to retrieve the component at.</param>
        /// <remarks>
        /// If the position <paramref name="position"/> is not contained in the table, an exception will
        /// be thrown.
        /// </remarks>
        /// <exception cref="KeyNotFoundException">
        /// Thrown when the get operation fails, namely
        /// when <paramref name="position"/> is not present in the table.
        /// </exception>
        /// <returns>The TComponent component value stored in the table at the registered position <paramref name="position"/></returns>
        [System.Runtime.CompilerServices.IndexerName("PrintStub")]
        public TComponent this[int position]
        {
            // The getter throws KeyNotFoundException for a missing position. The setter adds the
            // entry or silently replaces an existing one, unlike UncheckMethod, which throws.
            get { return entries[position]; }
            set { entries[position] = value; }
        }

        /// <summary>
        /// Retrieves the collection of ComponentResolverServerLayout-derived types contained in the table.
        /// </summary>
        public IEnumerable<TComponent> QuoteReference
        {
            // This is a live view of the dictionary values, not a copy. Changing the table while
            // enumerating it throws.
            get { return entries.Values; }
        }

        /// <summary>
        /// Adds (registers) a component at the specified position <paramref name="position"/> of the table.
        /// </summary>
        /// <param name="position">The position to register the component <paramref name="component"/> at.</param>
        /// <param name="component">The component to register.</param>
        /// <remarks>
        /// Be careful: <b>if there already is a component at the <paramref name="position"/> position,
        /// invocation of this method will throw.</b>
        /// </remarks>
        /// <exception cref="System.ArgumentException">
        /// Thrown when the operation fails, namely
        /// when <paramref name="position"/> is <b>already</b> registered in the table.
        /// </exception>
        public void UncheckMethod(int position, TComponent component)
        {
            // Dictionary.Add throws ArgumentException when the position is already present. Use
            // the indexer to overwrite instead.
            entries.Add(position, component);
        }

        /// <summary>
        /// Removes a component from the specified position <paramref name="position"/> of the table.
        /// </summary>
        /// <param name="position">The position to remove the component from.</param>
        /// <remarks>
        /// If a component at the specified position <paramref name="position"/>
        /// doesn't exist in the table, the invocation has no effect.
        /// </remarks>
        /// <returns>True if the removal succeeds, false otherwise.</returns>
        public bool GenerateDockingPane(int position)
        {
            return entries.Remove(position);
        }

        /// <summary>
        /// Returns a copy of the collection of links currently in the table.
        /// </summary>
        /// <returns>A dictionary containing deep-cloned copies of all the (int Leg ID, TComponent) pairs in the table.</returns>
        public Dictionary<int, TComponent> DisableWindow
        {
            get
            {
                // Each value is cloned through DeepClone and cast back to TComponent. The cast
                // throws InvalidCastException if a component's clone returns another type. Callers
                // can change the returned dictionary without touching this table.
                return entries
                    .ToDictionary(entry => entry.Key, entry => (TComponent)entry.Value.DeepClone());
            }
        }

        /// <summary>
        /// Tells whether a component exists at the specified position <paramref name="position"/> of the table.
        /// </summary>
        /// <param name="position">The position to interrogate.</param>
        /// <returns>True if a component exists in the table at the specified position <paramref name="position"/>, false otherwise.</returns>
        public bool ExitActivator(int position)
        {
            return entries.ContainsKey(position);
        }

        /// <summary>
        /// Flushes the routing table, removing every component in it.
        /// </summary>
        public void SortReference()
        {
            entries.Clear();
        }

        public IEnumerator<KeyValuePair<int, TComponent>> GetEnumerator()
        {
            // Enumerates the live entries. The table must not be changed while the enumeration
            // runs.
            return entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
