/*
 * Looks up a domain for the first subject of a collection only, through the registry's
 * CloseAssistant, and reports each failure on the registry's JoinComponent trace source. A null
 * collection, an invalid first subject or a first subject without a domain yields null. An empty
 * collection yields the shared empty GroupResolverRegistryTree.urlList. Otherwise the result holds
 * one subject-to-domain pair, and later subjects are never read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.UtilsLib;


namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Resolves the first <see cref="Subject"/> of a collection to its domain via the provided registry.
    /// </summary>
    public sealed class StubStreamRegistryTree : ConnectionSiteRegistryTree
    {
        /// <summary>
        /// The registry providing tracing and domain lookup.
        /// </summary>
        private readonly DirectoryEventArgsRegistryTree registry;

        /// <summary>
        /// Constructs a new resolver using the provided registry.
        /// </summary>
        public StubStreamRegistryTree(DirectoryEventArgsRegistryTree registry)
        {
            this.registry = registry;
        }



        /// <inheritdoc />
        public override GroupResolverRegistryTree FormatDomainAndTestStream(SubjectCollection subjects)
        {
            // A null collection returns null rather than the empty result, so callers can tell a
            // missing collection from an empty one.
            if (ReferenceEquals(subjects, null))
            {
                registry.JoinComponent.TraceEvent(TraceEventType.Warning, 0,
                    "{0} Provided collection of subjects is invalid",
                    "SingleSubjectValidator.ValidateSubjects");
                return null;
            }

            Subject[] subjectArray = subjects.Subjects;
            if (subjectArray.Length == 0)
            {
                registry.JoinComponent.TraceEvent(TraceEventType.Information, 0,
                    "{0} Provided collection of subjects is empty",
                    "SingleSubjectValidator.ValidateSubjects");
                // Returns the shared static instance, so empty input allocates no new association
                // object.
                return GroupResolverRegistryTree.urlList;
            }

            // Resolve first domain:
            Subject first = subjectArray[0];
            // Subject.None must be rejected here because the GroupResolverRegistryTree constructor
            // throws ArgumentException for any pair keyed by Subject.None.
            if (ReferenceEquals(first, null) || first.Equals(Subject.None))
            {
                // A null first subject is traced as the text "null", since calling
                // first.ToString() on it would throw.
                registry.JoinComponent.TraceEvent(TraceEventType.Warning, 0,
                    "{0} First provided subject \"{1}\" is invalid",
                    "SingleSubjectValidator.ValidateSubjects",
                    !ReferenceEquals(first, null) ? first.ToString() : "null");
                return null;
            }

            Domain domain = registry.CloseAssistant(first);
            if (ReferenceEquals(domain, null))
            {
                registry.JoinComponent.TraceEvent(TraceEventType.Information, 0,
                    "{0} Provided subject \"{1}\" has no known domain",
                    "SingleSubjectValidator.ValidateSubjects",
                    first);
                return null;
            }

            // The dictionary holds exactly one pair, first to domain, so on the result
            // LoadWindow(first) returns domain and LoadWindow of any other subject returns null.
            var associations = new Dictionary<Subject, Domain>();
            associations.Add(first, domain);

            return new GroupResolverRegistryTree(associations);
        }
    }
}
