using System.Collections.Generic;
using PRIRORA.CmdInterp;
using NetworkTypes;
using Options;
using TalbeVik.MetalUpdateParser;
using Utils.Netdoc;

namespace AudioEngine {
  /// <summary>
  /// Base of the multi-band dynamic equalisers.
  /// </summary>
  public abstract class AssistantList : ConnectionEditor, MenuItemAttribute, NetworkTable {
    /// <summary>
    /// The default sample rate value.
    /// </summary>
    public const double pathEnabled = 99999;

    /// <summary>
    /// The settings of each band.
    /// </summary>
    private readonly System.Collections.Generic.List<DeploymentToken> windowDisposed = new System.Collections.Generic.List<DeploymentToken>();

    /// <summary>
    /// The message identifier.
    /// </summary>
    private readonly int uriToken;

    /// <summary>
    /// The identifiers of the used flag.
    /// </summary>
    private readonly AssistantList.ActivatorSet syncObjectAvailable;

    /// <summary>
    /// The identifiers of the in state.
    /// </summary>
    private readonly AssistantList.ActivatorSet variableDisposed;

    /// <summary>
    /// The identifiers of the input routes.
    /// </summary>
    private readonly AssistantList.ActivatorSet optionsPosition;

    /// <summary>
    /// The identifiers of the sidechain listen setting.
    /// </summary>
    private readonly AssistantList.ActivatorSet uriDisposed;

    /// <summary>
    /// The identifiers of the band frequencies.
    /// </summary>
    private readonly AssistantList.ActivatorSet childReason;

    /// <summary>
    /// The identifiers of the band Q values.
    /// </summary>
    private readonly AssistantList.ActivatorSet rootUri;

    /// <summary>
    /// The identifiers of the band thresholds.
    /// </summary>
    private readonly AssistantList.ActivatorSet previousCancel;

    /// <summary>
    /// The identifiers of the band slopes.
    /// </summary>
    private readonly AssistantList.ActivatorSet previousQuery;

    /// <summary>
    /// The identifiers of the band attack times.
    /// </summary>
    private readonly AssistantList.ActivatorSet optionsCache;

    /// <summary>
    /// The identifiers of the band release times.
    /// </summary>
    private readonly AssistantList.ActivatorSet versionID;

    /// <summary>
    /// The identifiers of the band gains.
    /// </summary>
    private readonly AssistantList.ActivatorSet handlerMap;

    /// <summary>
    /// The identifiers of the band types.
    /// </summary>
    private readonly AssistantList.ActivatorSet managerList;

    /// <summary>
    /// The identifiers of the sample rate.
    /// </summary>
    private readonly AssistantList.ActivatorSet rootReason;

    /// <summary>
    /// The base identifier of the input route.
    /// </summary>
    private readonly int userDataCollection;

    /// <summary>
    /// The base identifier of the sidechain route.
    /// </summary>
    private readonly int queryPosition;

    /// <summary>
    /// The in state.
    /// </summary>
    private bool containerCollection;

    /// <summary>
    /// The input route.
    /// </summary>
    private int fontCollection;

    /// <summary>
    /// The sidechain input route.
    /// </summary>
    private int nodeEnabled;

    /// <summary>
    /// The sample rate.
    /// </summary>
    private double timerInitialized;

    /// <summary>
    /// The sidechain listen setting.
    /// </summary>
    private int rootLine;

    /// <summary>
    /// A value indicating whether the sidechain input route is used.
    /// </summary>
    private bool parentQuery;

