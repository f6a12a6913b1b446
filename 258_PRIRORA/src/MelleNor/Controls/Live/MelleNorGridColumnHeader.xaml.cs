using System.Windows;
using System.Windows.Controls;
using PRIRORA.MelleNor.ViewModels.Live;

namespace PRIRORA.MelleNor.Controls.Live
{
    /// <summary>
    /// User Interface Class for displaying DEST column headers within the MelleNor Utility.
    /// </summary>
    public partial class MelleNorGridColumnHeader : UserControl
    {
        #region Constructors

        /// <summary>
        /// Constructor for MelleNorGridColumnHeader. Initializes Component.
        /// </summary>
        public MelleNorGridColumnHeader() =>
            InitializeComponent();

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Dependency Property for when DEST count is greater than 1.
        /// </summary>
        public static readonly DependencyProperty MutliSourceProperty =
            DependencyProperty.Register("IsMultiSource", typeof(bool), typeof(MelleNorGridColumnHeader),
                new PropertyMetadata(false));

        /// <summary>
        /// Wrapper property for MutliSourceProperty.
        /// </summary>
        public bool IsMultiSource
        {
            // Reads the value registered under the name "IsMultiSource", so XAML bindings and
            // styles must use that name and not the field name. It defaults to false, so a header
            // only shows as multi-source once something sets it.
            get { return (bool)GetValue(MutliSourceProperty); }
            set { SetValue(MutliSourceProperty, value); }
        }

        #endregion
    }
}
