/*
 * Base class for a unit whose labels describe a simple delay: one int route, two flags and eight
 * double parameters, each tied to a pair of ids. Every id pair does two jobs: its queryID names
 * the value when InsertDeployment reports it, and its activeFont is the target when a setter
 * forwards a changed value. IncreaseSelection writes all values in a fixed order into a
 * PageProvider under the uriCache lock and passes it to sessionCache. Each setter takes that same
 * lock, stores its value and forwards it at once. The constructor stores the pairs and then calls
 * QuoteServer for the defaults.
 */
namespace AudioEngine
{
    using System.Threading;

    public abstract class DirectoryTable : DeviceAttribute, ToolboxDesigner
    {
        /// <summary>
        /// parentLine is the id given to PageProvider.ReplaceDeployment. Each MenuEditor pair below
        /// serves one value: its queryID is used by InsertDeployment and its activeFont by the
        /// matching setter.
        /// </summary>
        private readonly int parentLine;
        private readonly MenuEditor wrapperHeader;
        private readonly MenuEditor previousFont;
        private readonly MenuEditor captionList;
        private readonly MenuEditor valuesEnabled;
        private readonly MenuEditor parentVersion;
        private readonly MenuEditor activeColor;
        private readonly MenuEditor reasonToken;
        private readonly MenuEditor lastOptions;
        private readonly MenuEditor parentContainer;
        private readonly MenuEditor propStoreAvailable;
        private readonly MenuEditor childLog;
        private bool cancelCount;
        /// <summary>
        /// The parameters are kept as doubles but are cast to float on every write, report and
        /// forward, so only float precision leaves this class. For example, 44100.0 survives
        /// exactly.
        /// </summary>
        private double filterID;
        private double activeVersion;
        private double fontPosition;
        private double sessionAvailable;
        private double syncObjectPosition;
        private double activeUserData;
        private double windowDisposed;
        private double propStore;

        /// <summary>
        /// The pair stored in captionList does double duty. Its activeFont goes to the base
        /// constructor, and its queryID labels the input route in InsertDeployment.
        /// </summary>
        protected DirectoryTable(XmlFileFactory queryID, int activeFont, int sessionCache, int uriHandle, MenuEditor pathCache, MenuEditor uriCache, MenuEditor previousHandler, MenuEditor activePropStore, MenuEditor session, MenuEditor cancelList, MenuEditor syncObjectDisposed, MenuEditor queryLength, MenuEditor cancelCount, MenuEditor reasonEnabled, MenuEditor propStoreSet) : base(queryID, activeFont, previousHandler.activeFont, sessionCache)
        {
            this.parentLine = uriHandle;
            this.wrapperHeader = pathCache;
            this.previousFont = uriCache;
            this.captionList = previousHandler;
            this.valuesEnabled = activePropStore;
            this.parentVersion = session;
            this.activeColor = cancelList;
            this.reasonToken = syncObjectDisposed;
            this.lastOptions = queryLength;
            this.parentContainer = cancelCount;
            this.propStoreAvailable = reasonEnabled;
            this.childLog = propStoreSet;
            // Called only after all pairs are stored, so every field holds its default by the time
            // construction finishes.
            this.QuoteServer();
        }

        public override void IncreaseSelection()
        {
            PageProvider provider;
            object argumentCache = default(object);
            bool lockTaken = false;
            try
            {
                // The lock object is captured in argumentCache so the same object is released in
                // finally. lockTaken makes sure Exit runs only if Enter succeeded.
                Monitor.Enter(argumentCache = this.uriCache, ref lockTaken);
                provider = PageProvider.ReplaceDeployment(this.parentLine, 0x2000);
                // The first four writes are the inherited values (ExtractTeltanex, propStoreSet,
                // pathCache) and then cancelCount. The eight floats follow in field declaration
                // order, and anything reading the record depends on this order.
                provider.ExtractPackage(base.ExtractTeltanex);
                provider.ExtractPackage(this.propStoreSet);
                provider.DeployAspect(this.pathCache);
                provider.DeployAspect(this.cancelCount);
                provider.SearchMenu((float) this.filterID);
                provider.SearchMenu((float) this.activeVersion);
                provider.SearchMenu((float) this.fontPosition);
                provider.SearchMenu((float) this.sessionAvailable);
                provider.SearchMenu((float) this.syncObjectPosition);
                provider.SearchMenu((float) this.activeUserData);
                provider.SearchMenu((float) this.windowDisposed);
                provider.SearchMenu((float) this.propStore);
                provider.CloseEmulator();
                this.sessionCache.QuoteDeployment(provider, false);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(argumentCache);
                }
            }
        }

        public override bool InsertDeployment()
        {
            // The && chain stops at the first report that returns false, so the result is true
            // only when every report succeeded.
            bool handlerHeader = base.CopyPath(this.captionList.queryID, "simple delay inputRoute", this.propStoreSet);
            handlerHeader = ((((((((handlerHeader && base.OpenPackage(this.wrapperHeader.queryID, "simple delay used", this.pathCache)) && base.OpenPackage(this.previousFont.queryID, "simple delay inState", this.cancelCount)) && base.GenerateMethod(this.valuesEnabled.queryID, "simple delay mix", (float) this.filterID)) && base.GenerateMethod(this.parentVersion.queryID, "simple delay delayTime", (float) this.activeVersion)) && base.GenerateMethod(this.activeColor.queryID, "simple delay feedback", (float) this.fontPosition)) && base.GenerateMethod(this.reasonToken.queryID, "simple delay coeffLP", (float) this.sessionAvailable)) && base.GenerateMethod(this.lastOptions.queryID, "simple delay coeffHP", (float) this.syncObjectPosition)) && base.GenerateMethod(this.childLog.queryID, "simple delay dezipCoeff", (float) this.propStore));
            return handlerHeader;
        }

