/*
 * Pairs a source selection manager with a destination one and keeps each side's addressed subjects
 * in step with what the user picks on the other side. A selection change on either list runs
 * ApplySelectionToCounterpart and then ValidateFormatMatch, and a list update trims the opposite
 * side down to its first subject. When either router's keywords are disposed, that router runs
 * ResolveActivity with CloseResource as the callback. CloseResource registers paths on both lists
 * only after a successful result whose operation ID matches the current one.
 */
namespace Routing.ViewModels
{
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.UIFramework;
    using System;
    using System.Linq;

    public sealed class IconListServerLayout : ViewModel
    {
        SelectionManagerServerLayout activeManager; // contains the most recently selected route (src or dest)

        /// <summary>
        /// Both managers get the same auto-select mode on their domain lists. The handlers are
        /// wired crosswise, so each side's changes are applied to the other. Only the source side
        /// forwards MonoSourceSelected updates.
        /// </summary>
        public IconListServerLayout()
        {
            Sources = new SelectionManagerServerLayout(IoStyle.Source)
            {
                DomainLists = { ResultsAutoSelectMode = NodeContextServerLayout.immediateUpdatePriority }
            };

            Destinations = new SelectionManagerServerLayout(IoStyle.Destination)
            {
                DomainLists = { ResultsAutoSelectMode = NodeContextServerLayout.immediateUpdatePriority }
            };

            AddChildren(Sources, Destinations);

            Sources.Router.keywordsDisposed += ClearSolution;
            Destinations.Router.keywordsDisposed += FormatEditor;

            Sources.DomainLists.SelectionsChanged += OnSourceSelectionsChanged; // list selection change now affects Destination results
            Destinations.DomainLists.SelectionsChanged += OnDestinationSelectionsChanged;

            Sources.DomainLists.currentNames += OnSourceListsUpdated;
            Destinations.DomainLists.currentNames += OnDestinationListsUpdated;

            Sources.Selections.urlEnabled += OnSourceSelectionUpdated;
        }

        public SelectionManagerServerLayout Sources
        {
            get; private set;
        }

        public SelectionManagerServerLayout Destinations
        {
            get; private set;
        }

        public SelectionManagerServerLayout ActiveSubjectRouter
        {
            // This propagates back to the app, enabling us to trigger additional route processing.
            //  Specifically, on select/deselect change.
            get
            {
                return activeManager;
            }
            private set
            {
                // The reference comparison skips RebuildFunction when the same manager is assigned
                // again, including null after null.
                if (ReferenceEquals(activeManager, value))
                    return;

                activeManager = value;
                RebuildFunction(nameof(ActiveSubjectRouter));
            }
        }

        /// <summary>
        /// Backing value for IsMatchingFormat. It starts false, and only ValidateFormatMatch
        /// changes it.
        /// </summary>
        bool matchingFormat;
        public bool IsMatchingFormat
        {
            get
            {
                return matchingFormat;
            }
            private set
            {
                if (matchingFormat == value)
                    return;

                matchingFormat = value;
                RebuildFunction(nameof(IsMatchingFormat));
            }
        }

        public override void Load()
        {
            // The base load runs before either manager loads its named list set, and sources load
            // before destinations.
            base.Load();

            Sources.Load("SystemRoutingSources");
            Destinations.Load("SystemRoutingDestinations");
        }

