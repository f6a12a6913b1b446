/*
 * Holds one process-wide Browser, built once through BuildBrowser and then read through the
 * Browser property, along with the local time at which it was built. The single instance is
 * created lazily, on first access to Instance. Both read properties assert that BuildBrowser has
 * already run, so BuildBrowser must be called first.
 */
using System;
using System.Diagnostics;
using PRIRORA.UtilsLib;


namespace PRIRORA.DanteDotNet.Browsing
{
    public sealed class BrowserProvider : IProvidesBrowser
    {
        #region Constructors

        private BrowserProvider() { }

        #endregion Constructors

        #region Public Properties

        private static readonly Lazy<BrowserProvider> _instance = new Lazy<BrowserProvider>(() => new BrowserProvider());
        public static BrowserProvider Instance
        {
            get { return _instance.Value; }
        }

        public void BuildBrowser(DapiEnvironment dapiEnvironment, TraceSource traceSource)
        {
            PriroraAssert.Assert(_browser == null, "Browser already built (m_browser != null)");
            _browser = new Browser(dapiEnvironment, traceSource);
            // DateTime.Now gives local time, not UTC, so the stored build time shifts with the
            // machine's time zone.
            _browserBuildTime = DateTime.Now;
        }

        public Browser Browser
        {
            get
            {
                PriroraAssert.Assert(_browser != null, "Browser not yet built (m_browser == null)");
                return _browser;
            }
        }

        public DateTime BrowserBuildTime
        {
            get
            {
                PriroraAssert.Assert(_browser != null, "Browser not yet built (m_browser == null)");
                return _browserBuildTime;
            }
        }
        #endregion Public Properties

        #region Private Fields

        private Browser _browser;
        private DateTime _browserBuildTime;

        #endregion Private Fields



    }
}
