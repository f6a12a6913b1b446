/*
 * Tells rehearsal mode which regularities have rehearsal paths (ConsoleIO and DanteIO), which
 * sub-host each one maps to, and which regular numbers the path number map viewer currently shows.
 * The constructor subscribes to value changes on the viewer control of each regularity. Each
 * change raises DisplayedRegularsChanged carrying that control's regularity, so listeners can call
 * GetDisplayedRegulars again. All viewer data comes from the shared PathNumMapViewer.TheViewer.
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
using PRIRORA.AssignerLib.FunctionViewer;

namespace LiveAudioServer {
    [Export(typeof(ISpecifiesRehearsalPaths))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RehearsalPathsProvider :
        ISpecifiesRehearsalPaths {
        private readonly SubHostLookup _subHostLookup;
        private EventHandler<RegularityEventArgs>
            _displayedRegularsChanged;

        [ImportingConstructor]
        private RehearsalPathsProvider(
            SubHostLookup subHostLookup) {
            _subHostLookup = subHostLookup;
            // The foreach applies an explicit cast, so a control that is not a
            // FunctionViewerControl throws InvalidCastException during construction.
            foreach (FunctionViewerControl mapViewerControl in
                RehearsalRegularities.Select(
                    PathNumMapViewer.TheViewer.GetMapViewerControl)) {
                mapViewerControl.ValueChanged +=
                    OnMapViewerValueChanged;
            }
        }

        /// <summary>
        /// This order is also the order in which the viewer controls are subscribed.
        /// </summary>
        private static readonly AssignerRegularity[]
            _rehearsalRegularities =
                new[]
                {
                    AssignerRegularity.ConsoleIO,
                    AssignerRegularity.DanteIO
                }.ToArray();

        public static AssignerRegularity[] RehearsalRegularities {
            get { return _rehearsalRegularities; }
        }

        IEnumerable<AssignerRegularity>
            ISpecifiesRehearsalPaths.Regularities { get { return RehearsalRegularities; } }

        /// <summary>
        /// The sender must be a PathNumMapViewerControl. Any other sender makes the as-cast yield
        /// null, and reading PathRegularity then throws.
        /// </summary>
        private void OnMapViewerValueChanged(
            object sender, EventArgs e) {
            var regularity =
                (sender as PathNumMapViewerControl).PathRegularity;

            OnDisplayedRegularsChanged(
                        new RegularityEventArgs(
                            regularity));
        }

        /// <summary>
        /// Uses the same ToSubHostId conversion as RehearsalClient's lookup, so both sides agree on
        /// which sub-host belongs to a regularity.
        /// </summary>
        public SubHost GetSubHostMappedToRegularity(
            AssignerRegularity regularity) {
            var subHostId =
                regularity.ToSubHostId();
            return
                _subHostLookup.GetSubHost(subHostId);
        }

        /// <summary>
        /// The display-to-regular map is read at call time, and the result is evaluated lazily in
        /// the order of the visible numbers. Example: visible numbers 1, 2 and 5 with a map of
        /// {1→10, 2→11} yield 10 and 11, and 5 is dropped because it has no mapping.
        /// </summary>
        public IEnumerable<int> GetDisplayedRegulars(
            AssignerRegularity regularity) {
            var numberMap =
                PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);

            return
                PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity)
                    .
                    Where(
                          num =>
                          numberMap.ContainsKey(num)).Select(
                                                             num =>
                                                             numberMap[num]);
        }

        public event EventHandler<RegularityEventArgs>
            DisplayedRegularsChanged {
            add { _displayedRegularsChanged += value; }
            // ReSharper disable DelegateSubtraction
            remove { _displayedRegularsChanged -= value; }
            // ReSharper restore DelegateSubtraction
        }

        /// <summary>
        /// The delegate is copied before the null check, so an unsubscribe between the check and
        /// the call cannot cause a null invocation.
        /// </summary>
        private void OnDisplayedRegularsChanged(RegularityEventArgs e) {
            var handler =
                _displayedRegularsChanged;
            if (handler != null)
                handler(this, e);
        }
    }
}
