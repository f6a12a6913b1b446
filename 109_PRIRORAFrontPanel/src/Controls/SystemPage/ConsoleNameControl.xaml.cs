/*
 * Copies the name box text into the ConsoleNameViewModel's CurrentName on every text change. When
 * the DataContext is another type or null, the edit goes nowhere.
 */
using System.Windows.Controls;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.FrontPanel.Controls.SystemPage
{
    /// <summary>
    /// Interaction logic for ConsoleNameControl.xaml
    /// </summary>
    public partial class ConsoleNameControl : UserControl
    {
        public ConsoleNameControl()
        {
            InitializeComponent();
        }

        private void NameBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.DataContext is ConsoleNameViewModel vm)
            {
                vm.CurrentName = NameBox.Text;
            }
        }
    }
}
