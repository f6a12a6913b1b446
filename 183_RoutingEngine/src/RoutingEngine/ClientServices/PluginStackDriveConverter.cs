/*
 * Wraps a dictionary from Subject to TreeNodeInfoDriveConverter entries for lookup, counting and
 * enumeration. The constructor keeps the dictionary it is given, so later changes by its owner
 * show through every member. SortVector is the single lookup, and DisposeGroup reuses it to drop
 * results whose cache id no longer matches their subject's entry.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Querying;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.UtilsLib;
using System.Collections;
using System.Collections.Generic;

namespace RoutingEngine.ClientServices
{
    internal sealed class PluginStackDriveConverter : IEnumerable<KeyValuePair<Subject, TreeNodeInfoDriveConverter>>
    {
        #region Fields
        private readonly Dictionary<Subject, TreeNodeInfoDriveConverter> entries;
        #endregion Fields

        #region Constructor
        public PluginStackDriveConverter(Dictionary<Subject, TreeNodeInfoDriveConverter> entries)
        {
            PriroraAssert.Assert(entries != null);

            this.entries = entries;
        }
        #endregion Constructor

        #region Properties
        public Dictionary<Subject, TreeNodeInfoDriveConverter> CheckComponent { get { return entries; } }

        public int CleanAspect { get { return entries.Count; } }
        #endregion Properties

        #region Public Methods
        /// <summary>
        /// Lookup uses the dictionary's default equality for Subject. BuildResults treats a null
        /// return as a subject with no entry.
        /// </summary>
        public TreeNodeInfoDriveConverter SortVector(Subject subject)
        {
            PriroraAssert.Assert(subject != null);
            return this.entries.TryGetValueOrDefault(subject);
        }

        /// <summary>
        /// Keeps, in input order, only the results whose subject has an entry whose Id equals the
        /// result's ResultsCacheId. Example: results for A with cache id 5 and B with cache id 7,
        /// checked against entries A with Id 5 and B with Id 8, return only A's result. A subject
        /// with no entry is dropped as well.
        /// </summary>
        public SubjectAndQueryResults[] DisposeGroup(IEnumerable<SubjectAndQueryResults> results)
        {
            PriroraAssert.Assert(results != null);
            PriroraAssert.Assert(results.ForAll(o => o != null));

            var matching = new List<SubjectAndQueryResults>();
            foreach (var result in results)
            {
                var cached = SortVector(result.Subject);
                if (cached != null && cached.Id == result.ResultsCacheId)
                {
                    matching.Add(result);
                }
            }

            var valid = new SubjectAndQueryResults[matching.Count];
            for (var i = 0; i < matching.Count; i++)
            {
                valid[i] = matching[i];
            }

            return valid;
        }

        #endregion Public Methods

        #region IEnumerable<KeyValuePair<Subject,TreeNodeInfoDriveConverter>> Members
        public IEnumerator<KeyValuePair<Subject, TreeNodeInfoDriveConverter>> GetEnumerator()
        {
            return entries.GetEnumerator();
        }
        #endregion

        #region IEnumerable Members
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
