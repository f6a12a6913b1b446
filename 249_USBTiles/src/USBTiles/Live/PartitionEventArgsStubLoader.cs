/*
 * Runs a tile controller built on ComponentTableStubLoader. It keeps per-channel lists of control
 * objects, which derived classes fill through the protected add methods. Incoming messages are
 * routed by a command byte to handlers that pass values to the control at the matching index. In
 * configuration mode those handlers instead change LCD contrast on the tile that the
 * DeploymentEditorStubLoader instance finds by serial. Intensity, transition and contrast values
 * go out as numbered messages stored through SavePage. Fader calibration runs on a background
 * thread, and firstLine is set while it runs so that ClearNetwork rejects command 33. Most list
 * changes and message handlers hold the inherited keywordsCount lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.SerialFramework;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.USBTiles.Configuration;
using PRIRORA.UtilsLib;
using PRIRORA.TempestSerialProtocol;

namespace USBTiles.Live {
    public abstract class PartitionEventArgsStubLoader : ComponentTableStubLoader {
        /// <summary>
        /// Built in the constructor from the three static scale definitions below. Static
        /// initializers run before any instance constructor, so they are already set when this
        /// runs.
        /// </summary>
        protected DatabaseInfoStubLoader outputInstance;
        /// <summary>
        /// The handlers index these lists by channel number and check the index against Count
        /// first, so a message for a channel that was never created is dropped.
        /// </summary>
        protected List<DirectoryAttributeStubLoader> activeVariable;
        protected List<DirectoryAttributeStubLoader> nextUri;
        protected List<DirectoryAttributeStubLoader> captionDisposed;
        protected List<DirectoryAttributeStubLoader> categoryAvailable;
        protected List<PackageAttributeStubLoader> timerPosition;
        protected List<MenuHelperStubLoader> childCategory;
        protected List<DomainStreamStubLoader> urlInitialized;
        protected List<CommandStreamStubLoader> variableAvailable;
        protected List<ViewProviderStubLoader> queryCollection;
        protected List<EmulatorStreamStubLoader> previousId;
        /// <summary>
        /// Filled only by CloseDirectory, which builds each entry from the queryCollection and
        /// previousId entries at the same index.
        /// </summary>
        protected readonly List<QueueProviderStubLoader> managerSet;
        /// <summary>
        /// The three scaling doubles are passed straight to the base. All lists start empty until a
        /// derived class calls the add methods.
        /// </summary>
        protected PartitionEventArgsStubLoader(int urlList, TileType cancelInitialized, ConditionTypeStubLoader parentVersion, double childUrl = 0.8, double userDataID = 1, double categoryID = 0.88) : base(urlList, cancelInitialized, parentVersion, childUrl, userDataID, categoryID) {
            outputInstance = new DatabaseInfoStubLoader {
                childId,
                rootWrapper,
                nextWrapper
            };
            activeVariable = new List<DirectoryAttributeStubLoader>();
            nextUri = new List<DirectoryAttributeStubLoader>();
            captionDisposed = new List<DirectoryAttributeStubLoader>();
            categoryAvailable = new List<DirectoryAttributeStubLoader>();
            timerPosition = new List<PackageAttributeStubLoader>();
            childCategory = new List<MenuHelperStubLoader>();
            urlInitialized = new List<DomainStreamStubLoader>();
            variableAvailable = new List<CommandStreamStubLoader>();
            queryCollection = new List<ViewProviderStubLoader>();
            previousId = new List<EmulatorStreamStubLoader>();
            managerSet = new List<QueueProviderStubLoader>();
        }

        private const double userData = 0.8;
        private const double colorList = 1.0;
        private const double nextFont = 0.88;

        /// <summary>
        /// Selector values handled by DeleteWindow in configuration mode: 112 moves the LCD
        /// selection on, and 113 resets every LCD contrast.
        /// </summary>
        private const int syncObjectInitialized = 112;
        private const int lockSet = 113;

        /// <summary>
        /// Trace source used for every error and information message in this class.
        /// </summary>
        private static readonly SeverityTraceSource parentVersion = new SeverityTraceSource("LiveTile", true);

        /// <summary>
        /// Folder and file name that AllocateToolbox joins under the executable directory.
        /// </summary>
        private const string lastOptions = "TileFirmware";
        private const string outputList = "FaderTileFirmware.bin";

        /// <summary>
        /// Comp and Gate share a five-value list from -20 to -3, while Signal uses fourteen values
        /// from -42 to 0.
        /// </summary>
        protected static DirectoryQueueStubLoader nextWrapper = new DirectoryQueueStubLoader {
            urlList = "Comp",
            cancelInitialized = new[] {-20d, -14, -10, -6, -3}
        };

        protected static DirectoryQueueStubLoader rootWrapper = new DirectoryQueueStubLoader {
            urlList = "Gate",
            cancelInitialized = new[] {-20d, -14, -10, -6, -3}
        };

        protected static DirectoryQueueStubLoader childId = new DirectoryQueueStubLoader {
            urlList = "Signal",
            cancelInitialized = new[] {-42d, -36, -30, -24, -20, -18, -15, -12, -9, -6, -3, -2, -1, 0}
        };

        /// <summary>
        /// Index of the LCD selected for contrast editing. It wraps to 0 when it reaches
        /// variableAvailable.Count, and SplitConnection compares it with each control's ReduceFile.
        /// </summary>
        private int propStoreID;
        /// <summary>
        /// True while EnableTemplate runs. The finally block there clears it.
        /// </summary>
        private bool firstLine;

        /// <summary>
        /// Takes bits 8 to 14 of the value. For example, 0x1234 gives 0x12 (18), and 0x8A00 gives
        /// 0x0A because the top bit of that byte is masked off.
        /// </summary>
        public static int ConnectStore(int urlList) {
            return (urlList >> 8) & 0x7f;
        }

        /// <summary>
        /// Under the lock, calls SearchConfig on the controls of five lists. The queryCollection
        /// entries get only their CloseNetwork flag set.
        /// </summary>
        public override void RebuildToolbar() {
            lock (keywordsCount) {
                foreach (PackageAttributeStubLoader aChanStat in timerPosition) {
                    aChanStat.SearchConfig();
                }
                foreach (MenuHelperStubLoader userControl in childCategory) {
                    userControl.SearchConfig();
                }
                foreach (DomainStreamStubLoader reviewNokiaColorDisplay in urlInitialized) {
                    reviewNokiaColorDisplay.SearchConfig();
                }
                foreach (CommandStreamStubLoader reviewNokiaIntensity in variableAvailable) {
                    reviewNokiaIntensity.SearchConfig();
                }
                foreach (EmulatorStreamStubLoader reviewNokiaFlicException in previousId) {
                    reviewNokiaFlicException.SearchConfig();
                }
                foreach (ViewProviderStubLoader queryManager in queryCollection) {
                    queryManager.CloseNetwork = true;
                }
            }
        }

  public override void SplitBuilder(bool urlList) {
    // Only streams with a non-null AssignerOutputHandler are touched, so the property set cannot
    // hit a null.
    foreach (DomainStreamStubLoader colorCycleLcd in urlInitialized.Where(TestClient)) {
      colorCycleLcd.AssignerOutputHandler.PublishMethod = urlList;
    }
  }

  public override void EnableResource(bool urlList) {
    // IsLocked is stored before the loop. Only when it ends up false does every calibrator get
    // ListMemory.
    IsLocked = urlList;
    foreach (DomainStreamStubLoader drawColor in urlInitialized.Where(TestBuilder)) {
      drawColor.AssignerOutputHandler.OrderMenu = urlList;
    }

    if (IsLocked == false) {
      foreach (QueueProviderStubLoader faderCalibrator in managerSet) {
        faderCalibrator.ListMemory();
      }
    }
  }

  /// <summary>
  /// A zero value passes through unchanged. A nonzero value is raised to at least each setting's
  /// minimum from DeploymentEditorStubLoader, so 5 with a minimum of 10 sends 10. The bitmap value
  /// is sent only when the tile has bitmap displays.
  /// </summary>
  public override void EditSelection(ushort urlList) {
    ushort test = urlList;
    ushort start = urlList;
    ushort end = urlList;
    ushort slideTime = urlList;

    if (urlList > 0) {
      test = Math.Max(urlList, DeploymentEditorStubLoader.queryCollection);
      start = Math.Max(urlList, DeploymentEditorStubLoader.variableAvailable);
      end = Math.Max(urlList, DeploymentEditorStubLoader.urlInitialized);
      slideTime = Math.Max(urlList, DeploymentEditorStubLoader.childCategory);
    }

    ExtractControl(test);
    DeployClient(start);
    RebuildStub(end);
    if (AttachNode.HasBitmapDisplays()) {
      SortTextFile(slideTime);
    }
  }

  /// <summary>
  /// Refuses to start while any calibrator still reports InCalibrationMode. The flag is boxed and
  /// passed to the thread, and EnableTemplate casts it back. Errors are logged and rethrown only
  /// when ProcessUtil.UnhandledExceptionsTerminateProcess is set.
  /// </summary>
  public override void DeleteAssembly(bool urlList = false) {
    try {
      if (managerSet.Exists(IncreaseStore)) {
        parentVersion.TraceEvent(TraceEventType.Error, 0, "Still running last calibration.");
        return;
      }

      Thread caliThread = new Thread(EnableTemplate) {
        IsBackground = true,
        Name = "Tile Fader Calibrate Thread"
      };

      // The thread is handed to QuoteOptions before Start. EnableTemplate calls the parameterless
      // overload as its first step.
      StoreEventArgsStubLoader.QuoteOptions(caliThread);
      caliThread.Start(urlList);
    } catch (Exception e) {
      parentVersion.TraceEvent(TraceEventType.Error, 0, "CalibrateFaders error: {0}", e.Message);

      if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess) {
        throw;
      }
    }
  }

  /// <summary>
  /// Every calibrator is stepped in lockstep: RemoveResource, a 3000 or 750 ms wait, then for each
  /// step TestMethod, a 750 ms wait and CloseNetwork, then FreeAddin. With wrapperLength 4 and
  /// false, the waits add up to 750 + 4×750 = 3750 ms. A non-bool argument makes the cast throw,
  /// and the catch handles it.
  /// </summary>
  private void EnableTemplate(object urlList) {
    StoreEventArgsStubLoader.QuoteOptions();

    try {
      bool updating = (bool) urlList;
      firstLine = true;

      foreach (QueueProviderStubLoader faderCalibrator in managerSet) {
        faderCalibrator.RemoveResource();
      }

      Thread.Sleep(updating ? 3000 : 750);

      for (int step = 0; step < QueueProviderStubLoader.wrapperLength; step++) {
        foreach (QueueProviderStubLoader faderCalibrator in managerSet) {
          faderCalibrator.TestMethod(step);
        }

        Thread.Sleep(750);
        foreach (QueueProviderStubLoader faderCalibrator in managerSet) {
          faderCalibrator.CloseNetwork(step);
        }
      }

      foreach (QueueProviderStubLoader faderCalibrator in managerSet) {
        faderCalibrator.FreeAddin();
      }
    } catch (Exception e) {
      parentVersion.TraceEvent(TraceEventType.Error, 0, "CalibrateThread error: {0}", e.Message);

      if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess) {
        throw;
      }
    } finally {
      // Cleared even after an error, so ClearNetwork accepts command 33 again.
      firstLine = false;
    }
  }

  /// <summary>
  /// Whatever the base accepts is accepted first. Codes 34 and 36 are then always accepted, and 33
  /// only when no calibration runs. Codes 32 and 35 pass only if the base accepts them.
  /// </summary>
  protected override bool ClearNetwork(byte urlList) {
    if (base.ClearNetwork(urlList)) {
      return true;
    }

    switch (urlList) {
      case 34:
      case 36:
        return true;
      case 33:
        return !firstLine;
      default:
        return false;
    }
  }

  /// <summary>
  /// Routes by command code and returns true when one of the five handlers ran. Returning false
  /// leaves the message to the caller.
  /// </summary>
  protected override bool OrderIcon(ToolbarTreeStubLoader urlList) {
    switch(urlList.OpenActivator) {
      case 34:
        DeleteWindow(urlList);
        return true;
      case 35:
        SortXmlFile(urlList);
        return true;
      case 36:
        ViewAction(urlList);
        return true;
      case 32:
        DeletePartition(urlList);
        return true;
      case 33:
        AllocateContext(urlList);
        return true;
      default:
        return false;
    }
  }

  /// <summary>
  /// Asks AllocateOptions for a type-3 reply and returns 0 if there is none. The text is read
  /// before SplitStub releases the message. The text is then parsed as an invariant-culture number
  /// times 1000, so "1.25" gives 1250 and "2.0005" truncates to 2000. A parse failure is logged and
  /// returns 0.
  /// </summary>
  protected override uint DisposeDatabase(ToolbarScopeStubLoader urlList) {
    ToolbarTreeStubLoader message = AllocateOptions(urlList, 3);
    if (message == null) {
      return 0;
    }

    string value = message.CloneDevice();
    ToolbarTreeStubLoader.SplitStub(message);

    uint ver;

    try {
      ver = (uint) (Convert.ToDouble(value, CultureInfo.InvariantCulture)*1000);
    } catch (Exception e) {
      parentVersion.TraceEvent(TraceEventType.Error, 0, "GetSoftwareVersion error: " + e.Message);
      return 0;
    }

    return ver;
  }

  /// <summary>
  /// Always 1, whatever the input.
  /// </summary>
  protected override uint ToggleConfig(ToolbarScopeStubLoader urlList) {
    return 1;
  }

  /// <summary>
  /// The add methods below number new controls from 0 on every call.
  /// </summary>
  protected void GenerateStream(int urlList) {
    lock (keywordsCount) {
      for (int i = 0; i < urlList; i++) {
        timerPosition.Add(new PackageAttributeStubLoader(this, i));
      }
    }
  }

  protected void UpdateServer(int urlList) {
    lock (keywordsCount) {
      for (int i = 0; i < urlList; i++) {
        childCategory.Add(new MenuHelperStubLoader(this, i));
      }
    }
  }

  protected void ViewClient(int urlList) {
    lock (keywordsCount) {
      for (int i = 0; i < urlList; i++) {
        // The list is typed as DomainStreamStubLoader, so EmulatorQueueStubLoader must be
        // assignable to it.
        urlInitialized.Add(new EmulatorQueueStubLoader(this, i));
      }
    }
  }

  protected void UncheckIcon(int urlList) {
    lock (keywordsCount) {
      for (int i = 0; i < urlList; i++) {
        variableAvailable.Add(new CommandStreamStubLoader(this, i));
      }
    }
  }

  protected void ConnectPlugin(int urlList) {
    lock (keywordsCount) {
      for (int i = 0; i < urlList; i++) {
        activeVariable.Add(new DirectoryAttributeStubLoader());
      }
    }
  }

  /// <summary>
  /// nextUri and captionDisposed grow together, one entry each per index.
  /// </summary>
  protected void ReplaceDatabase(int urlList) {
    lock (keywordsCount) {
      for (int i = 0; i < urlList; i++) {
        nextUri.Add(new DirectoryAttributeStubLoader());
        captionDisposed.Add(new DirectoryAttributeStubLoader());
      }
    }
  }

  /// <summary>
  /// Entries are numbered from the offset, but queryCollection[i] and previousId[i] are read by
  /// absolute index. Both lists must therefore already hold exactly offset entries. For example,
  /// offset 4 with four existing entries pairs each new calibrator with the items just added.
  /// </summary>
  protected void CloseDirectory(int urlList, int cancelInitialized = 0) {
    lock (keywordsCount) {
      for (int i = cancelInitialized; i < (urlList + cancelInitialized); i++) {
        queryCollection.Add(new ViewProviderStubLoader(this, i));
        previousId.Add(new EmulatorStreamStubLoader(this, i));
        managerSet.Add(new QueueProviderStubLoader(queryCollection[i], previousId[i]));
        categoryAvailable.Add(new DirectoryAttributeStubLoader());
      }
    }
  }

  /// <summary>
  /// Adds only emulator streams, with no paired calibrator or view.
  /// </summary>
  protected void AddDatabase(int urlList, int cancelInitialized = 0) {
    lock (keywordsCount) {
      for (int i = cancelInitialized; i < (urlList + cancelInitialized); i++) {
        previousId.Add(new EmulatorStreamStubLoader(this, i));
      }
    }
  }

  /// <summary>
  /// Reads a selector and a byte. In configuration mode it needs a nonzero byte and a
  /// DeploymentEditorStubLoader instance. Selector 112 cycles the selected LCD (with three LCDs, 0
  /// to 1 to 2 to 0), and 113 sets all contrasts to 128. Both then resend through SplitConnection.
  /// Outside configuration mode the byte goes to activeVariable at the selector index.
  /// </summary>
  private void DeleteWindow(ToolbarTreeStubLoader urlList) {
    lock (keywordsCount) {
      int selectAction = urlList.SelectAction();
      byte args = urlList.DetachBuilder();

      if (ConfigurationMode) {
        DeploymentEditorStubLoader calibrator = ConditionTypeStubLoader.Instance as DeploymentEditorStubLoader;

        if (args == 0 || calibrator == null) {
          return;
        }
        switch (selectAction) {
          case syncObjectInitialized:
            propStoreID++;

            if (propStoreID >= variableAvailable.Count) {
              propStoreID = 0;
            }

            SplitConnection();

            break;
          case lockSet:
            Tile tile = calibrator.managerSet.GetTileFromSerial(UpdatePane);
            foreach (LcdDisplaySetting setting in tile.LcdDisplaySettings) {
              setting.Contrast = 128;
            }

            SplitConnection();
            break;
        }
      } else {
        if (selectAction < activeVariable.Count) {
          activeVariable[selectAction].InsertPane(args);
        }
      }
    }
  }

  /// <summary>
  /// Ignored in configuration mode. The first DetachBuilder read is the channel index and the
  /// second is the value.
  /// </summary>
  private void SortXmlFile(ToolbarTreeStubLoader urlList) {
    if (ConfigurationMode) {
      return;
    }

    lock (keywordsCount) {
      int selectAction = urlList.DetachBuilder();
      byte args = urlList.DetachBuilder();

      if (selectAction < nextUri.Count) {
        nextUri[selectAction].InsertPane(args);
      }
    }
  }

  /// <summary>
  /// When true, SplitConnection runs once per LCD control, and each run itself covers every LCD.
  /// With three controls, nine contrast messages go out.
  /// </summary>
  protected override void GenerateReference(bool urlList) {
    DeploymentEditorStubLoader calibrator = ConditionTypeStubLoader.Instance as DeploymentEditorStubLoader;

    if (calibrator == null) {
      return;
    }

    foreach (CommandStreamStubLoader destinationPath in variableAvailable) {
      if (urlList) {
        SplitConnection();
      } else {
        destinationPath.CloneServer();
      }
    }
  }

  /// <summary>
  /// For each LCD control, looks up its contrast by ReduceFile and updates the control, marking it
  /// selected when ReduceFile equals propStoreID. It then sends the index and contrast as bytes,
  /// which keep only their low eight bits.
  /// </summary>
  private void SplitConnection() {
    DeploymentEditorStubLoader configEditor = ConditionTypeStubLoader.Instance as DeploymentEditorStubLoader;

    if (configEditor == null) {
      return;
    }

    Tile tile = configEditor.managerSet.GetTileFromSerial(UpdatePane);

    foreach (CommandStreamStubLoader userControl in variableAvailable) {
      var contrastSetting = tile.GetLcdContrastSetting(userControl.ReduceFile);
      userControl.InsertMenuItem(contrastSetting.Contrast, userControl.ReduceFile == propStoreID);

      QuoteNode((byte) userControl.ReduceFile, (byte) contrastSetting.Contrast);
    }
  }

  /// <summary>
  /// Values of 32 or more have 0x40 subtracted, so a 6-bit raw value becomes a signed step: 0x3F
  /// becomes -1 and 5 stays 5. In configuration mode, selector 0 adjusts the selected LCD and 1
  /// adjusts every LCD, resending after each change. Otherwise the step goes to captionDisposed.
  /// </summary>
  private void ViewAction(ToolbarTreeStubLoader urlList) {
    lock (keywordsCount) {
      int value1 = urlList.DetachBuilder();
      int value2 = urlList.RegisterSymbol();

      if (value2 >= 32) {
        value2 -= 0x40;
      }

      if (ConfigurationMode) {
        DeploymentEditorStubLoader calibrator = ConditionTypeStubLoader.Instance as DeploymentEditorStubLoader;

        if (calibrator != null) {
          Tile tile = calibrator.managerSet.GetTileFromSerial(UpdatePane);

          switch (value1) {
            case 0:
              LcdDisplaySetting lcdSetting = tile.GetLcdContrastSetting(propStoreID);

              lcdSetting.Contrast = CommandStreamStubLoader.OrderLine(lcdSetting.Contrast, value2);

              SplitConnection();
              break;
            case 1:
              foreach (CommandStreamStubLoader userControl in variableAvailable) {
                LcdDisplaySetting option = tile.GetLcdContrastSetting(userControl.ReduceFile);

                option.Contrast = CommandStreamStubLoader.OrderLine(option.Contrast, value2);

                SplitConnection();
              }

              break;
          }
        }
      } else {
        if (value1 < captionDisposed.Count) {
          captionDisposed[value1].InsertPane(value2);
        }
      }
    }
  }

  /// <summary>
  /// Runs in both modes and passes the same byte to the calibrator and the control at the same
  /// index. CloseDirectory fills both lists together.
  /// </summary>
  private void DeletePartition(ToolbarTreeStubLoader urlList) {
    lock(keywordsCount) {
      int selectAction = urlList.DetachBuilder();
      byte args = urlList.DetachBuilder();

      if (selectAction < managerSet.Count) {
        managerSet[selectAction].AttachConfig(args);
      }
      if (selectAction < categoryAvailable.Count) {
        categoryAvailable[selectAction].InsertPane(args);
      }
    }
  }

  /// <summary>
  /// Ignored in configuration mode. The index comes from a byte and the value from SelectAction.
  /// </summary>
  private void AllocateContext(ToolbarTreeStubLoader urlList) {
    if (ConfigurationMode) {
      return;
    }

    lock (keywordsCount) {
      int selectAction = urlList.DetachBuilder();
      int test = urlList.SelectAction();

      if (selectAction < managerSet.Count) {
        managerSet[selectAction].DeleteToolbox(test);
      }
    }
  }

  /// <summary>
  /// Sends code 45 with the LCD index and contrast. The key includes the index, such as
  /// TileBitmapContrast2, so each LCD's value is stored separately.
  /// </summary>
  public void QuoteNode(byte urlList, byte cancelInitialized) {
    string panel = $"TileBitmapContrast{urlList}";
    PluginTokenStubLoader ack = PluginTokenStubLoader.ListMemory(45);

    ack.OrderLine(urlList);
    ack.OrderLine(cancelInitialized);
    ack.SearchComponent();

    SavePage(panel, ack);
  }

  /// <summary>
  /// Empty hook that derived classes may override.
  /// </summary>
  public virtual void ShowResource(ushort urlList) {}

  /// <summary>
  /// Code 40 carrying a single 16-bit value.
  /// </summary>
  public void ProcessDevice(ushort urlList) {
    PluginTokenStubLoader control = PluginTokenStubLoader.ListMemory(40);

    control.DetachBitmap(urlList);
    control.SearchComponent();

    SavePage("TileTransitionTime", control);
  }

  /// <summary>
  /// Code 23 carries the value scaled by three factors and rounded. With 1000 and factors 0.8, 1.0
  /// and 0.88 it sends 800, 1000 and 880. Math.Round rounds halves to even, so 2.5 becomes 2. The
  /// log format prints its fifth argument first, as four hex digits.
  /// </summary>
  private void DeployClient(ushort urlList) {
    PluginTokenStubLoader control = PluginTokenStubLoader.ListMemory(23);

    control.DetachBitmap((ushort) (Math.Round(urlList*UncheckSolution)));
    control.DetachBitmap((ushort) (Math.Round(urlList*ExtractPlugin)));
    control.DetachBitmap((ushort) (Math.Round(urlList*UpdateAssembly)));
    control.SearchComponent();

    parentVersion.TraceEvent(TraceEventType.Information, 0,
      "Setting LED intensity for Tile 0x{4:x4} to {0} (Red {1} Green {2} Blue {3})", urlList, UncheckSolution, ExtractPlugin,
      UpdateAssembly, BatchBuildRegistry);

    SavePage("TileGlobalIntensity", control);
  }

  /// <summary>
  /// Same scaling as DeployClient, sent as code 37 under a different key.
  /// </summary>
  private void RebuildStub(ushort urlList) {
    PluginTokenStubLoader control = PluginTokenStubLoader.ListMemory(37);

    control.DetachBitmap((ushort) (Math.Round(urlList*UncheckSolution)));
    control.DetachBitmap((ushort) (Math.Round(urlList*ExtractPlugin)));
    control.DetachBitmap((ushort) (Math.Round(urlList*UpdateAssembly)));
    control.SearchComponent();

    SavePage("TileFlagIntensity", control);
  }

  /// <summary>
  /// Code 20 carries the value unscaled.
  /// </summary>
  private void ExtractControl(ushort urlList) {
    PluginTokenStubLoader control = PluginTokenStubLoader.ListMemory(20);

    control.DetachBitmap(urlList);
    control.SearchComponent();

    SavePage("TileMonoGlobalIntensity", control);
  }

  /// <summary>
  /// Resolves the firmware file as the executable directory, then TileFirmware, then
  /// FaderTileFirmware.bin.
  /// </summary>
  protected override string AllocateToolbox() {
    return Path.Combine(ProcessUtil.ExecutableDirectory, lastOptions, outputList);
  }

  /// <summary>
  /// Same rule as DisposeDatabase: "3.14" gives 3140, and text that cannot be parsed is logged and
  /// gives 0.
  /// </summary>
  protected override uint DisposePane(string urlList) {
    try {
      return (uint) (Convert.ToDouble(urlList, CultureInfo.InvariantCulture)*1000);
    } catch (Exception e) {
      parentVersion.TraceEvent(TraceEventType.Error, 0, "ToVersionNumber error: " + e.Message);
      return 0;
    }
  }

  /// <summary>
  /// Filter for SplitBuilder that skips streams without an output handler.
  /// </summary>
  private static bool TestClient(DomainStreamStubLoader urlList) {
    return urlList.AssignerOutputHandler != null;
  }

  /// <summary>
  /// Same test as TestClient, used by EnableResource.
  /// </summary>
  private static bool TestBuilder(DomainStreamStubLoader urlList) {
    return urlList.AssignerOutputHandler != null;
  }

  /// <summary>
  /// Used with Exists to block a second calibration while one is still active.
  /// </summary>
  private static bool IncreaseStore(QueueProviderStubLoader urlList) {
    return urlList.InCalibrationMode;
  }
}
}
