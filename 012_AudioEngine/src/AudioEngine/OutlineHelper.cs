/*
 * Holds the settings of a two-input gate with filters, labelled "rack gate" in AddView, and keeps
 * a local copy of each setting next to the value it sends out. Each write-only property stores its
 * value and forwards it under the categoryID lock, so the field and the last sent value change
 * together. Input 0 carries the main route and input 1 an alternative source. The containerLength
 * flag picks which of the two LoadMenu reports as the sidechain route, and InsertToolbar and
 * ExitPartition resend that route whenever the chosen source changes. HideNetwork serializes the
 * stored state, and AddView passes each stored value with its label and returns true only if every
 * call succeeds.
 */
using PRIRORA.NetworkTypes;
using System;
using PRIRORA;
using System.Linq;
using System.Xml.XPath;
using System.Collections.Generic;

namespace AudioEngine
{
  /// <summary>
  /// Represents a Rack Gate style gate and filter section.
  /// </summary>
  public sealed class OutlineHelper : ConnectionEditor, MenuItemAttribute, LineTable
  {
    #region Constants
    public const Double pathEnabled = 99999;
    private const Double handlerLength = 0.001;
    private const Double cancelLength = 20.0;
    private const Double nameToken = 3.0;
    #endregion Constants
    #region Field variables
    /// <summary>
    /// containerLength selects the sidechain source: true means lockPosition (input 1), false means
    /// userDataInitialized (input 0).
    /// </summary>
    private Boolean containerLength, previousName, containerCollection, categoryList;
    private Int32 userDataInitialized, lockPosition, managerInstance;
    private UInt32 logDisposed, urlID;
    /// <summary>
    /// These are kept at double precision here, but every setter, HideNetwork and AddView narrow
    /// them to Single.
    /// </summary>
    private Double currentWindow, nextSession, idLength, syncObjectDisposed, lastVersion, dataEnabled, parentLog;
    private Double syncObjectMap, keywords;
    #endregion Field variables
    #region Interface
    #region Constructors
    /// <summary>
    /// Initialises a new Rack Gate style gate instance from XML.
    /// </summary>
    /// <param name="urlList">The XML gate descriptor from which to initialise.</param>
    /// <param name="cancelInitialized">A unique identification number for the new gate.</param>
    public OutlineHelper(BuilderOptions urlList, int cancelInitialized) : base(urlList, cancelInitialized, new System.Collections.Generic.List<ContextProvider>(){new ContextProvider(16, cancelInitialized)}) {
      // containerLength is set here rather than in DisposeSymbol, so a later reset keeps the
      // chosen sidechain source.
      containerLength = false;
      DisposeSymbol();
    }
    #endregion Constructors
    /// <summary>
    /// Restore the default state. Useful for initialisation and for
    /// eliminating state persistence between tests.
    /// </summary>
    public override void DisposeSymbol() {
      // Both input routes start at MemoryCollection.cancelInitialized, the same value
      // ReplaceActivity returns for any input index other than 0 or 1.
      userDataInitialized = lockPosition = MemoryCollection.cancelInitialized;
      containerCollection = false;
      // The read and write groups both start from SaveDialog cast to UInt32.
      logDisposed = urlID = (UInt32)SaveDialog;
      previousName = false;
      currentWindow = 0;
      nextSession = -19;
      idLength = 0;
      // Math.Log(10) * 0.15 is about 2.3026 * 0.15 = 0.3454, the default reported as "hyst" in
      // AddView.
      syncObjectDisposed = Math.Log(10) * 0.15;
      lastVersion = 0;
      dataEnabled = 0;
      // The knee default equals handlerLength, 0.001, which is also the floor OpenClient enforces,
      // so the default already sits inside that clamp.
      parentLog = handlerLength;
      managerInstance = 0;
      categoryList = false;
      // Both normalised filter frequencies default to 1.
      syncObjectMap = keywords = 1;
    }
    public override void HideNetwork(BuilderOptions urlList) {
      lock (categoryID) {
        // The lock is held for the whole record, so a setter on another thread cannot change a
        // field partway through serialization; the second argument is 32 * 4 = 128.
        ConfigQueue editorConv = ConfigQueue.UnregisterEditor(4500, 32 * sizeof(Int32));
        // The writes follow a fixed order that makes up the record layout; inserting, removing or
        // reordering one shifts every field after it.
        editorConv.DisconnectDialog(SaveDialog);
        editorConv.QuoteOptions(userDataID);
        editorConv.QuoteOptions(containerCollection);
        editorConv.DisconnectDialog(userDataInitialized);
        // The result of LoadMenu is written instead of lockPosition, so the record holds the
        // sidechain route in effect; LoadMenu takes the same lock again, which is allowed because
        // a C# lock is re-entrant on the owning thread.
        editorConv.DisconnectDialog(LoadMenu());
        editorConv.RebuildImage(logDisposed);
        editorConv.RebuildImage(urlID);
        editorConv.QuoteOptions(previousName);
        // Each Double is narrowed to Single here, so precision beyond Single is not kept in the
        // record.
        editorConv.CheckMenuItem((Single)currentWindow);
        editorConv.CheckMenuItem((Single)nextSession);
        editorConv.CheckMenuItem((Single)idLength);
        editorConv.CheckMenuItem((Single)syncObjectDisposed);
        editorConv.CheckMenuItem((Single)lastVersion);
        editorConv.CheckMenuItem((Single)dataEnabled);
        editorConv.CheckMenuItem((Single)parentLog);
        editorConv.CheckMenuItem((Single)syncObjectMap);
        editorConv.CheckMenuItem((Single)keywords);
        editorConv.DisconnectDialog(managerInstance);
        editorConv.QuoteOptions(categoryList);
        urlList.DeleteToolbox(editorConv, false);
      }
    }
    /// <summary>
    /// Gets the fixed number of input ports required by this gate.
    /// </summary>
    /// <value>The number of input ports required by this gate.</value>
    public override Int32 CopyVector { get { return 2; } }
    /// <summary>
    /// Gets the fixed number of output ports guaranteed, for initialisation
    /// purposes, by this gate.
    /// </summary>
    /// <value>The number of output ports which will always be used
    /// by this gate.</value>
    public override Int32 AllocateActivator { get { return 2; } }
    /// <summary>
    /// Example: with input 0 routed to 5 and input 1 to 9, this returns 5 while containerLength is
    /// false, and 9 after ExitPartition(true).
    /// </summary>
    private Int32 LoadMenu() { lock(categoryID) return containerLength ? lockPosition : userDataInitialized; }
    /// <summary>
    /// Sends the currently selected sidechain route tagged 4508; it is called whenever the
    /// selection changes or the selected input gets a new route.
    /// </summary>
    private void OpenPath() { lock(categoryID) OrderDisk(4508, LoadMenu()); }
    public void ExitPartition(Boolean urlList) {
      lock(categoryID) {
        // The flag is set before OpenPath so the resend reads the new selection.
        containerLength = urlList;
        OpenPath();
      }
    }
    /// <param name="urlList">The input identification number.</param>
    /// <param name="cancelInitialized">The IODevice is identifier.</param>
    public override void InsertToolbar(Int32 urlList, Int32 cancelInitialized) {
      lock (categoryID) {
        // Any index other than 0 or 1 matches no case and is ignored without an error.
        switch (urlList) {
          case 0:
            userDataInitialized = cancelInitialized;
            // Input 0 is always sent tagged 4506, and also resent as the sidechain route when the
            // sidechain follows input 0.
            OrderDisk(4506, userDataInitialized);
            if (!containerLength) OpenPath();
            break;
          case 1:
            // Input 1 has no message of its own: it goes out only through OpenPath while
            // containerLength is true, and otherwise stays stored until ExitPartition(true) sends
            // it.
            lockPosition = cancelInitialized;
            if (containerLength) OpenPath();
            break;
        }
      }
    }
    /// <param name="urlList">The input identification number.</param>
    /// <returns>The IODevice is identifier for this input.</returns>
    public override Int32 ReplaceActivity(Int32 urlList) { lock(categoryID) return (urlList == 0 ? userDataInitialized : urlList == 1 ? lockPosition : MemoryCollection.cancelInitialized); }
    /// <param name="urlList">The output identification number.</param>
    /// <returns>The IODevice is identifier for this output.</returns>
    public override Int32 SplitContext(Int32 urlList) { return (urlList == 1 ? MemoryCollection.namesCount : MemoryCollection.fontSet) + SaveDialog; }
    /// <summary>
    /// Like every setter below, this property is write-only: it stores the value and forwards it
    /// with its tag in one locked step, without any range check.
    /// </summary>
    public Boolean FindToolbar {
      set {
        lock(categoryID) {
          containerCollection = value;
          DisposeToolbar(4504, containerCollection);
        }
      }
    }
    public UInt32 ReduceControl {
      set {
        lock(categoryID) {
          logDisposed = value;
          DisableCommand(4510, logDisposed);
        }
      }
    }
    public UInt32 IncreaseTreeNode {
      set {
        lock(categoryID) {
          urlID = value;
          DisableCommand(4512, urlID);
        }
      }
    }
    public Boolean SelectDevice {
      set {
        lock(categoryID) {
          previousName = value;
          DisposeToolbar(4528, previousName);
        }
      }
    }
    /// <summary>
    /// The Double is stored whole but sent as Single.
    /// </summary>
    public Double NavigateDialog {
      set {
        lock(categoryID) {
          currentWindow = value;
          ReplaceRegistry(4514, (Single)currentWindow);
        }
      }
    }
    public Double UncheckBookmark {
      set {
        lock(categoryID) {
          nextSession = value;
          ReplaceRegistry(4516, (Single)nextSession);
        }
      }
    }
    public Double UpdateEmulator {
      set {
        lock(categoryID) {
          idLength = value;
          ReplaceRegistry(4518, (Single)idLength);
        }
      }
    }
    public Double EditProcess {
      set {
        lock(categoryID) {
          syncObjectDisposed = value;
          ReplaceRegistry(4520, (Single)syncObjectDisposed);
        }
      }
    }
    public Double HideRegistry {
      set {
        lock(categoryID) {
          lastVersion = value;
          ReplaceRegistry(4524, (Single)lastVersion);
        }
      }
    }
    public Double PublishView {
      set {
        lock(categoryID) {
          dataEnabled = value;
          ReplaceRegistry(4526, (Single)dataEnabled);
        }
      }
    }
    public Double OpenClient {
      set {
        lock(categoryID) {
          // Math.Max enforces a floor of handlerLength: setting 0 or -2 stores 0.001, while 0.25
          // is kept as given.
          parentLog = Math.Max(handlerLength, value);
          ReplaceRegistry(4530, (Single)parentLog);
        }
      }
    }
    /// <summary>
    /// The hold value is an integer and goes out through OrderDisk, the same call used for route
    /// values.
    /// </summary>
    public Int32 ViewProject {
      set {
        lock(categoryID) {
          managerInstance = value;
          OrderDisk(4522, managerInstance);
        }
      }
    }
    public Boolean AllocateToolbar {
      set {
        lock(categoryID) {
          categoryList = value;
          DisposeToolbar(4536, categoryList);
        }
      }
    }
    public Double ChangeForm {
      set {
        lock(categoryID) {
          syncObjectMap = value;
          ReplaceRegistry(4532, (Single)syncObjectMap);
        }
      }
    }
    public Double RemoveAspect {
      set {
        lock(categoryID) {
          keywords = value;
          ReplaceRegistry(4534, (Single)keywords);
        }
      }
    }
    public override Boolean AddView(EditorConverter urlList) {
      // The && chain stops at the first call that returns false, so the later calls are not made
      // and the method returns false.
      Boolean ret = DisableAddin(urlList, 4505, "rack gate inState", containerCollection);
      ret = ret && CopyFunction(urlList, 4507, "rack gate input route", userDataInitialized);
      // The sidechain label receives LoadMenu(), so it reports input 1's route only while
      // containerLength is true.
      ret = ret && CopyFunction(urlList, 4509, "rack gate sidechain route", LoadMenu());
      ret = ret && QuoteAspect(urlList, 4513, "rack gate gain write group", urlID);
      ret = ret && QuoteAspect(urlList, 4511, "rack gate gain read group", logDisposed);
      ret = ret && DisableAddin(urlList, 4529, "rack gate peakMode", previousName);
      ret = ret && QuoteStub(urlList, 4515, "rack gate threshold", (Single)currentWindow);
      ret = ret && QuoteStub(urlList, 4517, "rack gate slope", (Single)nextSession);
      ret = ret && QuoteStub(urlList, 4519, "rack gate depth", (Single)idLength);
      ret = ret && QuoteStub(urlList, 4521, "rack gate hyst", (Single)syncObjectDisposed);
      ret = ret && QuoteStub(urlList, 4525, "rack gate attack", (Single)lastVersion);
      ret = ret && QuoteStub(urlList, 4527, "rack gate release", (Single)dataEnabled);
      ret = ret && QuoteStub(urlList, 4531, "rack gate knee", (Single)parentLog);
      ret = ret && CopyFunction(urlList, 4523, "rack gate hold", managerInstance);
      ret = ret && QuoteStub(urlList, 4533, "rack gate HPF normalised frequency", (Single)syncObjectMap);
      ret = ret && QuoteStub(urlList, 4535, "rack gate LPF normalised frequency", (Single)keywords);
      return ret && DisableAddin(urlList, 4537, "rack gate filt in", categoryList);
    }
    #endregion Interface
  }
}
