/*
 * Holds the parameter state of one processor instance whose FormatPartition labels name gate
 * settings such as threshold, attack, release and filters, with two selectable input routes. Each
 * write-only property stores its value under the nameHandle lock and at once forwards it to a
 * base-class send helper under its own even id, while FormatPartition checks every stored value
 * under the odd id one above. CopyLine serializes the whole state in one fixed order for
 * idInstance, and ConnectTeltanex restores defaults without touching activeSession. Route 0 or
 * route 1 feeds the sidechain depending on activeSession, so HideIcon, SaveEmulator and ListPage
 * all resolve that choice the same way.
 */
namespace AudioEngine {
    using PRIRORA.NetworkTypes;
    using System;
    using System.Collections.Generic;
    using Utils;

public sealed class DatabaseManager : QueueResolver, MenuStream, StreamAttribute {
    public const double windowCollection = 99999.0;
    /// <summary>
    /// Lower bound for activeContainer, used both as its reset value and as the floor that the
    /// CheckTeltanex setter enforces.
    /// </summary>
    private const double timerPosition = 0.001;
    private const double lastData = 20.0;
    private const double pathList = 3.0;
    
    /// <summary>
    /// Chooses which stored route ListPage reports as the sidechain route: currentOptions when
    /// true, previousUserData when false.
    /// </summary>
    private bool activeSession;
    /// <summary>
    /// Route for channel 0, set through HideIcon(0, ...); it is also the sidechain route while
    /// activeSession is false.
    /// </summary>
    private int previousUserData;
    /// <summary>
    /// Route for channel 1, which has no send of its own and only reaches the other side as the
    /// sidechain route while activeSession is true.
    /// </summary>
    private int currentOptions;
    private bool dataMap;
    private uint rootAddress;
    private uint variableAvailable;
    private bool idAvailable;
    private double uriCache;
    private double variablePosition;
    private double lastLog;
    private double rootFilter;
    private double parentHandler;
    private double queryCache;
    private double activeContainer;
    private int keywordsHeader;
    private bool nameDisposed;
    private double childLine;
    private double fontPosition;
    
    /// <summary>
    /// activeSession is cleared here, before ConnectTeltanex runs, because the reset leaves it
    /// untouched; later resets keep the current sidechain selection.
    /// </summary>
    public DatabaseManager(ContextDictionary childHandler, int sessionPosition) : base(childHandler, sessionPosition, new List<Vector>{new Vector(16, sessionPosition)}) {
        activeSession = false;
        ConnectTeltanex();
    }
    
    /// <summary>
    /// Only assigns fields and makes no send call, so the new defaults go out only through a later
    /// CopyLine or setter.
    /// </summary>
    public override void ConnectTeltanex() {
        previousUserData = 0;
        currentOptions = 0;
        dataMap = false;
        // Both group fields start equal to this instance's SplitTreeNode, cast to uint.
        variableAvailable = (uint)SplitTreeNode;
        rootAddress = (uint)SplitTreeNode;
        idAvailable = false;
        uriCache = 0.0;
        variablePosition = -19.0;
        lastLog = 0.0;
        // Works out to ln(10) × 0.15, about 2.3026 × 0.15 ≈ 0.345.
        rootFilter = Math.Log(10)*0.15;
        parentHandler = 0.0;
        queryCache = 0.0;
        activeContainer = timerPosition;
        keywordsHeader = 0;
        nameDisposed = false;
        childLine = 1.0;
        fontPosition = 1.0;
    }
    
    /// <summary>
    /// Builds one record holding the full state and hands it to idInstance; the whole build runs
    /// under nameHandle, so no setter can change a field halfway through. The sequence of writer
    /// calls is the record layout, so adding, removing or reordering a line changes what the
    /// receiver reads. Double fields are narrowed to float as they are written.
    /// </summary>
    public override void CopyLine() {
        PathDesigner writer;
        lock (nameHandle) {
            writer = PathDesigner.ShowDockingPane(4500, 8192);
            writer.HideXmlFile(SplitTreeNode);
            writer.SelectDevice(containerInstance);
                writer.SelectDevice(dataMap);
                writer.HideXmlFile(previousUserData);
            // currentOptions appears in the record only through this resolved sidechain value, so
            // it is absent while activeSession is false; ListPage takes nameHandle again, which
            // Monitor allows on the same thread.
            writer.HideXmlFile(ListPage());
            writer.PrintFile(variableAvailable);
            writer.PrintFile(rootAddress);
            writer.SelectDevice(idAvailable);
            writer.IncreaseServer((float)uriCache);
            writer.IncreaseServer((float)variablePosition);
            writer.IncreaseServer((float)lastLog);
            writer.IncreaseServer((float)rootFilter);
            writer.IncreaseServer((float)parentHandler);
            writer.IncreaseServer((float)queryCache);
            writer.IncreaseServer((float)activeContainer);
                writer.IncreaseServer((float)childLine);
                writer.IncreaseServer((float)fontPosition);
            writer.HideXmlFile(keywordsHeader);
            writer.SelectDevice(nameDisposed);
            writer.SearchPackage();
            idInstance.DisconnectBookmark(writer, false);
        }
    }
    
