/*
 * Relays connectivity mode and active-connection changes from one registered ConnectivitySetter to
 * the network connection manager, to assigner functions for displays, and to this singleton's own
 * event subscribers. Init must run before the setter raises events, because it creates the two
 * assigner functions that the handlers assert on, and it also creates NetworkMode and registers
 * the console commands. AddConnectivitySetter subscribes to the setter's two events. A mode change
 * is stored in _modeF, passed to NetworkConnectionManager and then re-raised as
 * ConnectivityModeChanged. A connection change is sent to displays as a bool and then re-raised as
 * ActiveConnectionChanged.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class Connectivity : Singleton<Connectivity>
    {
        public const int ConnectivityMajorVersion = 8;
        public const int ConnectivityMinorVersion = 0;
        /// <summary>
        /// Null until AddConnectivitySetter runs, so every read below is null-guarded.
        /// </summary>
        private ConnectivitySetter _connectivitySetter;
        private ConnectivityModeGenericFunction _modeF;
        private ConnectivityAssignerFunction _connectionActiveF;
        /// <summary>
        /// Backing delegates for the explicit event accessors; they are invoked only after the
        /// internal state has been updated.
        /// </summary>
        private EventHandler<ConnectivitySetter.ConnectivityModeChangedEventArgs> _connectivityModeChanged;
        private EventHandler<ConnectivitySetter.ActiveConnectionStateEventArgs> _activeConnectionChanged;

        public Connectivity()
        {
            var netType = NetworkDatabase.Instance.ComponentType;
            if (netType != NetworkComponentType.Unknown)
            {
                var nc = NetworkDatabase.Instance.ComponentType;
            }
        }

        public event EventHandler<ConnectivitySetter.ConnectivityModeChangedEventArgs> ConnectivityModeChanged
        {
            add => _connectivityModeChanged += value;
            remove => _connectivityModeChanged -= value;
        }

        public event EventHandler<ConnectivitySetter.ActiveConnectionStateEventArgs> ActiveConnectionChanged
        {
            add => _activeConnectionChanged += value;
            remove => _activeConnectionChanged -= value;
        }

        /// <summary>
        /// Must be called before any setter event fires; otherwise the asserts in the handlers fail
        /// on null functions.
        /// </summary>
        public void Init()
        {
            NetworkConnectionManagerLib.NetworkConnectionManager.Instance.ClearSurfaceId();

            // Starts at MainSurface, the same value Mode reports while no setter is registered.
            _modeF = new ConnectivityModeGenericFunction("ConnectivityMode", AssignerRegularity.PerConsole, 0, 0, EnumValueEventArgs<ConnectivityMode>.GetEnumValueEventArgs(ConnectivityMode.MainSurface));
            // Starts false, matching ConnectionActive before a setter is added.
            _connectionActiveF = new ConnectivityAssignerFunction("ConnectionActive", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsBool, BoolValueEventArgs.False);
            NetworkMode = new ClientNetworkMode();
            DeployBuilder();
        }

        /// <summary>
        /// Accessor for ClientNetworkMode object
        /// </summary>
        public ClientNetworkMode NetworkMode { get; private set; }

        public void AddConnectivitySetter(ConnectivitySetter setter)
        {
            // Only the first setter is accepted and subscribed; a second call throws and leaves
            // the first in place.
            if (_connectivitySetter == null)
            {
                _connectivitySetter = setter;

                _connectivitySetter.ConnectivityModeChanged += SetConnectivityModes;
                _connectivitySetter.ActiveConnectionChanged += NotifyOfConnection;
            }
            else
            {
                throw new InvalidOperationException("AddConnectivitySetter: cannot add more than one ConnectivitySetter!");
            }
        }

        private void NotifyOfMode(ConnectivitySetter.ConnectivityModeChangedEventArgs args)
        {
            NetworkConnectionManagerLib.NetworkConnectionManager.Instance.SetConnectivityMode(args.ConnectivityMode);
            _connectivityModeChanged?.Invoke(this, args);
        }

        private void NotifyOfConnectionActive(ConnectivitySetter.ActiveConnectionStateEventArgs args)
        {
            _activeConnectionChanged?.Invoke(this, args);
        }

        #region Methods

        /// <summary>
        /// Updates the assigner value before notifying, so listeners raised by NotifyOfMode see the
        /// new mode already stored.
        /// </summary>
        private void SetConnectivityModes(object sender, ConnectivitySetter.ConnectivityModeChangedEventArgs args)
        {
            PriroraAssert.Assert(_modeF != null);
            _modeF.CurrentMode = args.ConnectivityMode;
            NotifyOfMode(args);
        }

        private void NotifyOfConnection(object sender, ConnectivitySetter.ActiveConnectionStateEventArgs args)
        {
            PriroraAssert.Assert(_connectionActiveF != null);
            _connectionActiveF.SendToDisplays(BoolValueEventArgs.GetBoolValueEventArgs(args.ActiveConnection));
            NotifyOfConnectionActive(args);
        }

        #endregion /* Methods */

        #region Properties

        /// <summary>
        /// Example: with no setter registered, this returns MainSurface and ConnectionActive
        /// returns false.
        /// </summary>
        public ConnectivityMode Mode => _connectivitySetter?.Mode ?? ConnectivityMode.MainSurface;
        public bool ConnectionActive => _connectivitySetter != null && _connectivitySetter.ActiveConnection;

        /// <summary>
        /// Does nothing until a setter is registered; otherwise the setter decides how the change
        /// is applied.
        /// </summary>
        public void SetMode(ConnectivityMode newMode)
        {
            _connectivitySetter?.SetMode(newMode);
        }

        #endregion /* Properties */

        #region Console Commands

        /// <summary>
        /// Creates the console commands for the connectivity mode.
        /// </summary>
        private void DeployBuilder()
        {
            CmdLevel mode = new CmdLevel("Mode", "Connectivity Mode Diagnostics");
            mode.AddCmd(new Cmd("SetMain", "Set the mode to Main.", SetMain));
            mode.AddCmd(new Cmd("SetRemote", "Set the mode to Rmote.", SetRemote));
            mode.AddCmd(new Cmd("Show", "Show the current connectivity mode.", Show));
            // FindOrAddLevel reuses an existing "Connectivity" level rather than creating a
            // duplicate.
            Interp.Instance.FindOrAddLevel("Connectivity", "Connectivity commands.").AddCmd(mode);
        }

        /// <summary>
        /// Show the current connectivity mode.
        /// </summary>
        private void Show()
        {
            // Reads the Mode property, so this prints MainSurface when no setter is registered.
            Console.WriteLine($"Mode is currently {Mode}.");
        }

        /// <summary>
        /// Changes mode to Remote.
        /// </summary>
        private void SetRemote()
        {
            SetMode(ConnectivityMode.RemoteSurface);
        }

        /// <summary>
        /// Changes the connectivity mode to Local.
        /// </summary>
        private void SetMain()
        {
            SetMode(ConnectivityMode.MainSurface);
        }

        #endregion /* ConsoleCommands */
    }
}
