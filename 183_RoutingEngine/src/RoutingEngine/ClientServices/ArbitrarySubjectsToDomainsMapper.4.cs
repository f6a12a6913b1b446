/*
 * Maps each subject in a collection to a domain through the session context, and keeps only the
 * subjects that resolve to a domain. A null collection logs a warning and yields null. An empty
 * collection logs an information event and yields SubjectDomainMap.Empty. Otherwise each subject
 * is converted once, in array order, and the pairs with a domain become the resulting map.
 */
namespace RoutingEngine.ClientServices
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.Routing.Remote;
    using PRIRORA.RoutingEngine.ClientServices;
    using PRIRORA.RoutingEngine.ClientServices.Subjects;

    /// <summary>
    /// This maps a number of subjects to a number of domains.
    /// </summary>
    internal sealed class ArbitrarySubjectsToDomainsMapper : SubjectsToDomainsMapper
    {
        /// <summary>
        /// A session context.
        /// </summary>
        readonly ISessionContext context;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArbitrarySubjectsToDomainsMapper"/> class.
        /// </summary>
        /// <param name="context">A session context.</param>
        public ArbitrarySubjectsToDomainsMapper(ISessionContext context)
        {
            this.context = context;
        }

        /// <inheritdoc/>
        public override SubjectDomainMap MapSubjectsToDomains(SubjectCollection subjects)
        {
            // A null input returns null, not the empty map, so the two cases stay distinguishable
            // to the caller.
            if (subjects == null)
            {
                context.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} Provided collection of subjects is invalid", "ArbitrarySubjectsToDomainsMapper.ValidateSubjects");
                return null;
            }

            Subject[] subjectArray = subjects.Subjects;

            if (subjectArray.Length == 0)
            {
                context.Trace.TraceEvent(TraceEventType.Information, 0, "{0} Provided collection of subjects is empty", "ArbitrarySubjectsToDomainsMapper.ValidateSubjects");
                return SubjectDomainMap.Empty;
            }

            var keyValuePairList = new List<KeyValuePair<Subject, Domain>>();

            // Pairs whose conversion produced a null domain are collected here as well, and are
            // removed only in the next step.
            keyValuePairList.AddRange(subjectArray.Select(ToSubjectDomainPair));

            // The filter drops the unresolved pairs: for three subjects where only the second has
            // no domain, the map holds the first and third.
            return new SubjectDomainMap(keyValuePairList.Where(pair => pair.Value != null));
        }

        private KeyValuePair<Subject, PRIRORA.SolraLor.Domains.Domain> ToSubjectDomainPair(Subject subject)
        {
            // Whatever the context returns, null included, is paired with the subject unchanged.
            return new KeyValuePair<Subject, PRIRORA.SolraLor.Domains.Domain>(subject, context.ConvertSubjectToDomain(subject));
        }
    }
}
