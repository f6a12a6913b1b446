using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Tools.PhaseScope
{
    /// <summary>
    /// X/Y trace graph; its config names the first meter entry and how many points each meter
    /// packet holds.
    /// </summary>
    public class LissajousGraphViewModel : AssignerControlViewModel, ILoadsInAssignerScope
    {
        private RealAssignerControlViewModel _zoomVm;
        private string _xLabel;
        private string _yLabel;
        private LissajousGraphConfigStruct _graphConfig;

        public LissajousGraphViewModel() : base()
        {
            AddChildren(ZoomVm = new RealAssignerControlViewModel());
        }

        #region Properties

        /// <summary>
        /// Gets or sets the ZoomViewModel
        /// </summary>
        public RealAssignerControlViewModel ZoomVm
        {
            get => _zoomVm;
            private set => _zoomVm = value;
        }

        /// <summary>
        /// Gets or sets the GraphConfig containing all configuration for the graph
        /// </summary>
        public LissajousGraphConfigStruct GraphConfig
        {
            get => _graphConfig;
            set
            {
                // Struct equality compares fields, so an unchanged config raises no property
                // change.
                if (!_graphConfig.Equals(value))
                {
                    _graphConfig = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the x meter label
        /// </summary>
        public string XLabel
        {
            get => _xLabel;
            set
            {
                if (_xLabel != value)
                {
                    _xLabel = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the y meter label
        /// </summary>
        public string YLabel
        {
            get => _yLabel;
            set
            {
                if (_yLabel != value)
                {
                    _yLabel = value;
                    OnPropertyChanged();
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
            // Prepare arguments of any other type leave config and labels untouched.
            if (!(e is LissajousGraphPrepareEventArgs eEventArgs))
            {
                return;
            }

            // The whole struct is replaced at once, so listeners never see a mix of old and new
            // fields.
            GraphConfig = new LissajousGraphConfigStruct
            {
                m_firstMeter = eEventArgs.FirstGraphMeterEntry,
                m_numPointsPerMeterPacket = eEventArgs.NumGraphPoints
            };

            XLabel = eEventArgs.XLabel;
            YLabel = eEventArgs.YLabel;
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Both names are fixed and must match the ones the scope expects.
            assignerScope.BuildAssignerControl(this, "Graph");
            assignerScope.BuildAssignerControl(ZoomVm, "Zoom");
        }

        /// <summary>
        /// Represents the configuration for the lissajous graph
        /// </summary>
        public struct LissajousGraphConfigStruct
        {
            public MeterEntry m_firstMeter;
            public int m_numPointsPerMeterPacket;
        }
    }
}
