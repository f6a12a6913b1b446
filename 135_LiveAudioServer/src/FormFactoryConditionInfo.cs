/*
 * Tells rehearse mode which paths apply to the Output and BasicTalkback regularities. It maps a
 * regularity to its sub-host through the imported lookup. It lists the regular path numbers that
 * are visible in the shared path-number map viewer. It also re-raises each viewer control's
 * ValueChanged as DisplayedRegularsChanged, carrying that control's regularity.
 */
namespace LiveAudioServer
{
    using PRIRORA.AssignerLib.FunctionViewer;
    using PRIRORA.ConsoleIO;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RehearseMode;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.RalneRen.PathNumberMapViewer;

    [Export(typeof(ISpecifiesRehearsalPaths))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class FormFactoryConditionInfo : ISpecifiesRehearsalPaths
    {
        readonly SubHostLookup subHostLookup;

        [ImportingConstructor]
        FormFactoryConditionInfo(SubHostLookup lookup)
        {
            this.subHostLookup = lookup;

            // One viewer control per rehearsal regularity is hooked here, so only changes for
            // Output and BasicTalkback are forwarded; the foreach below is what runs the query.
            var viewerControls =
                from index in RehearsalRegularities
                select PathNumMapViewer.TheViewer.GetMapViewerControl(index);

            foreach (var control in viewerControls)
                control.ValueChanged += OnViewerValueChanged;
        }

        /// <summary>
        /// The order is fixed as Output, then BasicTalkback. RehearsalRegularities returns this
        /// same array, and DirectoryConditionInfo builds its sub-host map from it, so callers must
        /// not change its contents.
        /// </summary>
        static readonly AssignerRegularity[] _regularities = new[]
        {
            AssignerRegularity.Output,
            AssignerRegularity.BasicTalkback
        }.ToArray();

        public static AssignerRegularity[] RehearsalRegularities
        {
            get
            {
                return _regularities;
            }
        }

        IEnumerable<AssignerRegularity> ISpecifiesRehearsalPaths.Regularities
        {
            get
            {
                return RehearsalRegularities;
            }
        }

        private void OnViewerValueChanged(object sender, System.EventArgs e)
        {
            var regularity = (sender as PathNumMapViewerControl).PathRegularity;
            OnDisplayedRegularsChanged(new RegularityEventArgs(regularity));
        }

        public SubHost GetSubHostMappedToRegularity(AssignerRegularity regularity)
        {
            var subHostId = SubHostIdAssignerRegularityExtensions.ToSubHostId(regularity);
            return this.subHostLookup.GetSubHost(subHostId);
        }

        public IEnumerable<int> GetDisplayedRegulars(AssignerRegularity regularity)
        {
            // Visible display numbers are turned into regular numbers in display order, and a
            // visible number with no map entry is skipped; for example, visible 1, 2, 3 with the
            // map {1→5, 3→7} gives 5, 7.
            var pathDisplayToRegular =
                PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);

            return from displayNum in PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity)
                   where pathDisplayToRegular.ContainsKey(displayNum)
                   select pathDisplayToRegular[displayNum];
        }

        public event EventHandler<RegularityEventArgs> DisplayedRegularsChanged;

        private void OnDisplayedRegularsChanged(RegularityEventArgs e)
        {
            var handler = this.DisplayedRegularsChanged;
            if (handler != null)
                handler(this, e);
        }
    }
}
