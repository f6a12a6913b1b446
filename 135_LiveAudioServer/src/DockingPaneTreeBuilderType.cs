/*
 * Supplies rehearsal path information for the venue fader and key panels. It watches the
 * path-number map viewer control of each of those regularities and re-raises any value change as
 * DisplayedRegularsChanged for that regularity. It also maps a regularity to its sub host and
 * lists the regular numbers currently shown for it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.RalneRen.PathNumberMapViewer;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ISpecifiesRehearsalPaths))]
    [Export]
    internal sealed class DockingPaneTreeBuilderType : ISpecifiesRehearsalPaths
    {
        /// <summary>
        /// The two regularities handled here. CheckAction returns this same array, and
        /// MethodEventArgsBuilderType builds its sub-host map from it.
        /// </summary>
        private static readonly AssignerRegularity[] parentName =
            new[]
            {
                AssignerRegularity.VenueFaderPanel,
                AssignerRegularity.VenueKeyPanel
            }.ToArray();

        private readonly SubHostLookup lastSyncObject;

        [ImportingConstructor]
        private DockingPaneTreeBuilderType(
            SubHostLookup parentName
        )
        {
            lastSyncObject = parentName;
            // Subscribes once per regularity, and this class never removes the handler.
            foreach (
                PathNumMapViewerControl input in
                CheckAction.Select(PathNumMapViewer.TheViewer.GetMapViewerControl)
            ) {
                input.ValueChanged += DetachMethod;
            }
        }

        public static AssignerRegularity[] CheckAction
        {
            get { return parentName; }
        }

        IEnumerable<AssignerRegularity> ISpecifiesRehearsalPaths.Regularities
        {
            get { return CheckAction; }
        }

        private void DetachMethod(object parentName, EventArgs lastSyncObject)
        {
            var pathNumMapViewerControl = parentName as PathNumMapViewerControl;
            // The sender is expected to be one of the viewer controls subscribed in the
            // constructor.
            AssignerRegularity regularity = pathNumMapViewerControl.PathRegularity;
            RebuildOutline(new RegularityEventArgs(regularity));
        }

        public SubHost GetSubHostMappedToRegularity(AssignerRegularity regularity)
        {
            SubHostID subHostId = regularity.ToSubHostId();
            return lastSyncObject.GetSubHost(subHostId);
        }

        public IEnumerable<int> GetDisplayedRegulars(AssignerRegularity regularity)
        {
            // Holds the display-to-regular map so that its lookup can be passed to Select as a
            // method group.
            var cViewStackBuilderType = new ViewStackBuilderType();
            cViewStackBuilderType.parentName =
                PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
                
            // Keeps the visible display numbers that appear in the map and replaces each with its
            // regular number. For visible numbers 1, 2, 3 and a map of {1:10, 3:12}, the result is
            // 10, 12. Where and Select run when the result is enumerated, using the map fetched at
            // call time.
            return PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity)
                .Where(cViewStackBuilderType.parentName.ContainsKey)
                .Select(cViewStackBuilderType.ClearCommand);
        }

        public event EventHandler<RegularityEventArgs> DisplayedRegularsChanged;

        private void RebuildOutline(RegularityEventArgs parentName)
        {
            // Copies the handler to a local so that an unsubscribe on another thread cannot null
            // it between the check and the call.
            EventHandler<RegularityEventArgs> eventHandler = DisplayedRegularsChanged;
            if (eventHandler != null) {
                eventHandler(this, parentName);
            }
        }

        private sealed class ViewStackBuilderType
        {
            public Dictionary<int, int> parentName;

            public int ClearCommand(int parentName)
            {
                return this.parentName[parentName];
            }
        }
    }
}
