using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    ///     Represents the state created when an addressed domain factory
    ///     admits a domain.
    /// </summary>
    public class PageHelperServerLayout
    {
        /// <summary>
        ///     Initializes a new instance of the <see
        ///     cref="PageHelperServerLayout"/> class.
        /// </summary>
        /// <param name="searchPattern">
        ///     The search pattern used to find the domain.
        /// </param>
        /// <param name="domains">
        ///     The domain that the factory admitted.
        /// </param>
        public PageHelperServerLayout(string searchPattern, IEnumerable<Domain> domains)
        {
            this.searchPattern = searchPattern;
            // The domains are copied into an array, so the sequence is enumerated once here and
            // later changes to it are not seen.
            this.domains = domains.ToArray();
        }

        private readonly string searchPattern;
        private readonly Domain[] domains;

        /// <summary>
        ///     Gets the pattern used to search for the contained domains.
        /// </summary>
        /// <value>
        ///     The search pattern.
        /// </value>
        public string SearchPattern
        {
            get
            {
                return searchPattern;
            }
        }

        /// <summary>
        ///     Gets the domain found by this instance.
        /// </summary>
        /// <value>
        ///     The found domain.
        /// </value>
        public Domain[] Domains
        {
            get
            {
                // The stored array itself is returned, so a caller that writes into it changes
                // this instance's contents.
                return domains;
            }
        }
    }
}
