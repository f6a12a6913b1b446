/*
 * Loads the offset fader's XAML and exposes IsSelectable as a plain field-backed property. Because
 * it is not a dependency property, changing it raises no change notification and it cannot be the
 * target of a binding.
 */
using System.Windows.Controls;
using PRIRORA.GUIFramework.Assigner;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for OffsetFader.xaml
    /// </summary>
    public partial class OffsetFader : AssignerControlView
    {
        #region Members

        private bool _isSelectable;

        #endregion

        #region Public Properties

        public bool IsSelectable
        {
            get { return _isSelectable; }
            set { _isSelectable = value; }
        }

        #endregion

        #region Constructor

        public OffsetFader()
        {
            InitializeComponent();
        }

        #endregion
    }
}
