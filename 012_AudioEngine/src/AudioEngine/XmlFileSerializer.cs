using System;
using System.Threading;

using PRIRORA;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Band-split flanger in the 2800 id range; its crossover holds exactly seven coefficients.
    /// </summary>
    public sealed class XmlFileSerializer : DeviceAttribute, DirectoryContext
    {
        //whether or not the process is switched in
        private bool idHandle;

        // holds the mix value
        private double lastKeywords;

        // holds the feedback value
        private double syncObjectHandle;

        // holds the LFO depth value
        private double userDataPosition;

        // holds the crossover coefficients
        private double[] nextUserData;

        // holds the LFO delta value
        private float wrapperInstance;

        // constructor
        public XmlFileSerializer(ComponentSerializer nextPropStore, int syncObjectCache)
            : base(nextPropStore, syncObjectCache, 2806, ResourceQueue.valuesCache)
        {
            // Brings every field to its default before the object is used.
            CheckProject();
        }

        // Function to initialize the process's values to match the c# code
        public override void CheckProject()
        {
            timerInstance = ResourceQueue.syncObjectCache;
            idHandle = false;
            lastKeywords = 0;
            syncObjectHandle = 0;
            userDataPosition = 0;
            // Seven zeros by default; RegisterEmulator only accepts arrays of this same length.
            this.nextUserData = new double[7];
            wrapperInstance = 0.0f;
        }

        /// <summary>
        /// Sends the state in one 2800 packet: header fields, mix, feedback, LFO depth, seven
        /// coefficients, then the LFO delta as a float.
        /// </summary>
        public override void AttachAddin(ComponentSerializer nextPropStore)
        {
            ImageHelper functionConfig;
            bool lockObject = false;
            object selectGroupString = default;
            try
            {
                Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);

                functionConfig = ImageHelper.PrintStub(2800, 128);

                functionConfig.ExitActivator(ExitDatabase);
                functionConfig.UncheckMethod(firstName);
                functionConfig.UncheckMethod(idHandle);
                functionConfig.ExitActivator(timerInstance);

                functionConfig.UpdateDisk(lastKeywords);
                functionConfig.UpdateDisk(syncObjectHandle);
                functionConfig.UpdateDisk(userDataPosition);

                // The length is fixed at seven here; it depends on RegisterEmulator never storing
                // an array of any other size.
                for (int i=0; i<7; i++)
                {
                    functionConfig.UpdateDisk(nextUserData[i]);
                }

                functionConfig.NavigateDialog(wrapperInstance);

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
            set // set method is called when the band split flanger in-state function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    idHandle = value;
                    OpenToolbox(2804, idHandle);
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
            set // set method is called when the band split flanger mix function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    lastKeywords = value;
                    ClearNetwork(2808, lastKeywords);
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
            set // set method is called when the band split flanger feedback function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    syncObjectHandle = value;
                    ClearNetwork(2810, syncObjectHandle);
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
            set // set method is called when the band split flanger LFODepth function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    userDataPosition = value;
                    ClearNetwork(2814, userDataPosition);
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

        // the seven crossover coefficients of the band split
        public void RegisterEmulator(double[] nextPropStore)
        {
            bool lockObject = false;
            object selectGroupString = default;
            try
            {
                Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                // Any other length, including empty, is rejected and the previous coefficients
                // stay in use. A null array throws NullReferenceException while the lock is still
                // held.
                if (nextPropStore.Length == 7)
                {
                    // The caller's array is stored, not copied, so changing it later changes what
                    // AttachAddin and SortOptions send without any new send under 2816.
                    this.nextUserData = nextPropStore;
                    CleanActivity(2816, nextUserData);
                }
                else
                {
                    // The rejection only goes to the console, unlike the de-noiser, which logs
                    // through TraceEvent.
                    Console.WriteLine("FlangerBandsplitProcess.SetCrossoverCoeff(): ERROR: Invalid array size");
                }
            }
            finally
            {
                if (lockObject)
                {
                    Monitor.Exit(selectGroupString);
                }
            }
        }

        // the LFO delta of the sweep
        public float ReduceToolbox
        {
            set // set method is called when the band split flanger LFODelta function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    wrapperInstance = value;
                    CheckCondition(2812, wrapperInstance);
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
            bool pciAsync = RebuildTemplate(nextPropStore, 2807, "band split flanger input route", timerInstance);
            pciAsync = pciAsync && JoinLine(nextPropStore, 2803, "band split flanger used", firstName);
            pciAsync = pciAsync && JoinLine(nextPropStore, 2805, "band split flanger inState", idHandle);
            pciAsync = pciAsync && JoinXmlFile(nextPropStore, 2809, "band split flanger mix", lastKeywords);
            pciAsync = pciAsync && JoinXmlFile(nextPropStore, 2811, "band split flanger feedback", syncObjectHandle);
            pciAsync = pciAsync && JoinXmlFile(nextPropStore, 2815, "band split flanger LFODepth", userDataPosition);
            // All seven coefficients are saved together as one array under key 2817.
            pciAsync = pciAsync && EditBuilder(nextPropStore, 2817, "band split crossoverCoeff", nextUserData);
            pciAsync = pciAsync && CopyCommand(nextPropStore, 2813, "band split flanger LFODelta", wrapperInstance);
            return pciAsync;
        }
    }
}
