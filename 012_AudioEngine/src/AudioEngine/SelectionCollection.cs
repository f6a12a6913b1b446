/*
 * Keeps the settings of a monitor section and passes them on in three ways: one value at a time,
 * all together as a single packed queue, or each value with a text label for checking.
 * SelectionCollection holds fixed-size arrays (lengths propStoreID and dataInstance) plus single
 * flags and enum selections. Each public setter takes the categoryID lock, stores the value and
 * hands it to a base-class method with a numeric id. HideNetwork packs every field into one
 * ConfigQueue, and AddView passes each field with a label to base-class helpers. PackageInfo
 * forwards items from an OptionsCollection to its DetachBookmark object, and OptionsScope is a
 * single shared instance whose interface members delegate to GroupToken.DisableDrive.
 */
using System;
using AudioEngine.Common;
using PRIRORA.IODevice.Memory;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Connects an OptionsSerializer to a ContextAttributeRegistryTree. The integer given at
    /// construction is stamped onto every tree assigned to DetachBookmark, and JoinAspect forwards
    /// collection items to that tree.
    /// </summary>
    public sealed class PackageInfo
    {
        /// <summary>
        /// Despite its name, this holds the integer passed as cancelInitialized, not the
        /// serializer. The DetachBookmark setter copies it into UnregisterEditor.
        /// </summary>
        private readonly Int32 urlList;
        /// <summary>
        /// The serializer parameter is used only here. Passing JoinAspect as a method group ties
        /// the serializer to this instance's JoinAspect for as long as the serializer keeps that
        /// reference.
        /// </summary>
        internal PackageInfo(OptionsSerializer urlList, Int32 cancelInitialized)
        {
            this.urlList = cancelInitialized;
            // The literal 64 is passed through unchanged. Its meaning lies with RemoveResource.
            urlList.RemoveResource(64, JoinAspect);
        }


        /// <summary>
        /// This is the backing field for DetachBookmark. It stays null until the setter is used,
        /// and JoinAspect tests for that null before use.
        /// </summary>
        private IODevice.ContextAttributeRegistryTree cancelInitialized;
        /// <summary>
        /// Assigning a tree also writes the stored integer into the tree's UnregisterEditor. A null
        /// value therefore fails with a NullReferenceException in the setter rather than being
        /// stored.
        /// </summary>
        public IODevice.ContextAttributeRegistryTree DetachBookmark
        {
            get { return cancelInitialized; }
            set
            {
                cancelInitialized = value;
                cancelInitialized.UnregisterEditor = urlList;
            }
        }

        /// <summary>
        /// The count from RemoveResource() is read once, at loop start, so items added during the
        /// loop are not visited. For each index, a LoadControl call is made only while the rank is
        /// Reserved and a tree is assigned. Otherwise that index is skipped without error.
        /// </summary>
        private void JoinAspect(OptionsCollection urlList)
        {
            for (Int32 count = urlList.RemoveResource(), index = 0; index < count; index++)
            {
                // The condition does not depend on index. It is still re-read on every pass, so a
                // change to DeleteToolbox or DetachBookmark during the loop affects the remaining
                // indexes.
                if (urlList.DeleteToolbox.DspRedundancyRank == Redundancy.RedundancyRank.Reserved && DetachBookmark != null)
                {
                    // FormatQueue() is called again for each forwarded index, and the rank passed
                    // is the same one just tested.
                    DetachBookmark.LoadControl(index, urlList.FormatQueue(), urlList.DeleteToolbox.DspRedundancyRank);
                }
            }
        }


    }

    /// <summary>
    /// Only one instance of this type can exist, because the constructor is private. Its two
    /// StoreSettingsRegistryTree members are explicit implementations, so they are reachable only
    /// through that interface.
    /// </summary>
    public class OptionsScope : StoreSettingsRegistryTree
    {

        private OptionsScope() { }

        /// <summary>
        /// This is the single shared instance. The static readonly initializer creates it once,
        /// when the type is first used.
        /// </summary>
        public static readonly OptionsScope urlList = new OptionsScope();

        Int32 StoreSettingsRegistryTree.JoinAspect
        {
            // The value is read live from GroupToken.DisableDrive on every access and is not
            // cached.
            get { return GroupToken.DisableDrive.LoadContext; }
        }


        MemoryDesignerRegistryTree StoreSettingsRegistryTree.UnregisterEditor(Int32 urlList)
        {
            // The argument goes straight to FreeCondition, and that call's result is returned
            // unchanged.
            return GroupToken.DisableDrive.FreeCondition(urlList);
        }


    }

    /// <summary>
    /// Holds monitor-section settings as parallel arrays indexed by leg. Arrays sized propStoreID
    /// (6) accept legs 0 to 5, and arrays sized dataInstance (2) accept legs 0 and 1. All reads and
    /// writes after construction take the categoryID lock.
    /// </summary>
    public class SelectionCollection : PathLayout
    {

        /// <summary>
        /// Fields of this type are reset to NoIp. They are sent and packed as Int32 through a cast,
        /// so the member order fixes the numbers sent.
        /// </summary>
        public enum DeploymentInvoker { MonIp, AflIp, PflIp, NoIp, IpCount }

        /// <summary>
        /// Fields of this type are reset to parentVersion. The setters send them cast to Int32, but
        /// HideNetwork packs them cast to UInt32.
        /// </summary>
        public enum IconTree { urlList, cancelInitialized, parentVersion, childUrl }


        private DeploymentInvoker handlerAvailable;
        private Boolean handlerDisposed;
        private Boolean firstLock;
        private Boolean nodeCollection;
        /// <summary>
        /// C# field initializers run before the base constructor, so these arrays already exist
        /// when the constructor calls DisposeSymbol.
        /// </summary>
        private readonly Int32[] fontCollection = new Int32[propStoreID];
        private readonly Single[] previousCaption = new Single[propStoreID];
        private readonly Int32[] sessionEnabled = new Int32[propStoreID];
        private readonly Int32[] previousTimer = new Int32[propStoreID];
        private readonly Boolean[] addressHandle = new Boolean[propStoreID];
        private readonly Boolean[] optionsEnabled = new Boolean[propStoreID];
        private readonly Int32[] keywordsHeader = new Int32[propStoreID];
        private readonly UInt32[] previousKeywords = new UInt32[propStoreID];
        private Boolean rootSession;

        /// <summary>
        /// The base constructor runs first, then DisposeSymbol sets every field to its starting
        /// value.
        /// </summary>
        public SelectionCollection(BuilderOptions urlList, Int32 cancelInitialized) : base(urlList, cancelInitialized)
        {
            DisposeSymbol();
        }


        /// <summary>
        /// Sealed so that the constructor's call cannot reach a further override in a subclass that
        /// has not yet been initialized. Together the five steps reset every stored setting, and
        /// none of them sends anything out.
        /// </summary>
        public sealed override void DisposeSymbol()
        {
            BatchBuildDisk();
            NavigateGroup();
            ClearConnection();
            AllocateProject();
            FormatNetwork();
        }
        private void BatchBuildDisk()
        {
            for (Int32 i = 0; i < propStoreID; i++)
            {
                // MemoryCollection.cancelInitialized is the common reset value for every integer
                // route array in this class.
                fontCollection[i] = MemoryCollection.cancelInitialized;
                previousCaption[i] = 0.0f;
                sessionEnabled[i] = MemoryCollection.cancelInitialized;
                previousTimer[i] = MemoryCollection.cancelInitialized;
                addressHandle[i] = false;
                optionsEnabled[i] = false;
                keywordsHeader[i] = MemoryCollection.cancelInitialized;
                previousKeywords[i] = 0;
                // childColor and previousContainer are declared further down but reset here,
                // because they share this loop's propStoreID length.
                childColor[i] = 0.0f;
                previousContainer[i] = 0.0f;
            }

            // The single selections and flags of this first group return to NoIp and false.
            handlerAvailable = DeploymentInvoker.NoIp;
            handlerDisposed = false;
            firstLock = false;
            nodeCollection = false;
            rootSession = false;
        }

        /// <summary>
        /// These four flags and two IconTree selections have no arrays. NavigateGroup resets them.
        /// </summary>
        private Boolean addressID;
        private Boolean sessionCount;
        private Boolean urlCollection;
        private Boolean uriSet;
        private IconTree lineID;
        private IconTree colorInitialized;
        private void NavigateGroup()
        {
            addressID = false;
            sessionCount = false;
            urlCollection = false;
            uriSet = false;
            lineID = IconTree.parentVersion;
            colorInitialized = IconTree.parentVersion;
        }

        /// <summary>
        /// All four arrays have propStoreID elements. ClearConnection resets only the first two;
        /// childColor and previousContainer are reset in BatchBuildDisk.
        /// </summary>
        private readonly Int32[] currentColor = new Int32[propStoreID];
        private readonly Single[] firstContainer = new Single[propStoreID];
        private readonly Single[] childColor = new Single[propStoreID];
        private readonly Single[] previousContainer = new Single[propStoreID];
        private void ClearConnection()
        {
            for (Int32 i = 0; i < propStoreID; i++)
            {
                currentColor[i] = MemoryCollection.cancelInitialized;
                firstContainer[i] = 0.0f;
            }
        }

        private DeploymentInvoker nodeLength;
        private Boolean lineDisposed;
        /// <summary>
        /// These arrays, like the ones in the next group, have only dataInstance (2) elements, so
        /// valid legs are 0 and 1.
        /// </summary>
        private readonly Int32[] childSyncObject = new Int32[dataInstance];
        private readonly Single[] nodeInitialized = new Single[dataInstance];
        private readonly Int32[] userDataPosition = new Int32[dataInstance];
        private readonly Single[] variableMap = new Single[dataInstance];
        /// <summary>
        /// Resets the four dataInstance-length arrays plus the nodeLength selection and the
        /// lineDisposed flag.
        /// </summary>
        private void AllocateProject()
        {
            for (Int32 i = 0; i < dataInstance; i++)
            {
                childSyncObject[i] = MemoryCollection.cancelInitialized;
                nodeInitialized[i] = 0.0f;
                userDataPosition[i] = MemoryCollection.cancelInitialized;
                variableMap[i] = 0.0f;
            }
            nodeLength = DeploymentInvoker.NoIp;
            lineDisposed = false;
        }

        private DeploymentInvoker logInitialized;
        private Boolean lastCaption;
        private Boolean previousLog;
        private Boolean wrapperHeader;
        private readonly Int32[] activeManager = new Int32[dataInstance];
        private readonly Int32[] firstNames = new Int32[dataInstance];
        private readonly Int32[] lineHeader = new Int32[dataInstance];
        private readonly Boolean[] generatorList = new Boolean[dataInstance];
        private readonly Boolean[] variableHandle = new Boolean[dataInstance];
        private readonly Int32[] currentOptions = new Int32[dataInstance];
        private readonly UInt32[] managerAvailable = new UInt32[dataInstance];
        private readonly Single[] previousFilter = new Single[dataInstance];
        /// <summary>
        /// Resets the last group. Integer routes go to MemoryCollection.cancelInitialized, the
        /// UInt32 values to 0, the floats to 0.0 and the flags to false.
        /// </summary>
        private void FormatNetwork()
        {
            for (Int32 i = 0; i < dataInstance; i++)
            {
                activeManager[i] = MemoryCollection.cancelInitialized;
                firstNames[i] = MemoryCollection.cancelInitialized;
                lineHeader[i] = MemoryCollection.cancelInitialized;
                generatorList[i] = false;
                variableHandle[i] = false;
                currentOptions[i] = MemoryCollection.cancelInitialized;
                managerAvailable[i] = 0;
                previousFilter[i] = 0.0f;
            }
            logInitialized = DeploymentInvoker.NoIp;
            lastCaption = false;
            previousLog = false;
            wrapperHeader = false;
        }

        /// <summary>
        /// fontSet is 22, the same offset BuildMethod uses.
        /// </summary>
        public override Int32 CopyVector { get { return fontSet; } }

        /// <summary>
        /// Gives the start of this instance's block of 24 slots, counted from
        /// MemoryCollection.generatorList. For example, childUrl 2 gives generatorList + 48.
        /// </summary>
        private Int32 PrintFunction()
        {
            return MemoryCollection.generatorList + childUrl * namesCount;
        }


        /// <summary>
        /// Maps legs 0 to 5 onto slots 0 to 5 of the block. Any other leg throws
        /// ArgumentOutOfRangeException, naming "leg".
        /// </summary>
        public Int32 ListTeltanex(Int32 urlList)
        {
            if (urlList < 0 || urlList >= propStoreID)
                throw new ArgumentOutOfRangeException("leg");
            return PrintFunction() + urlList;
        }

        /// <summary>
        /// Maps legs 0 to 5 onto slots 8 to 13. With childUrl 2 and leg 3, the result is
        /// generatorList + 48 + 8 + 3 = generatorList + 59.
        /// </summary>
        public Int32 BuildActivator(Int32 urlList)
        {
            if (urlList < 0 || urlList >= propStoreID)
                throw new ArgumentOutOfRangeException("leg");
            return PrintFunction() + 8 + urlList;
        }

        /// <summary>
        /// rootVariable is 16, so legs 0 to 5 map onto slots 16 to 21.
        /// </summary>
        public Int32 CleanNetwork(Int32 urlList)
        {
            if (urlList < 0 || urlList >= propStoreID)
                throw new ArgumentOutOfRangeException("leg");
            return PrintFunction() + rootVariable + urlList;
        }

        /// <summary>
        /// Only legs 0 and 1 are accepted, because the bound is dataInstance. With fontSet at 22,
        /// they map onto slots 22 and 23, the end of the block.
        /// </summary>
        public Int32 BuildMethod(Int32 urlList)
        {
            if (urlList < 0 || urlList >= dataInstance)
                throw new ArgumentOutOfRangeException("leg");
            return PrintFunction() + fontSet + urlList;
        }

        /// <summary>
        /// Legs 0 and 1 map onto slots 6 and 7, between the ListTeltanex and BuildActivator ranges.
        /// Across all five mappings, slots 14 and 15 are produced by none of them.
        /// </summary>
        public Int32 GenerateSolution(Int32 urlList)
        {
            if (urlList < 0 || urlList >= dataInstance)
                throw new ArgumentOutOfRangeException("leg");
            return PrintFunction() + 6 + urlList;
        }


        public override Int32 AllocateActivator
        {
            get { return 40; }
        }

        /// <summary>
        /// Packs every setting into a single ConfigQueue under the lock, so no setter can change a
        /// value midway through. The finished queue is passed to DeleteToolbox.
        /// </summary>
        public override void HideNetwork(BuilderOptions urlList)
        {
            lock (categoryID)
            {
                // The setters use even ids from 7602 upward, and AddView uses the odd id just
                // above each one.
                const Int32 command = 7600;
                ConfigQueue queue = ConfigQueue.UnregisterEditor(command, 512);
                // SaveDialog is written first, ahead of any setting.
                queue.DisconnectDialog(SaveDialog);
                // The write order is not the declaration order, so the queue's layout depends only
                // on this sequence. Moving, adding or removing a line changes the position of
                // every later value. The write method is chosen by type: SortForm for Int32
                // arrays, HideMethod for Single arrays, NavigateSolution for Boolean arrays,
                // ResolveDockingPane for UInt32 arrays, QuoteOptions for flags, and
                // DisconnectDialog for DeploymentInvoker values.
                queue.SortForm(fontCollection);
                queue.HideMethod(previousCaption);
                queue.DisconnectDialog((Int32)handlerAvailable);
                queue.SortForm(sessionEnabled);
                queue.QuoteOptions(handlerDisposed);
                queue.QuoteOptions(firstLock);
                queue.QuoteOptions(nodeCollection);
                queue.SortForm(previousTimer);
                queue.NavigateSolution(addressHandle);
                queue.NavigateSolution(optionsEnabled);
                queue.SortForm(keywordsHeader);
                queue.QuoteOptions(rootSession);
                queue.ResolveDockingPane(previousKeywords);
                queue.HideMethod(childColor);
                queue.SortForm(currentColor);
                queue.HideMethod(firstContainer);
                queue.SortForm(childSyncObject);
                queue.HideMethod(nodeInitialized);
                queue.SortForm(userDataPosition);
                queue.DisconnectDialog((Int32)nodeLength);
                queue.QuoteOptions(lineDisposed);
                queue.HideMethod(variableMap);
                queue.HideMethod(previousContainer);
                queue.SortForm(activeManager);
                queue.QuoteOptions(addressID);
                queue.QuoteOptions(sessionCount);
                queue.QuoteOptions(urlCollection);
                queue.QuoteOptions(uriSet);
                // IconTree selections are cast to UInt32 and written with RebuildImage, unlike
                // DeploymentInvoker selections, which go out as Int32.
                queue.RebuildImage((UInt32)lineID);
                queue.RebuildImage((UInt32)colorInitialized);
                queue.SortForm(firstNames);
                queue.DisconnectDialog((Int32)logInitialized);
                queue.QuoteOptions(lastCaption);
                queue.QuoteOptions(previousLog);
                queue.SortForm(lineHeader);
                queue.NavigateSolution(generatorList);
                queue.NavigateSolution(variableHandle);
                queue.SortForm(currentOptions);
                queue.QuoteOptions(wrapperHeader);
                queue.ResolveDockingPane(managerAvailable);
                queue.HideMethod(previousFilter);
                // This runs inside the lock, so the queue is handed over before any setter can run
                // again.
                urlList.DeleteToolbox(queue, false);
            }
        }

        private const Int32 filterHandle = 0;
        /// <summary>
        /// This is the length of the six-element arrays and the upper bound checked by
        /// ListTeltanex, BuildActivator and CleanNetwork.
        /// </summary>
        public const Int32 propStoreID = 6;
        public const Int32 firstLine = 6;
        /// <summary>
        /// This is the length of the two-element arrays and the upper bound checked by BuildMethod
        /// and GenerateSolution.
        /// </summary>
        public const Int32 dataInstance = 2;
        public const Int32 propStoreDisposed = 2;
        private const Int32 valuesInstance = 6;
        private const Int32 userDataToken = 8;
        private const Int32 rootVariable = 16;
        private const Int32 fontSet = 22;
        /// <summary>
        /// This is the size of each block in PrintFunction. The slot offsets 0, 6, 8, 16 and 22 all
        /// fall inside it.
        /// </summary>
        private const Int32 namesCount = 24;
        public const Int32 valuesID = 960;
        /// <summary>
        /// The leg is not range-checked here. A leg outside 0 to 5 throws IndexOutOfRangeException
        /// at the array write, before DeployProcess is called. The value sent is read back from the
        /// array after the store.
        /// </summary>
        public void ReduceVector(Int32 urlList, Int32 cancelInitialized)
        {
            lock (categoryID)
            {
                fontCollection[urlList] = cancelInitialized;
                DeployProcess(7602, urlList, fontCollection[urlList]);
            }
        }

        /// <summary>
        /// Single-valued arrays follow the same pattern as the integer setters but go through
        /// UncheckDrive.
        /// </summary>
        public void DeployStore(Int32 urlList, Single cancelInitialized)
        {
            lock (categoryID)
            {
                previousCaption[urlList] = cancelInitialized;
                UncheckDrive(7604, urlList, previousCaption[urlList]);
            }
        }

        /// <summary>
        /// This property has a setter only. The stored value can be read back only through
        /// HideNetwork and AddView.
        /// </summary>
        public DeploymentInvoker SelectDrive
        {
            set
            {
                lock (categoryID)
                {
                    handlerAvailable = value;
                    OrderDisk(7606, (Int32)handlerAvailable);
                }
            }
        }

        public void SortResource(Int32 urlList, Int32 cancelInitialized)
        {
            lock (categoryID)
            {
                sessionEnabled[urlList] = cancelInitialized;
                DeployProcess(7608, urlList, sessionEnabled[urlList]);
            }
        }

        /// <summary>
        /// Flag setters store the value and send it with DisposeToolbar, all inside the lock, so a
        /// concurrent HideNetwork sees either the old value or the new one.
        /// </summary>
        public Boolean UnregisterDeployment
        {
            set
            {
                lock (categoryID)
                {
                    handlerDisposed = value;
                    DisposeToolbar(7610, handlerDisposed);
                }
            }
        }

        public Boolean PublishReference
        {
            set
            {
                lock (categoryID)
                {
                    firstLock = value;
                    DisposeToolbar(7612, firstLock);
                }
            }
        }

        public Boolean HideConnection
        {
            set
            {
                lock (categoryID)
                {
                    nodeCollection = value;
                    DisposeToolbar(7614, nodeCollection);
                }
            }
        }

        public void DisconnectMemory(Int32 urlList, Int32 cancelInitialized)
        {
            lock (categoryID)
            {
                previousTimer[urlList] = cancelInitialized;
                DeployProcess(7616, urlList, previousTimer[urlList]);
            }
        }

        /// <summary>
        /// Boolean arrays go through RebuildRegistry. The index must be 0 to 5, or the array write
        /// throws before anything is sent.
        /// </summary>
        public void ListSelection(Int32 urlList, Boolean cancelInitialized)
        {
            lock (categoryID)
            {
                addressHandle[urlList] = cancelInitialized;
                RebuildRegistry(7618, urlList, addressHandle[urlList]);
            }
        }

        public void NavigateLine(Int32 urlList, Boolean cancelInitialized)
        {
            lock (categoryID)
            {
                optionsEnabled[urlList] = cancelInitialized;
                RebuildRegistry(7620, urlList, optionsEnabled[urlList]);
            }
        }

        public void CopyMethod(Int32 urlList, Int32 cancelInitialized)
        {
            lock (categoryID)
            {
                keywordsHeader[urlList] = cancelInitialized;
                DeployProcess(7622, urlList, keywordsHeader[urlList]);
            }
        }

        public Boolean EnablePage
        {
            set
            {
                lock (categoryID)
                {
                    rootSession = value;
                    DisposeToolbar(7624, rootSession);
                }
            }
        }

        /// <summary>
        /// UInt32 arrays go through NavigatePlugin.
        /// </summary>
        public void DisconnectReference(Int32 urlList, UInt32 cancelInitialized)
        {
            lock (categoryID)
            {
                previousKeywords[urlList] = cancelInitialized;
                NavigatePlugin(7626, urlList, previousKeywords[urlList]);
            }
        }

        /// <summary>
        /// Copies the first six elements of the given array, storing and sending each one in turn.
        /// A shorter array throws IndexOutOfRangeException partway through, leaving the earlier
        /// elements stored and sent. Extra elements are ignored, and a null array throws before the
        /// first store.
        /// </summary>
        public void PublishNetwork(Single[] urlList)
        {
            lock (categoryID)
                for (Int32 i = 0; i < propStoreID; i++)
                {
                    childColor[i] = urlList[i];
                    UncheckDrive(7628, i, childColor[i]);
                }
        }

        /// <summary>
        /// Same as PublishNetwork, but for previousContainer. Each of the six elements is sent with
        /// the same id 7646 and its own index.
        /// </summary>
        public void ExtractServer(Single[] urlList)
        {
            lock (categoryID)
                for (Int32 i = 0; i < propStoreID; i++)
                {
                    previousContainer[i] = urlList[i];
                    UncheckDrive(7646, i, previousContainer[i]);
                }
        }

        /// <summary>
        /// Its id 7648 is paired with 7649, which CloseAspect checks last rather than in id order.
        /// </summary>
        public void CloseComponent(Int32 urlList, Int32 cancelInitialized)
        {
            lock (categoryID)
            {
                activeManager[urlList] = cancelInitialized;
                DeployProcess(7648, urlList, activeManager[urlList]);
            }
        }

        public Boolean NavigateIcon
        {
            set
            {
                lock (categoryID)
                {
                    addressID = value;
                    DisposeToolbar(7650, addressID);
                }
            }
        }

        public Boolean OpenEmulator
        {
            set
            {
                lock (categoryID)
                {
                    sessionCount = value;
                    DisposeToolbar(7652, sessionCount);
                }
            }
        }

        public Boolean CheckXmlFile
        {
            set
            {
                lock (categoryID)
                {
                    urlCollection = value;
                    DisposeToolbar(7654, urlCollection);
                }
            }
        }

        public Boolean FreeDisk
        {
            set
            {
                lock (categoryID)
                {
                    uriSet = value;
                    DisposeToolbar(7656, uriSet);
                }
            }
        }

        /// <summary>
        /// Sends the IconTree selection as Int32 with OrderDisk, the same path the
        /// DeploymentInvoker setters use.
        /// </summary>
        public IconTree BatchBuildTreeNode
        {
            set
            {
                lock (categoryID)
                {
                    lineID = value;
                    OrderDisk(7658, (Int32)lineID);
                }
            }
        }

        public IconTree ExitCondition
        {
            set
            {
                lock (categoryID)
                {
                    colorInitialized = value;
                    OrderDisk(7660, (Int32)colorInitialized);
                }
            }
        }


        /// <summary>
        /// The ids 7630 to 7644 belong to the AFL and PFL groups, which HideEmulator and
        /// AttachEditor check.
        /// </summary>
        public void FreePlugin(Int32 urlList, Int32 cancelInitialized)
        {
            lock (categoryID)
            {
                currentColor[urlList] = cancelInitialized;
                DeployProcess(7630, urlList, currentColor[urlList]);
            }
        }

        public void ListConnection(Int32 urlList, Single cancelInitialized)
        {
            lock (categoryID)
            {
                firstContainer[urlList] = cancelInitialized;
                UncheckDrive(7632, urlList, firstContainer[urlList]);
            }
        }

        public void CleanBuilder(Int32 urlList, Int32 cancelInitialized)
        {
            lock (categoryID)
            {
                firstNames[urlList] = cancelInitialized;
                DeployProcess(7662, urlList, firstNames[urlList]);
            }
        }

        /// <summary>
        /// childSyncObject has only two elements, so legs other than 0 and 1 throw at the array
        /// write.
        /// </summary>
        public void CloseLine(Int32 urlList, Int32 cancelInitialized)
        {
            lock (categoryID)
            {
                childSyncObject[urlList] = cancelInitialized;
                DeployProcess(7634, urlList, childSyncObject[urlList]);
            }
        }

        public void CleanAssembly(Int32 urlList, Single cancelInitialized)
        {
            lock (categoryID)
            {
                nodeInitialized[urlList] = cancelInitialized;
                UncheckDrive(7636, urlList, nodeInitialized[urlList]);
            }
        }

        /// <summary>
        /// The id 7640 is sent here, while ReplaceEditor uses 7638. AttachEditor checks them as
        /// 7641 and 7639.
        /// </summary>
        public DeploymentInvoker DeployPane
        {
            set
            {
                lock (categoryID)
                {
                    nodeLength = value;
                    OrderDisk(7640, (Int32)nodeLength);
                }
            }
        }

        public void ReplaceEditor(Int32 urlList, Int32 cancelInitialized)
        {
            lock (categoryID)
            {
                userDataPosition[urlList] = cancelInitialized;
                DeployProcess(7638, urlList, userDataPosition[urlList]);
            }
        }

        public Boolean OpenTeltanex
        {
            set
            {
                lock (categoryID)
                {
                    lineDisposed = value;
                    DisposeToolbar(7642, lineDisposed);
                }
            }
        }

        public void ListMethod(Int32 urlList, Single cancelInitialized)
        {
            lock (categoryID)
            {
                variableMap[urlList] = cancelInitialized;
                UncheckDrive(7644, urlList, variableMap[urlList]);
            }
        }

        public DeploymentInvoker OrderProcess
        {
            set
            {
                lock (categoryID)
                {
                    logInitialized = value;
                    OrderDisk(7664, (Int32)logInitialized);
                }
            }
        }

        public Boolean UnregisterImage
        {
            set
            {
                lock (categoryID)
                {
                    lastCaption = value;
                    DisposeToolbar(7666, lastCaption);
                }
            }
        }

        public Boolean CheckDockingPane
        {
            set
            {
                lock (categoryID)
                {
                    previousLog = value;
                    DisposeToolbar(7668, previousLog);
                }
            }
        }

        public void EditView(Int32 urlList, Int32 cancelInitialized)
        {
            lock (categoryID)
            {
                lineHeader[urlList] = cancelInitialized;
                DeployProcess(7670, urlList, lineHeader[urlList]);
            }
        }

        /// <summary>
        /// Boolean array of length dataInstance. Indexes 0 and 1 are the only valid ones.
        /// </summary>
        public void SaveImage(Int32 urlList, Boolean cancelInitialized)
        {
            lock (categoryID)
            {
                generatorList[urlList] = cancelInitialized;
                RebuildRegistry(7672, urlList, generatorList[urlList]);
            }
        }

        public void TestProject(Int32 urlList, Boolean cancelInitialized)
        {
            lock (categoryID)
            {
                variableHandle[urlList] = cancelInitialized;
                RebuildRegistry(7674, urlList, variableHandle[urlList]);
            }
        }

        public void ExitNode(Int32 urlList, Int32 cancelInitialized)
        {
            lock (categoryID)
            {
                currentOptions[urlList] = cancelInitialized;
                DeployProcess(7676, urlList, currentOptions[urlList]);
            }
        }

        public Boolean BatchBuildStream
        {
            set
            {
                lock (categoryID)
                {
                    wrapperHeader = value;
                    DisposeToolbar(7678, wrapperHeader);
                }
            }
        }

        /// <summary>
        /// UInt32 counterpart of DisconnectReference, for the two-element managerAvailable array.
        /// </summary>
        public void TestLine(Int32 urlList, UInt32 cancelInitialized)
        {
            lock (categoryID)
            {
                managerAvailable[urlList] = cancelInitialized;
                NavigatePlugin(7680, urlList, managerAvailable[urlList]);
            }
        }

        /// <summary>
        /// Copies the first two elements of the given array into previousFilter, sending each with
        /// id 7682. A shorter array throws after the elements before it have been stored and sent.
        /// </summary>
        public void DeployFile(Single[] urlList)
        {
            lock (categoryID)
                for (Int32 i = 0; i < dataInstance; i++)
                {
                    previousFilter[i] = urlList[i];
                    UncheckDrive(7682, i, previousFilter[i]);
                }
        }

        /// <summary>
        /// Runs the five check groups in a fixed order and returns true only if all of them return
        /// true.
        /// </summary>
        public override Boolean AddView(EditorConverter urlList)
        {
            Boolean result = JoinAddin(urlList);
            // The group call is written before && so that it is always evaluated. Reversing the
            // operands would skip every later check after the first false.
            result = HideEmulator(urlList) && result;
            result = AttachEditor(urlList) && result;
            result = UnregisterBookmark(urlList) && result;
            result = CloseAspect(urlList) && result;
            return result;
        }

        /// <summary>
        /// Checks each main, insert, tone and output setting, in setter order. Each call passes the
        /// setter's id plus one, a descriptive label and the current value. The value is read
        /// without taking the categoryID lock.
        /// </summary>
        private Boolean JoinAddin(EditorConverter urlList)
        {
            Boolean result = TestDatabase(urlList, 7603, "monitor section main input route", fontCollection);
            result = AttachStore(urlList, 7605, "monitor section main input trim", previousCaption) && result;
            // The selection is passed as its Int32 value, the same form the setter sends.
            result = CopyFunction(urlList, 7607, "monitor section main input select", (Int32)handlerAvailable) && result;
            result = TestDatabase(urlList, 7609, "monitor section insert a return route", sessionEnabled) && result;
            result = DisableAddin(urlList, 7611, "monitor section insert a in", handlerDisposed) && result;
            result = DisableAddin(urlList, 7613, "monitor section stereo to main", firstLock) && result;
            result = DisableAddin(urlList, 7615, "monitor section alt to main", nodeCollection) && result;
            result = TestDatabase(urlList, 7617, "monitor section main tone source route", previousTimer) && result;
            result = CloneOutline(urlList, 7619, "monitor section tone to main enable", addressHandle) && result;
            result = CloneOutline(urlList, 7621, "monitor section tone to main mute", optionsEnabled) && result;
            result = TestDatabase(urlList, 7623, "monitor section insert b return route", keywordsHeader) && result;
            result = DisableAddin(urlList, 7625, "monitor section insert b in", rootSession) && result;
            result = SelectTreeNode(urlList, 7627, "monitor section output delay", previousKeywords) && result;
            result = AttachStore(urlList, 7629, "monitor section output trim", childColor) && result;
            return result;
        }

        /// <summary>
        /// Covers previousContainer and the stereo return, invert, reverse and mono settings. This
        /// group runs fourth in AddView although its ids come after those of HideEmulator and
        /// AttachEditor.
        /// </summary>
        private Boolean UnregisterBookmark(EditorConverter urlList)
        {
            Boolean result = AttachStore(urlList, 7647, "monitor section surround trim", previousContainer);
            result = DisableAddin(urlList, 7651, "monitor section stereo return enable", addressID) && result;
            result = DisableAddin(urlList, 7653, "monitor section stereo invert left", sessionCount) && result;
            result = DisableAddin(urlList, 7655, "monitor section stereo lr reverse", urlCollection) && result;
            result = DisableAddin(urlList, 7657, "monitor section stereo mono state", uriSet) && result;
            result = CopyFunction(urlList, 7659, "monitor section stereo mono from", (Int32)lineID) && result;
            result = CopyFunction(urlList, 7661, "monitor section stereo mono to", (Int32)colorInitialized) && result;
            return result;
        }

        /// <summary>
        /// Checks the two AFL arrays, currentColor and firstContainer, with ids 7631 and 7633.
        /// </summary>
        private Boolean HideEmulator(EditorConverter urlList)
        {
            Boolean result = TestDatabase(urlList, 7631, "monitor section afl input route", currentColor);
            result = AttachStore(urlList, 7633, "monitor section afl input trim", firstContainer) && result;
            return result;
        }

        /// <summary>
        /// Checks the PFL routes, trim, selection, mono flag and output level, all of which have
        /// two elements or are single values.
        /// </summary>
        private Boolean AttachEditor(EditorConverter urlList)
        {
            Boolean result = TestDatabase(urlList, 7635, "monitor section pfl input route", childSyncObject);
            result = AttachStore(urlList, 7637, "monitor section pfl input trim", nodeInitialized) && result;
            result = TestDatabase(urlList, 7639, "monitor section pfl monitor input route", userDataPosition) && result;
            result = CopyFunction(urlList, 7641, "monitor section pfl input select", (Int32)nodeLength) && result;
            result = DisableAddin(urlList, 7643, "monitor section pfl mono", lineDisposed) && result;
            result = AttachStore(urlList, 7645, "monitor section pfl output level", variableMap) && result;
            return result;
        }

        /// <summary>
        /// Checks the alt monitor settings, mostly in id order from 7663 to 7683. activeManager's
        /// check, 7649, comes last.
        /// </summary>
        private Boolean CloseAspect(EditorConverter urlList)
        {
            Boolean result = TestDatabase(urlList, 7663, "monitor section alt monitor input route", firstNames);
            result = CopyFunction(urlList, 7665, "monitor section alt input select", (Int32)logInitialized) && result;
            result = DisableAddin(urlList, 7667, "monitor section alt mono", lastCaption) && result;
            result = DisableAddin(urlList, 7669, "monitor section stereo to alt", previousLog) && result;
            result = TestDatabase(urlList, 7671, "monitor section alt tone source route", lineHeader) && result;
            result = CloneOutline(urlList, 7673, "monitor section tone to alt enable", generatorList) && result;
            result = CloneOutline(urlList, 7675, "monitor section tone to alt mute", variableHandle) && result;
            result = TestDatabase(urlList, 7677, "monitor section alt return route", currentOptions) && result;
            result = DisableAddin(urlList, 7679, "monitor section alt insert in", wrapperHeader) && result;
            result = SelectTreeNode(urlList, 7681, "monitor section alt output delay", managerAvailable) && result;
            result = AttachStore(urlList, 7683, "monitor section alt output trim", previousFilter) && result;
            // activeManager has its own setter, CloseComponent with id 7648, so its check id 7649
            // keeps the plus-one pairing even though it sits out of sequence here.
            result = TestDatabase(urlList, 7649, "monitor section alt stereo return", activeManager) && result;
            return result;
        }
    }
}
