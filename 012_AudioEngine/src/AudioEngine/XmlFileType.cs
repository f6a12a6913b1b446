using System.Threading;

using PRIRORA;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Enhancer block using the 3500 id range; it has the same locking and packet layout rules as
    /// the de-noiser.
    /// </summary>
    public class XmlFileType : DeviceAttribute, DirectoryContext
    {
        // Class that controls the enhancer processes.

        // whether or not the process is switched in
        private bool idHandle;

        /// <summary>
        /// Sent under 3520 and included in the packet, but never written by SortOptions, so it is
        /// lost when settings are reloaded from file.
        /// </summary>
        private float outputMap;

        /// <summary>
        /// Sent under 3522 and included in the packet, but not saved to file, the same as
        /// outputMap.
        /// </summary>
        private float currentOptions;

        // holds the LF cut off value
        private float currentMessage;

        // holds the LF drive value
        private float currentUserData;

        // holds the LF amount value
        private float firstManager;

        // holds the HF cut off value
        private float nextVariable;

        // holds the HF drive value
        private float timerSet;

        // holds the HF amount value
        private float propStoreEnabled;

        // constructor
        public XmlFileType(ComponentSerializer nextPropStore, int syncObjectCache)
            : base(nextPropStore, syncObjectCache, 3506, ResourceQueue.firstSession)
        {
            CheckProject();
        }

        // Function to initialize the process's values to match the c# code
        public override void CheckProject()
        {
            // A reset returns the input route to the shared default and undoes any route chosen
            // earlier.
            timerInstance = ResourceQueue.syncObjectCache;
            idHandle = false;
            // Both unsaved values start at 1.0, while the LF and HF cut offs start at 0.5 and
            // drive and amount start at 0.
            outputMap = 1.0f;
            currentOptions = 1.0f;
            currentMessage = 0.5f;
            currentUserData = 0.0f;
            firstManager = 0.0f;
            nextVariable = 0.5f;
            timerSet = 0.0f;
            propStoreEnabled = 0.0f;
        }

        /// <summary>
        /// Sends the whole state in one 3500 packet; every float goes out through NavigateDialog in
        /// a fixed order that the device relies on.
        /// </summary>
        public override void AttachAddin(ComponentSerializer nextPropStore)
        {
            ImageHelper functionConfig;
            bool lockObject = false;
            object selectGroupString = default;
            try
            {
                Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);

                functionConfig = ImageHelper.PrintStub(3500, 128);

                functionConfig.ExitActivator(ExitDatabase);
                functionConfig.UncheckMethod(firstName);
                functionConfig.UncheckMethod(idHandle);
                functionConfig.ExitActivator(timerInstance);

                // The two unsaved values go first, then LF cut off, LF drive, LF amount, HF cut
                // off, HF drive, HF amount.
                functionConfig.NavigateDialog(outputMap);
                functionConfig.NavigateDialog(currentOptions);
                functionConfig.NavigateDialog(currentMessage);
                functionConfig.NavigateDialog(currentUserData);
                functionConfig.NavigateDialog(firstManager);
                functionConfig.NavigateDialog(nextVariable);
                functionConfig.NavigateDialog(timerSet);
                functionConfig.NavigateDialog(propStoreEnabled);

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
            set // set method is called when the enhancer in-state function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    idHandle = value;
                    OpenToolbox(3504, idHandle);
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

        /// <summary>
        /// Stores outputMap and sends it under 3520; the pattern is the same as the commented
        /// setters.
        /// </summary>
        public float CleanResource
        {
            set
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    outputMap = value;
                    // Floats go through CheckCondition, while the doubles in other blocks use
                    // ClearNetwork.
                    CheckCondition(3520, outputMap);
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

        /// <summary>
        /// Stores currentOptions and sends it under 3522.
        /// </summary>
        public float ToggleImage
        {
            set
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    currentOptions = value;
                    CheckCondition(3522, currentOptions);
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

        // the LF cut off for the LF enhancer
        public float InsertClient
        {
            set // set method is called when the enhancer LF cut off function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    currentMessage = value;
                    // LF cut off goes to device id 3508 and is saved under file key 3509.
                    CheckCondition(3508, currentMessage);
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

        // the HF cut off for the HF enhancer
        public float CleanDrive
        {
            set // set method is called when the enhancer HF cut off function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    nextVariable = value;
                    CheckCondition(3510, nextVariable);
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

        // the LF drive for the LF enhancer
        public float RegisterToolbar
        {
            set // set method is called when the enhancer LF drive function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    currentUserData = value;
                    CheckCondition(3512, currentUserData);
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

        // the HF drive for the HF enhancer
        public float ExitDirectory
        {
            set // set method is called when the enhancer HF drive function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    timerSet = value;
                    CheckCondition(3514, timerSet);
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

        // the LF amount for the LF enhancer
        public float ExitDevice
        {
            set // set method is called when the enhancer LF amount function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    firstManager = value;
                    CheckCondition(3516, firstManager);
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

        // the HF amount for the HF enhancer
        public float DisconnectActivity
        {
            set // set method is called when the enhancer HF amount function is called
            {
                bool lockObject = false;
                object selectGroupString = default;
                try
                {
                    Monitor.Enter(selectGroupString = filterInitialized, ref lockObject);
                    propStoreEnabled = value;
                    CheckCondition(3518, propStoreEnabled);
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
            bool pciAsync = true;
            // The file order differs from the packet order; keys are matched by id, so this order
            // only changes which write runs first.
            pciAsync = pciAsync && JoinLine(nextPropStore, 3503, "Enhancer used", firstName);
            pciAsync = pciAsync && JoinLine(nextPropStore, 3505, "Enhancer inState", idHandle);
            pciAsync = pciAsync && RebuildTemplate(nextPropStore, 3507, "Enhancer input route", timerInstance);
            // Float settings are saved with CopyCommand; the de-noiser's doubles use JoinXmlFile
            // instead.
            pciAsync = pciAsync && CopyCommand(nextPropStore, 3509, "Enhancer LF cut off", currentMessage);
            pciAsync = pciAsync && CopyCommand(nextPropStore, 3511, "Enhancer HF cut off", nextVariable);
            pciAsync = pciAsync && CopyCommand(nextPropStore, 3513, "Enhancer LF drive", currentUserData);
            pciAsync = pciAsync && CopyCommand(nextPropStore, 3515, "Enhancer HF drive", timerSet);
            pciAsync = pciAsync && CopyCommand(nextPropStore, 3517, "Enhancer LF amount", firstManager);
            pciAsync = pciAsync && CopyCommand(nextPropStore, 3519, "Enhancer HF amount", propStoreEnabled);
            return pciAsync;
        }
    }
}
