/*
 * Groups the slot grid and the screen query menu under one container. The constructor creates both
 * and registers them together through AddChildren.
 */
using PRIRORA.SetupMenu.ViewModels.Live;
using PRIRORA.UIFramework.Assigner;


namespace PRIRORA.ChannelView.ViewModels.Live.ScreenQuery
{
    public class ScreenQueryViewModel : ContainerViewModel
    {
        private ScreenQueryConfigurationViewModel screenQueryConfigurationViewModel;
        private ScreenQueryMenuViewModel _screenQueryMenu;

        public ScreenQueryViewModel()
        {
            // Each assignment yields the new instance, so the backing fields are already set when
            // AddChildren receives the two children, and the private setters keep them fixed
            // afterwards.
            AddChildren(ScreenQueryConfigurationViewModel = new ScreenQueryConfigurationViewModel(),
                ScreenQueryMenu = new ScreenQueryMenuViewModel());
        }

        public ScreenQueryConfigurationViewModel ScreenQueryConfigurationViewModel
        {
            get => screenQueryConfigurationViewModel;
            private set => screenQueryConfigurationViewModel = value;
        }

        public ScreenQueryMenuViewModel ScreenQueryMenu
        {
            get => _screenQueryMenu;
            private set => _screenQueryMenu = value;
        }
    }
}
