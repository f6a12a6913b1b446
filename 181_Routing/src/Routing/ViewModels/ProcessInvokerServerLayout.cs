/*
 * Holds flags that describe the current selection in a routing view and recomputes all of them
 * whenever ClearLine runs. ClearLine takes one snapshot of the selected items, derives the target
 * query result, then sets each flag in turn. Each flag setter passes its property name to
 * RebuildFunction only when its value changes, while MonoSourceSelected raises urlEnabled on every
 * assignment. Several steps read values set earlier in the same call, so the order inside
 * ClearLine matters. ComputeExhaustiveSubjectRouting reads the selection again and checks whether
 * the first routable candidates can cover every subject component.
 */
using AttachedCommandBehavior;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;
using static PRIRORA.NetworkTypes.Routing.QueryResultExtensions;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using Routing.ViewModels.Utils;
using PRIRORA.UIFramework;

namespace Routing.ViewModels {
    public sealed class ProcessInvokerServerLayout: ViewModel {
        readonly TraceSource trace;
        readonly IconStackServerLayout routingView;
        /// <summary>
        /// These backing fields start false and change only through their setters. Those setters
        /// are private except for MonoSourceSelected.
        /// </summary>
        bool anyIsRoutableToASubject;
        bool anyIsRoutedToASubject;
        bool anyIsRoutedToAnything;
        bool exhaustiveSubjectRoutingIsAvailable;
        bool anyIsARoutedDest;
        bool monoSourceSelected;

        public ProcessInvokerServerLayout(TraceSource trace, IconStackServerLayout routingView) {
            this.trace = trace;
            this.routingView = routingView;
        }

        public bool MonoSourceSelected {
            get { return this.monoSourceSelected; }
            // Unlike the other flag setters, this one raises urlEnabled on every assignment, even
            // when the value is unchanged.
            set {
                this.monoSourceSelected = value;
                this.OnMonoSourceSelectedChanged();
            }
        }

        public event EventHandler urlEnabled;

