/*
 * Pairs each subject with the domain the context returns for it and keeps only resolved pairs,
 * returning null when none resolve; a separate generic class maps groups of keys to shared values.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace RoutingEngine.ClientServices
{
    public sealed class PluginProviderServerLayout : AssemblyAttributeServerLayout
    {
        private readonly PaneListServerLayout routingContext;

        public PluginProviderServerLayout(PaneListServerLayout context)
        {
            routingContext = context;
        }

        public override DeviceEventArgsServerLayout OrderCondition(SubjectCollection subjects)
        {
            // There is no null check on subjects, so a null collection makes the query throw
            // ArgumentNullException, and two equal subjects make ToDictionary throw
            // ArgumentException.
            var d = (from subject in subjects
                     select CreatePair(subject)
                     into pair
                     where HasDomain(pair)
                     select pair).ToDictionary(GetSubject, GetDomain);

            return d.Count > 0 ? new DeviceEventArgsServerLayout(d) : null;
        }

        private ContextListServerLayout<Subject, Domain> CreatePair(Subject subject)
        {
            return new ContextListServerLayout<Subject, Domain>(subject, routingContext.UnregisterFunction(subject));
        }

        private static bool HasDomain(ContextListServerLayout<Subject, Domain> pair)
        {
            return pair.domain != null;
        }

        private static Subject GetSubject(ContextListServerLayout<Subject, Domain> pair)
        {
            return pair.subject;
        }

        private static Domain GetDomain(ContextListServerLayout<Subject, Domain> pair)
        {
            return pair.domain;
        }
    }

    public class BitmapQueueServerLayout<TKey>
    {
        private readonly Dictionary<TKey, NodeOptionsServerLayout> entries =
            new Dictionary<TKey, NodeOptionsServerLayout>();

        /// <summary>
        /// Every key in one call gets the same value; Add throws on a key already present, from
        /// this call or an earlier one, and keys added before it stay.
        /// </summary>
        public void LoadPage(IEnumerable<TKey> keys, NodeOptionsServerLayout value)
        {
            foreach (var key in keys)
            {
                entries.Add(key, value);
            }
        }

        public NodeOptionsServerLayout SearchPartition(TKey key)
        {
            // Absent keys yield null instead of throwing.
            return entries.ContainsKey(key) ? entries[key] : null;
        }
    }
}