    /// <summary>
    /// Two route channels, matching the indices 0 and 1 that HideIcon and OpenWindow act on.
    /// </summary>
    public override int EnableStream {
		get {return 2;}
	}
	
	public override int OrderRegistry {
		get {return 2;}
	}
    
    /// <summary>
    /// Taking the lock makes the activeSession test and the route read one consistent step; for
    /// example, with activeSession true and currentOptions 4 the result is 4.
    /// </summary>
    private int ListPage() {
        int route;
        lock (nameHandle) {
            route = activeSession ? currentOptions : previousUserData;
        }
        
        return route;
    }
    
    /// <summary>
    /// Resends the resolved sidechain route under 4508; it is called whenever the selection or the
    /// currently selected route changes.
    /// </summary>
    private void SplitBookmark() {
        lock (nameHandle) {
            UnregisterForm(4508, ListPage());
        }
    }
    
    /// <summary>
    /// Switches the sidechain source and resends it right away, so the sent sidechain value follows
    /// the new selection.
    /// </summary>
    public void SaveEmulator(bool childHandler) {
        lock (nameHandle) {
            activeSession = childHandler;
            SplitBookmark();
        }
    }
    
    /// <summary>
    /// Channel 0 always sends its own route under 4506 and also resends the sidechain while it is
    /// the source; channel 1 only resends the sidechain when selected; any other index is ignored.
    /// Example: with activeSession false, HideIcon(0, 5) sends 5 under 4506 and 5 under 4508, while
    /// HideIcon(1, 7) only stores 7.
    /// </summary>
    public override void HideIcon(int childHandler, int sessionPosition) {
        lock (nameHandle) {
            if (childHandler == 0) {
                previousUserData = sessionPosition;
                UnregisterForm(4506, previousUserData);
                if (!activeSession) {
                    SplitBookmark();
                }
            } else if (childHandler == 1) {
                currentOptions = sessionPosition;
                if (activeSession) {
                    SplitBookmark();
                }
            }
        }
    }
    
    /// <summary>
    /// Returns the raw stored route for the channel, not the sidechain choice; any index other than
    /// 0 or 1 reads as 0.
    /// </summary>
    public override int OpenWindow(int childHandler) {
        int route;
        lock (nameHandle) {
            if (childHandler == 0) {
                route = previousUserData;
            } else if (childHandler == 1) {
                route = currentOptions;
            } else {
                route = 0;
            }
        }
        
        return route;
    }
    
    /// <summary>
    /// Channel 1 maps to 11136 and every other index, invalid ones included, to 11072, both offset
    /// by SplitTreeNode; with SplitTreeNode 3 that gives 11139 for channel 1 and 11075 for channel
    /// 0.
    /// </summary>
    public override int InsertDomain(int childHandler) {
        int address;
        if (childHandler == 1) {
            address = 11136;
        } else {
            address = 11072;
        }
        
        return address + SplitTreeNode;
    }
    
    /// <summary>
    /// Write-only like every property below: it stores the value and forwards it under 4504, and
    /// the others follow the same pattern with their own ids.
    /// </summary>
    public bool QuoteToolbox {
        set {
            lock (nameHandle) {
                dataMap = value;
                HideDisk(4504, dataMap);
            }
        }
    }
    
    public uint ToggleAction {
        set {
            lock (nameHandle) {
                variableAvailable = value;
                ReplaceMemory(4510, variableAvailable);
            }
        }
    }
    
    public uint CleanMenuItem {
        set {
            lock (nameHandle) {
                rootAddress = value;
                ReplaceMemory(4512, rootAddress);
            }
        }
    }
    
