using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PRIRORA.DisplayUtils;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    /// <summary>
    /// The base of the meter views: the meter's bars (SingleMeterBars), its orientation and whether
    /// it is metering (MeterIn), bound to the properties of the same names of the data context (the
    /// meter's view model) whenever that changes; a derived view redraws in the matching
    /// On...PropertyChanged.
    /// </summary>
    public class MeterView : UserControl
    {
        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register("SingleMeterBars", typeof(List<MeterFormatConverter.SingleMeterBarInfo>), typeof(MeterView),
                new PropertyMetadata(null, (d, e) => ((MeterView)d).OnSingleMeterBarsPropertyChanged()));

        public static readonly DependencyProperty MeterOrientationProperty =
            DependencyProperty.Register("MeterOrientation", typeof(Orientation), typeof(MeterView),
                new PropertyMetadata(Orientation.Vertical, (d, e) => ((MeterView)d).OnMeterOrientationPropertyChanged()));

        public static readonly DependencyProperty MeterInProperty =
            DependencyProperty.Register("MeterIn", typeof(bool), typeof(MeterView),
                new PropertyMetadata(true, (d, e) => ((MeterView)d).OnMeterInPropertyChanged()));

        public MeterView()
        {
            DataContextChanged += OnDataContextChanged;
        }

        public List<MeterFormatConverter.SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<MeterFormatConverter.SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        public Orientation MeterOrientation
        {
            get { return (Orientation)GetValue(MeterOrientationProperty); }
            set { SetValue(MeterOrientationProperty, value); }
        }

        public bool MeterIn
        {
            get { return (bool)GetValue(MeterInProperty); }
            set { SetValue(MeterInProperty, value); }
        }

        protected virtual void OnSingleMeterBarsPropertyChanged()
        {
        }

        protected virtual void OnMeterOrientationPropertyChanged()
        {
        }

        protected virtual void OnMeterInPropertyChanged()
        {
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A new context (e.g. the meter moved to another channel) takes its values anew.
            SetBinding(SingleMeterBarsProperty, new Binding("SingleMeterBars"));
            SetBinding(MeterOrientationProperty, new Binding("MeterOrientation"));
            SetBinding(MeterInProperty, new Binding("MeterIn"));
        }
    }
}
