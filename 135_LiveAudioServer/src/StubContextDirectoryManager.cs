/*
 * Defines the rehearsal paths for two fixed regularities and reports when their path number map
 * viewer controls change. Each change is forwarded as DisplayedRegularsChanged, carrying the
 * regularity of the control that raised it. GetDisplayedRegulars turns the viewer's visible
 * display numbers into regular numbers, and GetSubHostMappedToRegularity resolves a regularity's
 * sub-host through the injected lookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

namespace LiveAudioServer
    {
    [PartCreationPolicy (CreationPolicy.Shared)]
    [Export (typeof (ISpecifiesRehearsalPaths))]
    [Export]
    sealed class StubContextDirectoryManager : ISpecifiesRehearsalPaths
        {
        private readonly SubHostLookup SubHostLookup;

        private EventHandler<RegularityEventArgs> DisplayedRegularsChangedHandler;

        [ImportingConstructor]
        private StubContextDirectoryManager (SubHostLookup subHostLookup)
            {
            this.SubHostLookup = subHostLookup;

            // Only one control per displayed regularity is subscribed, so changes in any other
            // viewer control are not forwarded.
            foreach (var viewerControl in DisplayedRegularities.Select (PathNumMapViewer.TheViewer.GetMapViewerControl))
                {
                viewerControl.ValueChanged += this.HandleMapViewerControlValueChanged;
                }
            }

        private static readonly AssignerRegularity[] DisplayedRegularityArray = new AssignerRegularity[]
                                                                                 {
                                                                                 AssignerRegularity.VolumeSetMultiChannelAuto1,
                                                                                 AssignerRegularity.AudioMeterGroup32Channel4
                                                                                 }.ToArray();

        /// <summary>
        /// The same array feeds DiskLayoutDirectoryManager's sub-host map, so a regularity added
        /// here is covered there too.
        /// </summary>
        public static AssignerRegularity[] DisplayedRegularities => DisplayedRegularityArray;

        IEnumerable<AssignerRegularity> ISpecifiesRehearsalPaths.Regularities => DisplayedRegularities;

        private void HandleMapViewerControlValueChanged (object sender, EventArgs e)
            {
            // The regularity is taken from the sending control, so one handler serves all
            // subscribed controls.
            var regularity = (sender as PathNumMapViewerControl).PathRegularity;
            this.OnDisplayedRegularsChanged (new RegularityEventArgs (regularity));
            }

        public SubHost GetSubHostMappedToRegularity (AssignerRegularity regularity)
            {
            var subHostId = regularity.ToSubHostId();
            return this.SubHostLookup.GetSubHost (subHostId);
            }

        public IEnumerable<int> GetDisplayedRegulars (AssignerRegularity regularity)
            {
            var displayToFirstRegularMapper = PathNumMapViewer.TheViewer.GetDisplayToRegular (regularity);
            // Display numbers without an entry in the map are skipped: for visible displays 1, 2
            // and 3 and a map of 1 to 10 and 3 to 30, the result is 10, 30. The filtering and
            // lookup run only when the result is enumerated, using the map fetched at call time.
            return from displayNumber in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers (regularity)
                        where displayToFirstRegularMapper.ContainsKey (displayNumber)
                        select displayToFirstRegularMapper[displayNumber];
            }

        public event EventHandler<RegularityEventArgs> DisplayedRegularsChanged
            {
            add => this.DisplayedRegularsChangedHandler += value;
            remove => this.DisplayedRegularsChangedHandler -= value;
            }

        private void OnDisplayedRegularsChanged (RegularityEventArgs eventArgs)
            {
            this.DisplayedRegularsChangedHandler?.Invoke (this, eventArgs);
            }
        }
    }
