using System.Diagnostics;
using System.Threading;

using PRIRORA;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Each setter stores its value and sends it to the device while holding the filterInitialized
    /// lock, so a full AttachAddin snapshot never interleaves with a single-parameter update.
    /// </summary>
    public class ProcessStack : DeviceAttribute, DirectoryContext, ClientOptions
    {
        // Class that controls the de-noiser processes.

        public const int addressToken = 6;

        /// <summary>
        /// Default for nextTimer until a sample rate is set; CheckProject restores it on every
        /// reset.
        /// </summary>
        public const double idSet = 99999;

        // a few constants - 6 is the number of bands
        private const int kResourcesClaimed = 6;

        // holds the sample rate value
        private double nextTimer;

        // whether or not the process is switched in
        private bool idHandle;

        // holds whether or not the attack is long
        private bool activeMessage;

        // holds whether or not the release is long
        private bool reasonDisposed;

        // holds the range value
        private int uriAvailable;

        // holds the threshold value
        private double dataCount;

        // this is the array that holds the gain values.
        // array is six big because it is six bands.
        private double[] userDataInitialized;

        // constructor
        public ProcessStack(ComponentSerializer nextPropStore, int syncObjectCache)
            : base(nextPropStore, syncObjectCache, 2406, ResourceQueue.managerToken)
        {
            // Runs the reset so the fields hold their defaults before any setter or AttachAddin
            // can send them to the device.
            CheckProject();
        }

        // Function to initialize the process's values to match the c# code
        public override void CheckProject()
        {
            // Every reset puts the input route back to the shared default, discarding whatever
            // route was set before.
            timerInstance = ResourceQueue.syncObjectCache;
            nextTimer = idSet;
            idHandle = false;
            activeMessage = false;
            reasonDisposed = false;
            uriAvailable = 0;
            dataCount = 1.0;
            // A fresh array is allocated on each reset, so a reference taken to the old gain array
            // no longer follows this process.
            this.userDataInitialized = new double[kResourcesClaimed];
            for (int i = 0; i < kResourcesClaimed; i++)
            {
                // Every band starts at 1.0, the same value as the threshold default.
                this.userDataInitialized[i] = 1.0;
            }
        }

        /// <summary>
        /// Sends every setting in one 2400 packet; the device reads the fields by position, so this
        /// write order must not change without changing the reader.
        /// </summary>
        public override void AttachAddin(ComponentSerializer nextPropStore)
        {
            ImageHelper functionConfig;
            bool lockObject = false;
            object selectGroupString = default;
            try
            {
                // Enter with ref lockObject marks the lock as taken even if an exception arrives
                // inside Enter, so the finally block releases it exactly once.
                Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);

                // The packet is opened with a 128 capacity; at the current field count and six
                // bands that fits, but adding fields or bands must stay within it.
                functionConfig = ImageHelper.PrintStub(2400, 128);

                functionConfig.ExitActivator(ExitDatabase);
                functionConfig.UncheckMethod(firstName);
                functionConfig.UncheckMethod(idHandle);
                functionConfig.ExitActivator(timerInstance);

                // Sample rate goes out as a double, before range, and its position in the packet
                // is fixed.
                functionConfig.UpdateDisk(nextTimer);
                functionConfig.ExitActivator(uriAvailable);

                functionConfig.UncheckMethod(activeMessage);
                functionConfig.UncheckMethod(reasonDisposed);

                functionConfig.UpdateDisk(dataCount);

                // Gains follow the threshold in band order 0 to 5, always all kResourcesClaimed of
                // them.
                for (int i = 0; i < kResourcesClaimed; i++)
                {
                    functionConfig.UpdateDisk(userDataInitialized[i]);
                }

                // The second argument is passed as false here, as in every other block.
                nextPropStore.RemoveResource(functionConfig, false);
            }
            finally
            {
                // Only release the lock if Enter actually took it; Exit without ownership throws
                // SynchronizationLockException.
                if (lockObject)
                {
                    Monitor.Exit(selectGroupString);
                }
            }
        }

        // Whether or not the process is switched in
        public bool FormatForm
        {
            // The stored value and the value sent under 2404 always match because both happen
            // inside the same lock.
            set // set method is called when the de-noiser in-state function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    idHandle = value;
                    OpenToolbox(2404, idHandle);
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

        // the sample rate that the process works with
        double ClientOptions.UpdateMethod
        {
            // This is an explicit interface implementation, so it can only be reached through a
            // ClientOptions reference.
            set // set method is called when the de-noiser sample rate function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    nextTimer = value;
                    ClearNetwork(2408, nextTimer);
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

        // whether the attack should be long
        public bool CleanPackage
        {
            set // set method is called when the de-noiser long attack function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    activeMessage = value;
                    OpenToolbox(2416, activeMessage);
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

        // whether the release should be long
        public bool SaveXmlFile
        {
            set // set method is called when the de-noiser long release function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    reasonDisposed = value;
                    OpenToolbox(2418, reasonDisposed);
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

        // the range of the process
        public int ReducePackage
        {
            set // set method is called when the de-noiser range function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    uriAvailable = value;
                    // Range is an int, so it goes out through ClearStore rather than the double
                    // path.
                    ClearStore(2410, uriAvailable);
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

        // the threshold of the process
        public double CleanGroup
        {
            set // set method is called when the de-noiser threshold function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    dataCount = value;
                    ClearNetwork(2412, dataCount);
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

        // the gain of the process for a band
        public void ChangePackage(int nextPropStore, double syncObjectCache)
        {
            bool lockObject = false;
            object selectGroupString = default;
            try
            {
                Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                // Only the upper bound is checked; a negative band index is not caught here and
                // throws IndexOutOfRangeException from the array write.
                if (nextPropStore < kResourcesClaimed)
                {
                    this.userDataInitialized[nextPropStore] = syncObjectCache;
                    // Sends the band index with its new gain under 2414, so the device updates
                    // just that one band.
                    ReduceNetwork(2414, (int)nextPropStore, this.userDataInitialized[nextPropStore]);
                }
                else
                {
                    // An index at or above six is logged and dropped; nothing is stored and
                    // nothing is sent.
                    MemoryEventArgs.syncObjectCache.TraceEvent(TraceEventType.Error, 0, "SetGain: Invalid band index {0}", nextPropStore);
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

        // Writes all parameters to file
        public override bool SortOptions(FormSite nextPropStore)
        {
            // Save all key-values
            bool pciAsync = true;
            // The && chain stops at the first failed write, so later keys are skipped and the
            // method returns false.
            pciAsync = pciAsync && JoinLine(nextPropStore, 2403, "de-noiser used", firstName);
            pciAsync = pciAsync && JoinLine(nextPropStore, 2405, "de-noiser inState", idHandle);
            // Each file key is one above the matching device id, for example range is sent as 2410
            // and saved as 2411.
            pciAsync = pciAsync && RebuildTemplate(nextPropStore, 2407, "de-noiser input route", timerInstance);
            pciAsync = pciAsync && JoinXmlFile(nextPropStore, 2409, "de-noiser sample rate", nextTimer);
            pciAsync = pciAsync && RebuildTemplate(nextPropStore, 2411, "de-noiser range", uriAvailable);
            pciAsync = pciAsync && JoinLine(nextPropStore, 2417, "de-noiser long attack", activeMessage);
            pciAsync = pciAsync && JoinLine(nextPropStore, 2419, "de-noiser long release", reasonDisposed);
            pciAsync = pciAsync && JoinXmlFile(nextPropStore, 2413, "de-noiser threshold", dataCount);
            // All six bands use key 2415; the band number is passed twice to tell the entries
            // apart.
            for (int i = 0; i < kResourcesClaimed; i++)
            {
                pciAsync = pciAsync && CloseTeltanex(nextPropStore, 2415, "de-noiser gain", i, i, this.userDataInitialized[i]);
            }
            return pciAsync;
        }
    }
}
