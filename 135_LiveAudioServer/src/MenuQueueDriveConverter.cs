using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UtilsLib;
using RehearseMode;

namespace LiveAudioServer
{
    /// <summary>
    /// Specifies monitor path arrangements for use during rehearsal.
    /// </summary>
    public sealed class MenuQueueDriveConverter : ISpecifiesRehearsalPaths
    {
        public MenuQueueDriveConverter()
        {
            // Subscribes to the viewer control of each rehearsal regularity. Nothing unsubscribes,
            // so the singleton viewer keeps this instance alive.
            foreach (var control in CleanAspect.Select(PathNumMapViewer.TheViewer.GetMapViewerControl))
            {
                control.ValueChanged += OnMapViewerValueChanged;
            }
        }

        /// <summary>
        /// These two regularities are the only paths reported for rehearsal; the same array backs
        /// both CleanAspect and the interface property.
        /// </summary>
        private static readonly AssignerRegularity[] regularities =
                new []{AssignerRegularity.PerChan, AssignerRegularity.PerDryChan}.ToArray();

        /// <summary>
        /// Returns the shared array itself, so a caller that writes to it changes the list for
        /// everyone.
        /// </summary>
        public static AssignerRegularity[] CleanAspect => regularities;

        IEnumerable<AssignerRegularity> ISpecifiesRehearsalPaths.Regularities => CleanAspect;

        private void OnMapViewerValueChanged(object sender, EventArgs e)
        {
            var pathNumMapViewerControl = sender as PathNumMapViewerControl;
            // The handler is attached only to viewer controls, so any other sender is an
            // unexpected wiring error.
            PriroraAssert.Assert(!(pathNumMapViewerControl is null), "pathNumMapViewerControl is null.");

            var regularity = pathNumMapViewerControl.PathRegularity;
            OnDisplayedRegularsChanged(new RegularityEventArgs(regularity));
        }

        /// <summary>
        /// Gets the <see cref="SubHost"/> which is paired with the specifies regularity.
        /// </summary>
        public SubHost GetSubHostMappedToRegularity(AssignerRegularity regularity)
        {
            // The regularity is mapped to a sub-host id, and the sub-host comes from the singleton
            // lookup.
            return SubHostLookup.Instance.GetSubHost(regularity.ToSubHostId());
        }

        /// <summary>
        /// Gets the collection of visible display numbers for a <see cref="SubHost"/> which is paired with the specifies regularity.
        /// </summary>
        public IEnumerable<int> GetDisplayedRegulars(AssignerRegularity regularity)
        {
            // Find which Regulars are linked to what Displays
            var displayToRegularLookup = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);

            // Display numbers missing from the lookup are dropped below, not raised as errors.
            var visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

            // Check if the visible Regulars are in the lookup (sanity check) and convert and return them
            return visibleDisplayNumbers.Where(displayToRegularLookup.ContainsKey)
                                        .Select(displayNumber => displayToRegularLookup[displayNumber]);
        }

        /// <summary>
        /// Occurs when the set of <see cref="Regularity"/>s has changed.
        /// </summary>
        public event EventHandler<RegularityEventArgs> DisplayedRegularsChanged;

        private void OnDisplayedRegularsChanged(RegularityEventArgs e)
        {
            // The null-conditional call means a change with no subscribers is simply ignored.
            DisplayedRegularsChanged?.Invoke(this, e);
        }
    }
}