        void OnMonoSourceSelectedChanged() {
            // Copying the handler to a local means a subscriber removed between the null check and
            // the call cannot cause a null invocation.
            var handler = this.urlEnabled;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// This queries the routing view again on each access, so a caller that needs a stable set
        /// must materialize it once, as ClearLine does.
        /// </summary>
        IEnumerable<SymbolTypeServerLayout> SelectedQueryResults {
            get {
                return ProcessQueueServerLayout.EnablePane(this.routingView).Where(IsSelectedItem);
            }
        }

        public bool AnyIsRoutedToAnything {
            get { return this.anyIsRoutedToAnything; }
            private set {
                // Only a real change is passed to RebuildFunction, so repeated refreshes with the
                // same selection pass nothing on.
                if (this.anyIsRoutedToAnything != value) {
                    this.anyIsRoutedToAnything = value;
                    this.RebuildFunction("AnyIsRoutedToAnything");
                }
            }
        }

        public bool AnyIsRoutableToASubject {
            get { return this.anyIsRoutableToASubject; }
            private set {
                if (this.anyIsRoutableToASubject != value) {
                    this.anyIsRoutableToASubject = value;
                    this.RebuildFunction("AnyIsRoutableToASubject");
                }
            }
        }

        public bool AnyIsRoutedToASubject {
            get { return this.anyIsRoutedToASubject; }
            private set {
                if (this.anyIsRoutedToASubject != value) {
                    this.anyIsRoutedToASubject = value;
                    this.RebuildFunction("AnyIsRoutedToASubject");
                }
            }
        }

        public bool AnyIsARoutedDest {
            get { return this.anyIsARoutedDest; }
            private set {
                if (this.anyIsARoutedDest != value) {
                    this.anyIsARoutedDest = value;
                    this.RebuildFunction("AnyIsARoutedDest");
                }
            }
        }

        public bool ExhaustiveSubjectRoutingIsAvailable {
            get { return this.exhaustiveSubjectRoutingIsAvailable; }
            private set {
                if (this.exhaustiveSubjectRoutingIsAvailable != value) {
                    this.exhaustiveSubjectRoutingIsAvailable = value;
                    this.RebuildFunction("ExhaustiveSubjectRoutingIsAvailable");
                }
            }
        }

        RoutingQueryResult targetQueryResult;

        internal RoutingQueryResult TargetQueryResult {
            get { return this.targetQueryResult; }
            private set {
                this.targetQueryResult = value;
            }
        }

        /// <summary>
        /// This and SubjectsAreDests both return false when the view has no subjects, so a missing
        /// subject set counts as neither sources nor destinations.
        /// </summary>
        bool SubjectsAreSources {
            get {
                var subjects = this.routingView.Subjects;
                return subjects != null && subjects.IOStyle == IoStyle.Source;
            }
        }

        bool SubjectsAreDests {
            get {
                var subjects = this.routingView.Subjects;
                return subjects != null && subjects.IOStyle == IoStyle.Dest;
            }
        }

        internal void ClearLine() {
            // Start and Stop events bracket the refresh, and the finally block logs Stop even if a
            // step throws.
            this.trace.TraceEvent(TraceEventType.Start, 0, "RefreshProperties");

            try {
                // The selection is materialized once so every flag below is computed from the same
                // snapshot.
                var selected = this.SelectedQueryResults.ToArray();
                var leaves = selected.Where(HasNoChildDomains).ToArray();

                this.TargetQueryResult = MenuItemStackServerLayout.ExitActivator(selected);

                // Leaf items take priority. For example, if one unrouted leaf and one parent with
                // a routed child are selected, only the leaf is checked and the result is false;
                // only when no leaves are selected does IsOrContainsRouted look into child
                // domains.
                if (leaves.Length > 0)
                    this.AnyIsRoutedToAnything = leaves.Any(IsAnyRouted);
                else
                    this.AnyIsRoutedToAnything = selected.Any(IsOrContainsRouted);

                // This reads AnyIsRoutedToAnything, so it must stay after that assignment.
                this.AnyIsARoutedDest = this.SubjectsAreSources && this.AnyIsRoutedToAnything;

                // The condition groups as (SubjectsAreDests && SubjectsAreRouted) ? false : any
                // routable. Routed destination subjects therefore force false whatever is
                // selected.
                this.AnyIsRoutableToASubject = this.SubjectsAreDests && this.routingView.SubjectsAreRouted ? false : selected.Any(IsRoutableToSubject);

                this.AnyIsRoutedToASubject = selected.Any(IsSubjectRouted);

                // MonoSourceSelected is true only when the target is a Mono source; any other
                // target, or no target, clears it before ComputeExhaustiveSubjectRouting reads it.
                this.MonoSourceSelected = this.TargetQueryResult != null && this.TargetQueryResult.IoStyle == IoStyle.Source && this.TargetQueryResult.FormatName == "Mono";

                // This must follow the assignments of both TargetQueryResult and
                // MonoSourceSelected, since the computation reads them.
                this.ExhaustiveSubjectRoutingIsAvailable = ComputeExhaustiveSubjectRouting();

                this.trace.TraceEvent(TraceEventType.Verbose, 0, "SelectionsViewModel.RefreshProperties: any routed={0}, any routable to a subject={1}, any routed to a subject={2}", this.AnyIsRoutedToAnything, this.AnyIsRoutableToASubject, this.AnyIsRoutedToASubject);
            }
            finally {
                this.trace.TraceEvent(TraceEventType.Stop, 0, "RefreshProperties");
            }
        }

        static bool HasNoChildDomains(SymbolTypeServerLayout item) {
            return item.ChildDomains == null || item.ChildDomains.Count == 0;
        }

        static bool IsOrContainsRouted(SymbolTypeServerLayout item) {
            // An item counts if it is routed itself. Otherwise it counts only if its subject is
            // routable and at least one child domain is routed; when SubjectIsRoutable is false,
            // the children are never inspected.
            return item.AnyIsRouted ? true : !item.SubjectIsRoutable ? false : item.ChildDomains != null && item.ChildDomains.Any(IsChildRouted);
        }

        /// <summary>
        /// Any failed precondition returns false: routed destination subjects, no target, a Mono
        /// source target, or zero subject components.
        /// </summary>
        bool ComputeExhaustiveSubjectRouting() {
            if (this.SubjectsAreDests && this.routingView.SubjectsAreRouted)
                return false;

            var target = this.TargetQueryResult;
            if (target == null)
                return false;

            if (this.MonoSourceSelected)
                return false;

            var subjects = this.routingView.Subjects;
            var componentCount = subjects != null ? subjects.TotalComponentCount : 0;
            if (componentCount == 0)
                return false;

            var wrapped = this.SelectedQueryResults.SelectMany(GetWrappedQueryResults);
            var range = target.PickRoutableRange(wrapped);
            var candidates = range.ToArray();
            // For example, with 3 subject components and 5 candidates, the first 3 are checked
            // further. With only 2 candidates the result is false.
            if (candidates.Length < componentCount)
                return false;

            var needed = candidates.Take((int)componentCount).ToArray();
            if (!needed.All(IsSubjectRoutable))
                return false;

            // For destination subjects, subject routability of the needed candidates is enough.
            // Otherwise every result expanded from them must also be unrouted.
            if (this.SubjectsAreDests)
                return true;

            var expanded = needed.SelectMany(Expand);
            return expanded.All(IsNotRouted);
        }

        static bool IsSelectedItem(SymbolTypeServerLayout item) {
            return item.IsSelected;
        }

        static bool IsAnyRouted(SymbolTypeServerLayout item) {
            return item.AnyIsRouted;
        }

        static bool IsRoutableToSubject(SymbolTypeServerLayout item) {
            return MenuItemStackServerLayout.GenerateDockingPane(item);
        }

        static bool IsSubjectRouted(SymbolTypeServerLayout item) {
            return item.SubjectIsRouted;
        }

        static bool IsChildRouted(SymbolTypeServerLayout item) {
            return item.AnyIsRouted;
        }

        static IEnumerable<RoutingQueryResult> GetWrappedQueryResults(SymbolTypeServerLayout item) {
            return item.WrappedQueryResults;
        }

        static bool IsSubjectRoutable(RoutingQueryResult result) {
            return result.SubjectIsRoutable;
        }

        static IEnumerable<RoutingQueryResult> Expand(RoutingQueryResult result) {
            // The result is cast to a sequence of results and passed to DeployIcon, whose output
            // ComputeExhaustiveSubjectRouting tests item by item.
            return ToolboxOptionsServerLayout.DeployIcon<RoutingQueryResult>((IEnumerable<RoutingQueryResult>)result);
        }

        static bool IsNotRouted(RoutingQueryResult result) {
            return !result.AnyIsRouted;
        }
    }
}
