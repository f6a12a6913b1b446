/*
 * Relays, for the whole process, a ConMon client provider that is registered once at runtime.
 * RegisterProvider stores the inner provider, forwards its ClientAvailable event as this
 * instance's own, and raises that event at once if the client is already available. Before
 * registration, Client returns null and ClientIsAvailable returns false.
 */
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.ConMon
{
    public class ConMonClientProvider : IProvidesConMonClient
    {
        #region Constructors

        private ConMonClientProvider() { }

        #endregion Constructors

        #region Public Properties

        private static readonly Lazy<ConMonClientProvider> _instance = new Lazy<ConMonClientProvider>(() => new ConMonClientProvider());
        public static ConMonClientProvider Instance
        {
            get { return _instance.Value; }
        }
        #endregion

        #region Public Methods

        public void RegisterProvider(IProvidesConMonClient provider)
        {
            PriroraAssert.Assert(_provider == null, "Provider already set.");

            _provider = provider;

            // Forwards the inner provider's event to whoever is subscribed to this instance when
            // it fires.
            _provider.ClientAvailable += (sender, e) => CallbackClientAvailable();

            // Raised at once so that subscribers who joined before registration learn of a client
            // that is already up. Subscribers who join later must check ClientIsAvailable
            // themselves.
            if (_provider.ClientIsAvailable)
                CallbackClientAvailable();
        }
        #endregion Public Methods

        #region Private Fields

        private IProvidesConMonClient _provider;
        #endregion Private Fields

        #region Events

        public event EventHandler ClientAvailable;
        private void CallbackClientAvailable()
        {
            var ev = ClientAvailable;

            if (ev != null) ev(this, EventArgs.Empty);
        }
        #endregion Events

        #region IProvidesConMonClient Implementation

        public Client Client
        {
            get { return _provider?.Client; }
        }

        public bool ClientIsAvailable
        {
            get { return _provider != null && _provider.ClientIsAvailable; }
        }
        #endregion IProvidesConMonClient Implementation
    }
}
