using PRIRORA.GUIFramework.Assigner;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// A button of the overview screen's channel bar (169's overviewchannelbar.xaml places four, by
    /// name and grid row only): a plain assigner button view.
    /// </summary>
    public class OverviewButton : ButtonView
    {
    }
}
