/*
 * Holds the Tape Echo settings, as AddView's labels name them. It passes 5106 and
 * MemoryCollection.optionsEnabled to the NodeService base, which also holds the input route
 * userDataInitialized. The constructor calls DisposeSymbol for defaults, and each write-only
 * setter stores and sends one setting on an even ID from 5104 to 5122. HideNetwork sends
 * everything in message 5100, and AddView checks each setting against an EditorConverter on the
 * next odd ID.
 */
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using Options;
using PRIRORA.Assigner;
using PRIRORA.TalbeVik;
using Status;

namespace AudioEngine
{
    public class ControlStack : NodeService, MenuItemAttribute
    {
        /// <summary>
        /// By AddView's labels: this is the in state, then wrapperEnabled is delay, currentAddress
        /// repeats, syncObjectList bass, rootMessage treble, windowToken mix, currentName wow and
        /// flutter, previousData drive and pathID output gain.
        /// </summary>
        private bool containerCollection;
        private float wrapperEnabled;
        private float currentAddress;
        private float syncObjectList;
        private float rootMessage;
        private float windowToken;
        private float currentName;
        private float previousData;
        private float pathID;

        public ControlStack(BuilderOptions urlList, int cancelInitialized)
            : base(urlList, cancelInitialized, 5106, MemoryCollection.optionsEnabled)
        {
            DisposeSymbol();
        }

        /// <summary>
        /// Not sealed, so a subclass override would run from this constructor before the subclass
        /// constructor body. Defaults: the route comes from MemoryCollection.cancelInitialized, the
        /// effect is off, and every float is 0 except the output gain pathID, which is 1.
        /// </summary>
        public override void DisposeSymbol()
        {
            userDataInitialized = MemoryCollection.cancelInitialized;
            containerCollection = false;
            wrapperEnabled = 0f;
            currentAddress = 0f;
            syncObjectList = 0f;
            rootMessage = 0f;
            windowToken = 0f;
            currentName = 0f;
            previousData = 0f;
            pathID = 1f;
        }

        public override void HideNetwork(BuilderOptions urlList)
        {
            lock (categoryID)
            {
                // Snapshot message 5100. Here the in-state flag comes before the route, unlike the
                // FENLEDEX meter snapshot, so the hardware must read this layout for this processor.
                ConfigQueue deliveryAutomation = ConfigQueue.UnregisterEditor(5100, 128);
                // After the noted order of the flag and route, the eight floats follow in the same
                // order as their setters' IDs.
                deliveryAutomation.DisconnectDialog(SaveDialog);
                deliveryAutomation.QuoteOptions(userDataID);
                deliveryAutomation.QuoteOptions(containerCollection);
                deliveryAutomation.DisconnectDialog(userDataInitialized);
                deliveryAutomation.CheckMenuItem(wrapperEnabled);
                deliveryAutomation.CheckMenuItem(currentAddress);
                deliveryAutomation.CheckMenuItem(syncObjectList);
                deliveryAutomation.CheckMenuItem(rootMessage);
                deliveryAutomation.CheckMenuItem(windowToken);
                deliveryAutomation.CheckMenuItem(currentName);
                deliveryAutomation.CheckMenuItem(previousData);
                deliveryAutomation.CheckMenuItem(pathID);

                urlList.DeleteToolbox(deliveryAutomation, false);
            }
        }

        /// <summary>
        /// Each setter stores and sends inside the lock on categoryID. The bool goes through
        /// DisposeToolbar and each float through ReplaceRegistry, so a new setting needs the sender
        /// for its type and an unused even ID.
        /// </summary>
        public bool FindToolbar
        {
            set
            {
                lock (categoryID)
                {
                    containerCollection = value;
                    DisposeToolbar(5104, containerCollection);
                }
            }
        }
        public float PrintMemory
        {
            set
            {
                lock (categoryID)
                {
                    wrapperEnabled = value;
                    ReplaceRegistry(5108, wrapperEnabled);
                }
            }
        }
        public float ResolveEditor
        {
            set
            {
                lock (categoryID)
                {
                    currentAddress = value;
                    ReplaceRegistry(5110, currentAddress);
                }
            }
        }
        public float UncheckDialog
        {
            set
            {
                lock (categoryID)
                {
                    syncObjectList = value;
                    ReplaceRegistry(5112, syncObjectList);
                }
            }
        }
        public float UncheckMenuItem
        {
            set
            {
                lock (categoryID)
                {
                    rootMessage = value;
                    ReplaceRegistry(5114, rootMessage);
                }
            }
        }
        public float GenerateOutline
        {
            set
            {
                lock (categoryID)
                {
                    windowToken = value;
                    ReplaceRegistry(5116, windowToken);
                }
            }
        }
        public float ExitAssistant
        {
            set
            {
                lock (categoryID)
                {
                    currentName = value;
                    ReplaceRegistry(5118, currentName);
                }
            }
        }
        public float ChangeStore
        {
            set
            {
                lock (categoryID)
                {
                    previousData = value;
                    ReplaceRegistry(5120, previousData);
                }
            }
        }
        public float RemoveNetwork
        {
            set
            {
                lock (categoryID)
                {
                    pathID = value;
                    ReplaceRegistry(5122, pathID);
                }
            }
        }



        public override bool AddView(EditorConverter urlList)
        {
            // The first check seeds the result instead of true, and each later check runs only
            // while all before it passed. The order matches the snapshot's field order.
            bool localMenuItem = DisableAddin(urlList, 5103, "Tape Echo used", userDataID);
            localMenuItem = localMenuItem && DisableAddin(urlList, 5105, "Tape Echo in state", containerCollection);
            localMenuItem = localMenuItem && CopyFunction(urlList, 5107, "Tape Echo input route", userDataInitialized);
            localMenuItem = localMenuItem && QuoteStub(urlList, 5109, "Tape Echo delay", wrapperEnabled);
            localMenuItem = localMenuItem && QuoteStub(urlList, 5111, "Tape Echo repeats", currentAddress);
            localMenuItem = localMenuItem && QuoteStub(urlList, 5113, "Tape Echo bass", syncObjectList);
            localMenuItem = localMenuItem && QuoteStub(urlList, 5115, "Tape Echo treble", rootMessage);
            localMenuItem = localMenuItem && QuoteStub(urlList, 5117, "Tape Echo mix", windowToken);
            localMenuItem = localMenuItem && QuoteStub(urlList, 5119, "Tape Echo wow and flutter", currentName);
            localMenuItem = localMenuItem && QuoteStub(urlList, 5121, "Tape Echo drive", previousData);
            localMenuItem = localMenuItem && QuoteStub(urlList, 5123, "Tape Echo output gain", pathID);
            return localMenuItem;
        }
    }

}
