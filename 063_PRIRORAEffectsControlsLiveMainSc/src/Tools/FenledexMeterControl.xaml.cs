using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Tools
{
    /// <summary>
    /// Interaction logic for FenledexMeterControl.xaml
    /// </summary>
    public partial class FenledexMeterControl : UserControl
    {
        public FenledexMeterControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Without an explicit setting, the control reports FX_FENLEDEX_METER, so placing it in markup
        /// with no EffectType still yields a meter type.
        /// </summary>
        public static readonly DependencyProperty EffectTypeProperty = 
            DependencyProperty.Register("EffectType", 
                typeof(NetworkTypes.EffectsRackType), 
                typeof(FenledexMeterControl), 
                new PropertyMetadata(NetworkTypes.EffectsRackType.FX_FENLEDEX_METER));

        /// <summary>
        /// Kept as a plain wrapper with no extra logic, because bindings set the value through the
        /// dependency property and skip this setter.
        /// </summary>
        public NetworkTypes.EffectsRackType EffectType
        {
            get
            {
                return (NetworkTypes.EffectsRackType)GetValue(EffectTypeProperty);
            }
            set
            {
                SetValue(EffectTypeProperty, value);
            }
        }
    }
}
