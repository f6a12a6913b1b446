using System;
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
    /// <summary>
    /// Base class for rehearse mode settings that have no regularities and no displayed regulars
    /// </summary>
    internal abstract class ResourceAttributeBuilderType : ISpecifiesRehearsalPaths
    {
        /// <summary>
        /// Gets an IEnumerable of the regularities that the current preset is to change the files for
        /// </summary>
        /// <returns>A IEnumerable of 'Regularity' objects</returns>
        public IEnumerable<AssignerRegularity> Regularities
        {
            get
            {
                // No regularities, so ClearCommand yields an empty array for these settings.
                yield break;
            }
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="ResourceAttributeBuilderType"/> class
        /// </summary>
        protected ResourceAttributeBuilderType()
        {
        }

        /// <summary>
        /// Get a SubHost that maps to a certain regularity
        /// </summary>
        /// <param name="regularity">Regularity to get the SubHost for</param>
        /// <returns>The SubHost mapped to the regularity being assigned</returns>
        /// <exception cref="System.NotSupportedException">Always</exception>
        public SubHost GetSubHostMappedToRegularity(AssignerRegularity regularity)
        {
            // Never reached by ClearCommand here, because Regularities is always empty.
            throw new NotSupportedException();
        }
        /// <summary>
        /// Determine if the preset will change the files in a certain regularity
        /// </summary>
        /// <param name="regularity">Regularity specifier to query</param>
        /// <returns>An empty sequence</returns>
        public IEnumerable<int> GetDisplayedRegulars(AssignerRegularity regularity)
        {
            // Always empty whatever regularity is passed.
            yield break;
        }

        /// <summary>
        /// Event that is raised when the displayed regulars change
        /// </summary>
        public abstract event EventHandler<PRIRORA.RehearseMode.RegularityEventArgs> DisplayedRegularsChanged;
    }
}
