using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// The EQ response graph that its function displays: the EQ's biquads, sample rate and whether it
    /// is in circuit, from which the graph's calculator computes the curve.
    /// </summary>
    public class EQGraphViewModel : AssignerControlViewModel
    {
        private EQGraphValueEventArgs eqGraphParams;
        private int plotPoints;

        /// <summary>Null until the function displays the graph's parameters.</summary>
        public EQGraphValueEventArgs EQGraphParams
        {
            get { return eqGraphParams; }
            private set
            {
                eqGraphParams = value;
                OnPropertyChanged(nameof(EQGraphParams));
                EQGraphParamsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler EQGraphParamsChanged;

        /// <summary>The number of points the curve is plotted with.</summary>
        public int PlotPoints
        {
            get { return plotPoints; }
            set
            {
                plotPoints = value;
                OnPropertyChanged(nameof(PlotPoints));
            }
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is EQGraphValueEventArgs graphParams)
                EQGraphParams = graphParams;
        }
    }
}
