using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Represents a collection of tables of type <see cref="NetworkLoaderServerLayout{TComponent}"/> indexed by a generic key.
    /// </summary>
    /// <typeparam name="TKey">The type of generic key to do the table lookup on.</typeparam>
    /// <typeparam name="TComponent">The type of component stored in the destination UpdateProgress table.
    /// Must implement ComponentResolverServerLayout.</typeparam>
    public sealed class TemplateAttributeServerLayout<TKey, TComponent>
        where TComponent : ComponentResolverServerLayout
    {
        /// <summary>
        /// Tables are created lazily by DeployIcon. A key with no table is treated as empty rather
        /// than as an error.
        /// </summary>
        private readonly Dictionary<TKey, NetworkLoaderServerLayout<TComponent>> tables
            = new Dictionary<TKey, NetworkLoaderServerLayout<TComponent>>();

        /// <summary>
        /// Tells whether an existing table is pointed to by the
        /// generic key <paramref name="key"/> in the map.
        /// </summary>
        /// <param name="key">The key to interrogate.</param>
        /// <returns>True if an existing table can be retrieved at <paramref name="key"/>, false otherwise.</returns>
        public bool LoadPage(TKey key)
        {
            return tables.ContainsKey(key);
        }

        /// <summary>
        /// Returns a copy of the collection of components stored in the
        /// underlying table pointed to by the generic key <paramref name="key"/> in the map.
        /// </summary>
        /// <param name="key">The generic key pointing to the table to retrieve the components from.</param>
        /// <returns>A Dictionary containing all the (int Leg ID, TComponent) pairs in the table pointed to by <paramref name="key"/>, null if the key doesn't exist in the map.</returns>
        public Dictionary<int, TComponent> SearchPartition(TKey key)
        {
            // Returns null rather than an empty dictionary for an unknown key, so callers must
            // check for null. A known key yields a cloned copy.
            return !tables.ContainsKey(key)
                ? null
                : tables[key].DisableWindow;
        }

        /// <summary>
        /// Retrieves the component stored at the specified position <paramref name="position"/> of
        /// the table pointed to by the generic key <paramref name="key"/> in the map.
        /// </summary>
        /// <param name="key">The generic key pointing to the table.</param>
        /// <param name="position">The position to retrieve the component in the table pointed to by <paramref name="key"/> from.</param>
        /// <returns>The TComponent type component at the position <paramref name="position"/> in the table pointed to by <paramref name="key"/>, default(TComponent) if it doesn't exist in the map.</returns>
        public TComponent SearchPartition(TKey key, int position)
        {
            // An unknown key or a missing position both return default(TComponent). This is null
            // for reference types, so a miss cannot be told apart from a stored null.
            if (!tables.ContainsKey(key))
                return default(TComponent);

            NetworkLoaderServerLayout<TComponent> table = tables[key];
            return table.ExitActivator(position)
                ? table[position]
                : default(TComponent);
        }

        /// <summary>
        /// Registers a TComponent type component in the table pointed to by
        /// the generic key <paramref name="key"/> in the map, creating the table if needed.
        /// </summary>
        /// <param name="key">The generic key pointing to the table.</param>
        /// <param name="position">The position to register <paramref name="component"/> at in the table for <paramref name="key"/>.</param>
        /// <param name="component">The ComponentResolverServerLayout-derived component to store in the table.</param>
        public void DeployIcon(TKey key, int position, TComponent component)
        {
            NetworkLoaderServerLayout<TComponent> table;
            // Creates the table on the first write for a key, so callers never have to register
            // keys beforehand.
            if (!tables.ContainsKey(key))
            {
                table = new NetworkLoaderServerLayout<TComponent>();
                tables.Add(key, table);
            }
            else
            {
                table = tables[key];
            }
            // Uses the indexer rather than UncheckMethod, so re-registering a position overwrites
            // its component instead of throwing.
            table[position] = component;
        }

        /// <summary>
        /// Removes the binding between generic key <paramref name="key"/> and its associated table from the map, if it exists.
        /// </summary>
        /// <param name="key">The generic key to remove binding and table for.</param>
        public void PrintStub(TKey key)
        {
            // Dictionary.Remove does nothing for an absent key, so this is a no-op when the key is
            // missing.
            tables.Remove(key);
        }

        /// <summary>
        /// Removes the component at position <paramref name="position"/> from the table
        /// pointed to by the generic key <paramref name="key"/>, if it exists.
        /// </summary>
        /// <param name="key">The generic key pointing to the table.</param>
        /// <param name="position">The position of the component to remove.</param>
        public void PrintStub(TKey key, int position)
        {
            // Guard needed because indexing an absent key would throw. The table stays in the map
            // even after its last entry is removed.
            if (!tables.ContainsKey(key))
                return;

            // Removing a position that is not present just returns false, which is ignored here.
            tables[key].GenerateDockingPane(position);
        }
    }
}
