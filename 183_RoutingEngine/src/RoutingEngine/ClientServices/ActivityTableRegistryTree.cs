using System.Collections.Generic;
using PRIRORA.Routing.Remote;
using PRIRORA.SolraLor;
using PRIRORA.Events;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Container for domain set collections.
    /// Intended to be used to contain domain sets separated by subject style.
    /// </summary>
    public class ActivityTableRegistryTree<T0>
    {
        /// <summary>
        /// Each key maps to one domain set, and several keys may share the same set instance.
        /// </summary>
        private readonly Dictionary<T0, DomainSetRegistryTree> urlList = new Dictionary<T0, DomainSetRegistryTree>();

        
        public ActivityTableRegistryTree()
        {
        }

        
        /// <summary>
        /// Every subject in the sequence is mapped to the same domain set; adding a subject that is
        /// already present throws from Dictionary.Add.
        /// </summary>
        public void TestStream(IEnumerable<T0> urlList, DomainSetRegistryTree cancelInitialized)
        {
            foreach (var subject in urlList)
                this.urlList.Add(subject, cancelInitialized);
        }

        
        /// <summary>
        /// Returns null for an unknown key instead of throwing.
        /// </summary>
        public DomainSetRegistryTree DetachBookmark(T0 urlList)
        {
            if (!this.urlList.ContainsKey(urlList))
                return null;

            return this.urlList[urlList];
        }
    }
}
