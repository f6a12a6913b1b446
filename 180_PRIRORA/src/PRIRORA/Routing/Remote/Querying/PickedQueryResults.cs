/*
 * Works out, once at construction, which routing actions are possible for a set of query results
 * against the current subjects, and exposes them as read-only flags. The constructor stores the
 * array and calls RefreshProperties. That method first sets the component count and IO style, then
 * runs a chain of early-return checks: unmake-all to subjects, unmake to selected results, and
 * then either the single-component rules or the make-all, replace-all, unmake-to-subjects cascade.
 * A flag that no check reaches keeps its default of false. Switches in Options.Options gate
 * several of the outcomes.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.Options;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.Routing.Remote.Querying
{
    public sealed class PickedQueryResults
    {
        public PickedQueryResults(IProvidesSubjects subjectsProvider, RoutingQueryResult[] queryResults)
        {
            // The array reference is kept as given, and the flags are computed only here, so later
            // changes to the caller's array leave the flags stale.
            m_queryResults = queryResults;
            RefreshProperties(subjectsProvider);
        }

        readonly RoutingQueryResult[] m_queryResults;

        public RoutingQueryResult[] QueryResults
        {
            // Clone makes a shallow copy, so callers cannot reorder or replace entries in the
            // stored array, but they share the same result objects.
            get { return (RoutingQueryResult[])m_queryResults.Clone(); }
        }

        public bool RoutesCanBeMade { get; private set; }
        public bool RoutesCanBeMadeExhaustively { get; private set; }

        public bool RoutesCanBeReplaced { get; private set; }
        public bool RoutesCanBeReplacedExhaustively { get; private set; }

        public bool RoutesCanBeUnmadeToSubjects { get; private set; }
        public bool RoutesCanBeUnmadeToSelectedResults { get; private set; }
        public bool RoutesCanBeUnmadeExhaustively { get; private set; }

        public uint ComponentCount { get; private set; }
        public bool AnyIsIO { get; private set; }
        public RoutingAssignerArgs.IoStyle IoStyle { get; private set; }

        void RefreshProperties(IProvidesSubjects subjectsProvider)
        {
            ComponentCount = (uint)m_queryResults.ExtractComponents().Count();

            // The first result with a style other than None decides IoStyle. For example, results
            // styled None, X, Y give X.
            var first = m_queryResults.FirstOrDefault(queryResult => queryResult.IoStyle != RoutingAssignerArgs.IoStyle.None);

            IoStyle = first != null ? first.IoStyle : RoutingAssignerArgs.IoStyle.None;
            AnyIsIO = (IoStyle != RoutingAssignerArgs.IoStyle.None);

            // Returning here leaves every availability flag false; only ComponentCount, IoStyle
            // and AnyIsIO have been set.
            if (subjectsProvider.Subjects == null || !subjectsProvider.Subjects.Any() || subjectsProvider.Subjects.IOStyle == RoutingAssignerArgs.IoStyle.None)
                return;

            RoutesCanBeUnmadeExhaustively = DetermineUnmakeAllAvailability(subjectsProvider);

            // An empty result array, or one where no result has an IO style, stops here with at
            // most the two unmake flags set.
            if (!m_queryResults.Any() || m_queryResults.FirstOrDefault(result => result.IoStyle != RoutingAssignerArgs.IoStyle.None) == null)
                return;

            RoutesCanBeUnmadeToSelectedResults = DetermineUnmakeAllToSelectedResults();

            // Exactly one subject component paired with exactly one top-level component result
            // uses the single-route rules and skips the multi-component cascade entirely.
            if (AreSubjectsSingleComponent(subjectsProvider) && AreResultsSingleComponent())
            {
                DetermineSingleRouteAvailability(subjectsProvider);
                return;
            }

            if (DetermineMakeAllAvailability(subjectsProvider))
            {
                // The exhaustive make flag needs no option, but plain RoutesCanBeMade is also set
                // only when unequal source and destination routing is allowed.
                RoutesCanBeMadeExhaustively = true;

                if (Options.Options.CanRouteUnequalSourceAndDestination)
                    RoutesCanBeMade = true;
            }
            else
            {
                // Replace-all is tried only when make-all fails, and unmake-to-subjects only when
                // both fail and the option allows it.
                if (DetermineReplaceAllAvailability(subjectsProvider))
                {
                    RoutesCanBeReplacedExhaustively = true;
                }
                else if (Options.Options.CanUnmakeRoutesWhenSubjectHasMultipleComponents)
                {
                    RoutesCanBeUnmadeToSubjects = IsSubjectRoutedToResult();
                }
            }
        }

        void DetermineSingleRouteAvailability(IProvidesSubjects subjectsProvider)
        {
            // Only top-level results that represent a component count here; nested results are not
            // searched.
            var components = m_queryResults.Where(queryResult => queryResult.RepresentsAComponent()).ToArray();

            var any_are_routable = components.Any(queryResult => queryResult.SubjectIsRoutable);
            var any_are_routed = components.Any(queryResult => queryResult.SubjectIsRouted);

            // For source subjects, replacing needs some component that already has a route; for
            // other subjects, it needs the subjects themselves to be routed.
            var are_spare = subjectsProvider.SubjectsAreSources() ? components.Any(queryResult => queryResult.AnyIsRouted) : subjectsProvider.SubjectsAreRouted;

            // True when some component still has summing capacity left (sources), or when no
            // subject is at full summing capacity (other subjects).
            var any_full = subjectsProvider.SubjectsAreSources() ? components.Any(queryResult => !queryResult.IsSummingCapacityFull) : !subjectsProvider.Subjects.ContainsSubjectWithFullSummingCapacity;

            // Make and replace share the routable and not-yet-routed conditions and differ only in
            // capacity versus existing routes, so both can be true together.
            RoutesCanBeMade = (any_are_routable && !any_are_routed && any_full);
            RoutesCanBeUnmadeToSubjects = (any_are_routed);
            RoutesCanBeReplaced = (any_are_routable && !any_are_routed && are_spare);
        }

        bool DetermineMakeAllAvailability(IProvidesSubjects subjectsProvider)
        {
            var subject_count = GetComponentCountFromSingleOrRangeSubjects(subjectsProvider);

            if (subject_count < 2)
                return false;

            // Every top-level result must be routable itself or be a group that acts as a
            // component parent.
            if (!m_queryResults.All(result => result.SubjectIsRoutable || EffectiveComponentParent(result)))
                return false;

            var components = m_queryResults.Where(queryResult => queryResult.RepresentsAComponent()).ToArray();

            // Components are searched in three tiers: top-level results, then direct nested
            // results, then the single grandchildren under effective component parents.
            if (components.Length == 0)
            {
                components = m_queryResults.Where(result => result.HasAnyNested).SelectMany(result => result.Nested.Where(nested => nested.RepresentsAComponent())).ToArray();

                if (components.Length == 0)
                {
                    var parents = m_queryResults.Where(EffectiveComponentParent).ToArray();
                    components = parents.SelectMany(GetEffectiveComponentParentComponents).ToArray();
                }
            }

            // For example, 4 subjects against 3 components is rejected unless unequal source and
            // destination routing is allowed.
            if (!Options.Options.CanRouteUnequalSourceAndDestination && components.Length != subject_count)
                return false;

            if (!components.All(result => result.SubjectIsRoutable && !result.SubjectIsRouted))
                return false;

            // For sources, any component at full summing capacity blocks the make; for other
            // subjects, subjects that are already routed block it.
            if (subjectsProvider.SubjectsAreSources())
            {
                if (components.Any(result => result.IsSummingCapacityFull))
                    return false;
            }
            else if (subjectsProvider.SubjectsAreRouted)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Follows the make-all checks, but it needs existing routes to replace, it always requires
        /// the counts to match exactly, and it searches only two tiers for components.
        /// </summary>
        bool DetermineReplaceAllAvailability(IProvidesSubjects subjectsProvider)
        {
            var subject_count = GetComponentCountFromSingleOrRangeSubjects(subjectsProvider);

            if (subject_count < 2)
                return false;

            if (!m_queryResults.All(result => result.SubjectIsRoutable))
                return false;

            var components = m_queryResults.Where(queryResult => queryResult.RepresentsAComponent()).ToArray();

            if (components.Length == 0)
            {
                components = m_queryResults.Where(result => result.HasAnyNested).SelectMany(result => result.Nested.Where(nested => nested.RepresentsAComponent())).ToArray();
            }

            if (components.Length != subject_count)
                return false;

            if (components.Any(result => result.SubjectIsRouted || !result.SubjectIsRoutable))
                return false;

            if (subjectsProvider.SubjectsAreSources())
            {
                // At least one component must already carry a route, or there is nothing to
                // replace.
                if (!components.Any(result => result.AnyIsRouted))
                    return false;
            }
            else if (!subjectsProvider.SubjectsAreRouted)
            {
                return false;
            }

            return true;
        }

        static bool DetermineUnmakeAllAvailability(IProvidesSubjects subjectsProvider)
        {
            return (Options.Options.CanUnmakeAllRoutesToSubjects && subjectsProvider.SubjectsAreRouted);
        }

        bool DetermineUnmakeAllToSelectedResults()
        {
            if (!Options.Options.CanUnmakeAllRoutesToSelectedResults)
                return false;

            var mods = new List<RoutingQueryResult>();

            // The last routed top-level result wins. Failing that, the routed entries nested in
            // the last result with children are used. For example, results [A routed, B routed]
            // yield [B], giving true.
            var routed_result = m_queryResults.LastOrDefault(d => d.AnyIsRouted);

            if (routed_result == null)
            {
                routed_result = m_queryResults.LastOrDefault(d => d.Nested.Count > 0);

                if (routed_result != null)
                    mods.AddRange(routed_result.Nested.Where(result => result.AnyIsRouted));
            }
            else
            {
                mods.Add(routed_result);
            }

            return (mods.Any());
        }

        static bool AreSubjectsSingleComponent(IProvidesSubjects subjectsProvider)
        {
            return (subjectsProvider.Subjects.TotalComponentCount == 1);
        }

        bool AreResultsSingleComponent()
        {
            var arr = m_queryResults.Where(queryResult => queryResult.RepresentsAComponent()).ToArray();
            return (arr.Length == 1);
        }

        static bool EffectiveComponentParent(RoutingQueryResult result)
        {
            // A result is an effective parent only if it is a group with nested results, and each
            // child wraps exactly one nested entry that represents a component.
            if (result.Arrangement != IODevice.Arrangement.Group)
                return false;

            if (!result.HasAnyNested)
                return false;

            var parent = result.Nested.All(child => (child.HasAnyNested && child.Nested.ToArray().Length == 1 && child.Nested.First().RepresentsAComponent()));
            return parent;
        }

        static RoutingQueryResult[] GetEffectiveComponentParentComponents(RoutingQueryResult result)
        {
            // Children that do not match the single-component wrapper shape are skipped, and each
            // matching child is unwrapped to its one component.
            var children = result.Nested.Where(child => (child.HasAnyNested && child.Nested.ToArray().Length == 1 && child.Nested.First().RepresentsAComponent())).ToArray();
            var components = children.Select(child => child.Nested.First()).ToArray();
            return components;
        }

        static int GetComponentCountFromSingleOrRangeSubjects(IProvidesSubjects subjectsProvider)
        {
            // A single subject counts by its total components, so one range of 8 gives 8. Several
            // subjects count one each regardless of their size, so 3 subjects give 3.
            var component_count = subjectsProvider.Subjects.Subjects.Length == 1 ? subjectsProvider.Subjects.TotalComponentCount : subjectsProvider.Subjects.Subjects.Length;
            return component_count;
        }

        bool IsSubjectRoutedToResult()
        {
            // Only top-level component results are checked; nested results are ignored.
            var arr = m_queryResults.Where(queryResult => queryResult.RepresentsAComponent() && queryResult.SubjectIsRouted).ToArray();
            return (arr.Any());
        }
    }
}
