/*
 * Drives a two-input LMC processor that stores a main route (index 0) and a sidechain route (index
 * 1) separately. parentQuery chooses whether the sidechain follows the main route or uses its own.
 * EnableAssistant picks the route in effect and CopyQueue sends it as input 1 on message 3110,
 * both used by InsertToolbar and the ResolveAction setter. The other setters send one setting
 * each, HideNetwork sends a 3100 snapshot and AddView checks settings on odd IDs.
 */
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using Options;
using PRIRORA.Assigner;
using PRIRORA.TalbeVik;
using Status;

namespace AudioEngine
{
    public sealed class XmlFileDesigner : PathLayout, MenuItemAttribute, LineTable
    {
        // interface with host
        private readonly int variableCollection;
        /// <summary>
        /// These are the addresses SplitContext returns for index 0 and for any other index, each
        /// offset by SaveDialog.
        /// </summary>
        private readonly int lineInitialized;
        private readonly int queryPosition;
        /// <summary>
        /// Main route, sent as input 0 and also used as the sidechain route while parentQuery is
        /// false.
        /// </summary>
        private int fontCollection;
        /// <summary>
        /// Own sidechain route, which takes effect only while parentQuery is true; until then it is
        /// only stored.
        /// </summary>
        private int nodeEnabled;
        /// <summary>
        /// Read and write groups per AddView (3105, 3107), both defaulting to SaveDialog cast to
        /// uint.
        /// </summary>
        private uint nextUserData;
        private uint rootLock;
        private bool containerCollection;
        private bool categoryMap;
        /// <summary>
        /// Per AddView, this is the amount, activePath is make up and windowToken is mix;
        /// containerCollection is the in state and categoryMap is EQ in.
        /// </summary>
        private float queryHeader;
        private float activePath;
        private float windowToken;
        /// <summary>
        /// When true, input 1 uses nodeEnabled; when false, it uses fontCollection.
        /// </summary>
        private bool parentQuery;
        
        public XmlFileDesigner(BuilderOptions urlList, int cancelInitialized)
            : base(urlList, cancelInitialized) 
        {
            variableCollection = 3110;
            lineInitialized = MemoryCollection.timerPosition;
            queryPosition = MemoryCollection.childCategory;
            DisposeSymbol();
        }
        
        public override void DisposeSymbol()
        {
            fontCollection = MemoryCollection.cancelInitialized;
            nodeEnabled = MemoryCollection.cancelInitialized;
            nextUserData = (uint)SaveDialog;
            rootLock = (uint)SaveDialog;
            containerCollection = false;
            categoryMap = false;
            queryHeader = 0f;
            activePath = 1f;
            windowToken = 1f;
            parentQuery = false;
        }

        /// <summary>
        /// Two inputs, matching the indices 0 and 1 that InsertToolbar and ReplaceActivity handle.
        /// </summary>
        public override int CopyVector
        {
            get { return 2; }
        }
        public override int AllocateActivator
        {
            get { return 2; }
        }

        public override void HideNetwork(BuilderOptions urlList)
        {
            lock (categoryID)
            {
                ConfigQueue deliveryAutomation = ConfigQueue.UnregisterEditor(3100, 128);
                deliveryAutomation.DisconnectDialog(SaveDialog);
                deliveryAutomation.QuoteOptions(userDataID);
                deliveryAutomation.RebuildImage(nextUserData);
                deliveryAutomation.RebuildImage(rootLock);
                deliveryAutomation.DisconnectDialog(fontCollection);
                // Writes the sidechain route in effect, not nodeEnabled, so with parentQuery false
                // the snapshot repeats the main route. parentQuery itself is not written.
                deliveryAutomation.DisconnectDialog(EnableAssistant());
                deliveryAutomation.QuoteOptions(containerCollection);
                deliveryAutomation.QuoteOptions(categoryMap);
                deliveryAutomation.CheckMenuItem(queryHeader);
                deliveryAutomation.CheckMenuItem(activePath);
                deliveryAutomation.CheckMenuItem(windowToken);

                urlList.DeleteToolbox(deliveryAutomation, false);
            }
        }