    /// <summary>
    /// Initializes a new instance of the <see cref="AssistantList" /> class.
    /// </summary>
    protected AssistantList(BuilderOptions urlList, int cancelInitialized, int parentVersion, int childUrl, int userDataID, int categoryID, int keywordsCount, AssistantList.ActivatorSet queryCache, AssistantList.ActivatorSet containerCollection, AssistantList.ActivatorSet categoryEnabled, AssistantList.ActivatorSet lineList, AssistantList.ActivatorSet namesLength, AssistantList.ActivatorSet userDataInitialized, AssistantList.ActivatorSet variableCollection, AssistantList.ActivatorSet userDataCollection, AssistantList.ActivatorSet rootValues, AssistantList.ActivatorSet keywordsPosition, AssistantList.ActivatorSet rootWindow, AssistantList.ActivatorSet filterInitialized, AssistantList.ActivatorSet uriToken) : base(urlList, cancelInitialized, ConnectGroup(parentVersion, cancelInitialized, childUrl)) {
      // One band object per entry in childUrl. This runs before the reset at the end of the
      // constructor, because the reset walks the bands.
      for (var i = 0; i < childUrl; i++) {
        windowDisposed.Add(new DeploymentToken());
      }

      // Each ActivatorSet pairs a report identifier (urlList) with an update identifier
      // (cancelInitialized).
      this.userDataCollection = userDataID;
      queryPosition = categoryID;
      this.uriToken = keywordsCount;
      syncObjectAvailable = queryCache;
      variableDisposed = containerCollection;
      optionsPosition = categoryEnabled;
      uriDisposed = lineList;
      childReason = namesLength;
      rootUri = userDataInitialized;
      previousCancel = variableCollection;
      previousQuery = userDataCollection;
      optionsCache = rootValues;
      versionID = keywordsPosition;
      handlerMap = rootWindow;
      managerList = filterInitialized;
      rootReason = uriToken;
      // The reset runs last, once the bands exist and every identifier is stored.
      DisposeSymbol();
    }

    /// <summary>
    /// Gets the number of bands.
    /// </summary>
    public int nameID => windowDisposed.Count;

    /// <summary>
    /// Creates the providers for the specified number of entries.
    /// </summary>
    private static System.Collections.Generic.List<ContextProvider> ConnectGroup(int urlList, int cancelInitialized, int parentVersion) {
      var list = new System.Collections.Generic.List<ContextProvider>();
      // Each instance gets a consecutive block of provider numbers, so instances do not overlap.
      // For example, instance 2 with 4 entries gets 8 to 11.
      var first = cancelInitialized * parentVersion;
      for (var i = 0; i < parentVersion; i++) {
        list.Add(new ContextProvider(urlList, first + i));
      }

      return list;
    }

    /// <summary>
    /// Resets the settings and every band to their defaults.
    /// </summary>
    public sealed override void DisposeSymbol() {
      containerCollection = false;
      // Both routes start at the same default, and the sidechain is unused, so the active
      // sidechain route starts equal to the input route.
      fontCollection = MemoryCollection.cancelInitialized;
      nodeEnabled = MemoryCollection.cancelInitialized;
      timerInitialized = AssistantList.pathEnabled;
      rootLine = 0;
      parentQuery = false;
      foreach (var band in windowDisposed) {
        band.NavigateSolution();
      }
    }

    /// <summary>
    /// Sends the settings and every band.
    /// </summary>
    /// <param name="urlList">The target of the message.</param>
    public override void HideNetwork(BuilderOptions urlList) {
      lock (categoryID) {
        // One message carries the whole module, so the bands and the header arrive together.
        var message = ConfigQueue.UnregisterEditor(uriToken, 154);
        message.DisconnectDialog(SaveDialog);
        message.QuoteOptions(userDataID);
        message.QuoteOptions(containerCollection);
        message.DisconnectDialog(fontCollection);
        // The active sidechain route is sent here, not the stored one. When the sidechain is
        // unused, this is the input route.
        message.DisconnectDialog(EnableAssistant());
        message.ExtractBuilder(timerInitialized);
        message.DisconnectDialog(rootLine);
        // Every band writes its type, then seven float values in this fixed order: frequency, Q,
        // threshold, slope, attack, release, gain.
        foreach (var band in windowDisposed) {
          message.DisconnectDialog(band.SplitStore);
          message.CheckMenuItem((float)band.DisconnectDialog);
          message.CheckMenuItem((float)band.SortForm);
          message.CheckMenuItem((float)band.QuoteSymbol);
          message.CheckMenuItem((float)band.RebuildImage);
          message.CheckMenuItem((float)band.ResolveDockingPane);
          message.CheckMenuItem((float)band.CheckMenuItem);
          message.CheckMenuItem((float)band.LoadWindow);
        }

        urlList.DeleteToolbox(message, false);
      }
    }

    /// <summary>
    /// Gets the number of routes.
    /// </summary>
    public override int AllocateActivator => 2;

    /// <summary>
    /// Gets the value 2.
    /// </summary>
    public override int CopyVector => 2;

