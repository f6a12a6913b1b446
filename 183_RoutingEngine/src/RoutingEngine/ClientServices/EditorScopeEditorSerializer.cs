/*
 * Wraps a dictionary that maps subjects to MemoryLayoutEditorSerializer objects, exposing the
 * dictionary itself, its count, lookup by subject and enumeration of its pairs. GenerateAssembly
 * keeps only the query results whose subject has an entry with an Id equal to the result's
 * ResultsCacheId, preserving their input order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    // Provides convenient wrapper over a dictionary keyed by subject
    internal sealed class EditorScopeEditorSerializer : IEnumerable<KeyValuePair<Subject, MemoryLayoutEditorSerializer>>
    {
        /// <summary>
        /// Stores the caller's dictionary itself, so changes made by the caller or through
        /// PublishSelection are seen by every member.
        /// </summary>
        public EditorScopeEditorSerializer(Dictionary<Subject, MemoryLayoutEditorSerializer> dict)
        {
            PriroraAssert.Assert(dict != null);
            _dict = dict;
        }

        public Dictionary<Subject, MemoryLayoutEditorSerializer> PublishSelection
        {
            get { return _dict; }
        }

        public Int32 UncheckStream
        {
            get { return _dict.Count; }
        }

        public MemoryLayoutEditorSerializer LoadMenu(Subject subj)
        {
            PriroraAssert.Assert(subj != null);
            return _dict.TryGetValueOrDefault(subj, null);
        }

        public SubjectAndQueryResults[] GenerateAssembly(IEnumerable<SubjectAndQueryResults> subjList)
        {
            PriroraAssert.Assert(subjList != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(subjList, e => e != null));

            var resList = new List<SubjectAndQueryResults>();
            foreach (SubjectAndQueryResults info in subjList)
            {
                MemoryLayoutEditorSerializer t = LoadMenu(info.Subject);
                // Results are dropped when their subject has no entry or when the entry's Id
                // differs; for example, Id 7 with ResultsCacheId 6 drops that result.
                if (t != null && t.Id == info.ResultsCacheId)
                {
                    resList.Add(info);
                }
            }

            var infoArr = new SubjectAndQueryResults[resList.Count];
            for (int i = 0; i < resList.Count; ++i)
            {
                infoArr[i] = resList[i];
            }

            return infoArr;
        }

        public IEnumerator<KeyValuePair<Subject, MemoryLayoutEditorSerializer>> GetEnumerator()
        {
            return _dict.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #region Private fields
        private readonly Dictionary<Subject, MemoryLayoutEditorSerializer> _dict = new Dictionary<Subject, MemoryLayoutEditorSerializer>();
        #endregion
    }
}
