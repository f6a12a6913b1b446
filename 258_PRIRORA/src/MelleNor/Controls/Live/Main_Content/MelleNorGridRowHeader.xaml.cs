using System.Windows;
using System.Windows.Controls;
using PRIRORA.MelleNor.ViewModels.Live;

namespace PRIRORA.MelleNor.Controls.Live.Main_Content
{
    /// <summary>
    /// User Interface Class for displaying DEST row headers within the MelleNor Utility.
    /// </summary>
    public partial class MelleNorGridRowHeader : UserControl
    {
        #region Constructors

        /// <summary>
        /// Constructor for MelleNorGridRowHeader. Initializes component
        /// </summary>
        public MelleNorGridRowHeader() =>
            InitializeComponent();

        #endregion

        #region Properties

        /// <summary>
        /// Dependency Property for when DEST is a destination that has been routed or pending within the column.
        /// </summary>
        public static readonly DependencyProperty DestinationRoutedOrPendingProperty =
            DependencyProperty.Register("DestinationRoutedOrPending", typeof(bool),
                typeof(MelleNorGridRowHeader), new PropertyMetadata(false));

        /// <summary>
        /// Dependency property for when row alternation accomplished.
        /// </summary>
        public static readonly DependencyProperty RowAlternationIndexProperty =
            DependencyProperty.Register("RowAlternationIndex", typeof(int),
                typeof(MelleNorGridRowHeader), new PropertyMetadata(0));

        /// <summary>
        /// Wrapper property for DestinationRoutedOrPendingProperty.
        /// </summary>
        public bool DestinationRoutedOrPending
        {
            // Defaults to false, so a row header shows as neither routed nor pending until the
            // value is set or bound.
            get { return (bool)GetValue(DestinationRoutedOrPendingProperty); }
            set { SetValue(DestinationRoutedOrPendingProperty, value); }
        }

        /// <summary>
        /// Wrapper property for RowAlternationIndexProperty.
        /// </summary>
        public int RowAlternationIndex
        {
            // Registered with a default of 0, so unbound headers all read index 0. XAML must use
            // the registered name "RowAlternationIndex" for bindings and triggers on this value.
            get { return (int)GetValue(RowAlternationIndexProperty); }
            set { SetValue(RowAlternationIndexProperty, value); }
        }

        #endregion
    }
}
