using Options;
using Utils.Netdoc;

namespace AudioEngine {
  /// <summary>
  /// Represents the FFT analyser.
  /// </summary>
  public sealed class DiskHelper : ComponentContext, MenuItemAttribute {
    /// <summary>
    /// The size passed to the provider.
    /// </summary>
    public const int variableID = 320;

    /// <summary>
    /// The identifier of the input route.
    /// </summary>
    private readonly int variableCollection;

    /// <summary>
    /// The base identifier of the input route.
    /// </summary>
    private readonly int userDataCollection;

    /// <summary>
    /// The input route.
    /// </summary>
    private int userDataInitialized;

    /// <summary>
    /// The in state.
    /// </summary>
    private bool containerCollection;

    /// <summary>
    /// The offset.
    /// </summary>
    private float logCache;

    /// <summary>
    /// The speed.
    /// </summary>
    private int sessionPosition;

    /// <summary>
    /// Initializes a new instance of the <see cref="DiskHelper" /> class.
    /// </summary>
    public DiskHelper(BuilderOptions urlList, int cancelInitialized) : base(urlList, cancelInitialized, new PartitionStream(11, cancelInitialized, DiskHelper.variableID)) {
      // The update identifiers are even numbers, and AddView reports under the odd number above
      // each one, for example 3706 and 3707.
      variableCollection = 3706;
      userDataCollection = MemoryCollection.propStoreID;
      DisposeSymbol();
    }

    /// <summary>
    /// Resets the settings to their defaults.
    /// </summary>
    public override void DisposeSymbol() {
      userDataInitialized = MemoryCollection.cancelInitialized;
      containerCollection = false;
      // The offset defaults to 1 and the speed to 0. The input route shares the default used by
      // the other modules.
      logCache = 1f;
      sessionPosition = 0;
    }

    /// <summary>
    /// Sends the settings.
    /// </summary>
    /// <param name="urlList">The target of the message.</param>
    public override void HideNetwork(BuilderOptions urlList) {
      lock (categoryID) {
        // The fields must go out in this order: route id, used, in state, input route, offset,
        // speed.
        var message = ConfigQueue.UnregisterEditor(3700, 128);
        message.DisconnectDialog(SaveDialog);
        message.QuoteOptions(userDataID);
        message.QuoteOptions(containerCollection);
        message.DisconnectDialog(userDataInitialized);
        message.CheckMenuItem(logCache);
        message.DisconnectDialog(sessionPosition);
        urlList.DeleteToolbox(message, false);
      }
    }

    /// <summary>
    /// Gets the number of routes.
    /// </summary>
    public override int AllocateActivator => 1;

    /// <summary>
    /// Gets the value 1.
    /// </summary>
    public override int CopyVector => 1;

    /// <summary>
    /// Sets the input route.
    /// </summary>
    public override void InsertToolbar(int urlList, int cancelInitialized) {
      lock (categoryID) {
        // The index argument is ignored because this module has a single route.
        userDataInitialized = cancelInitialized;
        OrderDisk(variableCollection, userDataInitialized);
      }
    }

    /// <summary>
    /// Gets the input route.
    /// </summary>
    public override int ReplaceActivity(int urlList) {
      lock (categoryID) {
        return userDataInitialized;
      }
    }

    /// <summary>
    /// Gets the identifier of the input route.
    /// </summary>
    public override int SplitContext(int urlList) => userDataCollection + SaveDialog;

    /// <summary>
    /// Sets the in state.
    /// </summary>
    public bool FindToolbar {
      set {
        lock (categoryID) {
          containerCollection = value;
          DisposeToolbar(3704, containerCollection);
        }
      }
    }

    /// <summary>
    /// Sets the offset.
    /// </summary>
    public float JoinPartition {
      set {
        lock (categoryID) {
          logCache = value;
          ReplaceRegistry(3708, logCache);
        }
      }
    }

    /// <summary>
    /// Sets the speed.
    /// </summary>
    public int DeleteDrive {
      set {
        lock (categoryID) {
          sessionPosition = value;
          OrderDisk(3710, sessionPosition);
        }
      }
    }

    /// <summary>
    /// Reports the settings.
    /// </summary>
    public override bool AddView(EditorConverter urlList) {
      // The chain stops at the first failed report, so later settings are not reported.
      bool result = DisableAddin(urlList, 3703, "FFT Analyser used", userDataID);
      result = result && CopyFunction(urlList, 3707, "FFT Analyser input route", userDataInitialized);
      result = result && DisableAddin(urlList, 3705, "FFT Analyser inState", containerCollection);
      result = result && QuoteStub(urlList, 3709, "FFT Offset", logCache);
      return result && CopyFunction(urlList, 3711, "FFT Speed", sessionPosition);
    }
  }
}
