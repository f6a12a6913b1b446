/*
 * Provides rehearsal paths for two LDE regularities. It exposes that pair, maps a regularity to
 * its sub-host through SubHostLookup, and turns the path-number map viewer's visible display
 * numbers into regular numbers. Value changes on the viewer controls for those regularities are
 * re-raised as DisplayedRegularsChanged, carrying the regularity of the control that fired.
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
using PRIRORA.RalneRen.Platform;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ISpecifiesRehearsalPaths))]
    [Export]
    internal sealed class DirectoryTreeMethodTree : ISpecifiesRehearsalPaths
    {
        private readonly SubHostLookup _subHostLookup;
        
        [ImportingConstructor]
        private DirectoryTreeMethodTree(SubHostLookup subHostLookup)
        {
            _subHostLookup = subHostLookup;
        
            // One viewer control is hooked per regularity, so both controls share
            // OnViewerValueChanged.
            foreach (var viewerControl in SelectDockingPane.Select(
                                                     PathNumMapViewer.TheViewer.GetMapViewerControl))
            {
                viewerControl.ValueChanged += OnViewerValueChanged;
            }
        }

        /// <summary>
        /// The same array is returned by SelectDockingPane and is also used by PluginInfoMethodTree
        /// to build its sub-host map.
        /// </summary>
        private static readonly AssignerRegularity[] _regularities =
            new[] {AssignerRegularity.ShowLdeCc, AssignerRegularity.LdeUnitCc}.ToArray();
        public static AssignerRegularity[] SelectDockingPane
        {
            get { return _regularities; }
        }

        #region ISpecifiesRehearsalPaths Members

        IEnumerable<AssignerRegularity> ISpecifiesRehearsalPaths.Regularities
        {
            get { return SelectDockingPane; }
        }

        private void OnViewerValueChanged(object sender, EventArgs e)
        {
            // The regularity comes from the control that fired, which lets one handler serve both
            // controls.
            var regularity = (sender as PathNumMapViewerControl).PathRegularity;
            OnDisplayedRegularsChanged(new RegularityEventArgs(regularity));
        }

        /// <summary>
        /// Retrieves the <see cref="SubHost"/> that controls the devices of interest to this client.
        /// </summary>
        /// <param name="regularity">Regulartiy of interest.</param>
        /// <returns></returns>
        public SubHost GetSubHostMappedToRegularity(AssignerRegularity regularity)
        {
            // The regularity is converted to a sub-host id first, then looked up.
            var subHostId = regularity.ToSubHostId();
            return _subHostLookup.GetSubHost(subHostId);
        }

        /// <summary>
        /// Retrieves a list of display numbers used to make the map.
        /// </summary>
        /// <param name="regularity"></param>
        /// <returns></returns>
        public IEnumerable<int> GetDisplayedRegulars(AssignerRegularity regularity)
        {
            // Maps each display number to its regular number for this regularity.
            var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);

            // Visible display numbers with no map entry are dropped, so visible 1, 2 and 3 with a
            // map of 1 to 5 and 3 to 7 give 5 and 7. The Where and Select steps run only when the
            // caller enumerates the result.
            return
                PathNumMapViewer.TheViewer
                                .GetVisibleDisplayNumbers(regularity)
                                .Where(displayToRegular.ContainsKey).Select(
                                    displayNumber => displayToRegular[displayNumber]);
        }
        #endregion

        #region Event Source, Displayed Numbers Changed

        /// <summary>
        /// Fires when the set of displayed regulars changes.
        /// </summary>
        public event EventHandler<RegularityEventArgs> DisplayedRegularsChanged;

        private void OnDisplayedRegularsChanged(RegularityEventArgs e)
        {
            // Copying to a local keeps a handler removed between the null check and the call from
            // causing a null invocation.
            var displayedRegularsChanged = DisplayedRegularsChanged;
            if (displayedRegularsChanged != null)
            {
                displayedRegularsChanged(this, e);
            }
        }
        #endregion
    }
}
