/*
 * Progress bar view whose ContentTemplate is chosen from four boolean dependency properties. Each
 * property's change callback calls CleanAspect, which looks up a named DataTemplate resource for
 * the first flag that is set. When several flags are true, only the highest-priority one counts.
 * The constructor only builds the XAML, so the template is chosen here only after one of the flags
 * changes.
 */
using System.Windows;
using PRIRORA.UtilsLib;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for ColorProgressBar.xaml
    /// </summary>
    public partial class ColorProgressBar : RealValueView
    {
        public ColorProgressBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to false; WPF runs the callback only when the effective value changes, so
        /// setting false on a fresh control does not pick a template.
        /// </summary>
        public static readonly DependencyProperty IsReverseProperty =
            DependencyProperty.Register("IsReverse", typeof (bool), typeof (ColorProgressBar),
                                        new PropertyMetadata(false, IsReversePropertyChanged));

        /// <summary>
        /// Priority order is CentreSpreading, then CentreSpreadingAbsolute, then Centered, then
        /// Reverse, then the plain view. For example, with IsCentered and IsReverse both true the
        /// centred template wins and the reverse flag has no effect. TryFindResource gives null for
        /// a missing key, and the cast then sets a null template instead of throwing.
        /// </summary>
        private void CleanAspect()
        {
            if (IsCentreSpreading)
                ContentTemplate = (DataTemplate)TryFindResource("CentreSpreadingProgressBarView");
            else if (IsCentreSpreadingAbsolute)
                ContentTemplate = (DataTemplate)TryFindResource("CentreSpreadingAbsoluteProgressBarView");
            else if (IsCentered)
                ContentTemplate = (DataTemplate)TryFindResource("CentredProgressBarView");
            else if (IsReverse)
                ContentTemplate = (DataTemplate) TryFindResource("ReversedProgressBarView");
            else
                ContentTemplate = (DataTemplate) TryFindResource("ProgressBarView");
        }

        public bool IsReverse
        {
            get { return (bool) GetValue(IsReverseProperty); }
            set { SetValue(IsReverseProperty, value); }
        }

        /// <summary>
        /// Every flag's callback re-runs the full selection instead of acting on its own value, so
        /// clearing a higher-priority flag lets a lower one that is still set take effect.
        /// </summary>
        private static void IsReversePropertyChanged(DependencyObject dependencyObject,
                                                     DependencyPropertyChangedEventArgs
                                                         dependencyPropertyChangedEventArgs)
        {
            ((ColorProgressBar) dependencyObject).CleanAspect();
        }

        /// <summary>
        /// A centred bar wins over a reversed one and loses to both centre-spreading modes.
        /// </summary>
        public static readonly DependencyProperty IsCenteredProperty =
            DependencyProperty.Register("IsCentered", typeof (bool), typeof (ColorProgressBar),
                                        new PropertyMetadata(false, IsCenteredPropertyChanged));

        public bool IsCentered
        {
            get { return (bool) GetValue(IsCenteredProperty); }
            set { SetValue(IsCenteredProperty, value); }
        }

        private static void IsCenteredPropertyChanged(DependencyObject dependencyObject,
                                                      DependencyPropertyChangedEventArgs
                                                          dependencyPropertyChangedEventArgs)
        {
            ((ColorProgressBar) dependencyObject).CleanAspect();
        }

        /// <summary>
        /// Top priority: when true, the other three flags make no difference.
        /// </summary>
        public static readonly DependencyProperty IsCentreSpreadingProperty =
            DependencyProperty.Register("IsCentreSpreading", typeof (bool), typeof (ColorProgressBar),
                                        new PropertyMetadata(false, IsCentreSpreadingPropertyChanged));

        public bool IsCentreSpreading
        {
            get { return (bool) GetValue(IsCentreSpreadingProperty); }
            set { SetValue(IsCentreSpreadingProperty, value); }
        }

        private static void IsCentreSpreadingPropertyChanged(DependencyObject dependencyObject,
                                                             DependencyPropertyChangedEventArgs
                                                                 dependencyPropertyChangedEventArgs)
        {
            ((ColorProgressBar) dependencyObject).CleanAspect();
        }

        /// <summary>
        /// Second priority, below IsCentreSpreading and above IsCentered.
        /// </summary>
        public static readonly DependencyProperty IsCentreSpreadingAbsoluteProperty =
            DependencyProperty.Register("IsCentreSpreadingAbsolute", typeof (bool), typeof (ColorProgressBar),
                new PropertyMetadata(false, IsCentreSpreadingAbsolutePropertyChanged));

        public bool IsCentreSpreadingAbsolute
        {
            get { return (bool)GetValue(IsCentreSpreadingAbsoluteProperty); }
            set { SetValue(IsCentreSpreadingAbsoluteProperty, value); }
        }

        private static void IsCentreSpreadingAbsolutePropertyChanged(DependencyObject dependencyObject,
                                                             DependencyPropertyChangedEventArgs
                                                                 dependencyPropertyChangedEventArgs)
        {
            ((ColorProgressBar)dependencyObject).CleanAspect();
        }
    }
}
