/*
 * Side-bar menu control whose code-behind only loads its XAML markup and adds no logic of its own.
 */
namespace PRIRORA.FrontPanel.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SetupToolsSideBarMenu.xaml
    /// </summary>
    public partial class SetupToolsSideBarMenu : UserControl
    {
        public SetupToolsSideBarMenu()
        {
            InitializeComponent();
        }
    }
}