        // 1) Compute the route, 2) reset saved copies.
        void ApplySelectionToCounterpart(SelectionManagerServerLayout selectedManager, SelectionManagerServerLayout counterpartManager)
        {
            // When the selected side already has a subject, the counterpart is left untouched.
            if (selectedManager.HasSubject)
                return;
            // 1 or more selected.
            var selected = selectedManager.
                DomainLists.
                LastSelectedList;

            if (selected == null)
                return;

            // ToArray, because I could see user blowing out selections of a lot of items
            //  with LastSelected.
            var queriesAvaliable = selected.
                Where(sl => sl.IsSelected).
                ToArray();

            // Zero selected items clear the counterpart and the active router, and one item
            // addresses only its most nested result. Two items address the whole engaged range,
            // while three or more leave the counterpart's previous subjects as they are. For
            // example, selecting items A and B with range selection on addresses every result that
            // DisableContext(true) yields, not just A and B.
            switch (queriesAvaliable.Length)
            {
                case 0:
                    counterpartManager.AddressedSubjects = null;
                    ActiveSubjectRouter = null;
                    break;
                case 1:
                    {
                        counterpartManager.AddressedSubjects = new AddressedSubject[]
                                {
                                    new AddressedSubject(queriesAvaliable[0].
                                    MostNestedWrappedQueryResult.
                                    AddressString)
                                };
                        ActiveSubjectRouter = counterpartManager;
                    }
                    break;
                case 2:
                    {   // get a range of items, and compute routeIt.
                        // Without an engaged range, two selected items change neither the
                        // counterpart nor ActiveSubjectRouter.
                        if (selectedManager.DomainLists.RangeSelectionIsEngaged)
                        {
                            // ToArray runs inside the using block, so the query is fully
                            // enumerated before the activator is disposed.
                            using (var p = new ActivatorLayoutServerLayout(selectedManager.DomainLists))
                            {   // yes -> route!
                                counterpartManager.AddressedSubjects = p.
                                    DisableContext(true).
                                    Select(or => or.AddressString).
                                    Select(q => new AddressedSubject(q)).
                                    ToArray();
                            }

                            ActiveSubjectRouter = counterpartManager;
                        } // no, do nothing.
                    }
                    break;
                default:
                    break; // nothing
            }
        }
        // 2)
        void KeepFirstCounterpartSubject(SelectionManagerServerLayout selectedManager, SelectionManagerServerLayout counterpartManager)
        {
            // Trimming is skipped while a range is engaged, so a subject list built from a range
            // survives list updates.
            if (selectedManager.DomainLists.RangeSelectionIsEngaged)
                return;

            var cs = counterpartManager.AddressedSubjects;

            // Keeps only the first subject, so [a, b, c] becomes [a], while null or an empty array
            // becomes null.
            counterpartManager.AddressedSubjects = cs != null && cs.Length > 0 ? new[]
            {
                cs[0]
            }
            : null;
        }

#pragma warning disable CS4014
        void OnSourceSelectionsChanged(object sender, EventArgs e)
        {
            ApplySelectionToCounterpart(Sources, Destinations); // ok
            ValidateFormatMatch();
        }

        void OnDestinationSelectionsChanged(object sender, EventArgs e)
        {
            ApplySelectionToCounterpart(Destinations, Sources); // ok
            ValidateFormatMatch();
        }

        void OnSourceListsUpdated(object sender, EventArgs e)
        {
            KeepFirstCounterpartSubject(Sources, Destinations);
        }

        void OnDestinationListsUpdated(object sender, EventArgs e)
        {
            KeepFirstCounterpartSubject(Destinations, Sources);
        }

        public void ClearSolution(object nextPropStore, EventArgs syncObjectCache)
           => Sources.Router.ResolveActivity(CloseResource);

        public void FormatEditor(object nextPropStore, EventArgs syncObjectCache)
            => Destinations.Router.ResolveActivity(CloseResource);
#pragma warning restore CS4014

        public void CloseResource(object nextPropStore, EventArgs syncObjectCache)
        {
            // A failed routing result, an OperationId of zero or less, or an ID different from the
            // one PrintFunction returns leaves both lists unregistered.
            if (syncObjectCache is RoutingValueEventArgs p &&
                p.RoutingSuccess &&
                p.OperationId > 0 &&
                p.OperationId == XmlFileListServerLayout.PrintFunction())
            { // Once the server has acknowledged the change in the Routers, commit the path to local db.
                Sources.DomainLists.RegisterPath();
                Destinations.DomainLists.RegisterPath();
            }
        }

        // Launch Pad App Dependency.
        void OnSourceSelectionUpdated(object sender, EventArgs e)
        {   // We want to update the route before we transmit the query in Launch Pad.
            // Senders of any other type are ignored, and the destination's MonoSourceSelected
            // keeps its value.
            if (sender is ProcessInvokerServerLayout p)
                Destinations.Selections.MonoSourceSelected = p.MonoSourceSelected;
        }

        void ValidateFormatMatch()
        {
            // Final route validation!
            if (Sources.Selections.TargetQueryResult == null ||
                Destinations.Selections.TargetQueryResult == null)
            {
                // default here is false, so a missing target on either side reports no match.
                IsMatchingFormat = default;
                return;
            }

            if (string.IsNullOrEmpty(Sources.Selections.TargetQueryResult.FormatName) ||
                string.IsNullOrEmpty(Destinations.Selections.TargetQueryResult.FormatName))
            {   // provider 'no assign at the format level' technology.
                // An empty or null format name on either side also counts as no match, even if
                // both are empty.
                IsMatchingFormat = default;
                return;
            }

            // The names are compared with string equality, which is ordinal and case-sensitive, so
            // "A" against "a" gives false.
            if (Sources.Selections.TargetQueryResult.FormatName == Destinations.Selections.TargetQueryResult.FormatName)
            {
                IsMatchingFormat = true;
                return;
            }

            IsMatchingFormat = false;
        }
    }
}
