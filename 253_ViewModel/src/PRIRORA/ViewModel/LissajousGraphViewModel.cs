/*
 * Holds the view state for a Lissajous graph: which meter data to plot, axis labels and a zoom
 * control. HandlePrepare copies the first meter entry, the point count per meter packet and both
 * axis labels from a Lissajous prepare event. Each property raises PropertyChanged only when its
 * value actually changes. LoadInScope binds the graph and its zoom control to the "Graph" and
 * "Zoom" assigner controls.
 */
namespace PRIRORA.ViewModel
{
    using System;

    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework.Assigner;

    public class LissajousGraphViewModel : AssignerControlViewModel, ILoadsInAssignerScope
    {
        private LissajousGraphConfigStruct m_graphConfig;

        private string m_xLabel;

        private string m_yLabel;

        /// <summary>
        /// Groups the first meter entry and the number of points per meter packet, so a change to
        /// either field shows up as a single GraphConfig change.
        /// </summary>
        public struct LissajousGraphConfigStruct
        {
            public MeterEntry m_firstMeter;

            public int m_numPointsPerMeterPacket;
        }

        public LissajousGraphViewModel()
        {
            this.AddChildren(this.ZoomVm = new RealAssignerControlViewModel());
        }

        public RealAssignerControlViewModel ZoomVm { get; private set; }

        public LissajousGraphConfigStruct GraphConfig 
        {
            get
            {
                return this.m_graphConfig;
            }

            set
            {
                // The struct uses its default Equals, which compares field by field, so a prepare
                // event that repeats the same meter and point count raises no PropertyChanged.
                if (!this.m_graphConfig.Equals(value))
                {
                    this.m_graphConfig = value;
                    this.OnPropertyChanged("GraphConfig");
                }
            }
        }

        public string XLabel
        {
            get
            {
                return this.m_xLabel;
            }

            set
            {
                if (this.m_xLabel != value)
                {
                    this.m_xLabel = value;
                    this.OnPropertyChanged("XLabel");
                }
            }
        }

        public string YLabel
        {
            get
            {
                return this.m_yLabel;
            }

            set
            {
                if (this.m_yLabel != value)
                {
                    this.m_yLabel = value;
                    this.OnPropertyChanged("YLabel");
                }
            }
        }

        /// <summary>
        /// Only LissajousGraphPrepareEventArgs is handled; other prepare events leave the
        /// configuration and labels as they were.
        /// </summary>
        protected override void HandlePrepare(PrepareEventArgs e)
        {
            var lissajousGraphPrepareEventArgs = e as LissajousGraphPrepareEventArgs;
            if (lissajousGraphPrepareEventArgs == null)
            {
                return;
            }

            this.GraphConfig = new LissajousGraphConfigStruct
                                   {
                                       m_firstMeter = lissajousGraphPrepareEventArgs.FirstGraphMeterEntry,
                                       m_numPointsPerMeterPacket = lissajousGraphPrepareEventArgs.NumGraphPoints
                                   };
            this.XLabel = lissajousGraphPrepareEventArgs.XLabel;
            this.YLabel = lissajousGraphPrepareEventArgs.YLabel;
        }

        /// <summary>
        /// The control names "Graph" and "Zoom" must match the names that the assigner scope
        /// resolves.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControl(this, "Graph");
            assignerScope.BuildAssignerControl(this.ZoomVm, "Zoom");
        }
    }
}
