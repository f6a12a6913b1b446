using System;
using PRIRORA.NetworkTypes;
using PRIRORA;
using System.Linq;
using System.Xml.XPath;
using System.Threading;

namespace AudioEngine
{
  /// <summary>
  /// Represents a Multi-Format Monitor style monitor panel.
  /// </summary>
  public sealed class IconQueue : ServerEditor
  {
    /// <summary>
    /// The maximum number of input-output legs supported by the panel.
    /// </summary>
    public const int idDisposed = 6;

    #region Field variables
    private readonly int[] userDataInitialized = new int[idDisposed];
    private readonly UInt32[] valuesEnabled = new UInt32[3];
    private readonly float[] childFont = new float[idDisposed];
    private readonly float[] managerDisposed = new float[idDisposed];
    private readonly bool[] nextKeywords = new bool[idDisposed];
    private bool categoryToken, captionEnabled;
    private float sessionCollection, outputAvailable;
    private UInt32 colorCache, versionInstance;
    #endregion Field variables
    #region Interface
    #region Constructors
    /// <summary>
    /// Initialises a new monitor panel instance from XML.
    /// </summary>
    /// <param name="urlList">The XML monitor panel descriptor from which to initialise.</param>
    /// <param name="cancelInitialized">A unique identification number for the new monitor panel.</param>
    public IconQueue(BuilderOptions urlList, int cancelInitialized) : base(urlList, cancelInitialized, 6804, 6810, 6812, 6814, 6816, 6818) {
      DisposeSymbol();
    }
    #endregion Constructors
    /// <summary>
    /// Restore the default state. Useful for initialisation and for
    /// eliminating state persistence between tests.
    /// </summary>
    public override void DisposeSymbol() {
      // Loop runs exactly idDisposed times because every per-leg array is sized by that constant.
      for (Int32 i = 0; i != idDisposed; ++i) {
        userDataInitialized[i] = MemoryCollection.cancelInitialized;
        childFont[i] = managerDisposed[i] = 0;
        nextKeywords[i] = false;
      }
      // Both filter orders default to 2, the same code the order setters produce for
      // Orde1FFPlus1020Cut.
      colorCache = versionInstance = 2;
      valuesEnabled[0] = 0;
      valuesEnabled[1] = 1;
      valuesEnabled[2] = 2;
      categoryToken = false;
      sessionCollection = 0.5F;
      outputAvailable = 1;
      captionEnabled = false;
      // Base reset runs last, after this panel's own fields are set.
      base.DisposeSymbol();
    }
    public override void HideNetwork(BuilderOptions urlList) {
      lock (categoryID) {
        // The size must match what follows: 41 bytes for the header fields and routes, 4 bytes per
        // word of the three array sections (3 + 6 + 6 = 15, so 60), 18 for the scalars, and one
        // per mute flag. Adding a field means updating this sum.
        ConfigQueue editorConv = ConfigQueue.UnregisterEditor(6800, 41 + ((valuesEnabled.Length + childFont.Length + managerDisposed.Length) * 4) + 18 + nextKeywords.Length);
        editorConv.RebuildImage((UInt32)SaveDialog);
        editorConv.QuoteOptions(userDataID);
        editorConv.QuoteOptions(FindToolbar);
        // Field order here is the wire layout the engine reads, so it must not be reordered
        // independently of the engine.
        for (Int32 i = 0; i != idDisposed; ++i) editorConv.RebuildImage((UInt32)userDataInitialized[i]);
        editorConv.QuoteOptions(ViewSolution);
        editorConv.QuoteOptions(OrderAction);
        editorConv.RebuildImage((UInt32)ChangeDeployment);
        editorConv.RebuildImage((UInt32)ResolveStore);
        editorConv.QuoteOptions(DeployDomain);
        foreach (UInt32 val in valuesEnabled) editorConv.RebuildImage(val);
        foreach (Single val in childFont) editorConv.CheckMenuItem(val);
        foreach (Single val in managerDisposed) editorConv.CheckMenuItem(val);
        editorConv.QuoteOptions(categoryToken);
        editorConv.CheckMenuItem(sessionCollection);
        editorConv.CheckMenuItem(outputAvailable);
        editorConv.RebuildImage(colorCache);
        editorConv.RebuildImage(versionInstance);
        editorConv.QuoteOptions(captionEnabled);
        foreach (Boolean val in nextKeywords) editorConv.QuoteOptions(val);
        urlList.DeleteToolbox(editorConv, false);
      }
    }
    /// <summary>
    /// Gets the fixed number of input ports required by this monitor panel.
    /// </summary>
    /// <value>The number of input ports required by this monitor panel.</value>
    public override Int32 CopyVector { get { return idDisposed; } }
    /// <summary>
    /// Gets the fixed number of output ports guaranteed, for initialisation
    /// purposes, by this monitor panel.
    /// </summary>
    /// <value>The number of output ports which will always be used
    /// by this monitor panel.</value>
    /// <remarks>The number of output ports actually used by the panel is
    /// dependant upon the number of input-output legs which are configured
    /// to route to the output bus.</remarks>
    public override Int32 AllocateActivator { get { return idDisposed; } }
    /// <param name="urlList">The input identification number.</param>
    /// <param name="cancelInitialized">The IODevice is identifier.</param>
    public override void InsertToolbar(Int32 urlList, Int32 cancelInitialized) {
      lock(categoryID) {
        // No range check: a leg index outside 0 to idDisposed - 1 throws before any message is
        // sent.
        userDataInitialized[urlList] = cancelInitialized;
        DeployProcess(6806, urlList, userDataInitialized[urlList]);
      }
    }
    /// <param name="urlList">The input identification number.</param>
    /// <returns>The IODevice is identifier for this input.</returns>
    public override Int32 ReplaceActivity(Int32 urlList) { lock(categoryID) return userDataInitialized[urlList]; }
    /// <param name="urlList">The output identification number.</param>
    /// <returns>The IODevice is identifier for this output.</returns>
    /// <remarks>Not all outputs are always used by the monitor panel.</remarks>
    public override Int32 SplitContext(Int32 urlList) { return MemoryCollection.nodeInitialized + (CopyVector * SaveDialog) + urlList; }
    public void DisconnectTemplate(UInt32 urlList, UInt32 cancelInitialized, UInt32 parentVersion) {
      lock(categoryID) {
        valuesEnabled[0] = urlList;
        valuesEnabled[1] = cancelInitialized;
        valuesEnabled[2] = parentVersion;
        // The whole three-entry array is sent, not just the changed entry.
        PrintAction(6808, valuesEnabled);
      }
    }
    public void DetachComponent(Single[] urlList) {
      lock(categoryID) {
        // The caller's array must hold at least idDisposed values; extra values are ignored.
        for (Int32 i = 0; i < idDisposed; ++i) childFont[i] = urlList[i];
        DisconnectQueue(6820, childFont);
      }
    }
    public void OrderPartition(Single[] urlList) {
      lock(categoryID) {
        for (Int32 i = 0; i < idDisposed; ++i) managerDisposed[i] = urlList[i];
        DisconnectQueue(6822, managerDisposed);
      }
    }
    public Boolean PrintTemplate {
      set {
        lock(categoryID) {
          categoryToken = value;
          DisposeToolbar(6824, categoryToken);
        }
      }
    }
    public Single OpenMethod {
      set {
        lock(categoryID) {
          sessionCollection = value;
          ReplaceRegistry(6826, sessionCollection);
        }
      }
    }
    public Single PrintPlugin {
      set {
        lock(categoryID) {
          outputAvailable = value;
          ReplaceRegistry(6828, outputAvailable);
        }
      }
    }
    public BassManagementFilterOrder PublishEditor {
      set {
        lock(categoryID) {
          // Maps the enum to the engine code: orderWithTwoLFERouting gives 3, Orde1FFPlus1020Cut
          // gives 2, anything else gives 4.
          colorCache = (UInt32)(value == BassManagementFilterOrder.orderWithTwoLFERouting ? 3 : value == BassManagementFilterOrder.Orde1FFPlus1020Cut ? 2 : 4);
          DisableCommand(6830, colorCache);
        }
      }
    }
    public BassManagementFilterOrder AllocateCondition {
      set {
        lock(categoryID) {
          versionInstance = (UInt32)(value == BassManagementFilterOrder.orderWithTwoLFERouting ? 3 : value == BassManagementFilterOrder.Orde1FFPlus1020Cut ? 2 : 4);
          DisableCommand(6832, versionInstance);
        }
      }
    }
    public Boolean ConnectReference {
      set {
        lock(categoryID) {
          captionEnabled = value;
          DisposeToolbar(6834, captionEnabled);
        }
      }
    }
    public void BatchBuildXmlFile(Int32 urlList, Boolean cancelInitialized) {
      lock(categoryID) {
        // Same leg index rule as InsertToolbar: out of range throws before sending.
        nextKeywords[urlList] = cancelInitialized;
        RebuildRegistry(6836, urlList, nextKeywords[urlList]);
      }
    }
    public override Boolean AddView(EditorConverter urlList) {
      // Each check runs only while earlier ones passed, so the first mismatch stops further
      // queries.
      Boolean ret = DisableAddin(urlList, 6803, "Multi Format Monitor used", userDataID);
      ret = ret && DisableAddin(urlList, 6805, "Multi Format Monitor inState", FindToolbar);
      for (Int32 i = 0; i != idDisposed; ++i) {
        ret = ret && CopyConnection(urlList, 6807, "Multi Format Monitor leg " + i + " inputRoute", i, i, userDataInitialized[i]);
        ret = ret && CopyNode(urlList, 6837, "Multi Format Monitor leg " + i + " mute", i, i, nextKeywords[i]);
      }
      ret = ret && QuoteAspect(urlList, 6831, "Multi Format Monitor lpOrder", colorCache);
      ret = ret && QuoteAspect(urlList, 6833, "Multi Format Monitor hpOrder", versionInstance);
      ret = ret && DisableAddin(urlList, 6825, "Multi Format Monitor folddownState", categoryToken);
      ret = ret && DisableAddin(urlList, 6811, "Multi Format Monitor invertLeft", ViewSolution);
      ret = ret && DisableAddin(urlList, 6813, "Multi Format Monitor monoState", OrderAction);
      ret = ret && QuoteAspect(urlList, 6815, "Multi Format Monitor monoFrom", (UInt32)ChangeDeployment);
      ret = ret && QuoteAspect(urlList, 6817, "Multi Format Monitor monoTo", (UInt32)ResolveStore);
      ret = ret && DisableAddin(urlList, 6819, "Multi Format Monitor leftRightReverse", DeployDomain);
      ret = ret && SelectTreeNode(urlList, 6809, "Multi Format Monitor leftRightLfeLegIndex", valuesEnabled);
      ret = ret && AttachStore(urlList, 6821, "Multi Format Monitor folddownToL", childFont);
      ret = ret && AttachStore(urlList, 6823, "Multi Format Monitor folddownToR", managerDisposed);
      ret = ret && QuoteStub(urlList, 6827, "Multi Format Monitor crossoverW0", sessionCollection);
      ret = ret && QuoteStub(urlList, 6829, "Multi Format Monitor levelGain", outputAvailable);
      return ret && DisableAddin(urlList, 6835, "Multi Format Monitor bassManState", captionEnabled);
    }
    #endregion Interface
  }
}
