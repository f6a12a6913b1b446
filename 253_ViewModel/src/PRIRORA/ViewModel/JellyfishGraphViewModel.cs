/*
 * Holds the view state for a jellyfish graph with a fixed set of eight legs and a zoom control.
 * Node information comes in through HandlePrepare and is stored in NodeInfoList. Each new list is
 * matched against the legs by leg number to set each leg's label and angle and whether it is
 * drawn. LoadInScope binds the graph and the zoom control to named assigner controls and then
 * loads each leg view model into the same scope.
 */
namespace PRIRORA.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.ViewModel.Effects.Tools.PhaseScope;

    public class JellyfishGraphViewModel : AssignerControlViewModel, ILoadsInAssignerScope
    {
        public const int NumberOfLegs = 8;

        private List<JellyfishGraphPrepareEventArgs.NodeInfo> m_nodeInfoList;

        public JellyfishGraphViewModel()
        {
            this.AddChildren(this.ZoomVm = new RealAssignerControlViewModel());

            const int numberOfLegs = NumberOfLegs;
            // Enumerable.Range(1, 8) feeds 1 to 8 into the factory, so the legs are numbered 0 to
            // 7, matching the LegNum values looked up in UpdateLabel.
            this.LegSelect = DeployTemplate(numberOfLegs, legNumber => new LegSelectVm { LegNumber = legNumber - 1 });

            this.AddChildren(this.LegSelect);
        }

        public RealAssignerControlViewModel ZoomVm { get; private set; }
        
        public ReadOnlyObservableCollection<LegSelectVm> LegSelect { get; private set; }

        public List<JellyfishGraphPrepareEventArgs.NodeInfo> NodeInfoList
        {
            get
            {
                return this.m_nodeInfoList;
            }

            set
            {
                // The first list is always accepted, because there is nothing to compare it with.
                // After that, a list equal element by element to the current one is ignored and
                // raises no notifications.
                if (this.m_nodeInfoList != null && this.m_nodeInfoList.SequenceEqual(value))
                {
                    return;
                }

                this.m_nodeInfoList = value;
                // The legs are updated before PropertyChanged and NodeInfoListChanged are raised,
                // so listeners see legs that already match the new list.
                this.UpdateLabel();
                this.OnPropertyChanged("NodeInfoList");
                this.NodeInfoListChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler NodeInfoListChanged;

        private void UpdateLabel()
        {
            foreach (var legSelect in this.LegSelect)
            {
                // If several nodes share a leg number, Find returns the first one.
                var nodeInfo = this.NodeInfoList.Find(nodeInfo1 => nodeInfo1.LegNum == legSelect.LegNumber);
                // A leg with no matching node is hidden and reset to an empty label and a zero
                // angle, so legs from an earlier list do not linger.
                if (nodeInfo == null)
                {
                    legSelect.LegLabel = string.Empty;
                    legSelect.TransformAngle = 0;
                    legSelect.IsToBeRendered = false;
                }
                else
                {
                    legSelect.LegLabel = nodeInfo.Label;
                    legSelect.TransformAngle = nodeInfo.DisplayAngle;
                    legSelect.IsToBeRendered = true;
                }
            }
        }

        protected override void HandlePrepare(PrepareEventArgs e)
        {
            var jellyfishGraphPrepareEventArgs = e as JellyfishGraphPrepareEventArgs;
            if (jellyfishGraphPrepareEventArgs == null)
            {
                return;
            }

            this.NodeInfoList = jellyfishGraphPrepareEventArgs.NodeInfoList;
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                                    {
                                                        { this, "Graph" },
                                                        { ZoomVm, "Zoom" }
                                                    });

            // Each leg view model in LegSelect is loaded into the same scope after the graph and
            // zoom controls are bound.
            assignerScope.Load(this.LegSelect);
        }

        private static ReadOnlyObservableCollection<T> DeployTemplate<T>(int numberOfLegs, Func<int, T> factory)
        {
            return new ReadOnlyObservableCollection<T>(new ObservableCollection<T>(Enumerable.Range(1, numberOfLegs).Select(factory)));
        }
    }
}
