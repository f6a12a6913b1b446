/*
 * Holds the state behind a jellyfish-style graph: a zoom control and eight leg entries, each with
 * a label, an angle and a visibility flag. A prepare event of the matching type supplies a node
 * list. When that list differs from the current one, every leg is refreshed from it, and then the
 * property-change and NodeInfoListChanged notifications fire. LoadInScope registers the graph and
 * the zoom control under fixed names, then loads the legs into the scope.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Tools.PhaseScope
{
    public class JellyfishGraphViewModel
        : AssignerControlViewModel,
          ILoadsInAssignerScope
    {
#pragma warning disable CS1591
        /// <summary>
        /// The constructor creates eight leg entries, the same number.
        /// </summary>
        public const int NumberOfLegs = 8;

        private RealAssignerControlViewModel _zoomVm;
        private ReadOnlyObservableCollection<LegSelectVm> _legs;
        /// <summary>
        /// Last node list applied; it is null until the first assignment, so the first set always
        /// takes effect.
        /// </summary>
        private List<JellyfishGraphPrepareEventArgs.NodeInfo> _nodeInfoList;

        public JellyfishGraphViewModel() : base()
        {
            AddChildren(ZoomVm = new RealAssignerControlViewModel());

            // Range(1, 8) yields indices 1 to 8 and each is shifted down by one, so leg numbers
            // run 0 to 7; these are the values matched against NodeInfo.LegNum in UpdateLegs.
            LegSelect = CreateReadOnlyCollection(
                8,
                (legIndex) => new LegSelectVm() { LegNumber = legIndex - 1 }
            );

            AddChildren(LegSelect);
        }

        #region Properties

        /// <summary>
        /// Gets or sets the ZoomVm View Model
        /// </summary>
        public RealAssignerControlViewModel ZoomVm
        {
            get => _zoomVm;
            private set => _zoomVm = value;
        }

        /// <summary>
        /// Gets or sets the LegSelects
        /// </summary>
        public ReadOnlyObservableCollection<LegSelectVm> LegSelect
        {
            get => _legs;
            private set => _legs = value;
        }

        /// <summary>
        /// Gets or sets the NodeInfoList which are all visible leg entries
        /// </summary>
        public List<JellyfishGraphPrepareEventArgs.NodeInfo> NodeInfoList
        {
            get => _nodeInfoList;
            set
            {
                // The list is replaced only on the first set or when its elements differ in value
                // or order from the current list, so handing in an equal list causes no leg
                // refresh and no notifications.
                if (_nodeInfoList == null ||
                    !_nodeInfoList.SequenceEqual(value))
                {
                    _nodeInfoList = value;
                    // Legs are updated before any notification, so PropertyChanged and
                    // NodeInfoListChanged listeners already see the new labels, angles and
                    // visibility.
                    UpdateLegs();
                    OnPropertyChanged();
                    OnNodeInfoListChanged();
                }
            }
        }

        private void UpdateLegs()
        {
            foreach (var item in LegSelect)
            {
                // Find returns the first node whose LegNum equals this leg's number, so with
                // duplicate leg numbers the later nodes are ignored; no match yields default.
                var NodeInfo = NodeInfoList.Find(
                        (node) => node.LegNum == item.LegNumber);

                // if null = the leg is not to be rendered
                // otherwise add the leg label and degree
                if (NodeInfo == default)
                {
                    // A leg missing from the list is reset rather than left with stale values from
                    // an earlier list.
                    item.LegLabel = string.Empty;
                    item.TransformAngle = 0;
                    item.IsToBeRendered = false;
                }
                else
                {
                    item.LegLabel = NodeInfo.Label;
                    // The TransformAngle setter stores the negated angle and also sets the button
                    // angle; for a DisplayAngle of 90 the stored TransformAngle is -90 and
                    // ButtonTransformAngle is -(360 - 90) = -270.
                    item.TransformAngle = NodeInfo.DisplayAngle;
                    item.IsToBeRendered = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Handle preparing the ViewModel for showing in the view...
        /// </summary>
        /// <param name="e">The event data</param>
        protected override void HandlePrepare(PrepareEventArgs e)
        {
            // Prepare events of any other type leave the current node list untouched.
            if (!(e is JellyfishGraphPrepareEventArgs eEventArgs))
            {
                return;
            }

            NodeInfoList = eEventArgs.NodeInfoList;
        }

        public event EventHandler NodeInfoListChanged;
        protected virtual void OnNodeInfoListChanged()
        {
            NodeInfoListChanged?.Invoke(this, EventArgs.Empty);
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Both controls are registered in one call, keyed by instance; the legs are loaded
            // afterwards as a whole collection.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { this, "Graph" },
                { ZoomVm, "Zoom" }
            });
            assignerScope.Load(LegSelect);
        }

        /// <summary>
        /// Helper method which Readonlyobservablecollection is created...
        /// </summary>
        private static ReadOnlyObservableCollection<TItem> CreateReadOnlyCollection<TItem>(
                int count,
                System.Func<int, TItem> createItem)
        {
            return new ReadOnlyObservableCollection<TItem>(new ObservableCollection<TItem>(
                    Enumerable.Range(1, count)
                    .Select(createItem)));
        }

        #region IDisposable Support
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Dropping the handlers releases this object's references to subscribers; base
                    // disposal still runs through the finally block if this step throws.
                    NodeInfoListChanged = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
