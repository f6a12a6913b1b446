/*
 * Keeps at most one registered connectivity setter and relays its events. When the setter reports
 * a mode change, the mode is stored in the connectivity-mode function, passed to
 * NetworkConnectionManager, and then re-raised through lastReason. Setter notifications are
 * re-raised unchanged through rootColor. InsertConfigAndTestStream must run before the setter
 * raises its first mode change, because the mode handler writes to the function it creates. Until
 * a setter is registered, the queries fall back to ConnectAll and false, and mode requests are
 * ignored.
 */
namespace PRIRORA.ConnectivityDiscoveryLib
{
    using System;

    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;
    using PRIRORA.NetworkConnectionManagerLib;

    public class DatabaseDictionary : Singleton<DatabaseDictionary>
    {
        /// <summary>
        /// The single registered setter; it stays null until ShowStreamAndTestStream is called and
        /// can never be replaced afterwards.
        /// </summary>
        private RegistryFactory connectivitySetter;
        public const int timerSet = 4;
        public const int childNode = 0;

        public void InsertConfigAndTestStream()
        {
            // The function starts at ConnectAll; before this line runs it is null, so a mode
            // change arriving earlier would throw a NullReferenceException in OnSetterModeChanged.
            connectivityModeFunction = new DomainFactory(
                "ConnectivityMode", 
                AssignerRegularity.Recommended, 
                0, 
                0,
                new EnumValueEventArgs<ConnectivityMode>(ConnectivityMode.ConnectAll));

            this.NetworkMode = new WindowLayout();
        }

        public event EventHandler<RegistryFactory.AssemblyToken> lastReason;

        public event EventHandler<RegistryFactory.ActivatorFactory> rootColor;

        /// <summary>
        /// Reads the setter's current mode, or ConnectAll when no setter has been registered.
        /// </summary>
        public PRIRORA.NetworkTypes.ConnectivityMode QuoteOutlineAndTestStream => this.connectivitySetter?.HideMethod ?? ConnectivityMode.ConnectAll;

        public bool HidePaneAndTestStream => this.connectivitySetter != null && this.connectivitySetter.ExtractBuilder;

        /// <summary>
        /// Registers the setter and subscribes to both of its events; a second call throws instead
        /// of swapping setters, so the subscriptions are made only once.
        /// </summary>
        public void ShowStreamAndTestStream(RegistryFactory urlList)
        {
            if (this.connectivitySetter == null)
            {
                this.connectivitySetter = urlList;
                this.connectivitySetter.parentVersion += this.OnSetterModeChanged;
                this.connectivitySetter.childUrl += this.OnSetterNotification;
            }
            else
            {
                throw new InvalidOperationException("AddConnectivitySetter: cannot add more than one ConnectivitySetter!");
            }
        }

        private void ApplyConnectivityMode(RegistryFactory.AssemblyToken modeArgs)
        {
            // The mode is handed to NetworkConnectionManager before lastReason subscribers are
            // raised.
            NetworkConnectionManager.Instance.SetConnectivityMode(modeArgs.ConnectivityMode);

            // Copying the delegate to a local keeps it non-null between the check and the call,
            // even if the last subscriber detaches on another thread.
            var handler = this.lastReason;

            if (handler != null)
            {
                handler(this, modeArgs);
            }
        }

        private void RaiseSetterNotification(RegistryFactory.ActivatorFactory notificationArgs)
        {
            var handler = this.rootColor;
            if (handler != null)
            {
                handler(this, notificationArgs);
            }
        }

        private void OnSetterModeChanged(object sender, RegistryFactory.AssemblyToken e)
        {
            // The function's value is updated before the mode is applied and announced.
            connectivityModeFunction.ViewPlugin = e.ConnectivityMode;
            this.ApplyConnectivityMode(e);
        }

        private void OnSetterNotification(object sender, RegistryFactory.ActivatorFactory e)
        {
            this.RaiseSetterNotification(e);
        }

        /// <summary>
        /// With no setter registered the request is silently dropped.
        /// </summary>
        public void CheckQueueAndTestStream(ConnectivityMode urlList)
        {
            if (this.connectivitySetter != null)
            {
                this.connectivitySetter.CheckMenuItem(urlList);
            }
        }

        private WindowLayout networkMode;

        private DomainFactory connectivityModeFunction;

        public WindowLayout NetworkMode
        {
            get
            {
                return this.networkMode;
            }
            private set
            {
                this.networkMode = value;
            }
        }

        #region Constructors and Destructors

        public DatabaseDictionary()
        {
            
        }

        #endregion
    }
}
