/*
 * Lets XAML set a meter display type on the marker. Whenever that type changes, the marker builds
 * a MeterScaleLaw over the fixed 0–10 control range and hands it to the
 * RealAssignerControlViewModel in its DataContext. If the DataContext is not that view model, the
 * callback does nothing, and it does not rerun when the DataContext changes later.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Infrastructure.Assigner;
using PRIRORA.TalbeVik.Laws;


namespace PRIRORA.BrariTor.Views
{
    public partial class MeterReferenceMarker
    {
        public static readonly DependencyProperty MeterTypeValueProperty =
            DependencyProperty.Register("MeterType", typeof(MeterDisplayType), typeof(MeterReferenceMarker),
                new PropertyMetadata(OnMeterTypeValueChanged));

        /// <summary>
        /// Shared with MeterReferenceMarkerMarginConverter, which maps values in this range to
        /// margins.
        /// </summary>
        public const double MinControlPos = 0.0;
        public const double MaxControlPos = 10.0;

        public MeterReferenceMarker()
        {
            InitializeComponent();
        }

        public MeterDisplayType MeterType
        {
            get { return (MeterDisplayType)GetValue(MeterTypeValueProperty); }
            set { SetValue(MeterTypeValueProperty, value); }
        }

        private static void OnMeterTypeValueChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var control = source as MeterReferenceMarker;
            if (control == null) return;

            var viewModel = control.DataContext as RealAssignerControlViewModel;
            if (viewModel == null) return;

            viewModel.SetPreferredLaw(new MeterScaleLaw(control.MeterType, MinControlPos, MaxControlPos));
        }
    }
}
