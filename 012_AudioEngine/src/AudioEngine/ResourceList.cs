/*
 * Keeps state for a six-leg monitor section: an input route, two fold-down gains and a mute for
 * each leg, plus three leg indices, two filter orders and a few global switches. Array parameters
 * are replaced under nameHandle and sent whole or per leg under even ids, FormatPartition checks
 * them under the odd id one above, and CopyLine serializes them together with switches read from
 * base-class members. ConnectTeltanex resets this class's fields before calling the base reset.
 */
namespace AudioEngine {
    using PRIRORA.NetworkTypes;
    using Utils;

public sealed class ResourceList : SymbolOptions {
    /// <summary>
    /// Leg count: it sizes every per-leg array and is what EnableStream and OrderRegistry report.
    /// Leg indices passed to HideIcon, OpenWindow and CleanResource must be 0 to 5, or the array
    /// access throws IndexOutOfRangeException.
    /// </summary>
    public const int userDataInitialized = 6;
    
    private readonly int[] previousUserData = new int[userDataInitialized];
    /// <summary>
    /// Three leg indices rather than per-leg data, so the array is sized 3 and not by the leg
    /// count; CloneConnection replaces all three together.
    /// </summary>
    private readonly uint[] timerDisposed = new uint[3];
    private readonly float[] lastGenerator = new float[userDataInitialized];
    private readonly float[] urlInstance = new float[userDataInitialized];
    private readonly bool[] optionsCount = new bool[userDataInitialized];
    
    private bool versionCount;
    private float currentData;
    private float nameSet;
    /// <summary>
    /// Filter orders are stored as the numbers 2, 3 or 4 that AttachMethod and DeleteLine map from
    /// the enum.
    /// </summary>
    private uint syncObjectLength;
    private uint colorCollection;
    private bool childKeywords;
    
    /// <summary>
    /// The six ids passed to the base pair with base-held values: FormatPartition checks
    /// QuoteToolbox under 6805 and the other five base values under 6811 to 6819, each one above
    /// its base id.
    /// </summary>
    public ResourceList(ContextDictionary childHandler, int sessionPosition) : base(childHandler, sessionPosition, 6804, 6810, 6812, 6814, 6816, 6818) {
        ConnectTeltanex();
    }
    
    /// <summary>
    /// Clears this class's fields first and calls the base reset last.
    /// </summary>
    public override void ConnectTeltanex() {
        for (int leg = 0; leg < userDataInitialized; leg++) {
            previousUserData[leg] = 0;
            lastGenerator[leg] = 0f;
            urlInstance[leg] = 0f;
            optionsCount[leg] = false;
        }
        syncObjectLength = 2;
        colorCollection = 2;
        timerDisposed[0] = 0;
        timerDisposed[1] = 1;
        timerDisposed[2] = 2;
        versionCount = false;
        currentData = 0.5f;
        nameSet = 1f;
        childKeywords = false;
        base.ConnectTeltanex();
    }
    
    /// <summary>
    /// Writes one record under nameHandle in a fixed layout that mixes this class's fields with
    /// values read from base members such as QuoteToolbox and UpdateReference. The order of writes
    /// is the layout, and the per-leg arrays are written element by element, so changing
    /// userDataInitialized also changes the record length.
    /// </summary>
    public override void CopyLine() {
        PathDesigner writer;
        lock (nameHandle) {
            writer = PathDesigner.ShowDockingPane(6800, 8192);
            // The id is written with PrintFile as a uint here.
            writer.PrintFile((uint)SplitTreeNode);
            writer.SelectDevice(containerInstance);
            writer.SelectDevice(QuoteToolbox);
            
            for (int leg = 0; leg < userDataInitialized; leg++) {
                writer.PrintFile((uint)previousUserData[leg]);
            }
            
            writer.SelectDevice(UpdateReference);
            writer.SelectDevice(InsertToolbar);
            writer.PrintFile((uint)BatchBuildIcon);
            writer.PrintFile((uint)QuoteImage);
            writer.SelectDevice(RebuildMemory);
            
            foreach (uint legIndex in timerDisposed) {
                writer.PrintFile(legIndex);
            }
            
            foreach (float gainToLeft in lastGenerator) {
                writer.IncreaseServer(gainToLeft);
            }
            
            foreach (float gainToRight in urlInstance) {
                writer.IncreaseServer(gainToRight);
            }
            
            writer.SelectDevice(versionCount);
            writer.IncreaseServer(currentData);
            writer.IncreaseServer(nameSet);
            writer.PrintFile(syncObjectLength);
            writer.PrintFile(colorCollection);
            writer.SelectDevice(childKeywords);
            
            // The mutes come last, after the global fields, rather than next to the routes.
            foreach (bool mute in optionsCount) {
                writer.SelectDevice(mute);
            }
            
            writer.SearchPackage();
            idInstance.DisconnectBookmark(writer, false);
        }
    }
    
