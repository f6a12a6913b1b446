/*
 * Code-behind for a meter whose MeterBarStyle property defaults to the application resource keyed
 * by the BroadcastCompressorMeterBar type.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public partial class BroadcastCompressorMeter
    {
        public BroadcastCompressorMeter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The default is looked up once, when the property is registered, and is null if no such
        /// resource is found; later resource changes don't update it.
        /// </summary>
        public static readonly DependencyProperty MeterBarStyleProperty = DependencyProperty.Register(
            "MeterBarStyle", typeof(Style), typeof(BroadcastCompressorMeter), new PropertyMetadata(Application.Current.TryFindResource(typeof(BroadcastCompressorMeterBar))));

        public Style MeterBarStyle
        {
            get { return (Style)GetValue(MeterBarStyleProperty); }
            set { SetValue(MeterBarStyleProperty, value); }
        }
    }
}
