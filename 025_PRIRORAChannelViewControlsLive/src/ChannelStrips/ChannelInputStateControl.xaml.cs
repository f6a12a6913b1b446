/*
 * User control with two flags about dual controls: HasDualControls is a dependency property that
 * can be bound and styled, while DualControlsHaveCommonLegend is a plain field-backed property.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    /// <summary>
    /// Interaction logic for ChannelInputStateControl.xaml
    /// </summary>
    public partial class ChannelInputStateControl : UserControl
    {
        /// <summary>
        /// Registered in the static constructor with a default of false.
        /// </summary>
        static public readonly DependencyProperty HasDualControlsProperty;
        /// <summary>
        /// Plain CLR backing field; because it is not a dependency property it cannot be the target
        /// of a binding and raises no change notification.
        /// </summary>
        private bool m_dualControlsHaveCommonLegend;

        static ChannelInputStateControl()
        {
            HasDualControlsProperty = DependencyProperty.Register("HasDualControls", typeof(bool), typeof(ChannelInputStateControl), 
                new UIPropertyMetadata(false));
        }
        public ChannelInputStateControl()
        {
            InitializeComponent();
        }

        public bool HasDualControls
        {
            get
            {
                return (bool)GetValue(HasDualControlsProperty);
            }
            set
            {
                SetValue(HasDualControlsProperty, value);
            }
        }

        public bool DualControlsHaveCommonLegend
        {
            get
            {
                return m_dualControlsHaveCommonLegend;
            }
            set
            {
                m_dualControlsHaveCommonLegend = value;
            }
        }
    }
}
