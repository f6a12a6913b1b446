/*
 * Fader-thumb control whose RealValue and MaxRealValue follow "Value.InputValue" and
 * "Value.Maximum" on its DataContext, with each change of either raising a bubbling routed event
 * so ancestor elements can react without binding to the view model themselves. The constructor
 * installs a default RealAssignerControlViewModel before anything else, so the bindings resolve
 * from the start, and any later DataContext change sets ViewModelInjected. The remaining
 * dependency properties (orientation, text, inversion, scale-up, drag location, vertical placement
 * flags, left/right limit) are only stored with defaults; nothing in this class reads them.
 */
namespace PRIRORA.BrariTor.Views
{
    using System;
    using System.Windows;
    using PRIRORA.BrariTor.Helper;
    using PRIRORA.GUIFramework.Assigner;
    using PRIRORA.UIFramework.Assigner;

    public partial class EQThumb : AssignerControlView
    {
        /// <summary>
        /// The order matters: the default view model is set before InitializeComponent so XAML
        /// bindings see a DataContext immediately, the change handler is attached only afterwards,
        /// and the code bindings are created last with paths relative to whatever DataContext is
        /// current.
        /// </summary>
        public EQThumb()
        {
            // Because this is a local value, a parent's DataContext does not flow into the
            // control; only an explicit assignment on the control replaces this default.
            this.DataContext = new RealAssignerControlViewModel();

            this.InitializeComponent();

            // Subscribing after the initial assignment keeps the default view model from counting
            // as injected, so ViewModelInjected becomes true only when another DataContext is
            // assigned later.
            this.DataContextChanged += this.EQThumb_DataContextChanged;

            // RealValueProperty and MaxRealValueProperty use plain PropertyMetadata, so these
            // bindings default to one way: the control never writes back to the view model, and
            // setting either property locally replaces the binding.
            this.SetBinding(EQThumb.MaxRealValueProperty, "Value.Maximum");
            // If "Value" or "InputValue" cannot be resolved on the current DataContext, RealValue
            // keeps its default of Double.NaN, which callers can use to tell "no value yet" apart
            // from a real zero.
            this.SetBinding(EQThumb.RealValueProperty, "Value.InputValue");
        }
        #region DataContextChanged

        private void EQThumb_DataContextChanged(
            object sender,
            DependencyPropertyChangedEventArgs e)
        {
            // Fires for every DataContext change after construction, and the flag is never cleared
            // here, so once a view model has been injected it stays true even if the DataContext
            // is set again.
            this.ViewModelInjected = true;
        }

        #endregion
        #region DependancyProperties

        /// <summary>
        /// A thumb that sets nothing is horizontal.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty
            = DependencyProperty.Register(
            "Orientation", typeof(ControlOrientation),
            typeof(EQThumb),
            new PropertyMetadata(ControlOrientation.Horizontal));

        /// <summary>
        /// Text to display above fader
        /// </summary>
        public static readonly DependencyProperty ThumbTextProperty
            = DependencyProperty.Register(
            "ThumbText", typeof(String),
            typeof(EQThumb));

