/*
 * Exposes console connectivity state to the UI through one lazily created instance. Load registers
 * two assigner controls, one for the connectivity mode and one for whether the connection is
 * active, and subscribes to physical-model changes. It then evaluates the physical model once, so
 * the live-expander flag is correct from the start. Each display-change handler stores a boolean
 * and raises notifications for it and for the derived ConnectedAsMainSurface and
 * ConnectedAsRemoteSurface, which combine the two flags. Load may be called only once; a second
 * call throws after base.Load has run.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using AttachedCommandBehavior;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.TempestUtils;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.ViewModel.Connectivity
{
    public class ConnectivitySettingsViewModel : ContainerViewModel
    {
        /// <summary>
        /// Lazy&lt;T&gt; built with only a factory is thread-safe, so only one instance is created
        /// even if Instance is first read from several threads.
        /// </summary>
        private static readonly Lazy<ConnectivitySettingsViewModel> s_lazy
            = new Lazy<ConnectivitySettingsViewModel>(()=> new ConnectivitySettingsViewModel());

        public static ConnectivitySettingsViewModel Instance
        {
            get { return s_lazy.Value; }
        }

        /// <summary>
        /// Private, so Instance is the only way to obtain an object.
        /// </summary>
        private ConnectivitySettingsViewModel() {}

        #region fields

        /// <summary>
        /// A non-null value marks the view model as loaded; Load checks it to reject a second call.
        /// </summary>
        private EventAssignerControl _connectivityModeControl;
        private EventAssignerControl _connectionActiveControl; 

        private bool _mainSurfaceMode;
        private bool _connectionActive;
        private bool _liveExpanderConnectivityMode;

        #endregion

        #region public methods

        public override void Load()
        {
            base.Load();

            if (_connectivityModeControl != null)
            {
                throw new InvalidOperationException(GetType() + " has already been loaded");
            }

            _connectivityModeControl = new EventAssignerControl("UiConnModeCtrl", AssignerRegularity.PerConsole, 0, 0);
            // The handler is attached before AssignByName, so any display change raised during
            // assignment already reaches it.
            _connectivityModeControl.DisplayChanged += OnConnectivityModeDisplayChanged;
            Assigner.TheAssigner.AssignByName(_connectivityModeControl,
                                              "ConnectivityMode", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Unknown);

            _connectionActiveControl = new EventAssignerControl("UiConnActiveCtrl", AssignerRegularity.PerConsole, 0, 0);
            _connectionActiveControl.DisplayChanged += OnConnectionActiveDisplayChanged;
            Assigner.TheAssigner.AssignByName(_connectionActiveControl,
                                              "ConnectionActive", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Unknown);


            PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModelViewer.
                                                         ValueChanged += OnPhysicalModelChanged;

            // Called directly so LiveExpanderConnectivityMode reflects the current physical model
            // without waiting for the first change event.
            OnPhysicalModelChanged(this, new EventArgs());
        }

        #endregion

        #region event handlers

        
        private void OnPhysicalModelChanged(object sender, EventArgs e)
        {
            // True only when the current physical model is LiveExpander; any other model gives
            // false.
            LiveExpanderConnectivityMode = PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModelViewer.
                                                                      GetValue() ==
                                           PhysicalModel.LiveExpander;
            OnPropertyChanged("LiveExpanderConnectivityMode");
        }

        private void OnConnectionActiveDisplayChanged(object sender, ValueEventArgs e)
        {
            // Arguments of any other type are ignored and leave ConnectionActive unchanged.
            if (e is BoolValueEventArgs)
            {
                ConnectionActive = (e as BoolValueEventArgs).BoolValue;
                OnPropertyChanged("ConnectionActive");
                // Both derived properties read ConnectionActive, so they are announced too.
                OnPropertyChanged("ConnectedAsMainSurface");
                OnPropertyChanged("ConnectedAsRemoteSurface");
            }
        }

        private void OnConnectivityModeDisplayChanged(object sender, ValueEventArgs e)
        {
            if (e is EnumValueEventArgs<ConnectivityMode>)
            {
                // Any mode other than MainSurface sets false, which makes an active connection
                // count as a remote surface.
                MainSurfaceMode = (e as EnumValueEventArgs<ConnectivityMode>).EnumValue
                                                                             .Equals(ConnectivityMode.MainSurface);
                OnPropertyChanged("MainSurfaceMode");
                OnPropertyChanged("ConnectedAsMainSurface");
                OnPropertyChanged("ConnectedAsRemoteSurface");
            }
        }

        #endregion

        /// <summary>
        /// The setter raises no notification; the handlers raise it after assigning.
        /// </summary>
        public bool MainSurfaceMode
        {
            get => _mainSurfaceMode;
            set => _mainSurfaceMode = value;
        }

        public bool ConnectionActive
        {
            get => _connectionActive;
            set => _connectionActive = value;
        }

        /// <summary>
        /// Example: mode MainSurface with an active connection gives true here and false for
        /// ConnectedAsRemoteSurface; an inactive connection gives false for both.
        /// </summary>
        public bool ConnectedAsMainSurface => MainSurfaceMode && ConnectionActive;

        public bool ConnectedAsRemoteSurface => !MainSurfaceMode && ConnectionActive;

        /// <summary>
        /// True only when neither development mode nor embedded setup menus are on.
        /// </summary>
        public bool IsLaptop => !UtilsLib.ProcessUtil.IsInDevelopmentMode && !UtilsLib.ProcessUtil.ShowEmbeddedSetupMenus;

        public bool IsEmbeddedConsole => UtilsLib.ProcessUtil.ShowEmbeddedSetupMenus;

        public bool LiveExpanderConnectivityMode
        {
            get => _liveExpanderConnectivityMode;
            set => _liveExpanderConnectivityMode = value;
        }
    }
}