    public bool ViewToolbar {
        set {
            lock (nameHandle) {
                idAvailable = value;
                HideDisk(4528, idAvailable);
            }
        }
    }
    
    /// <summary>
    /// The field keeps the full double, but both this send and FormatPartition use its float
    /// narrowing.
    /// </summary>
    public double SearchToolbox {
        set {
            lock (nameHandle) {
                uriCache = value;
                LoadPath(4514, (float)uriCache);
            }
        }
    }
    
    public double EditAddin {
        set {
            lock (nameHandle) {
                variablePosition = value;
                LoadPath(4516, (float)variablePosition);
            }
        }
    }
    
    public double DisableConnection {
        set {
            lock (nameHandle) {
                lastLog = value;
                LoadPath(4518, (float)lastLog);
            }
        }
    }
    
    public double ConnectAssistant {
        set {
            lock (nameHandle) {
                rootFilter = value;
                LoadPath(4520, (float)rootFilter);
            }
        }
    }
    
    public double OpenActivator {
        set {
            lock (nameHandle) {
                parentHandler = value;
                LoadPath(4524, (float)parentHandler);
            }
        }
    }
    
    public double AddFile {
        set {
            lock (nameHandle) {
                queryCache = value;
                LoadPath(4526, (float)queryCache);
            }
        }
    }
    
    /// <summary>
    /// Values below 0.001, zero and negatives included, are raised to 0.001 before being stored and
    /// sent; setting 0 stores 0.001.
    /// </summary>
    public double CheckTeltanex {
        set {
            lock (nameHandle) {
                activeContainer = Math.Max(timerPosition, value);
                LoadPath(4530, (float)activeContainer);
            }
        }
    }
    
    public int NavigateMethod {
        set {
            lock (nameHandle) {
                keywordsHeader = value;
                UnregisterForm(4522, keywordsHeader);
            }
        }
    }
    
    public bool CloseComponent {
        set {
            lock (nameHandle) {
                nameDisposed = value;
                HideDisk(4536, nameDisposed);
            }
        }
    }
    
    public double ExitPackage {
        set {
            lock (nameHandle) {
                childLine = value;
                LoadPath(4532, (float)childLine);
            }
        }
    }
    
    public double AllocateStub {
        set {
            lock (nameHandle) {
                fontPosition = value;
                LoadPath(4534, (float)fontPosition);
            }
        }
    }
    
    /// <summary>
    /// The checks are chained with &amp;&amp;, so the first false result skips every later check
    /// and the method returns false. Each check id is the setter id plus one; for example, dataMap
    /// is sent under 4504 and checked under 4505.
    /// </summary>
    public override bool FormatPartition() {
            bool ok = CleanSymbol(4505, "rack gate inState", dataMap);
        
        ok = ok && ReplaceDomain(4507, "rack gate input route", previousUserData);
        // The sidechain is checked through ListPage, so the compared route follows activeSession.
        ok = ok && ReplaceDomain(4509, "rack gate sidechain route", ListPage());
        ok = ok && ExtractQueue(4513, "rack gate gain write group", rootAddress);
        ok = ok && ExtractQueue(4511, "rack gate gain read group", variableAvailable);
        ok = ok && CleanSymbol(4529, "rack gate peakMode", idAvailable);
        ok = ok && OrderMemory(4515, "rack gate threshold", (float)uriCache);
        ok = ok && OrderMemory(4517, "rack gate slope", (float)variablePosition);
        ok = ok && OrderMemory(4519, "rack gate depth", (float)lastLog);
        ok = ok && OrderMemory(4521, "rack gate hyst", (float)rootFilter);
        ok = ok && OrderMemory(4525, "rack gate attack", (float)parentHandler);
        ok = ok && OrderMemory(4527, "rack gate release", (float)queryCache);
        ok = ok && OrderMemory(4531, "rack gate knee", (float)activeContainer);
        ok = ok && ReplaceDomain(4523, "rack gate hold", keywordsHeader);
        ok = ok && OrderMemory(4533, "rack gate HPF normalised frequency", (float)childLine);
        ok = ok && OrderMemory(4535, "rack gate LPF normalised frequency", (float)fontPosition);
        return ok && CleanSymbol(4537, "rack gate filt in", nameDisposed);
    }
}
}
