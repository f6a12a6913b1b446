/*
 * Base class for a unit whose labels describe a multi-tap delay: a few shared scalars plus a
 * fixed-size list of Deployment entries, one per tap. Subclasses choose the tap count and the id
 * pairs. Each AddinSite pair gives a queryID for InsertDeployment reports and an activeFont for
 * forwarding changes. IncreaseSelection writes the scalars and then every tap into a PageProvider
 * under the uriCache lock. The per-tap methods take the same lock, update one field of one tap and
 * forward it immediately. QuoteServer resets the scalars and each tap through
 * Deployment.SearchComponent.
 */
namespace AudioEngine
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    public abstract class MenuItemOptions : DeviceAttribute, ToolboxDesigner
    {
        /// <summary>
        /// The private list is added to only in the constructor, so its length, reported by
        /// ExtractConfig, stays fixed for the life of the object.
        /// </summary>
        private readonly List<Deployment> managerLength = new List<Deployment>();
        private readonly int parentLine;
        private readonly AddinSite wrapperHeader;
        private readonly AddinSite previousFont;
        private readonly AddinSite captionList;
        private readonly AddinSite valuesEnabled;
        private readonly AddinSite childLog;
        private readonly AddinSite childWrapper;
        private readonly AddinSite activeColor;
        private readonly AddinSite line;
        private readonly AddinSite activeLog;
        private readonly AddinSite parentVersion;
        private readonly AddinSite parentContainer;
        private readonly AddinSite propStoreAvailable;
        private bool cancelCount;
        private double filterID;
        private float propStore;
        /// <summary>
        /// This delegate is static and is created the first time QuoteServer runs, so all instances
        /// reuse one delegate instead of allocating one per reset.
        /// </summary>
        private static Action<Deployment> parentPropStore;
        public const int timerHeader = 5;

        /// <summary>
        /// Parameter names do not match their roles. sessionCache is the tap count, uriHandle goes
        /// to the base, pathCache becomes the provider id, and the activeFont of the
        /// activePropStore pair also goes to the base.
        /// </summary>
        protected MenuItemOptions(XmlFileFactory queryID, int activeFont, int sessionCache, int uriHandle, int pathCache, AddinSite uriCache, AddinSite previousHandler, AddinSite activePropStore, AddinSite session, AddinSite cancelList, AddinSite syncObjectDisposed, AddinSite queryLength, AddinSite cancelCount, AddinSite reasonEnabled, AddinSite propStoreSet, AddinSite parentFont, AddinSite namesDisposed) : base(queryID, activeFont, activePropStore.activeFont, uriHandle)
        {
            for (int i = 0; i < sessionCache; i++)
            {
                this.managerLength.Add(new Deployment());
            }
            this.parentLine = pathCache;
            this.wrapperHeader = uriCache;
            this.previousFont = previousHandler;
            this.captionList = activePropStore;
            this.valuesEnabled = session;
            this.childLog = cancelList;
            this.childWrapper = syncObjectDisposed;
            this.activeColor = queryLength;
            this.line = cancelCount;
            this.activeLog = reasonEnabled;
            this.parentVersion = propStoreSet;
            this.parentContainer = parentFont;
            this.propStoreAvailable = namesDisposed;
            // Runs after the taps exist, so the reset reaches every entry.
            this.QuoteServer();
        }

        /// <summary>
        /// Puts a tap's leading coefficient and then its coefficient array into one float array.
        /// For example, a uriCache of length 4 gives five values: pathCache followed by the four
        /// elements.
        /// </summary>
        private float[] ReplaceActivity(int configurationMapID)
        {
            float[] fileDeployment = new float[1 + this.managerLength[configurationMapID].uriCache.Length];
            fileDeployment[0] = this.managerLength[configurationMapID].pathCache;
            for (int i = 0; i < this.managerLength[configurationMapID].uriCache.Length; i++)
            {
                fileDeployment[i + 1] = this.managerLength[configurationMapID].uriCache[i];
            }
            return fileDeployment;
        }

        public override void IncreaseSelection()
        {
            PageProvider provider;
            object argumentCache = default(object);
            bool lockTaken = false;
            try
            {
                // Both the per-tap methods and the setters use this lock, so a tap cannot change
                // while its fields are being written.
                Monitor.Enter(argumentCache = this.uriCache, ref lockTaken);
                provider = PageProvider.ReplaceDeployment(this.parentLine, 0x2000);
                // The shared scalars come first: the inherited values, then cancelCount, filterID
                // as a double and propStore as a float.
                provider.ExtractPackage(base.ExtractTeltanex);
                provider.ExtractPackage(this.propStoreSet);
                provider.DeployAspect(this.pathCache);
                provider.DeployAspect(this.cancelCount);
                provider.SplitProject(this.filterID);
                provider.SearchMenu(this.propStore);
                // Each tap writes a variable-length block whose length depends on its uriCache.
                // Reading the record therefore needs each coefficient array's length, and the
                // order of writes must match the reader.
                foreach (Deployment deployment in this.managerLength)
                {
                    provider.SplitProject(deployment.queryID);
                    provider.SplitProject(deployment.activeFont);
                    provider.SplitProject(deployment.sessionCache);
                    provider.ExtractPackage(deployment.uriHandle);
                    provider.SearchMenu(deployment.pathCache);
                    foreach (float murBody in deployment.uriCache)
                    {
                        provider.SearchMenu(murBody);
                    }
                    provider.SearchMenu(deployment.previousHandler);
                    provider.SplitProject(deployment.activePropStore);
                }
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
            // The && chain stops at the first failed report, so the later scalar reports and all
            // tap reports are skipped once any call returns false.
            bool handlerHeader = base.CopyPath(this.captionList.queryID, "multi-tap delay inputRoute", this.propStoreSet);
            handlerHeader = (((handlerHeader && base.OpenPackage(this.wrapperHeader.queryID, "multi-tap delay used", this.pathCache)) && base.OpenPackage(this.previousFont.queryID, "multi-tap delay inState", this.cancelCount)) && base.CleanAspect(this.valuesEnabled.queryID, "multi-tap delay mix", this.filterID)) && base.GenerateMethod(this.childLog.queryID, "multi-tap delay dezip coeff", this.propStore);
            for (int i = 0; i < this.ExtractConfig; i++)
            {
                Deployment managerLength = this.managerLength[i];
                handlerHeader = handlerHeader && base.QuoteComponent(this.childWrapper.queryID, "multi-tap delay gain", i, i, managerLength.queryID);
                handlerHeader = handlerHeader && base.QuoteComponent(this.parentVersion.queryID, "multi-tap delay delay time", i, i, managerLength.activeFont);
                handlerHeader = handlerHeader && base.QuoteComponent(this.activeColor.queryID, "multi-tap delay feedback", i, i, managerLength.sessionCache);
                handlerHeader = handlerHeader && base.SaveImage(this.line.queryID, "multi-tap delay filter type", i, i, managerLength.uriHandle);
                // Coefficients are reported as one combined array, in the same layout that
                // RegisterEditor forwards.
                float[] handlerMap = this.ReplaceActivity(i);
                handlerHeader = handlerHeader && base.DisposeOptions(this.activeLog.queryID, "multi-tap delay filter coeffs", i, i, handlerMap);
                handlerHeader = handlerHeader && base.CloseComponent(this.parentContainer.queryID, "multi-tap delay lfo delta", i, i, managerLength.previousHandler);
                handlerHeader = handlerHeader && base.QuoteComponent(this.propStoreAvailable.queryID, "multi-tap delay lfo depth", i, i, managerLength.activePropStore);
            }
            return handlerHeader;
        }

        /// <summary>
        /// Used as the per-tap reset callback in QuoteServer.
        /// </summary>
        private static void PrintDockingPane(Deployment queryID)
        {
            queryID.SearchComponent();
        }

        /// <summary>
        /// Precondition: queryID must lie between 0 and ExtractConfig minus 1, or the list indexer
        /// throws. The finally block then still releases the lock.
        /// </summary>
        public void NavigatePlugin(int queryID, double activeFont)
        {
            object argumentCache = default(object);
            bool lockTaken = false;
            try
            {
                Monitor.Enter(argumentCache = this.uriCache, ref lockTaken);
                // This assignment through the list indexer compiles only because Deployment is a
                // reference type, so the stored tap itself is changed. The double is narrowed to
                // float before both storing and forwarding.
                this.managerLength[queryID].previousHandler = (float) activeFont;
                base.DisposeQueue(this.parentContainer.activeFont, queryID, this.managerLength[queryID].previousHandler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(argumentCache);
                }
            }
        }

        /// <summary>
        /// Stores the tap's activePropStore at full double precision and forwards it to the
        /// activeFont of the propStoreAvailable pair.
        /// </summary>
        public void DetachWindow(int queryID, double activeFont)
        {
            object argumentCache = default(object);
            bool lockTaken = false;
            try
            {
                Monitor.Enter(argumentCache = this.uriCache, ref lockTaken);
                this.managerLength[queryID].activePropStore = activeFont;
                base.ExitBookmark(this.propStoreAvailable.activeFont, queryID, this.managerLength[queryID].activePropStore);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(argumentCache);
                }
            }
        }

        /// <summary>
        /// Resets the shared scalars and then calls SearchComponent on every tap. The number of
        /// taps does not change.
        /// </summary>
        public sealed override void QuoteServer()
        {
            this.cancelCount = false;
            this.filterID = 0.0;
            this.propStore = 0f;
            this.propStoreSet = 0;
            List<Deployment> list = this.managerLength;
            if (parentPropStore == null)
            {
                parentPropStore = new Action<Deployment>(PrintDockingPane);
            }
            list.ForEach(parentPropStore);
        }

        /// <summary>
        /// Replaces a tap's leading coefficient and copies sessionCache into its existing
        /// coefficient array.
        /// </summary>
        public void RegisterEditor(int queryID, double activeFont, double[] sessionCache)
        {
            object argumentCache = default(object);
            bool lockTaken = false;
            try
            {
                Monitor.Enter(argumentCache = this.uriCache, ref lockTaken);
                this.managerLength[queryID].pathCache = (float) activeFont;
                // The copy runs over sessionCache.Length. A longer input throws
                // IndexOutOfRangeException partway through and leaves the earlier writes in place.
                // A shorter input leaves the tail elements unchanged.
                for (int i = 0; i < sessionCache.Length; i++)
                {
                    this.managerLength[queryID].uriCache[i] = (float) sessionCache[i];
                }
                // The whole combined array is forwarded, not just the changed elements.
                float[] buildLevel = this.ReplaceActivity(queryID);
                base.HideAction(this.activeLog.activeFont, queryID, buildLevel);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(argumentCache);
                }
            }
        }

        /// <summary>
        /// Stores the tap's queryID value and forwards it to the activeFont of the childWrapper
        /// pair.
        /// </summary>
        public void ReplaceServer(int queryID, double activeFont)
        {
            object argumentCache = default(object);
            bool lockTaken = false;
            try
            {
                Monitor.Enter(argumentCache = this.uriCache, ref lockTaken);
                this.managerLength[queryID].queryID = activeFont;
                base.ExitBookmark(this.childWrapper.activeFont, queryID, this.managerLength[queryID].queryID);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(argumentCache);
                }
            }
        }

        /// <summary>
        /// Stores the tap's sessionCache value and forwards it to the activeFont of the activeColor
        /// pair.
        /// </summary>
        public void ShowMemory(int queryID, double activeFont)
        {
            object argumentCache = default(object);
            bool lockTaken = false;
            try
            {
                Monitor.Enter(argumentCache = this.uriCache, ref lockTaken);
                this.managerLength[queryID].sessionCache = activeFont;
                base.ExitBookmark(this.activeColor.activeFont, queryID, this.managerLength[queryID].sessionCache);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(argumentCache);
                }
            }
        }

        public void SplitStream(int queryID, float activeFont)
        {
            object argumentCache = default(object);
            bool lockTaken = false;
            try
            {
                Monitor.Enter(argumentCache = this.uriCache, ref lockTaken);
                // Rounds by adding 0.5 and truncating toward zero. This gives half-up rounding for
                // non-negative input, for example 2.4 becomes 2 and 2.5 becomes 3. For negative
                // input it differs: -1.6 becomes -1.1, which truncates to -1.
                this.managerLength[queryID].uriHandle = (int) (activeFont + 0.5f);
                base.IncreaseNetwork(this.line.activeFont, queryID, this.managerLength[queryID].uriHandle);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(argumentCache);
                }
            }
        }

        /// <summary>
        /// Stores the tap's activeFont value and forwards it to the activeFont of the parentVersion
        /// pair.
        /// </summary>
        public void UpdateMenu(int queryID, double activeFont)
        {
            object argumentCache = default(object);
            bool lockTaken = false;
            try
            {
                Monitor.Enter(argumentCache = this.uriCache, ref lockTaken);
                this.managerLength[queryID].activeFont = activeFont;
                base.ExitBookmark(this.parentVersion.activeFont, queryID, this.managerLength[queryID].activeFont);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(argumentCache);
                }
            }
        }

        /// <summary>
        /// Stores propStore as a float and forwards it to the activeFont of the childLog pair.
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
                    this.propStore = (float) value;
                    base.CloseTeltanex(this.childLog.activeFont, this.propStore);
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
        /// filterID keeps double precision here and is forwarded through IncreaseControl to the
        /// activeFont of the valuesEnabled pair.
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
                    base.IncreaseControl(this.valuesEnabled.activeFont, this.filterID);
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
        /// Stores the flag and forwards it through OrderTextFile to the activeFont of the
        /// previousFont pair.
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
        /// The tap count, fixed at construction. InsertDeployment loops over it, and valid per-tap
        /// indices run from 0 to this value minus 1.
        /// </summary>
        public int ExtractConfig
        {
            get
            {
                return this.managerLength.Count;
            }
        }

        /// <summary>
        /// An id pair. queryID is used in InsertDeployment reports, and activeFont is the target
        /// when a value is forwarded.
        /// </summary>
        protected struct AddinSite
        {
            public int queryID;
            public int activeFont;
            public AddinSite(int queryID, int activeFont)
            {
                this.queryID = queryID;
                this.activeFont = activeFont;
            }
        }
    }
}
