namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.NetworkTypes;
    using PRIRORA.SolraLor.Domains;

    /// <summary>
    /// Base class of a GDM function that has no destinations.
    /// A GDM function has a destination with a deployment, a filter name and a control name.
    /// </summary>
    internal abstract class BuilderTreeRegistryTree : TemplateEditorRegistryTree
    {
        /// <summary>
        /// Fired by a concrete GDM function when this destination changes
        /// </summary>
        public abstract event EventHandler<OutlineResolverRegistryTree> parentVersion;

        /// <summary>
        /// Gets function indexes.
        /// </summary>
        public IEnumerable<AssignerRegularity> QuoteOptions
        {
            get
            {
                // The sequence is always empty, so callers that map indexes to addresses get no
                // destinations.
                yield break;
            }
        }
        
        /// <summary>
        /// Throws exception. There are no indexes, so no one should call it.
        /// </summary>
        /// <param name="regularity">The index of the function.</param>
        /// <returns>Throws exception.</returns>
        public SubHost InsertPane(AssignerRegularity regularity)
        {
            // This always throws; it is only reached if some caller passes an index from outside
            // the empty QuoteOptions.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns no values.
        /// </summary>
        /// <param name="regularity">The index of the function</param>
        /// <returns>An empty sequence.</returns>
        public IEnumerable<int> LoadControl(AssignerRegularity regularity)
        {
            // Every index yields an empty sequence of values.
            yield break;
        }
    }
}
