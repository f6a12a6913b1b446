/*
 * Keeps the view model's preferred control law in line with the displayed meter type. Each change
 * of MeterType builds a DialogOptionsRegistryTree from the new type and the fixed 0 to 10 control
 * range. It hands that to the RealAssignerControlViewModel in DataContext. The law is set only
 * when MeterType changes, so DataContext must already hold that view model at that moment.
 */
using System.Windows;
using PRIRORA.MeterSlotsLib;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.DisplayUtils.Laws;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace FrontPanel.Shared {
    public partial class TeltanexSettingsRegistryTree : AssignerControlView
    {
        /// <summary>
        /// This 0 to 10 range equals the default Minimum and Maximum of FileCollectionRegistryTree.
        /// </summary>
        public const double MinControlPos = 0d;
        public const double MaxControlPos = 10d;

        public static readonly DependencyProperty MeterTypeValueProperty = DependencyProperty.Register(
            "MeterType", typeof (MeterDisplayType), typeof (TeltanexSettingsRegistryTree),
            new PropertyMetadata(OnMeterTypeValueChanged));

        public MeterDisplayType MeterType {
            get {
                return (MeterDisplayType)GetValue(MeterTypeValueProperty);
            }
            set {
                SetValue(MeterTypeValueProperty, value);
            }
        }

        public TeltanexSettingsRegistryTree()
        {
            InitializeComponent();
        }

        private static void OnMeterTypeValueChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var control = source as TeltanexSettingsRegistryTree;
            if (control == null)
            {
                return;
            }
            var controlViewModel = control.DataContext as RealAssignerControlViewModel;
            if (controlViewModel == null)
            {
                return;
            }
            controlViewModel.SetPreferredLaw(new DialogOptionsRegistryTree(control.MeterType, MinControlPos, MaxControlPos));
            
        }
    }
}
