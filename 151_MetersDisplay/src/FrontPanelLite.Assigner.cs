using PRIRORA.ViewModel.Channel;

namespace MetersDisplay
{
    public partial class MainWindow : ISelectionManager, ISelectionBank
    {
    }
}