    /// <summary>
    /// Sets the input route (0) or the sidechain input route (1).
    /// </summary>
    public override void InsertToolbar(int urlList, int cancelInitialized) {
      lock (categoryID) {
        // Only indices 0 and 1 are handled. Any other index is ignored without error.
        if (urlList == 0) {
          fontCollection = cancelInitialized;
          DeployProcess(optionsPosition.cancelInitialized, 0, fontCollection);
          // While the sidechain is unused, the effective sidechain follows the input route, so it
          // is resent whenever the input route changes.
          if (!parentQuery) {
            CopyQueue();
          }
        }
        else if (urlList == 1) {
          nodeEnabled = cancelInitialized;
          // A stored sidechain route only reaches the hardware while the sidechain is in use.
          // Otherwise it is kept for later.
          if (parentQuery) {
            CopyQueue();
          }
        }
      }
    }

    /// <summary>
    /// Gets the input route (0) or the sidechain input route (1).
    /// </summary>
    /// <returns>The route.</returns>
    public override int ReplaceActivity(int urlList) {
      // Any index other than 0 or 1 returns this default.
      var route = MemoryCollection.cancelInitialized;
      lock (categoryID) {
        if (urlList == 0) {
          route = fontCollection;
        }
        else if (urlList == 1) {
          route = nodeEnabled;
        }
      }

      return route;
    }

    /// <summary>
    /// Gets the identifier of the specified route.
    /// </summary>
    public override int SplitContext(int urlList) {
      // Every index other than 0 maps to the sidechain base identifier.
      var baseId = urlList == 0 ? userDataCollection : queryPosition;
      return baseId + SaveDialog;
    }

    /// <summary>
    /// Sends the active sidechain route.
    /// </summary>
    private void CopyQueue() {
      lock (categoryID) {
        // Both routes go out under the same update identifier, with index 1 marking the sidechain.
        DeployProcess(optionsPosition.cancelInitialized, 1, EnableAssistant());
      }
    }

    /// <summary>
    /// Gets the active sidechain route.
    /// </summary>
    private int EnableAssistant() {
      // This fallback lets the sidechain mirror the input route whenever the sidechain is unused.
      if (!parentQuery) {
        return fontCollection;
      }

      return nodeEnabled;
    }

    /// <summary>
    /// Sets the in state.
    /// </summary>
    public bool FindToolbar {
      set {
        lock (categoryID) {
          containerCollection = value;
          DisposeToolbar(variableDisposed.cancelInitialized, containerCollection);
        }
      }
    }

    /// <summary>
    /// Sets the sample rate.
    /// </summary>
    double NetworkTable.QuoteConnection {
      set {
        lock (categoryID) {
          timerInitialized = value;
          BuildComponent(rootReason.cancelInitialized, timerInitialized);
        }
      }
    }

    /// <summary>
    /// Sets the sidechain listen setting.
    /// </summary>
    public int FormatClient {
      set {
        lock (categoryID) {
          rootLine = value;
          OrderDisk(uriDisposed.cancelInitialized, rootLine);
        }
      }
    }

    /// <summary>
    /// Sets a value indicating whether the sidechain input route is used.
    /// </summary>
    public bool ResolveAction {
      set {
        lock (categoryID) {
          parentQuery = value;
          // Switching the flag resends the active route at once, because the effective sidechain
          // source changes.
          CopyQueue();
        }
      }
    }

    /// <summary>
    /// Sets the type of the specified band.
    /// </summary>
    public void DisposeConnection(int urlList, int cancelInitialized) {
      lock (categoryID) {
        windowDisposed[urlList].SplitStore = cancelInitialized;
        DeployProcess(managerList.cancelInitialized, urlList, cancelInitialized);
      }
    }

    /// <summary>
    /// Sets the frequency of the specified band.
    /// </summary>
    public void FindDomain(int urlList, double cancelInitialized) {
      lock (categoryID) {
        // Each band value is stored as a double and sent as a float, with the band index as the
        // second argument.
        windowDisposed[urlList].DisconnectDialog = cancelInitialized;
        UncheckDrive(childReason.cancelInitialized, urlList, (float)cancelInitialized);
      }
    }

    /// <summary>
    /// Sets the Q of the specified band.
    /// </summary>
    public void JoinMemory(int urlList, double cancelInitialized) {
      lock (categoryID) {
        windowDisposed[urlList].SortForm = cancelInitialized;
        UncheckDrive(rootUri.cancelInitialized, urlList, (float)cancelInitialized);
      }
    }

    /// <summary>
    /// Sets the gain of the specified band.
    /// </summary>
    public void GenerateDisk(int urlList, double cancelInitialized) {
      lock (categoryID) {
        windowDisposed[urlList].LoadWindow = cancelInitialized;
        UncheckDrive(handlerMap.cancelInitialized, urlList, (float)cancelInitialized);
      }
    }

