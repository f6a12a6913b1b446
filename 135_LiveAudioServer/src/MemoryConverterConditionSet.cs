/*
 * Publishes the two rehearsal-path regularities, Dante_Expansion and Dante_Expansion_Digital, as a
 * shared MEF part, both as itself and as ISpecifiesRehearsalPaths. For each regularity it takes
 * the map viewer control from the PathNumMapViewer singleton. It relays that control's
 * ValueChanged as DisplayedRegularsChanged, tagged with the control's regularity.
 * GetDisplayedRegulars turns the viewer's visible display numbers into regular numbers.
 * GetSubHostMappedToRegularity resolves a regularity to a sub-host through the injected lookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.RalneRen.PathNumberMapViewer;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [Export(typeof(ISpecifiesRehearsalPaths))]
    internal sealed class MemoryConverterConditionSet : ISpecifiesRehearsalPaths
    {
        private readonly SubHostLookup _subHostLookup;

        [ImportingConstructor]
        private MemoryConverterConditionSet(SubHostLookup subHostLookup)
        {
            _subHostLookup = subHostLookup;
            // Subscribes once per regularity, one control each.
            foreach (var viewer in RehearsalPathRegularities.Select(PathNumMapViewer.TheViewer.GetMapViewerControl))
                viewer.ValueChanged += OnViewerValueChanged;
        }

        /// <summary>
        /// This order is what both Regularities and RehearsalPathRegularities report, and
        /// BookmarkHelperConditionSet builds its sub-host table from it.
        /// </summary>
        private static readonly AssignerRegularity[] _regularities = new[] { AssignerRegularity.Dante_Expansion, AssignerRegularity.Dante_Expansion_Digital}.ToArray();

        public static AssignerRegularity[] RehearsalPathRegularities
        {
            get { return _regularities; }
        }

        IEnumerable<AssignerRegularity> ISpecifiesRehearsalPaths.Regularities
        {
            get { return RehearsalPathRegularities; }
        }

        private void OnViewerValueChanged(object sender, EventArgs e)
        {
            // The regularity comes from the control that raised the event, so listeners learn
            // which path's numbering changed.
            var regularity = (sender as PathNumMapViewerControl).PathRegularity;
            OnDisplayedRegularsChanged(new RegularityEventArgs(regularity));
        }

        public SubHost GetSubHostMappedToRegularity(AssignerRegularity regularity)
        {
            var subHostId = regularity.ToSubHostId();
            return _subHostLookup.GetSubHost(subHostId);
        }

        public IEnumerable<int> GetDisplayedRegulars(AssignerRegularity regularity)
        {
            var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            // Display numbers absent from the map are dropped: visible displays 1, 2, 3 with a map
            // {1→5, 3→7} yield 5 and 7, in display order.
            return PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity)
                .Where(displayToRegular.ContainsKey)
                .Select(displayNumber => displayToRegular[displayNumber]);
        }

        public event EventHandler<RegularityEventArgs> DisplayedRegularsChanged;

        private void OnDisplayedRegularsChanged(RegularityEventArgs e)
        {
            // Copying the delegate first means a subscriber removed between the null check and the
            // call can't cause a null invocation.
            var handler = DisplayedRegularsChanged;
            if(handler != null)
                handler(this, e);
        }
    }
}
