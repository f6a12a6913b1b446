/*
 * A graph display view for the sine case that adds one bindable double, GridVariableFrequency, on
 * top of what GraphDisplayView provides.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for FGSinGraphDisplay.xaml
    /// </summary>
    public partial class FGSinGraphDisplay : GraphDisplayView
    {
        public FGSinGraphDisplay()
        {
            InitializeComponent();
        }

        #region Dependency Properties
        /// <summary>
        /// Registered as a double with a default of 1000.0, which is used whenever no local value,
        /// style or binding sets it.
        /// </summary>
        public static readonly DependencyProperty GridVariableFrequencysProperty = DependencyProperty.Register(
                "GridVariableFrequency", typeof(double), typeof(FGSinGraphDisplay), new PropertyMetadata(1000.0));

        public double GridVariableFrequency
        {
            get { return (double)GetValue(GridVariableFrequencysProperty); }
            set { SetValue(GridVariableFrequencysProperty, value); }
        }

        #endregion
    }
}