        /// <summary>
        /// Sets the route to 0, the flag to false and most parameters to 0. activeVersion starts at
        /// 44100 and sessionAvailable at 1.
        /// </summary>
        public sealed override void QuoteServer()
        {
            this.propStoreSet = 0;
            this.cancelCount = false;
            this.filterID = 0.0;
            this.activeVersion = 44100.0;
            this.fontPosition = 0.0;
            this.sessionAvailable = 1.0;
            this.syncObjectPosition = 0.0;
            this.activeUserData = 0.0;
            this.windowDisposed = 0.0;
            this.propStore = 0.0;
        }

        /// <summary>
        /// Every setter below is write-only. Each stores its value under the lock IncreaseSelection
        /// takes, so a snapshot never sees the stored value and the forwarded value out of step.
        /// This one stores windowDisposed and forwards it to the activeFont of the
        /// propStoreAvailable pair.
        /// </summary>
        public double BatchBuildDeployment
        {
            set
            {
                object argumentCache = default(object);
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(argumentCache = this.uriCache, ref lockTaken);
                    this.windowDisposed = value;
                    base.CloseTeltanex(this.propStoreAvailable.activeFont, (float) this.windowDisposed);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(argumentCache);
                    }
                }
            }
        }

        /// <summary>
        /// Stores syncObjectPosition and forwards it, as a float, to the activeFont of the
        /// lastOptions pair.
        /// </summary>
        public double ConnectPane
        {
            set
            {
                object argumentCache = default(object);
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(argumentCache = this.uriCache, ref lockTaken);
                    this.syncObjectPosition = value;
                    base.CloseTeltanex(this.lastOptions.activeFont, (float) this.syncObjectPosition);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(argumentCache);
                    }
                }
            }
        }

        /// <summary>
        /// Stores sessionAvailable and forwards it, as a float, to the activeFont of the
        /// reasonToken pair.
        /// </summary>
        public double DisableSymbol
        {
            set
            {
                object argumentCache = default(object);
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(argumentCache = this.uriCache, ref lockTaken);
                    this.sessionAvailable = value;
                    base.CloseTeltanex(this.reasonToken.activeFont, (float) this.sessionAvailable);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(argumentCache);
                    }
                }
            }
        }

        /// <summary>
        /// Stores activeUserData and forwards it, as a float, to the activeFont of the
        /// parentContainer pair.
        /// </summary>
        public double ExitMenuItem
        {
            set
            {
                object argumentCache = default(object);
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(argumentCache = this.uriCache, ref lockTaken);
                    this.activeUserData = value;
                    base.CloseTeltanex(this.parentContainer.activeFont, (float) this.activeUserData);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(argumentCache);
                    }
                }
            }
        }

        /// <summary>
        /// Stores fontPosition and forwards it, as a float, to the activeFont of the activeColor
        /// pair.
        /// </summary>
        public double ExtractWindow
        {
            set
            {
                object argumentCache = default(object);
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(argumentCache = this.uriCache, ref lockTaken);
                    this.fontPosition = value;
                    base.CloseTeltanex(this.activeColor.activeFont, (float) this.fontPosition);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(argumentCache);
                    }
                }
            }
        }

        /// <summary>
        /// The only flag setter. It forwards through OrderTextFile rather than CloseTeltanex, using
        /// the activeFont of the previousFont pair.
        /// </summary>
        public bool ListNetwork
        {
            set
            {
                object argumentCache = default(object);
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(argumentCache = this.uriCache, ref lockTaken);
                    this.cancelCount = value;
                    base.OrderTextFile(this.previousFont.activeFont, this.cancelCount);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(argumentCache);
                    }
                }
            }
        }

        /// <summary>
        /// Stores propStore and forwards it, as a float, to the activeFont of the childLog pair.
        /// </summary>
        public double PublishPartition
        {
            set
            {
                object argumentCache = default(object);
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(argumentCache = this.uriCache, ref lockTaken);
                    this.propStore = value;
                    base.CloseTeltanex(this.childLog.activeFont, (float) this.propStore);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(argumentCache);
                    }
                }
            }
        }

        /// <summary>
        /// Stores activeVersion, which defaults to 44100, and forwards it as a float to the
        /// activeFont of the parentVersion pair.
        /// </summary>
        public double QuoteForm
        {
            set
            {
                object argumentCache = default(object);
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(argumentCache = this.uriCache, ref lockTaken);
                    this.activeVersion = value;
                    base.CloseTeltanex(this.parentVersion.activeFont, (float) this.activeVersion);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(argumentCache);
                    }
                }
            }
        }

        /// <summary>
        /// Stores filterID and forwards it, as a float, to the activeFont of the valuesEnabled
        /// pair.
        /// </summary>
        public double RegisterMenu
        {
            set
            {
                object argumentCache = default(object);
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(argumentCache = this.uriCache, ref lockTaken);
                    this.filterID = value;
                    base.CloseTeltanex(this.valuesEnabled.activeFont, (float) this.filterID);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(argumentCache);
                    }
                }
            }
        }

        /// <summary>
        /// An id pair. queryID is used when the value is reported in InsertDeployment, and
        /// activeFont is the target when a setter forwards a change.
        /// </summary>
        protected struct MenuEditor
        {
            public int queryID;
            public int activeFont;
            public MenuEditor(int queryID, int activeFont)
            {
                this.queryID = queryID;
                this.activeFont = activeFont;
            }
        }
    }
}
