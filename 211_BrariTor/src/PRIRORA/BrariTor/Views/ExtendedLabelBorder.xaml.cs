/*
 * A WPF control, shown in a bordered box, with four string dependency properties that bind two-way
 * by default and start as empty strings. A change to Value1Text or Value2Text recomputes
 * FullLowerText, which takes Value1Text when it has non-whitespace content and Value2Text
 * otherwise. The constructor assigns a new RealAssignerControlViewModel as DataContext before the
 * XAML content loads.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// takes text, etc., and displays it in a bordered box.
    /// </summary>
    public partial class ExtendedLabelBorder : AssignerControlView
    {
        public static readonly DependencyProperty NameTextProperty =
            DependencyProperty.Register("NameText", typeof(string), typeof(ExtendedLabelBorder),
                new FrameworkPropertyMetadata(
                    "",
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnNameTextPropertyChanged));

        /// <summary>
        /// Intentionally empty, so a NameText change only updates the stored value.
        /// </summary>
        private static void OnNameTextPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
        }

        public string NameText
        {
            get { return (string)GetValue(NameTextProperty); }
            set { SetValue(NameTextProperty, value); }
        }


        public static readonly DependencyProperty Value1TextProperty =
            DependencyProperty.Register("Value1Text", typeof(string), typeof(ExtendedLabelBorder),
                new FrameworkPropertyMetadata(
                    "",
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValue1TextPropertyChanged));

        /// <summary>
        /// The cast holds because the property is registered with ExtendedLabelBorder as owner, so
        /// the callback receives instances of this control.
        /// </summary>
        private static void OnValue1TextPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((ExtendedLabelBorder)source).ProcessVector();
        }

        public string Value1Text
        {
            get { return (string)GetValue(Value1TextProperty); }
            set { SetValue(Value1TextProperty, value); }
        }
        
        public static readonly DependencyProperty Value2TextProperty =
            DependencyProperty.Register("Value2Text", typeof(string), typeof(ExtendedLabelBorder),
                new FrameworkPropertyMetadata(
                    "",
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValue2TextPropertyChanged));

        /// <summary>
        /// Same recomputation as for Value1Text, so either input changing keeps FullLowerText
        /// current.
        /// </summary>
        private static void OnValue2TextPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((ExtendedLabelBorder)source).ProcessVector();
        }

        public string Value2Text
        {
            get { return (string)GetValue(Value2TextProperty); }
            set { SetValue(Value2TextProperty, value); }
        }

        /// <summary>
        /// A derived output: a value written here directly is replaced the next time Value1Text or
        /// Value2Text changes, and the two-way default pushes the result back to a bound source.
        /// </summary>
        public static readonly DependencyProperty FullLowerTextProperty =
            DependencyProperty.Register("FullLowerText", typeof(string), typeof(ExtendedLabelBorder),
                new FrameworkPropertyMetadata(
                    "",
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnFullLowerTextPropertyChanged));

        private static void OnFullLowerTextPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
        }

        public string FullLowerText
        {
            get { return (string)GetValue(FullLowerTextProperty); }
            set { SetValue(FullLowerTextProperty, value); }
        }

        private void ProcessVector()
        {
            // Value1Text "  " with Value2Text "abc" gives "abc", while "x" with "abc" gives "x".
            // Defaults raise no change callback, so FullLowerText stays "" until an input changes.
            FullLowerText = string.IsNullOrWhiteSpace(Value1Text) ? Value2Text : Value1Text;
        }

        public ExtendedLabelBorder()
        {
            // Setting DataContext before InitializeComponent means the view model is already in
            // place when the XAML content loads.
            DataContext = new RealAssignerControlViewModel();

            InitializeComponent();
        }
    }
}