    /// <summary>
    /// Sets the threshold of the specified band.
    /// </summary>
    public void ReduceIcon(int urlList, double cancelInitialized) {
      lock (categoryID) {
        windowDisposed[urlList].QuoteSymbol = cancelInitialized;
        UncheckDrive(previousCancel.cancelInitialized, urlList, (float)cancelInitialized);
      }
    }

    /// <summary>
    /// Sets the slope of the specified band.
    /// </summary>
    public void ChangeAspect(int urlList, double cancelInitialized) {
      lock (categoryID) {
        windowDisposed[urlList].RebuildImage = cancelInitialized;
        UncheckDrive(previousQuery.cancelInitialized, urlList, (float)cancelInitialized);
      }
    }

    /// <summary>
    /// Sets the attack of the specified band.
    /// </summary>
    public void RebuildPartition(int urlList, double cancelInitialized) {
      lock (categoryID) {
        windowDisposed[urlList].ResolveDockingPane = cancelInitialized;
        UncheckDrive(optionsCache.cancelInitialized, urlList, (float)cancelInitialized);
      }
    }

    /// <summary>
    /// Sets the release of the specified band.
    /// </summary>
    public void ConnectTeltanex(int urlList, double cancelInitialized) {
      lock (categoryID) {
        windowDisposed[urlList].CheckMenuItem = cancelInitialized;
        UncheckDrive(versionID.cancelInitialized, urlList, (float)cancelInitialized);
      }
    }

    /// <summary>
    /// Reports the settings and every band.
    /// </summary>
    public override bool AddView(EditorConverter urlList) {
      var prefix = string.Concat(nameID, "-band Dynamic EQ ");
      // The chain stops at the first failed report, so later names are skipped.
      bool result = DisableAddin(urlList, syncObjectAvailable.urlList, prefix + "used", userDataID);
      result = result && DisableAddin(urlList, variableDisposed.urlList, prefix + "inState", containerCollection);
      result = result && CopyConnection(urlList, optionsPosition.urlList, prefix + "inputRoute", 0, 0, fontCollection);
      // The active route is reported, not the stored sidechain value, to match what HideNetwork
      // sends.
      result = result && CopyConnection(urlList, optionsPosition.urlList, prefix + "scInputRoute", 1, 1, EnableAssistant());
      result = result && AddAssistant(urlList, rootReason.urlList, prefix + "sampleRate", timerInitialized);
      result = result && CopyFunction(urlList, uriDisposed.urlList, prefix + "scListen", rootLine);
      for (var i = 0; i < nameID; i++) {
        // Band values share a name and are told apart by the index i.
        result = result && CopyConnection(urlList, managerList.urlList, prefix + "type", i, i, windowDisposed[i].SplitStore);
        result = result && DisconnectAddin(urlList, childReason.urlList, prefix + "w0", i, i, (float)windowDisposed[i].DisconnectDialog);
        result = result && DisconnectAddin(urlList, rootUri.urlList, prefix + "Q", i, i, (float)windowDisposed[i].SortForm);
        result = result && DisconnectAddin(urlList, handlerMap.urlList, prefix + "gain", i, i, (float)windowDisposed[i].LoadWindow);
        result = result && DisconnectAddin(urlList, previousCancel.urlList, prefix + "threshold", i, i, (float)windowDisposed[i].QuoteSymbol);
        result = result && DisconnectAddin(urlList, previousQuery.urlList, prefix + "slope", i, i, (float)windowDisposed[i].RebuildImage);
        result = result && DisconnectAddin(urlList, optionsCache.urlList, prefix + "attack", i, i, (float)windowDisposed[i].ResolveDockingPane);
        result = result && DisconnectAddin(urlList, versionID.urlList, prefix + "release", i, i, (float)windowDisposed[i].CheckMenuItem);
      }

      return result;
    }

    /// <summary>
    /// Represents a pair of parameter identifiers.
    /// </summary>
    protected struct ActivatorSet {
      /// <summary>
      /// The identifier used for reports.
      /// </summary>
      public int urlList;

      /// <summary>
      /// The identifier used for updates.
      /// </summary>
      public int cancelInitialized;

      /// <summary>
      /// Initializes a new instance of the <see cref="ActivatorSet" /> struct.
      /// </summary>
      public ActivatorSet(int urlList, int cancelInitialized) {
        this.urlList = urlList;
        this.cancelInitialized = cancelInitialized;
      }
    }
  }
}
