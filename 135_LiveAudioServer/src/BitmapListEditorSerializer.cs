/*
 * Specifies rehearsal paths for the Input and Output regularities by reading the shared
 * path-number map viewer. The constructor hooks the ValueChanged event of one viewer control per
 * regularity and turns each change into a DisplayedRegularsChanged event carrying that control's
 * regularity. GetDisplayedRegulars translates visible display numbers into regular numbers, and
 * GetSubHostMappedToRegularity resolves a sub-host through the imported lookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

namespace LiveAudioServer
{
    [Export(typeof(ISpecifiesRehearsalPaths))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class BitmapListEditorSerializer : ISpecifiesRehearsalPaths
    {
        private readonly SubHostLookup mSubHostLookup;

        [ImportingConstructor]
        private BitmapListEditorSerializer(SubHostLookup subHostLookup)
        {
            mSubHostLookup = subHostLookup;

            // Static fields are initialised before this constructor runs, so the loop sees both
            // regularities and hooks one control for each.
            foreach (var viewerControl in LoadMenu.Select(PathNumMapViewer.TheViewer.GetMapViewerControl))
                viewerControl.ValueChanged += OnViewerValueChanged;
        }

        private static readonly AssignerRegularity[] sRegularities = new[] { AssignerRegularity.Input, AssignerRegularity.Output }.ToArray();

        public static AssignerRegularity[] LoadMenu
        {
            get { return sRegularities; }
        }

        IEnumerable<AssignerRegularity> ISpecifiesRehearsalPaths.Regularities
        {
            get { return LoadMenu; }
        }

        private void OnViewerValueChanged(object sender, EventArgs e)
        {
            // Only PathNumMapViewerControl instances are subscribed in the constructor, so the
            // sender has this type.
            var viewerControl = sender as PathNumMapViewerControl;
            var regularity = viewerControl.PathRegularity;
            OnDisplayedRegularsChanged(new RegularityEventArgs(regularity));
        }

        public SubHost GetSubHostMappedToRegularity(AssignerRegularity regularity)
        {
            var subHostId = regularity.ToSubHostId();
            return mSubHostLookup.GetSubHost(subHostId);
        }

        public IEnumerable<int> GetDisplayedRegulars(AssignerRegularity regularity)
        {
            var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            // Display numbers missing from the map are skipped; for example, visible numbers 1, 2
            // and 3 with only 1 and 3 mapped yield two regulars. The query is lazy and runs each
            // time the result is enumerated.
            var displayedRegulars = from displayNumber in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity)
                where displayToRegular.ContainsKey(displayNumber)
                select displayToRegular[displayNumber];
            return displayedRegulars;
        }

        public event EventHandler<RegularityEventArgs> DisplayedRegularsChanged;

        private void OnDisplayedRegularsChanged(RegularityEventArgs e)
        {
            var handlers = DisplayedRegularsChanged;
            if (handlers != null)
                handlers(this, e);
        }
    }
}