        /// <summary>
        /// Value is inverted
        /// </summary>
        public static readonly DependencyProperty InversedProperty
        = DependencyProperty.Register(
            "Inversed", typeof(bool),
            typeof(EQThumb),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Value is scaled up
        /// </summary>
        public static readonly DependencyProperty ScaleUpProperty
        = DependencyProperty.Register(
            "ScaleUp", typeof(bool),
            typeof(EQThumb),
            new FrameworkPropertyMetadata(false));
        #endregion
        #region Properties

        /// <summary>
        /// Gets or sets the EQThumb orientation.
        /// May have following values:
        /// Vertical
        /// Horizontal
        /// </summary>
        public ControlOrientation Orientation
        {
            get
            {
                return (ControlOrientation)this.GetValue(OrientationProperty);
            }
            set
            {
                this.SetValue(OrientationProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets a Text to display above Thumb
        /// </summary>
        public String ThumbText
        {
            get
            {
                return (String)this.GetValue(ThumbTextProperty);
            }
            set
            {
                this.SetValue(ThumbTextProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the value inversion
        /// </summary>
        public bool Inversed
        {
            get
            {
                return (bool)this.GetValue(InversedProperty);
            }
            set
            {
                this.SetValue(InversedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets whether the value is scaled up
        /// </summary>
        public bool ScaleUp
        {
            get
            {
                return (bool)this.GetValue(ScaleUpProperty);
            }
            set
            {
                this.SetValue(ScaleUpProperty, value);
            }
        }
        #endregion
        #region RealValueProperty

        /// <summary>
        /// The change callback runs only when the stored value actually changes, so a binding that
        /// delivers the same InputValue twice raises RealValueChanged once.
        /// </summary>
        public static readonly DependencyProperty RealValueProperty
          = DependencyProperty.Register(
          "RealValue", typeof(double),
          typeof(EQThumb),
          new PropertyMetadata(Double.NaN, OnRealValuePropertyChanged));

        /// <summary>
        /// Path of a value update: the view model changes InputValue, the binding calls SetValue,
        /// this callback runs, and RealValueChanged bubbles from the thumb up through its
        /// ancestors.
        /// </summary>
        private static void OnRealValuePropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((EQThumb)d).RaiseRealValueChangedEvent();
        }

        /// <summary>
        /// Minimum and Maximum of Thumb value will be ignored
        /// default: Double.NaN
        /// </summary>
        public double RealValue
        {
            get
            {
                return (double)this.GetValue(RealValueProperty);
            }
            set
            {
                this.SetValue(RealValueProperty, value);
            }
        }

        public event RoutedEventHandler RealValueChanged
        {
            add
            {
                this.AddHandler(RealValueChangedEvent, value);
            }
            remove
            {
                this.RemoveHandler(RealValueChangedEvent, value);
            }
        }

        /// <summary>
        /// Bubbling lets a container holding several thumbs listen once and tell them apart through
        /// the event's Source.
        /// </summary>
        public static readonly RoutedEvent RealValueChangedEvent =
            EventManager.RegisterRoutedEvent(
              "RealValueChanged",
              RoutingStrategy.Bubble,
              typeof(RoutedEventHandler), typeof(EQThumb));

        private void RaiseRealValueChangedEvent()
        {
            // The args carry no old or new value, so handlers read RealValue from the EQThumb
            // given as Source.
            this.RaiseEvent(new RoutedEventArgs(RealValueChangedEvent) { Source = this });
        }

        #endregion

        #region MaxRealValueProperty

        public event RoutedEventHandler MaxRealValueChanged
        {
            add
            {
                this.AddHandler(MaxRealValueChangedEvent, value);
            }
            remove
            {
                this.RemoveHandler(MaxRealValueChangedEvent, value);
            }
        }

        public static readonly RoutedEvent MaxRealValueChangedEvent =
            EventManager.RegisterRoutedEvent(
              "MaxRealValueChanged",
              RoutingStrategy.Bubble,
              typeof(RoutedEventHandler), typeof(EQThumb));

        private void RaiseMaxRealValueChangedEvent()
        {
            this.RaiseEvent(new RoutedEventArgs(MaxRealValueChangedEvent) { Source = this });
        }

        #endregion
        #region MaxRealValue

        /// <summary>
        /// With only a callback given, the default is 0.0 and the callback does not run for it; the
        /// first MaxRealValueChanged comes when the binding delivers a Maximum other than 0, and a
        /// Maximum of exactly 0 never raises it.
        /// </summary>
        public static readonly DependencyProperty MaxRealValueProperty
            = DependencyProperty.Register(
            "MaxRealValue", typeof(double),
            typeof(EQThumb),
              new PropertyMetadata(OnMaxRealValuePropertyChanged));

        /// <summary>
        /// Same pattern as the real value: a changed Maximum reaches this callback through the
        /// binding and is turned into the bubbling MaxRealValueChanged event.
        /// </summary>
        private static void OnMaxRealValuePropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((EQThumb)d).RaiseMaxRealValueChangedEvent();
        }

        /// <summary>
        /// Maximum of the real value
        /// default: 0
        /// </summary>
        public double MaxRealValue
        {
            get
            {
                return (double)this.GetValue(MaxRealValueProperty);
            }
            set
            {
                this.SetValue(MaxRealValueProperty, value);
            }
        }

        #endregion

        #region DragLocationProperty

        /// <summary>
        /// Location of thumb on drag
        /// </summary>
        public static readonly DependencyProperty DragLocationProperty
            = DependencyProperty.Register(
            "DragLocation", typeof(Point),
            typeof(EQThumb),
            new FrameworkPropertyMetadata(new Point(0, 0)));

        /// <summary>
        /// Location of Thumb on drag
        /// default: (0, 0)
        /// </summary>
        public Point DragLocation
        {
            get
            {
                return (Point)this.GetValue(DragLocationProperty);
            }
            set
            {
                this.SetValue(DragLocationProperty, value);
            }
        }
        #endregion

        #region VCenterProperty

        public static readonly DependencyProperty VCenterProperty
            = DependencyProperty.Register(
            "VCenter", typeof(bool),
            typeof(EQThumb),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Location is Center
        /// default: false
        /// </summary>
        public bool VCenter
        {
            get
            {
                return (bool)this.GetValue(VCenterProperty);
            }
            set
            {
                this.SetValue(VCenterProperty, value);
            }
        }
        #endregion

        #region VBottomProperty

        public static readonly DependencyProperty VBottomProperty
            = DependencyProperty.Register(
            "VBottom", typeof(bool),
            typeof(EQThumb),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Location is vBottom
        /// default: false
        /// </summary>
        public bool VBottom
        {
            get
            {
                return (bool)this.GetValue(VBottomProperty);
            }
            set
            {
                this.SetValue(VBottomProperty, value);
            }
        }
        #endregion

        #region LeftRightLimitProperty

        /// <summary>
        /// BindsTwoWayByDefault is set only on this property, so a binding to LeftRightLimit
        /// without an explicit Mode writes changes made on the control back to its source, while
        /// the other properties' bindings stay one way unless told otherwise.
        /// </summary>
        public static readonly DependencyProperty LeftRightLimitProperty
            = DependencyProperty.Register(
            "LeftRightLimit", typeof(double), typeof(EQThumb),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Location Limits for Left and Right
        /// default: 0
        /// </summary>
        public double LeftRightLimit
        {
            get
            {
                return (double)this.GetValue(LeftRightLimitProperty);
            }
            set
            {
                this.SetValue(LeftRightLimitProperty, value);
            }
        }
        #endregion
    }
}
