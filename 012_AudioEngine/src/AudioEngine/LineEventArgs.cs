/*
 * Keeps the parameter state of one processor that its FormatPartition labels call a reverb (mix,
 * pre delay, room size, damping and filter frequencies), and sends each change as soon as a
 * property is set. Every setter stores its value under nameHandle and forwards it under an even
 * id, and FormatPartition checks the stored values under the odd id one above. CopyLine writes the
 * full state as one record for idInstance, and ConnectTeltanex restores the defaults, including
 * the input route held by the base class.
 */
namespace AudioEngine {
    using Utils;

public sealed class LineEventArgs : NetworkManager, MenuStream, StreamAttribute {
    private bool dataMap;
    private uint colorInitialized;
    private uint nextUrl;
    private uint firstCancel;
    private float captionList;
    private int childName;
    private float nextCategory;
    private float parentVariable;
    private float containerEnabled;
    private float outputHandle;
    private float versionAvailable;
    private float rootGenerator;
    
    /// <summary>
    /// The base receives 4606, while FormatPartition checks the input route under 4607, which fits
    /// the even-set, odd-check pairing of the other fields.
    /// </summary>
    public LineEventArgs(ContextDictionary childHandler, int sessionPosition) : base(childHandler, sessionPosition, 4606, 11200) {
        ConnectTeltanex();
    }
    
    /// <summary>
    /// Only assigns fields and makes no send call, so the defaults go out only through a later
    /// CopyLine or setter.
    /// </summary>
    public override void ConnectTeltanex() {
        // previousUserData is not declared in this class, so this line resets the input route kept
        // by the base class.
        previousUserData = 0;
        dataMap = false;
        colorInitialized = (uint)SplitTreeNode;
        nextUrl = (uint)SplitTreeNode;
        firstCancel = 0;
        captionList = 0f;
        childName = 0;
        nextCategory = 0f;
        parentVariable = 0f;
        containerEnabled = 0f;
        outputHandle = 0f;
        // These two floats default to 0.5, while every other numeric parameter starts at 0 and
        // both group fields start at SplitTreeNode.
        versionAvailable = 0.5f;
        rootGenerator = 0.5f;
    }
    
    /// <summary>
    /// Writes the whole state as one record under nameHandle. The call order is the layout the
    /// receiver reads, so inserting or moving a field changes the record; floats are written as
    /// they are, with no narrowing.
    /// </summary>
    public override void CopyLine() {
        PathDesigner writer;
        lock (nameHandle) {
            writer = PathDesigner.ShowDockingPane(4600, 8192);
            writer.HideXmlFile(SplitTreeNode);
            writer.SelectDevice(containerInstance);
            writer.SelectDevice(dataMap);
            writer.HideXmlFile(previousUserData);
            writer.PrintFile(colorInitialized);
            writer.PrintFile(nextUrl);
            writer.PrintFile(firstCancel);
            writer.IncreaseServer(captionList);
            writer.HideXmlFile(childName);
            writer.IncreaseServer(nextCategory);
            writer.IncreaseServer(parentVariable);
            writer.IncreaseServer(containerEnabled);
            writer.IncreaseServer(outputHandle);
            writer.IncreaseServer(versionAvailable);
            writer.IncreaseServer(rootGenerator);
            writer.SearchPackage();
            idInstance.DisconnectBookmark(writer, false);
        }
    }
    
    public bool QuoteToolbox {
        set {
            lock (nameHandle) {
                dataMap = value;
                HideDisk(4604, dataMap);
            }
        }
    }
    
    public uint ToggleAction {
        set {
            lock (nameHandle) {
                colorInitialized = value;
                ReplaceMemory(4608, colorInitialized);
            }
        }
    }
    
    public uint CleanMenuItem {
        set {
            lock (nameHandle) {
                nextUrl = value;
                ReplaceMemory(4610, nextUrl);
            }
        }
    }
    
    /// <summary>
    /// Third uint parameter, sent under 4628 and checked under 4629; it is the only uint field
    /// whose default is 0 rather than SplitTreeNode.
    /// </summary>
    public uint CloneDockingPane {
        set {
            lock (nameHandle) {
                firstCancel = value;
                ReplaceMemory(4628, firstCancel);
            }
        }
    }
    
    public float AddDirectory {
        set {
            lock (nameHandle) {
                captionList = value;
                LoadPath(4612, captionList);
            }
        }
    }
    
    /// <summary>
    /// The only int parameter, so it is sent through UnregisterForm, while the float parameters go
    /// through LoadPath.
    /// </summary>
    public int AllocateBitmap {
        set {
            lock (nameHandle) {
                childName = value;
                UnregisterForm(4614, childName);
            }
        }
    }
    
    public float SelectRegistry {
        set {
            lock (nameHandle) {
                nextCategory = value;
                LoadPath(4616, nextCategory);
            }
        }
    }
    
    public float ResolveBuilder {
        set {
            lock (nameHandle) {
                parentVariable = value;
                LoadPath(4618, parentVariable);
            }
        }
    }
    
    public float CopyMethod {
        set {
            lock (nameHandle) {
                containerEnabled = value;
                LoadPath(4620, containerEnabled);
            }
        }
    }
    
    public float DeleteDomain {
        set {
            lock (nameHandle) {
                outputHandle = value;
                LoadPath(4622, outputHandle);
            }
        }
    }
    
    public float LoadImage {
        set {
            lock (nameHandle) {
                versionAvailable = value;
                LoadPath(4624, versionAvailable);
            }
        }
    }
    
    public float PrintStub {
        set {
            lock (nameHandle) {
                rootGenerator = value;
                LoadPath(4626, rootGenerator);
            }
        }
    }
    
    /// <summary>
    /// The checks are chained with &amp;&amp;, so the first false result skips the rest and the
    /// method returns false.
    /// </summary>
    public override bool FormatPartition() {
            bool ok = CleanSymbol(4605, "degen reverb inState", dataMap);
        ok = ok && ReplaceDomain(4607, "degen reverb input route", previousUserData);
        ok = ok && ExtractQueue(4609, "degen reverb format read group", colorInitialized);
        ok = ok && ExtractQueue(4611, "degen reverb format write group", nextUrl);
        ok = ok && ExtractQueue(4629, "degen reverb format index", firstCancel);
        ok = ok && OrderMemory(4613, "degen reverb mix", captionList);
        ok = ok && ReplaceDomain(4615, "degen reverb pre delay", childName);
        ok = ok && OrderMemory(4617, "degen reverb room size", nextCategory);
        ok = ok && OrderMemory(4619, "degen reverb damping", parentVariable);
        ok = ok && OrderMemory(4621, "degen reverb texture", containerEnabled);
        ok = ok && OrderMemory(4623, "degen reverb amount", outputHandle);
        ok = ok && OrderMemory(4625, "degen reverb hpf freq", versionAvailable);
        return ok && OrderMemory(4627, "degen reverb lpf freq", rootGenerator);
    }
}
}