        /// <summary>
        /// Index 0 stores and sends the main route, then resends input 1 while the sidechain
        /// follows it. Index 1 stores the sidechain route but sends it only when parentQuery is
        /// true. Example: with parentQuery false, InsertToolbar(1, 7) sends nothing, and
        /// InsertToolbar(0, 5) sends 5 as input 0 and as input 1. Other indices are ignored.
        /// </summary>
        public override void InsertToolbar(int urlList, int cancelInitialized)
        {
            lock (categoryID)
            {
                if (urlList == 0)
                {
                    fontCollection = cancelInitialized;
                    DeployProcess(variableCollection, 0, fontCollection);
                    if (!parentQuery)
                        CopyQueue();
                }
                else if (urlList == 1)
                {
                    nodeEnabled = cancelInitialized;
                    if (parentQuery)
                        CopyQueue();
                }
            }
        }
        /// <summary>
        /// Returns the stored route, not the one in effect, so index 1 gives nodeEnabled even while
        /// the sidechain follows the main route. Other indices give
        /// MemoryCollection.cancelInitialized.
        /// </summary>
        public override int ReplaceActivity(int urlList)
        {
            int localMenuItem = MemoryCollection.cancelInitialized;
            lock (categoryID)
            {
                if (urlList == 0)
                    localMenuItem = fontCollection;
                else if (urlList == 1)
                    localMenuItem = nodeEnabled;
            }
            return localMenuItem;
        }

        public override int SplitContext(int urlList)
        {
            // Any index other than 0, negatives included, selects queryPosition.
            int address = (urlList == 0) ? lineInitialized : queryPosition;
            return address + SaveDialog;
        }

        private int EnableAssistant()
        {
            if (!parentQuery)
                return fontCollection;
            return nodeEnabled;
        }
        /// <summary>
        /// Takes the lock itself. Callers already holding it re-enter it, which a C# lock allows on
        /// the same thread.
        /// </summary>
        private void CopyQueue()
        {
            lock (categoryID)
                DeployProcess(variableCollection, 1, EnableAssistant());
        }



        public bool FindToolbar
        {
            set
            {
                lock (categoryID)
                {
                    containerCollection = value;
                    DisposeToolbar(3108, containerCollection);
                }
            }
        }
        /// <summary>
        /// The uint groups go through DisableCommand, bools through DisposeToolbar and floats
        /// through ReplaceRegistry. The mix uses 3112, which is below the amount's 3114 though
        /// declared after it.
        /// </summary>
        public uint ReduceControl
        {
            set
            {
                lock (categoryID)
                {
                    nextUserData = value;
                    DisableCommand(3104, nextUserData);
                }
            }
        }
        public uint IncreaseTreeNode
        {
            set
            {
                lock (categoryID)
                {
                    rootLock = value;
                    DisableCommand(3106, rootLock);
                }
            }
        }
        public bool ConnectDatabase
        {
            set
            {
                lock (categoryID)
                {
                    categoryMap = value;
                    DisposeToolbar(3118, categoryMap);
                }
            }
        }
        public float QuoteContext
        {
            set
            {
                lock (categoryID)
                {
                    queryHeader = value;
                    ReplaceRegistry(3114, queryHeader);
                }
            }
        }
        public float DisposeRegistry
        {
            set
            {
                lock (categoryID)
                {
                    activePath = value;
                    ReplaceRegistry(3116, activePath);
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
                    ReplaceRegistry(3112, windowToken);
                }
            }
        }
        /// <summary>
        /// Resends input 1 at once, even if the value did not change. With main 5 and sidechain 7,
        /// true sends 7 and false sends 5.
        /// </summary>
        public bool ResolveAction
        {
            set
            {
                lock (categoryID)
                {
                    parentQuery = value;
                    CopyQueue();
                }
            }
        }



        public override bool AddView(EditorConverter urlList)
        {
            bool localMenuItem = DisableAddin(urlList, 3103, "LMC used", userDataID);
            localMenuItem = localMenuItem && QuoteAspect(urlList, 3105, "LMC read group", nextUserData);
            localMenuItem = localMenuItem && QuoteAspect(urlList, 3107, "LMC write group", rootLock);
            // Both 3111 checks differ only by their index arguments: 0 for the main route and 1
            // for the sidechain route in effect. As elsewhere, a false check skips all later ones.
            localMenuItem = localMenuItem && CopyConnection(urlList, 3111, "LMC main input route", 0, 0, fontCollection);
            localMenuItem = localMenuItem && CopyConnection(urlList, 3111, "LMC sidechain input route", 1, 1, EnableAssistant());
            localMenuItem = localMenuItem && DisableAddin(urlList, 3109, "LMC inState", containerCollection);
            localMenuItem = localMenuItem && DisableAddin(urlList, 3119, "LMC EQ In", categoryMap);
            localMenuItem = localMenuItem && QuoteStub(urlList, 3115, "LMC amount", queryHeader);
            localMenuItem = localMenuItem && QuoteStub(urlList, 3117, "LMC make up", activePath);
            localMenuItem = localMenuItem && QuoteStub(urlList, 3113, "LMC mix", windowToken);
            return localMenuItem;
        }
    }
}
