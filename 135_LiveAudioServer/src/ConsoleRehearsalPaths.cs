/*
 * Names the rehearsed regularities, mixer output and mixer input, and reports for each which
 * display numbers are currently visible in the path number map viewer, translated to regular
 * numbers. Construction hooks ValueChanged on the viewer control of every rehearsed regularity.
 * Any change is re-raised as DisplayedRegularsChanged, carrying that control's regularity.
 * Sub-host lookups go through the injected SubHostLookup. One shared instance is exported both as
 * itself and as ISpecifiesRehearsalPaths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.SolraLor.Domains;

namespace LiveAudioServer
{
    [Export]
    [Export(typeof(ISpecifiesRehearsalPaths))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ConsoleRehearsalPaths : ISpecifiesRehearsalPaths
    {
        private readonly SubHostLookup subHostLookup;

        [ImportingConstructor]
        private ConsoleRehearsalPaths(SubHostLookup lookup)
        {
            subHostLookup = lookup;
            // Each entry of RehearsedRegularities gets one viewer-control subscription, which is
            // two controls with the current array.
            foreach (var control in
                RehearsedRegularities
                    .Select(PathNumMapViewer.TheViewer.GetMapViewerControl))
            {
                control.ValueChanged += OnViewerValueChanged;
            }
        }

        /// <summary>
        /// This static array also feeds ConsoleRehearsalClient's sub-host table. Adding a
        /// regularity here therefore extends both the viewer subscriptions and that address
        /// mapping.
        /// </summary>
        private static readonly AssignerRegularity[] rehearsedRegularities = new[]
        {
            AssignerRegularity.MixerOutput,

            AssignerRegularity.MixerInput,

        }.ToArray();

        public static AssignerRegularity[]
            RehearsedRegularities
        {
            get
            {
                return rehearsedRegularities;
            }
        }

        IEnumerable<AssignerRegularity>
            ISpecifiesRehearsalPaths.
            Regularities
        {
            get
            {
                return RehearsedRegularities;
            }
        }

        private void OnViewerValueChanged(object sender, EventArgs e)
        {
            // The sender control's PathRegularity tells listeners which regularity's displayed
            // regulars changed.
            var control = sender as PathNumMapViewerControl;
            var se = control.PathRegularity;
            OnDisplayedRegularsChanged(new RegularityEventArgs(se));
        }

        public SubHost
            GetSubHostMappedToRegularity(AssignerRegularity regularity)
        {
            var subHostId = regularity.ToSubHostId();
            return subHostLookup.GetSubHost(subHostId);
        }

        public IEnumerable<int>
            GetDisplayedRegulars(AssignerRegularity regularity)
        {
            // Visible display numbers without a map entry are dropped. For example, visible 1, 2,
            // 3 with map {1→10, 3→12} yields 10, 12. The map is fetched now, but the Where and
            // Select steps run only when the result is enumerated.
            var displayToRegular =
                PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);

            return
                PathNumMapViewer.TheViewer
                    .GetVisibleDisplayNumbers(regularity)
                    .Where(displayToRegular.ContainsKey)
                    .Select(x => displayToRegular[x]);
        }

        public event EventHandler<RegularityEventArgs>
            DisplayedRegularsChanged;

        private void OnDisplayedRegularsChanged(RegularityEventArgs e)
        {
            // The handler is copied to a local so an unsubscribe between the check and the call
            // cannot leave a null delegate.
            var handler = DisplayedRegularsChanged;
            if (handler != null)
                handler(
                    this,
                    e);
        }
    }
}
