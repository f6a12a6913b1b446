using System.Windows;
using System.Windows.Controls;
using PRIRORA.MelleNor.ViewModels.Live;

namespace PRIRORA.MelleNor.Controls.Live.Main_Content
{
    /// <summary>
    /// Interaction logic for XYDataGridCellView.xaml
    /// </summary>
    public partial class XYDataGridCellView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Constructor for XYDataGridCellView. Initializes component
        /// </summary>
        public XYDataGridCellView() =>
            InitializeComponent();

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Dependency property for when row alternation accomplished.
        /// </summary>
        public static readonly DependencyProperty CellAlternationIndexProperty =
            DependencyProperty.Register("CellAlternationIndex", typeof(int), typeof(XYDataGridCellView),
                new PropertyMetadata(0));

        /// <summary>
        /// Wrapper property for CellAlternationIndexProperty.
        /// </summary>
        public int CellAlternationIndex
        {
            // The cast to int relies on the property being registered as int with a default of 0.
            // Any value set here must therefore be an int, or GetValue would hand back something
            // the cast rejects. Unset cells read 0.
            get => (int)GetValue(CellAlternationIndexProperty);
            set => SetValue(CellAlternationIndexProperty, value);
        }

        #endregion
    }
}
