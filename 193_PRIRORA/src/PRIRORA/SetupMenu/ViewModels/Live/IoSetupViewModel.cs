/*
 * Hosts the I/O setup screen, choosing between the general and Dante pages while also owning a
 * recorder routing model. All three are created once in the constructor and added as children.
 * CurrentIoSetupView starts at General and selects which of the first two pages CurrentVm returns.
 */
namespace PRIRORA.SetupMenu.ViewModels.Live
{
    using Routing.ViewModels.RecorderRouting;
    using UIFramework;
    using UIFramework.Assigner;

    public class IoSetupViewModel : ContainerViewModel
    {
        private readonly RecorderRoutingViewModel _recorderRoutingViewModel;
        private readonly RecorderRoutingViewModel.RecorderRoutingServiceCallback _recorderRoutingCallback;
        private readonly GeneralIoSetupViewModel _generalIoSetup;
        private readonly DanteIoSetupViewModel _danteIoSetup;
        private IoSetupView _currentIoSetupView;

        public IoSetupViewModel()
        {
            _currentIoSetupView = IoSetupView.General;

            // The service context is labelled with this class's full type name. It and the
            // callback are passed only to the recorder routing model.
            var serviceContext = new Routing.ViewModels.ServiceClientContextProvider(GetType().ToString());

            _recorderRoutingCallback = new RecorderRoutingViewModel.RecorderRoutingServiceCallback();

            AddChildren(
                _generalIoSetup = new GeneralIoSetupViewModel(),
                _danteIoSetup = new DanteIoSetupViewModel(),
                _recorderRoutingViewModel = new RecorderRoutingViewModel(_recorderRoutingCallback, serviceContext));
        }

        public RecorderRoutingViewModel RecorderRoutingVM => _recorderRoutingViewModel;
        public GeneralIoSetupViewModel GeneralIoSetup => _generalIoSetup; 
        public DanteIoSetupViewModel DanteIoSetup => _danteIoSetup;

        public IoSetupView CurrentIoSetupView
        {
            get => _currentIoSetupView;
            set
            {
                if (value == _currentIoSetupView) return;

                _currentIoSetupView = value;
                // CurrentVm is derived from the view value, so both notifications are needed for
                // bindings on the selected page to refresh.
                OnPropertyChanged(nameof(CurrentIoSetupView));
                OnPropertyChanged(nameof(CurrentVm));
            }
        }

        public ViewModel CurrentVm
        {
            get
            {
                switch (_currentIoSetupView)
                {
                    case IoSetupView.General:
                        return GeneralIoSetup;

                    case IoSetupView.Dante:
                        return DanteIoSetup;

                    // Any view value other than General or Dante yields null, so no page is shown
                    // for it.
                    default:
                        return null;
                }
            }
        }
    }
}
