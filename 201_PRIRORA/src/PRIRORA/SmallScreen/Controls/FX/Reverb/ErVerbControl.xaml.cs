/*
 * Code-behind for a WPF user control that loads its XAML layout and registers two dependency
 * properties, EffectType and HasErTypeSelector, which a host can set, style or bind.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.FrontPanel.Shared.Fx.ErVerb;
using PRIRORA.NetworkTypes;

namespace PRIRORA.SmallScreen.Controls.FX.Reverb
{
    /// <summary>
    /// Interaction logic for ErVerbControl.xaml
    /// </summary>
    public partial class ErVerbControl : UserControl
    {
        public ErVerbControl()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Registered on ErVerbControl and defaults to EffectsRackType.VerbEr when nothing sets or
        /// binds it.
        /// </summary>
        public static readonly DependencyProperty EffectTypeProperty =
            DependencyProperty.Register(
                nameof(EffectType),
                typeof(EffectsRackType),
                typeof(ErVerbControl),
                new PropertyMetadata(EffectsRackType.VerbEr)
            );


        /// <summary>
        /// Defaults to false, so an instance that never sets it reads false.
        /// </summary>
        public static readonly DependencyProperty HasErTypeSelectorProperty =
            DependencyProperty.Register(
                nameof(HasErTypeSelector),
                typeof(bool),
                typeof(ErVerbControl),
                new PropertyMetadata(false)
            );

        /// <summary>
        /// A plain wrapper over the dependency property; bindings and styles call GetValue and
        /// SetValue directly, so logic added to these accessors would be skipped.
        /// </summary>
        public EffectsRackType EffectType
        {
            get => (EffectsRackType)GetValue(EffectTypeProperty);
            set => SetValue(EffectTypeProperty, value);
        }

        public bool HasErTypeSelector
        {
            get => (bool)GetValue(HasErTypeSelectorProperty);
            set => SetValue(HasErTypeSelectorProperty, value);
        }
    }
}
