using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.RoutingEngine.ClientServices.Subjects
{
    /// <summary>
    /// The domains a session's subjects map to, in the order the mapper gave them; a subject that
    /// maps to no domain is not in the map.
    /// </summary>
    public sealed class SubjectDomainMap
    {
        public static readonly SubjectDomainMap Empty = new SubjectDomainMap(new KeyValuePair<Subject, Domain>[0]);

        private readonly KeyValuePair<Subject, Domain>[] pairs;

        public SubjectDomainMap(IEnumerable<KeyValuePair<Subject, Domain>> pairs)
        {
            this.pairs = pairs.ToArray();
        }

        public Subject[] Subjects
        {
            get { return pairs.Select(pair => pair.Key).ToArray(); }
        }

        public Domain[] Domains
        {
            get { return pairs.Select(pair => pair.Value).ToArray(); }
        }

        public List<Subject> SubjectsList
        {
            get { return pairs.Select(pair => pair.Key).ToList(); }
        }

        public List<Domain> DomainsList
        {
            get { return pairs.Select(pair => pair.Value).ToList(); }
        }

        /// <summary>
        /// Returns null for a subject that is not in the map.
        /// </summary>
        public Domain GetDomain(Subject subject)
        {
            return pairs.Where(pair => Equals(pair.Key, subject)).Select(pair => pair.Value).FirstOrDefault();
        }
    }
}