    public override int EnableStream {
		get {return userDataInitialized;}
	}
	
	public override int OrderRegistry {
		get {return userDataInitialized;}
	}
    
    /// <summary>
    /// Stores one leg's route and sends it under 6806 together with the leg index; a leg outside 0
    /// to 5 throws before anything is stored.
    /// </summary>
    public override void HideIcon(int childHandler, int sessionPosition) {
        lock (nameHandle) {
            previousUserData[childHandler] = sessionPosition;
            ResolveView(6806, childHandler, previousUserData[childHandler]);
        }
    }
    
    /// <summary>
    /// Reads the raw route of one leg; there is no fallback value, so an invalid index throws.
    /// </summary>
    public override int OpenWindow(int childHandler) {
        int route;
        lock (nameHandle) {
            route = previousUserData[childHandler];
        }
        
        return route;
    }
    
    /// <summary>
    /// Each instance owns a block of six consecutive values, 14016 + 6 × SplitTreeNode + leg; for
    /// example, SplitTreeNode 2 and leg 3 give 14016 + 12 + 3 = 14031.
    /// </summary>
    public override int InsertDomain(int childHandler) {
        return 14016 + EnableStream * SplitTreeNode + childHandler;
    }
    
    /// <summary>
    /// Replaces all three indices at once and sends the array as one unit under 6808, so the three
    /// values never go out partly updated.
    /// </summary>
    public void CloneConnection(uint childHandler, uint sessionPosition, uint idInstance) {
        lock (nameHandle) {
            timerDisposed[0] = childHandler;
            timerDisposed[1] = sessionPosition;
            timerDisposed[2] = idInstance;
            IncreaseToolbox(6808, timerDisposed);
        }
    }
    
    /// <summary>
    /// Copies the first six entries of the caller's array into lastGenerator and sends the whole
    /// set under 6820. Extra entries are ignored; a shorter array throws IndexOutOfRangeException
    /// after the earlier entries are copied and before the send.
    /// </summary>
    public void CloseReference(float[] childHandler) {
        int leg;
        lock (nameHandle) {
            for (leg = 0; leg < userDataInitialized; leg++) {
                lastGenerator[leg] = childHandler[leg];
            }
            ResolveComponent(6820, lastGenerator);
        }
    }
    
    /// <summary>
    /// Same contract as CloseReference, but it fills urlInstance and sends under 6822.
    /// </summary>
    public void DisablePlugin(float[] childHandler) {
        int leg;
        lock (nameHandle) {
            for (leg = 0; leg < userDataInitialized; leg++) {
                urlInstance[leg] = childHandler[leg];
            }
            ResolveComponent(6822, urlInstance);
        }
    }
    
    public bool ShowAspect {
        set {
            lock (nameHandle) {
                versionCount = value;
                HideDisk(6824, versionCount);
            }
        }
    }
    
    public float FormatTreeNode {
        set {
            lock (nameHandle) {
                currentData = value;
                LoadPath(6826, currentData);
            }
        }
    }
    
    public float ExtractSymbol {
        set {
            lock (nameHandle) {
                nameSet = value;
                LoadPath(6828, nameSet);
            }
        }
    }
    
