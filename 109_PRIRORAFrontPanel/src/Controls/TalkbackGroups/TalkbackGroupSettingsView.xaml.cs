/*
 * On every text change in the group name box, the whole current text is sent through the
 * TalkbackGroupSettingsViewModel's GroupName; with any other DataContext or none, the change is
 * dropped.
 */
using System.Windows.Controls;
using PRIRORA.FrontPanel.Data.TalkbackGroups;

namespace PRIRORA.FrontPanel.Controls.TalkbackGroups
{
    /// <summary>
    /// Interaction logic for TalkbackGroupSettingsView.xaml
    /// </summary>
    public partial class TalkbackGroupSettingsView : UserControl
    {
        public TalkbackGroupSettingsView()
        {
            InitializeComponent();
        }

        private void NameTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = GroupNameTextBox.Text;
            var dataContext = this.DataContext as TalkbackGroupSettingsViewModel;
            dataContext?.GroupName.Send(textBox);
        }
    }
}
