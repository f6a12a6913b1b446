using System.Threading;

using PRIRORA;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Panning flanger in the 2900 id range; it derives from MemoryManager and keeps separate left
    /// and right input routes in timerInstance[0] and [1].
    /// </summary>
    public sealed class AssemblyDesigner : MemoryManager, DirectoryContext
    {
        // whether or not the process is switched in
        private bool idHandle;

        // holds the mix value
        private double lastKeywords;

        // holds the feedback value
        private double syncObjectHandle;

        // holds the LFO depth value
        private double userDataPosition;

        // holds the LFO depth panning value
        private double cancelHandle;

        // holds the LFO delta value
        private float wrapperInstance;

        // holds the LFO delta panning value
        private float lineHeader;

        // constructor
        public AssemblyDesigner(ComponentSerializer nextPropStore, int syncObjectCache)
            : base(nextPropStore, syncObjectCache, 2906, ResourceQueue.sessionInitialized)
        {
            CheckProject();
        }

        // Function to initialize the process's values to match the c# code
        public override void CheckProject()
        {
            // Both channels reset to the same default route.
            timerInstance[0] = ResourceQueue.syncObjectCache;
            timerInstance[1] = ResourceQueue.syncObjectCache;
            idHandle = false;
            lastKeywords = 0;
            syncObjectHandle = 0;
            userDataPosition = 0;
            cancelHandle = 0;
            wrapperInstance = 0.0f;
            lineHeader = 0.0f;
        }

        /// <summary>
        /// Sends one 2900 packet with both routes, then four doubles, then the two float deltas, in
        /// a fixed order.
        /// </summary>
        public override void AttachAddin(ComponentSerializer nextPropStore)
        {
            ImageHelper functionConfig;
            bool lockObject = false;
            object selectGroupString = default;
            try
            {
                Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);

                functionConfig = ImageHelper.PrintStub(2900, 128);

                functionConfig.ExitActivator(ExitDatabase);
                functionConfig.UncheckMethod(firstName);
                functionConfig.UncheckMethod(idHandle);
                // Left route first, then right; the device reads them by position.
                functionConfig.ExitActivator(timerInstance[0]);
                functionConfig.ExitActivator(timerInstance[1]);

                functionConfig.UpdateDisk(lastKeywords);
                functionConfig.UpdateDisk(syncObjectHandle);
                functionConfig.UpdateDisk(userDataPosition);
                functionConfig.UpdateDisk(cancelHandle);

                functionConfig.NavigateDialog(wrapperInstance);
                functionConfig.NavigateDialog(lineHeader);

                nextPropStore.RemoveResource(functionConfig, false);
            }
            finally
            {
                if (lockObject)
                {
                    Monitor.Exit(selectGroupString);
                }
            }
        }

        // Whether or not the process is switched in
        public bool FormatForm
        {
            set // set method is called when the panning flanger in-state function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    idHandle = value;
                    OpenToolbox(2904, idHandle);
                }
                finally
                {
                    if (lockObject)
                    {
                        Monitor.Exit(selectGroupString);
                    }
                }
            }
        }

        // the amount of mix to overlay
        public double CloneClient
        {
            set // set method is called when the panning flanger mix function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    lastKeywords = value;
                    ClearNetwork(2908, lastKeywords);
                }
                finally
                {
                    if (lockObject)
                    {
                        Monitor.Exit(selectGroupString);
                    }
                }
            }
        }

        // the feedback rate of the flanger loop
        public double ChangeEditor
        {
            set // set method is called when the panning flanger feedback function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    syncObjectHandle = value;
                    ClearNetwork(2910, syncObjectHandle);
                }
                finally
                {
                    if (lockObject)
                    {
                        Monitor.Exit(selectGroupString);
                    }
                }
            }
        }

        // the amount of LFO to sweep with
        public double GenerateBookmark
        {
            set // set method is called when the panning flanger LFODepth function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    userDataPosition = value;
                    ClearNetwork(2914, userDataPosition);
                }
                finally
                {
                    if (lockObject)
                    {
                        Monitor.Exit(selectGroupString);
                    }
                }
            }
        }

        // amount of panning to do
        public double RemoveSolution
        {
            set // set method is called when the panning flanger LFODepthPanning function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    cancelHandle = value;
                    // Depth panning is sent under 2918 and saved under 2919.
                    ClearNetwork(2918, cancelHandle);
                }
                finally
                {
                    if (lockObject)
                    {
                        Monitor.Exit(selectGroupString);
                    }
                }
            }
        }

        // the LFO delta of the sweep
        public float ReduceToolbox
        {
            set // set method is called when the panning flanger LFODelta function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    wrapperInstance = value;
                    CheckCondition(2912, wrapperInstance);
                }
                finally
                {
                    if (lockObject)
                    {
                        Monitor.Exit(selectGroupString);
                    }
                }
            }
        }

        // the amount of LFO sweep to pan
        public float ConnectDomain
        {
            set // set method is called when the panning flanger LFODeltaPanning function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    lineHeader = value;
                    CheckCondition(2916, lineHeader);
                }
                finally
                {
                    if (lockObject)
                    {
                        Monitor.Exit(selectGroupString);
                    }
                }
            }
        }

        // Writes all parameters to file
        public override bool SortOptions(FormSite nextPropStore)
        {
            // Save all key-values
            bool pciAsync = BuildFile(nextPropStore, 2907, "panning flanger inputRouteL", 0, 0, timerInstance[0]);
            pciAsync = pciAsync && BuildFile(nextPropStore, 2907, "panning flanger inputRouteR", 1, 1, timerInstance[1]);

            pciAsync = pciAsync && JoinLine(nextPropStore, 2903, "panning flanger used", firstName);
            pciAsync = pciAsync && JoinLine(nextPropStore, 2905, "panning flanger inState", idHandle);
            pciAsync = pciAsync && JoinXmlFile(nextPropStore, 2909, "panning flanger mix", lastKeywords);
            pciAsync = pciAsync && JoinXmlFile(nextPropStore, 2911, "panning flanger feedback", syncObjectHandle);
            pciAsync = pciAsync && JoinXmlFile(nextPropStore, 2915, "panning flanger LFODepth", userDataPosition);
            pciAsync = pciAsync && JoinXmlFile(nextPropStore, 2919, "panning flanger LFODepthPanning", cancelHandle);
            pciAsync = pciAsync && CopyCommand(nextPropStore, 2913, "panning flanger LFODelta", wrapperInstance);
            // The last write's result is returned directly, which has the same effect as the &&
            // chain.
            return pciAsync && CopyCommand(nextPropStore, 2917, "panning flanger LFODeltaPanning", lineHeader);
        }
    }
}
