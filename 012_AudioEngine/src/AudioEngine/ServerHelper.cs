/*
 * Holds parameter state for simple and multi-tap delay engines and forwards each change to
 * inherited methods. Each parameter is tied to a pair of integers: a setter passes the pair's
 * sessionPosition with the new value, and FormatPartition passes the pair's childHandler with a
 * text label. The delay subclasses only supply fixed pairs and counts to the base constructors.
 * Those constructors store them and end by calling ConnectTeltanex to set defaults. CopyLine
 * writes the whole current state in a fixed sequence to a PathDesigner built from the stored
 * session id, under a lock on nameHandle that every setter also takes.
 */
using AudioEngineSE;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AudioEngine
{
    /// <summary>
    /// Simple delay effect base class.
    /// </summary>
    public abstract class DomainEventArgs : NetworkManager, MenuStream
    {
        /// <summary>
        /// Pairs the id used by FormatPartition (childHandler) with the id used when a setter
        /// pushes a value (sessionPosition). In MethodSerializer every pair has childHandler one
        /// above sessionPosition, e.g. (1803, 1802).
        /// </summary>
        protected struct DockingPaneStream
        {
            public int childHandler;
            public int sessionPosition;

            public DockingPaneStream(int childHandler, int sessionPosition)
            {
                this.childHandler = childHandler;
                this.sessionPosition = sessionPosition;
            }

        }

        /// <summary>
        /// Id handed to PathDesigner.ShowDockingPane in CopyLine. It comes from the constructor's
        /// userDataAvailable argument, e.g. 1800 for MethodSerializer.
        /// </summary>
        private readonly int session;

        /// <summary>
        /// Its childHandler labels the inherited containerInstance flag in FormatPartition; no
        /// setter here uses its sessionPosition.
        /// </summary>
        private readonly DockingPaneStream childMessage;

        /// <summary>
        /// Goes with the bool dataMap: QuoteToolbox sends its sessionPosition and FormatPartition
        /// sends its childHandler.
        /// </summary>
        private readonly DockingPaneStream activeCaption;

        /// <summary>
        /// Built from the constructor's firstVersion argument, whose sessionPosition also goes to
        /// the base constructor. Its childHandler is sent with the inherited previousUserData in
        /// FormatPartition.
        /// </summary>
        private readonly DockingPaneStream categoryEnabled;

        /// <summary>
        /// This and each pair field below belong to one double field further down. That field's
        /// setter sends the pair's sessionPosition, and FormatPartition sends its childHandler.
        /// </summary>
        private readonly DockingPaneStream rootVariable;

        private readonly DockingPaneStream reasonList;

        private readonly DockingPaneStream valuesMap;

        private readonly DockingPaneStream versionPosition;

        private readonly DockingPaneStream valuesSet;

        private readonly DockingPaneStream captionHandle;

        private readonly DockingPaneStream versionInstance;

        private readonly DockingPaneStream parentCaption;


        /// <summary>
        /// On/off state sent by QuoteToolbox. Inside the constructor a parameter of the same name
        /// hides this field.
        /// </summary>
        private bool dataMap;

        /// <summary>
        /// This and the following doubles are stored at full precision but cast to float whenever
        /// they are sent or written, so anything beyond float precision never leaves this class.
        /// </summary>
        private double captionList;

        private double timerCount;

        private double lastPath;

        private double lastFont;

        private double wrapperInitialized;

        private double currentTimer;

        private double firstGenerator;

        private double syncObjectID;

        /// <summary>
        /// Stores the eleven pairs in argument order and gives the base
        /// firstVersion.sessionPosition and idInstance. For MethodSerializer that means the base
        /// receives 1806 and 8016, and session becomes 1800.
        /// </summary>
        protected DomainEventArgs(ContextDictionary childHandler, int sessionPosition, int idInstance, int userDataAvailable,
            DockingPaneStream containerInstance, DockingPaneStream nameHandle, DockingPaneStream firstVersion, DockingPaneStream nameLength, DockingPaneStream namesList, DockingPaneStream firstOptions,
            DockingPaneStream activeCancel, DockingPaneStream idMap, DockingPaneStream dataMap, DockingPaneStream lastCategory, DockingPaneStream previousUserData)
            : base(childHandler, sessionPosition, firstVersion.sessionPosition, idInstance)
        {
            session = userDataAvailable;

            childMessage = containerInstance;
            activeCaption = nameHandle;
            
            this.categoryEnabled = firstVersion;
            rootVariable = nameLength;
            this.reasonList = namesList;
            valuesMap = firstOptions;
            versionPosition = activeCancel;
            valuesSet = idMap;
            // Here dataMap is the pair parameter, not the bool field, because the parameter hides
            // the field.
            this.captionHandle = dataMap;
            versionInstance = lastCategory;
            parentCaption = previousUserData;

            // Runs only after every pair is stored. It only assigns fields and sends nothing.
            ConnectTeltanex();
        }

        /// <summary>
        /// Sets the inherited previousUserData and every state field to zero or false, except
        /// timerCount, which becomes 44100, and lastFont, which becomes 1. It is sealed, so no
        /// subclass can change the reset the constructor runs.
        /// </summary>
        public sealed override void ConnectTeltanex()
        {
            previousUserData = 0;
            dataMap = false;
            captionList = 0;
            timerCount = 44100;
            lastPath = 0;
            lastFont = 1;
            wrapperInitialized = 0;
            currentTimer = 0;
            firstGenerator = 0;
            syncObjectID = 0;
        }

        /// <summary>
        /// Holds the lock for the whole write, so no setter can change a value partway through. The
        /// order is SplitTreeNode and previousUserData, then containerInstance and dataMap, then
        /// the eight doubles as floats in field order. Anything that reads this output depends on
        /// that exact sequence and those types.
        /// </summary>
        public override void CopyLine()
        {
            lock (nameHandle)
            {
                PathDesigner listener = PathDesigner.ShowDockingPane(session, 8192);
                listener.HideXmlFile(SplitTreeNode);
                listener.HideXmlFile(previousUserData);
                listener.SelectDevice(containerInstance);
                listener.SelectDevice(dataMap);
                listener.IncreaseServer((float)captionList);
                listener.IncreaseServer((float)timerCount);
                listener.IncreaseServer((float)lastPath);
                listener.IncreaseServer((float)lastFont);
                listener.IncreaseServer((float)wrapperInitialized);
                listener.IncreaseServer((float)currentTimer);
                listener.IncreaseServer((float)firstGenerator);
                listener.IncreaseServer((float)syncObjectID);
                // Called only after every value is written and before the listener is passed on
                // with false.
                listener.SearchPackage();
                idInstance.DisconnectBookmark(listener, false);
            }
        }

        /// <summary>
        /// Write-only. The value is stored and sent inside the same lock, so the field and the last
        /// value sent always match.
        /// </summary>
        public bool QuoteToolbox
        {
            set
            {
                lock (nameHandle)
                {
                    dataMap = value;
                    HideDisk(activeCaption.sessionPosition, dataMap);
                }
            }
        }

        /// <summary>
        /// This and every double setter below follow one pattern: store the value, then call
        /// LoadPath with the matching pair's sessionPosition and the value cast to float. For
        /// example, AddDirectory = 0.5 on MethodSerializer sends (1808, 0.5f).
        /// </summary>
        public double AddDirectory
        {
            set
            {
                lock (nameHandle)
                {
                    captionList = value;
                    LoadPath(rootVariable.sessionPosition, (float)captionList);
                }
            }
        }

        public double GenerateControl
        {
            set
            {
                lock (nameHandle)
                {
                    timerCount = value;
                    LoadPath(reasonList.sessionPosition, (float)timerCount);
                }
            }
        }

        public double UpdatePane
        {
            set
            {
                lock (nameHandle)
                {
                    lastPath = value;
                    LoadPath(valuesMap.sessionPosition, (float)lastPath);
                }
            }
        }

        public double LoadVector
        {
            set
            {
                lock (nameHandle)
                {
                    lastFont = value;
                    LoadPath(versionPosition.sessionPosition, (float)lastFont);
                }
            }
        }

        public double DisposeOptions
        {
            set
            {
                lock (nameHandle)
                {
                    wrapperInitialized = value;
                    LoadPath(valuesSet.sessionPosition, (float)wrapperInitialized);
                }
            }
        }

        public double AddSolution
        {
            set
            {
                lock (nameHandle)
                {
                    currentTimer = value;
                    LoadPath(captionHandle.sessionPosition, (float)currentTimer);
                }
            }
        }

        public double UncheckIcon
        {
            set
            {
                lock (nameHandle)
                {
                    firstGenerator = value;
                    LoadPath(versionInstance.sessionPosition, (float)firstGenerator);
                }
            }
        }

        public double DetachDialog
        {
            set
            {
                lock (nameHandle)
                {
                    syncObjectID = value;
                    LoadPath(parentCaption.sessionPosition, (float)syncObjectID);
                }
            }
        }

        /// <summary>
        /// Each call is chained with &amp;&amp;, so the first one that returns false skips all
        /// later calls and the method returns false. It returns true only if every call succeeds.
        /// It takes no lock.
        /// </summary>
        public override bool FormatPartition()
        {
            // The input route goes through ReplaceDomain, the two flags through CleanSymbol and
            // the float values through OrderMemory, each with its pair's childHandler; for
            // example, mix goes with 1809 in MethodSerializer.
            bool p = ReplaceDomain(categoryEnabled.childHandler, "simple delay inputRoute", previousUserData);
            p = p && CleanSymbol(childMessage.childHandler, "simple delay used", containerInstance);
            p = p && CleanSymbol(activeCaption.childHandler, "simple delay inState", dataMap);
            p = p && OrderMemory(rootVariable.childHandler, "simple delay mix", (float)captionList);
            p = p && OrderMemory(reasonList.childHandler, "simple delay delayTime", (float)timerCount);
            p = p && OrderMemory(valuesMap.childHandler, "simple delay feedback", (float)lastPath);
            p = p && OrderMemory(versionPosition.childHandler, "simple delay coeffLP", (float)lastFont);
            p = p && OrderMemory(valuesSet.childHandler, "simple delay coeffHP", (float)wrapperInitialized);
            p = p && OrderMemory(parentCaption.childHandler, "simple delay dezipCoeff", (float)syncObjectID);
            return p;
        }
    }

    /// <summary>
    /// Simple delay effect engine
    /// </summary>
    public class MethodSerializer : DomainEventArgs
    {
        public const float firstSyncObject = 1;

        public const float lockPosition = 2500;

        /// <summary>
        /// Fixes this engine's ids: 8016 goes to the base as idInstance and session is 1800. The
        /// pairs run from (1803, 1802) to (1823, 1822) in steps of two, and the third pair (1807,
        /// 1806) also supplies 1806 to the base.
        /// </summary>
        public MethodSerializer(ContextDictionary childHandler, int sessionPosition) :
            base(childHandler, sessionPosition, 8016, 1800,
            new DockingPaneStream(1803, 1802), new DockingPaneStream(1805, 1804), new DockingPaneStream(1807, 1806), new DockingPaneStream(1809, 1808), new DockingPaneStream(1811, 1810), new DockingPaneStream(1813, 1812),
            new DockingPaneStream(1815, 1814), new DockingPaneStream(1817, 1816), new DockingPaneStream(1819, 1818), new DockingPaneStream(1821, 1820),
            new DockingPaneStream(1823, 1822))
        {
        }
    }

    /// <summary>
    /// EQ8 effect engine
    /// </summary>
    public sealed class MemoryTable : AssistantQueue
    {
        /// <summary>
        /// Passes fixed ids and the name "M-EQ8s" to the AssistantQueue constructor, then calls
        /// ConnectTeltanex once that constructor has returned.
        /// </summary>
        public MemoryTable(ContextDictionary childHandler, int sessionPosition) :
            base(childHandler, sessionPosition, 8, 12464, 6300,
                6303, 6305, 6304, 6307, 6306, 6309,
                6308, "M-EQ8s")
        {
            ConnectTeltanex();
        }
    }

    /// <summary>
    /// Multi-tap delay effect base class
    /// </summary>
    public abstract class TreeNodeTree : NetworkManager, MenuStream
    {
        public const int managerHeader = 5;

        /// <summary>
        /// Same role as DockingPaneStream. In all three subclasses each pair has childHandler =
        /// sessionPosition + 1.
        /// </summary>
        protected struct DiskSettings
        {
            public int childHandler;
            public int sessionPosition;

            public DiskSettings(int childHandler, int sessionPosition)
            {
                this.childHandler = childHandler;
                this.sessionPosition = sessionPosition;
            }

        }

        /// <summary>
        /// Id for PathDesigner.ShowDockingPane, taken from the constructor's containerInstance,
        /// e.g. 5500 in MemoryService.
        /// </summary>
        private readonly int session;

        private readonly DiskSettings childMessage;

        private readonly DiskSettings activeCaption;

        private readonly DiskSettings categoryEnabled;

        private readonly DiskSettings rootVariable;

        private readonly DiskSettings parentCaption;

        private readonly DiskSettings propStoreMap;

        private readonly DiskSettings valuesMap;

        private readonly DiskSettings userDataHeader;

        private readonly DiskSettings messageSet;

        private readonly DiskSettings reasonList;

        private readonly DiskSettings captionHandle;

        private readonly DiskSettings versionInstance;


        /// <summary>
        /// One GroupResolver per tap, in index order. The count is fixed in the constructor, and
        /// the per-tap methods index into this list.
        /// </summary>
        private List<GroupResolver> rootKeywords;

        private bool dataMap;

        private double captionList;

        /// <summary>
        /// Kept as float, so DetachDialog narrows once on store. captionList stays double and is
        /// sent and written as a double.
        /// </summary>
        private float syncObjectID;

        /// <summary>
        /// idInstance is the tap count, so 2, 4 or 6 here. It must be set before ConnectTeltanex
        /// runs, because the reset walks the tap list.
        /// </summary>
        protected TreeNodeTree(ContextDictionary childHandler, int sessionPosition, int idInstance, int userDataAvailable, int containerInstance,
            DiskSettings nameHandle, DiskSettings firstVersion, DiskSettings nameLength, DiskSettings namesList, DiskSettings firstOptions,
            DiskSettings activeCancel, DiskSettings idMap, DiskSettings dataMap, DiskSettings lastCategory, DiskSettings previousUserData,
            DiskSettings syncObjectCount, DiskSettings parentWindow)
            : base(childHandler, sessionPosition, nameLength.sessionPosition, userDataAvailable)
        {
            // The list is filled before ConnectTeltanex is called below. The reset calls
            // AttachContext on every tap, so an empty list would only mean no taps get reset.
            rootKeywords = new List<GroupResolver>();
            for (int n = 0; n < idInstance; n++)
            {
                rootKeywords.Add(new GroupResolver());
            }
            // For MemoryService: two taps, session 5500, and the base receives 5506 from
            // nameLength (5507, 5506) together with 11648.
            session = containerInstance;

            childMessage = nameHandle;
            activeCaption = firstVersion;
            
            this.categoryEnabled = nameLength;
            rootVariable = namesList;
            parentCaption = firstOptions;
            propStoreMap = activeCancel;
            valuesMap = idMap;
            // dataMap here is the pair parameter, which hides the bool field of the same name.
            userDataHeader = dataMap;
            messageSet = lastCategory;
            // previousUserData here is the pair parameter, which hides the inherited member that
            // ConnectTeltanex and FormatPartition use.
            reasonList = previousUserData;
            captionHandle = syncObjectCount;
            versionInstance = parentWindow;

            ConnectTeltanex();
        }

        public int AddForm
        {
            get { return (rootKeywords.Count); }
        }

        /// <summary>
        /// Resets the flag, both values and the inherited previousUserData, then calls
        /// AttachContext on each tap in list order. It does not send any value.
        /// </summary>
        public sealed override void ConnectTeltanex()
        {
            dataMap = false;
            captionList = 0;
            syncObjectID = 0;
            previousUserData = 0;
            rootKeywords.ForEach((childHandler) => childHandler.AttachContext());
        }

        /// <summary>
        /// Writes the shared header values first, then one block per tap in list order. The output
        /// length therefore grows with the tap count and with each tap's nameHandle length.
        /// </summary>
        public override void CopyLine()
        {
            lock (nameHandle)
            {
                PathDesigner listener = PathDesigner.ShowDockingPane(session, 8192);
                listener.HideXmlFile(SplitTreeNode);
                listener.HideXmlFile(previousUserData);
                listener.SelectDevice(containerInstance);
                listener.SelectDevice(dataMap);
                // captionList is written through CloseMethod as a double, unlike the float values
                // written through IncreaseServer.
                listener.CloseMethod(captionList);
                listener.IncreaseServer(syncObjectID);
                foreach (GroupResolver groupResolver in rootKeywords)
                {
                    listener.CloseMethod(groupResolver.childHandler);
                    listener.CloseMethod(groupResolver.sessionPosition);
                    listener.CloseMethod(groupResolver.idInstance);
                    listener.HideXmlFile(groupResolver.userDataAvailable);
                    listener.IncreaseServer((float)groupResolver.containerInstance);
                    // Writes every entry of the tap's array, so each block is one float longer for
                    // every extra entry.
                    foreach (float bandwidth in groupResolver.nameHandle)
                    {
                        float temp = (float)bandwidth;
                        listener.IncreaseServer(temp);
                    }
                    listener.IncreaseServer((float)groupResolver.firstVersion);
                    listener.CloseMethod(groupResolver.nameLength);
                }
                listener.SearchPackage();
                idInstance.DisconnectBookmark(listener, false);
            }
        }

        public bool QuoteToolbox
        {
            set
            {
                lock (nameHandle)
                {
                    dataMap = value;
                    HideDisk(activeCaption.sessionPosition, dataMap);
                }
            }
        }

        public double AddDirectory
        {
            set
            {
                lock (nameHandle)
                {
                    captionList = value;
                    // Sent as a double through DisconnectDeployment, with no cast to float.
                    DisconnectDeployment(rootVariable.sessionPosition, captionList);
                }
            }
        }

        public double DetachDialog
        {
            set
            {
                lock (nameHandle)
                {
                    syncObjectID = (float)value;
                    LoadPath(parentCaption.sessionPosition, syncObjectID);
                }
            }
        }

        /// <summary>
        /// Each per-tap method takes the tap index first. An index outside 0 to AddForm - 1 makes
        /// the List indexer throw ArgumentOutOfRangeException before anything is stored or sent. A
        /// valid call stores into the tap, then sends the pair's sessionPosition, the index and the
        /// stored value.
        /// </summary>
        public void UncheckSymbol(int childHandler, double sessionPosition)
        {
            lock (nameHandle)
            {
                rootKeywords[childHandler].childHandler = sessionPosition;
                SearchAssembly(propStoreMap.sessionPosition, childHandler, rootKeywords[childHandler].childHandler);
            }
        }

        public void ResolveContext(int childHandler, double sessionPosition)
        {
            lock (nameHandle)
            {
                rootKeywords[childHandler].sessionPosition = sessionPosition;
                SearchAssembly(reasonList.sessionPosition, childHandler, rootKeywords[childHandler].sessionPosition);
            }
        }

        public void SaveConnection(int childHandler, double sessionPosition)
        {
            lock (nameHandle)
            {
                rootKeywords[childHandler].idInstance = sessionPosition;
                SearchAssembly(valuesMap.sessionPosition, childHandler, rootKeywords[childHandler].idInstance);
            }
        }

        public void ExtractAspect(int childHandler, float sessionPosition)
        {
            lock (nameHandle)
            {
                // Adds 0.5 and truncates toward zero: 2.4 gives 2 and 2.5 gives 3. For negative
                // input the result is not nearest: -1.7 gives -1.2, which truncates to -1.
                rootKeywords[childHandler].userDataAvailable = (int)(sessionPosition + 0.5f);
                ResolveView(userDataHeader.sessionPosition, childHandler, rootKeywords[childHandler].userDataAvailable);
            }
        }

        public void TestReference(int childHandler, double sessionPosition, double[] idInstance)
        {
            lock (nameHandle)
            {
                rootKeywords[childHandler].containerInstance = (float)sessionPosition;
                // Copies the whole input into the tap's array. A longer input throws
                // IndexOutOfRangeException partway through, after containerInstance and earlier
                // entries are already stored. A shorter input leaves the trailing entries
                // unchanged.
                for (int n = 0; n < idInstance.Length; n++)
                {
                    rootKeywords[childHandler].nameHandle[n] = (float)idInstance[n];
                } 
                // The packed array of the tap's containerInstance followed by its whole array is
                // sent, not just the input, so unchanged trailing entries are sent too.
                float[] data = FreeControl(childHandler);
                DisableAction(messageSet.sessionPosition, childHandler, data);
            }
        }

        public void SavePage(int childHandler, double sessionPosition)
        {
            lock (nameHandle)
            {
                // Stored as float, so the value sent and later written is already narrowed.
                rootKeywords[childHandler].firstVersion = (float)sessionPosition;
                FormatFile(captionHandle.sessionPosition, childHandler, rootKeywords[childHandler].firstVersion);
            }
        }

        public void OpenDatabase(int childHandler, double sessionPosition)
        {
            lock (nameHandle)
            {
                rootKeywords[childHandler].nameLength = sessionPosition;
                SearchAssembly(versionInstance.sessionPosition, childHandler, rootKeywords[childHandler].nameLength);
            }
        }

        /// <summary>
        /// Sends the header values, then every field of each tap, with the tap index passed twice.
        /// A false result from any call skips every later call, including the remaining taps.
        /// </summary>
        public override bool FormatPartition()
        {
            bool p = ReplaceDomain(categoryEnabled.childHandler, "multi-tap delay inputRoute", previousUserData);
            p = p && CleanSymbol(childMessage.childHandler, "multi-tap delay used", containerInstance);
            p = p && CleanSymbol(activeCaption.childHandler, "multi-tap delay inState", dataMap);
            p = p && UncheckDrive(rootVariable.childHandler, "multi-tap delay mix", captionList);
            p = p && OrderMemory(parentCaption.childHandler, "multi-tap delay dezip coeff", syncObjectID);
            for (int n = 0; n < AddForm; n++)
            {
                GroupResolver ms = rootKeywords[n];
                p = p && HideSolution(propStoreMap.childHandler, "multi-tap delay gain", n, n, ms.childHandler);
                p = p && HideSolution(reasonList.childHandler, "multi-tap delay delay time", n, n, ms.sessionPosition);
                p = p && HideSolution(valuesMap.childHandler, "multi-tap delay feedback", n, n, ms.idInstance);
                p = p && EditQueue(userDataHeader.childHandler, "multi-tap delay filter type", n, n, ms.userDataAvailable);
                // Evaluated on every pass even after p becomes false, because && skips only the
                // call on its right.
                float[] xs = FreeControl(n);
                p = p && CloneMemory(messageSet.childHandler, "multi-tap delay filter coeffs", n, n, xs);
                p = p && OrderAddin(captionHandle.childHandler, "multi-tap delay lfo delta", n, n, ms.firstVersion);
                p = p && HideSolution(versionInstance.childHandler, "multi-tap delay lfo depth", n, n, ms.nameLength);
            }
            return p;
        }

        /// <summary>
        /// Builds a new array one longer than the tap's array, with containerInstance first. For
        /// example, entries a, b, c give [containerInstance, a, b, c].
        /// </summary>
        private float[] FreeControl(int childHandler)
        {
            float[] idInstance = new float[1 + rootKeywords[childHandler].nameHandle.Length];
            idInstance[0] = rootKeywords[childHandler].containerInstance;
            for (int n = 0; n < rootKeywords[childHandler].nameHandle.Length; n++)
            {
                idInstance[n + 1] = rootKeywords[childHandler].nameHandle[n];
            }
            return idInstance;
        }
    }

    /// <summary>
    /// Two-tap delay effect engine
    /// </summary>
    public class MemoryService : TreeNodeTree
    {
        /// <summary>
        /// Two taps, session 5500, pairs from (5503, 5502) to (5525, 5524); the base receives 5506
        /// and 11648.
        /// </summary>
        public MemoryService(ContextDictionary childHandler, int sessionPosition) :
            base(childHandler, sessionPosition, 2, 11648, 5500,
                new DiskSettings(5503, 5502), new DiskSettings(5505, 5504), new DiskSettings(5507, 5506), new DiskSettings(5509, 5508), new DiskSettings(5511, 5510),
                new DiskSettings(5513, 5512), new DiskSettings(5515, 5514), new DiskSettings(5517, 5516), new DiskSettings(5519, 5518), new DiskSettings(5521, 5520),
                new DiskSettings(5523, 5522), new DiskSettings(5525, 5524))
        {
        }
    }

    /// <summary>
    /// Four-tap delay effect engine
    /// </summary>
    public class BitmapConverter : TreeNodeTree
    {
        /// <summary>
        /// Four taps, session 5400, pairs from (5403, 5402) to (5425, 5424); the base receives 5406
        /// and 11632.
        /// </summary>
        public BitmapConverter(ContextDictionary childHandler, int sessionPosition) :
            base(childHandler, sessionPosition, 4, 11632, 5400,
                 new DiskSettings(5403, 5402), new DiskSettings(5405, 5404), new DiskSettings(5407, 5406), new DiskSettings(5409, 5408), new DiskSettings(5411, 5410),
                 new DiskSettings(5413, 5412), new DiskSettings(5415, 5414), new DiskSettings(5417, 5416), new DiskSettings(5419, 5418), new DiskSettings(5421, 5420),
                 new DiskSettings(5423, 5422), new DiskSettings(5425, 5424))
        {
        }
    }

    /// <summary>
    /// Six-tap delay effect engine
    /// </summary>
    public class MenuItemType : TreeNodeTree
    {
        /// <summary>
        /// Six taps, session 3000, pairs from (3003, 3002) to (3025, 3024); the base receives 3006
        /// and 8928.
        /// </summary>
        public MenuItemType(ContextDictionary childHandler, int sessionPosition) :
            base(childHandler, sessionPosition, 6, 8928, 3000,
                 new DiskSettings(3003, 3002), new DiskSettings(3005, 3004), new DiskSettings(3007, 3006), new DiskSettings(3009, 3008), new DiskSettings(3011, 3010),
                 new DiskSettings(3013, 3012), new DiskSettings(3015, 3014), new DiskSettings(3017, 3016), new DiskSettings(3019, 3018), new DiskSettings(3021, 3020),
                 new DiskSettings(3023, 3022), new DiskSettings(3025, 3024))
        {
        }
    }
}
