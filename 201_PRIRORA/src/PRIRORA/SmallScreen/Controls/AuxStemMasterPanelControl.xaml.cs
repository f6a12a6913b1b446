/*
 * Code-behind for a panel control that exposes bool and string dependency properties for XAML
 * binding and forwards presses to its ColourEnabled element. Only IsGainSelected and
 * SelectedChannelType register change callbacks, which re-raise the change through
 * INotifyPropertyChanged so PropertyChanged subscribers hear of it as well as bindings. The three
 * centring flags raise no such event. Releasing the left mouse button or a touch on the border
 * both call ColourEnabled.Press, so either input gives the same press.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace PRIRORA.SmallScreen.Controls
{
    /// <summary>
    /// Interaction logic for AuxStemMasterPanelControl.xaml
    /// </summary>
    public partial class AuxStemMasterPanelControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Compile-time constant of 2, so code compiled against it embeds the value rather than
        /// reading it at run time.
        /// </summary>
        public const double EffectiveValueMarkWidth = 2;

        public AuxStemMasterPanelControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered with default false and no change callback, so changes reach WPF bindings but
        /// never PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty IsCenteredProperty = DependencyProperty.Register("IsCentered",
                                                                                                   typeof (bool),
                                                                                                   typeof (
                                                                                                       AuxStemMasterPanelControl
                                                                                                       ),
                                                                                                   new PropertyMetadata(
                                                                                                       false));

        public static readonly DependencyProperty IsCentreSpreadingProperty =
            DependencyProperty.Register("IsCentreSpreading", typeof (bool), typeof (AuxStemMasterPanelControl),
                                        new PropertyMetadata(false));

        public static readonly DependencyProperty IsCentreSpreadingAbsoluteProperty =
            DependencyProperty.Register("IsCentreSpreadingAbsolute", typeof (bool), typeof (AuxStemMasterPanelControl),
                                        new PropertyMetadata(false));

        /// <summary>
        /// CLR wrapper over the dependency property; WPF bindings and styles call SetValue
        /// directly, so logic added to this setter would be skipped for values set from XAML.
        /// </summary>
        public bool IsCentered
        {
            get { return (bool) GetValue(IsCenteredProperty); }
            set { SetValue(IsCenteredProperty, value); }
        }

        public bool IsCentreSpreading
        {
            get { return (bool) GetValue(IsCentreSpreadingProperty); }
            set { SetValue(IsCentreSpreadingProperty, value); }
        }

        public bool IsCentreSpreadingAbsolute
        {
            get { return (bool) GetValue(IsCentreSpreadingAbsoluteProperty); }
            set { SetValue(IsCentreSpreadingAbsoluteProperty, value); }
        }

        /// <summary>
        /// Default false; the callback runs only when the effective value actually changes, so
        /// setting the same value again raises no PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty IsGainSelectedProperty =
            DependencyProperty.Register("IsGainSelected", typeof (bool), typeof (AuxStemMasterPanelControl),
                                        new PropertyMetadata(false, OnIsGainSelectedPropertyChanged));

        /// <summary>
        /// Static callback shared by all instances; it casts the sender back to this control and
        /// passes the property name explicitly, because CallerMemberName would otherwise supply
        /// this method's own name.
        /// </summary>
        private static void OnIsGainSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var analogControl = d as AuxStemMasterPanelControl;
            if (analogControl != null)
            {
                analogControl.OnPropertyChanged("IsGainSelected");
            }
        }

        public bool IsGainSelected
        {
            get { return (bool) GetValue(IsGainSelectedProperty); }
            set { SetValue(IsGainSelectedProperty, value); }
        }

        /// <summary>
        /// Defaults to string.Empty rather than null, so a freshly created control returns an empty
        /// string.
        /// </summary>
        public static readonly DependencyProperty SelectedChannelTypeProperty =
            DependencyProperty.Register("SelectedChannelType", typeof (string), typeof (AuxStemMasterPanelControl),
                                        new PropertyMetadata(string.Empty, OnSelectedChannelTypeChangedCallback));

        /// <summary>
        /// Same pattern as the gain callback: the explicit name is needed so PropertyChanged
        /// reports SelectedChannelType rather than this method's name.
        /// </summary>
        private static void OnSelectedChannelTypeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var analogControl = d as AuxStemMasterPanelControl;
            if (analogControl != null)
            {
                analogControl.OnPropertyChanged("SelectedChannelType");
            }
        }

        public string SelectedChannelType
        {
            get
            {
                return (string) GetValue(SelectedChannelTypeProperty);
            }
            set
            {
                SetValue(SelectedChannelTypeProperty, value);
            }
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ColourEnabled.Press();
        }

        /// <summary>
        /// Touch release does the same as mouse release, so mouse and touch input behave alike.
        /// </summary>
        private void Border_TouchUp(object sender, TouchEventArgs e)
        {
            ColourEnabled.Press();
        }

        #region Property Changed Event Bits

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is copied to a local before the null check so a handler removed on another
        /// thread between check and call cannot cause a null invocation; with no subscribers
        /// nothing is raised.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