    /// <summary>
    /// ThirdOrder stores 3, SecondOrder stores 2, and any other enum value stores 4, so an unlisted
    /// value is sent as 4 rather than rejected.
    /// </summary>
    public BassManagementFilterOrder AttachMethod {
        set {
            lock (nameHandle) {
				syncObjectLength = value==BassManagementFilterOrder.ThirdOrder? 3u :
				                            (value==BassManagementFilterOrder.SecondOrder? 2u : 4u);
                ReplaceMemory(6830, syncObjectLength);
            }
        }
    }
    
    /// <summary>
    /// Same mapping as AttachMethod, stored in colorCollection and sent under 6832.
    /// </summary>
    public BassManagementFilterOrder DeleteLine {
        set {
            lock (nameHandle) {
                colorCollection = value==BassManagementFilterOrder.ThirdOrder? 3u :
				                            (value==BassManagementFilterOrder.SecondOrder? 2u : 4u);
                ReplaceMemory(6832, colorCollection);
            }
        }
    }
    
    public bool TestAssembly {
        set {
            lock (nameHandle) {
                childKeywords = value;
                HideDisk(6834, childKeywords);
            }
        }
    }
    
    /// <summary>
    /// Stores one leg's mute and sends it under 6836 together with the leg index.
    /// </summary>
    public void CleanResource(int childHandler, bool sessionPosition) {
        lock (nameHandle) {
            optionsCount[childHandler] = sessionPosition;
            ReplaceRegistry(6836, childHandler, optionsCount[childHandler]);
        }
    }
    
    /// <summary>
    /// Every check is chained with &amp;&amp;, so after the first false result the remaining calls
    /// are skipped, including those in later loop passes, and the method returns false. Each leg
    /// gets its own label; leg 2, for example, is checked as "Multi Format Monitor leg 2
    /// inputRoute".
    /// </summary>
    public override bool FormatPartition() {
        bool ok = CleanSymbol(6803, "Multi Format Monitor used", containerInstance);
        ok = ok && CleanSymbol(6805, "Multi Format Monitor inState", QuoteToolbox);
        for (int leg = 0; leg < userDataInitialized; leg++) {
            ok = ok && EditQueue(6807, "Multi Format Monitor leg " + leg + " inputRoute", leg, leg, previousUserData[leg]);
            ok = ok && CopyPage(6837, "Multi Format Monitor leg " + leg + " mute", leg, leg, optionsCount[leg]);
        }
        ok = ok && ExtractQueue(6831, "Multi Format Monitor lpOrder", syncObjectLength);
        ok = ok && ExtractQueue(6833, "Multi Format Monitor hpOrder", colorCollection);
        ok = ok && CleanSymbol(6825, "Multi Format Monitor folddownState", versionCount);
        ok = ok && CleanSymbol(6811, "Multi Format Monitor invertLeft", UpdateReference);
        ok = ok && CleanSymbol(6813, "Multi Format Monitor monoState", InsertToolbar);
        ok = ok && ExtractQueue(6815, "Multi Format Monitor monoFrom", (uint)BatchBuildIcon);
        ok = ok && ExtractQueue(6817, "Multi Format Monitor monoTo", (uint)QuoteImage);
        ok = ok && CleanSymbol(6819, "Multi Format Monitor leftRightReverse", RebuildMemory);
        ok = ok && UnregisterTextFile(6809, "Multi Format Monitor leftRightLfeLegIndex", timerDisposed);
        ok = ok && ChangeForm(6821, "Multi Format Monitor folddownToL", lastGenerator);
        ok = ok && ChangeForm(6823, "Multi Format Monitor folddownToR", urlInstance);
        ok = ok && OrderMemory(6827, "Multi Format Monitor crossoverW0", currentData);
        ok = ok && OrderMemory(6829, "Multi Format Monitor levelGain", nameSet);
        return ok && CleanSymbol(6835, "Multi Format Monitor bassManState", childKeywords);
    }
}
}
