/*
 * Builds one channel tile of twelve strips plus a side section, creating every switch, label,
 * encoder, fader, meter, flag and bitmap pane in a fixed order, then registering test functions
 * with the BitmapStreamPaneSite singleton. Each strip pane is addressed by a channel number
 * counted from chanStart, and each side pane by chanSide; both come from DisableStub(urlList).
 * Indexes into the inherited arrays activeCancel, parentWindow, activeOptions and syncObjectCount
 * advance in fixed strides, so the loops share one layout of slots. ReplacePlugin reports the
 * strip count and offset with the same formula.
 */
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace USBTiles {
  public class PluginSitePaneSite : ResourceTreePaneSite {
    /// <summary>
    /// Start of the 1-based call-switch and bank loops, which run to firstCaption inclusive, five
    /// passes each.
    /// </summary>
    public const int filterInitialized = 1;
    /// <summary>
    /// Strip count per tile: every strip loop runs this many times, chanStart scales by it, and
    /// RegisterTemplate uses lockList - 4 = 8 side push entries.
    /// </summary>
    private const int lockList = 12;
    private const int windowHandle = 7;
    private const int managerToken = 8;
    private const int color = 15;
    private const int captionList = 7;
    private const int firstCaption = 5;
    private const int activeId = 48;
    private const int currentColor = 160;
    private const int parentData = 125;
    /// <summary>
    /// Readonly, so it is zero until the constructor assigns it; in the constructor
    /// DisableStub(urlList) is called only after that assignment.
    /// </summary>
    private readonly int urlList;

    public PluginSitePaneSite(int childHandler, ConnectionTokenPaneSite sessionPosition) : base(childHandler, TileType.ChannelTile, sessionPosition) {
      // These base calls run with the class constants before urlList is set and before any
      // inherited array is indexed below.
      TestMenuItem(activeId);
      CloneDirectory(currentColor);
      CleanPath(19);
      CopyDatabase(parentData);
      SearchPartition(lockList);
      ResolveOptions(lockList, 0);
      urlList = childHandler;

      // Example: DisableStub returning 0 gives chanSide 1 and strips 1 to 12; returning 1 gives
      // chanSide 2 and strips 13 to 24.
      int deviceWidth = DisableStub(urlList);
      int chanSide = deviceWidth + 1;
      int chanStart = (deviceWidth * lockList) + 1;

      // One menu display built from activeOptions[12], the slot after the twelve strip bitmaps,
      // shared by the switch labels, the FP labels and the encoder position panes.
      IconEditorPaneSite ledModeMenu = new IconEditorPaneSite(this, "ChanTile.Side.Menu.BitmapDisplay", AssignerRegularity.Local, chanSide, 0, activeOptions[lockList]);
      // Each strip owns eight consecutive colour and text slots; each loop below starts at its own
      // offset inside that block and steps by 8.
      int onOffColourIndex = 0;
      int onOffTextIndex = 0;
      int i;
      for (i = 0; i < lockList; i++) {
        // Top-left switch: colour and text slots 0, 8, ... 88. Switch panes take this as owner and
        // are not passed to OpenRegistry, unlike the labels.
        new IconAttributePaneSite(this, "ChanTile.Strip.TopLeftFPSwitch", AssignerRegularity.Channel, i + chanStart, 0, activeCancel[onOffColourIndex], parentWindow[onOffTextIndex], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition);
        // The three label loops differ only in the DockingPaneLayoutPaneSite value they pass:
        // childHandler, sessionPosition and idInstance.
        OpenRegistry(new StoreDesignerPaneSite("ChanTile.Strip.TopLeftFPSwitch.Label", AssignerRegularity.Channel, i + chanStart, 0, ledModeMenu, StoreDesignerPaneSite.DockingPaneLayoutPaneSite.childHandler));
        onOffColourIndex += 8;
        onOffTextIndex += 8;
      }
      onOffColourIndex = 1;
      onOffTextIndex = 2;
      int j;
      for (j = 0; j < lockList; j++) {
        // Bottom-left: colour 1..89, text 2..90; from here on the text slot runs one ahead of the
        // colour slot.
        new IconAttributePaneSite(this, "ChanTile.Strip.BottomLeftFPSwitch", AssignerRegularity.Channel, j + chanStart, 0, activeCancel[onOffColourIndex], parentWindow[onOffTextIndex], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition);
        OpenRegistry(new StoreDesignerPaneSite("ChanTile.Strip.BottomLeftFPSwitch.Label", AssignerRegularity.Channel, j + chanStart, 0, ledModeMenu, StoreDesignerPaneSite.DockingPaneLayoutPaneSite.sessionPosition));
        onOffColourIndex += 8;
        onOffTextIndex += 8;
      }
      onOffColourIndex = 2;
      onOffTextIndex = 3;
      int k;
      for (k = 0; k < lockList; k++) {
        new IconAttributePaneSite(this, "ChanTile.Strip.BottomRightFPSwitch", AssignerRegularity.Channel, k + chanStart, 0, activeCancel[onOffColourIndex], parentWindow[onOffTextIndex], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition);
        OpenRegistry(new StoreDesignerPaneSite("ChanTile.Strip.BottomRightFPSwitch.Label", AssignerRegularity.Channel, k + chanStart, 0, ledModeMenu, StoreDesignerPaneSite.DockingPaneLayoutPaneSite.idInstance));
        onOffColourIndex += 8;
        onOffTextIndex += 8;
      }
      int l;
      for (l = 0; l < lockList; l++) {
        OpenRegistry(new NetworkProviderPaneSite("ChanTile.Strip.FPLabel", AssignerRegularity.Channel, l + chanStart, 0, ledModeMenu));
      }
      onOffColourIndex = 3;
      onOffTextIndex = 4;
      int m;
      for (m = 0; m < lockList; m++) {
        new IconAttributePaneSite(this, "ChanTile.Strip.SelectSwitch", AssignerRegularity.Channel, m + chanStart, 0, activeCancel[onOffColourIndex], parentWindow[onOffTextIndex], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition);
        onOffColourIndex += 8;
        onOffTextIndex += 8;
      }
      onOffColourIndex = 4;
      onOffTextIndex = 5;
      int n;
      for (n = 0; n < lockList; n++) {
        new IconAttributePaneSite(this, "ChanTile.Strip.SoloSwitch", AssignerRegularity.Channel, n + chanStart, 0, activeCancel[onOffColourIndex], parentWindow[onOffTextIndex], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition);
        onOffColourIndex += 8;
        onOffTextIndex += 8;
      }
      onOffColourIndex = 5;
      onOffTextIndex = 6;
      int o;
      for (o = 0; o < lockList; o++) {
        // Among the strip switches, only Q passes ToolboxTokenPaneSite.sessionPosition instead of
        // childHandler.
        new IconAttributePaneSite(this, "ChanTile.Strip.QSwitch", AssignerRegularity.Channel, o + chanStart, 0, activeCancel[onOffColourIndex], parentWindow[onOffTextIndex], IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition);
        onOffColourIndex += 8;
        onOffTextIndex += 8;
      }
      onOffColourIndex = 6;
      onOffTextIndex = 7;
      int p;
      for (p = 0; p < lockList; p++) {
        // Mute uses colour 6..94 and text 7..95, the last text slot of each strip block; the side
        // switches start at 96 after it.
        new IconAttributePaneSite(this, "ChanTile.Strip.MuteSwitch", AssignerRegularity.Channel, p + chanStart, 0, activeCancel[onOffColourIndex], parentWindow[onOffTextIndex], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition);
        onOffColourIndex += 8;
        onOffTextIndex += 8;
      }
      // Encoder slots sit outside the strip blocks: colour 112..123 and text 147..158, one per
      // strip through post-increment.
      onOffColourIndex = 112;
      onOffTextIndex = 147;
      int q;
      for (q = 0; q < lockList; q++) {
        // Encoder bitmaps use activeOptions[0..11] with true; the fader loop uses the same twelve
        // slots with false.
        AssemblySitePaneSite ledBitmap = new SolutionConverterPaneSite(this, "ChanTile.Strip.Encoder.BitmapDisplay", AssignerRegularity.Channel, q + chanStart, 0, chanSide, activeOptions[q], true);
        new IconAttributePaneSite(this, "ChanTile.Strip.Encoder.Switch", AssignerRegularity.Channel, q + chanStart, 0, activeCancel[onOffColourIndex++], null, IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition);
        // Touch and position panes read the per-strip entries idMap[q] and dataMap[q]; the
        // position pane also gets the shared menu and this strip's bitmap.
        OpenRegistry(new ReferenceTypePaneSite("ChanTile.Strip.Encoder.Touch", AssignerRegularity.Channel, q + chanStart, 0, idMap[q]));
        OpenRegistry(new AspectProviderPaneSite("ChanTile.Strip.Encoder.Position", AssignerRegularity.Channel, q + chanStart, 0, dataMap[q], parentWindow[onOffTextIndex++], ledModeMenu, ledBitmap));
      }
      // Fader text slots 128..139 lie between the side switches and the side flags.
      onOffTextIndex = 128;
      int chanBitmapIndex = 0;
      int s;
      for (s = 0; s < lockList; s++) {
        AssemblySitePaneSite ledBitmap = new SolutionConverterPaneSite(this, "ChanTile.Strip.BitmapDisplay", AssignerRegularity.Channel, s + chanStart, 0, chanSide, activeOptions[chanBitmapIndex++], false);
        // Fader touch uses CommandTreePaneSite, which sends Press for a positive input and Press2
        // otherwise.
        OpenRegistry(new CommandTreePaneSite("ChanTile.Strip.Fader.Touch", AssignerRegularity.Channel, s + chanStart, 0, lastCategory[s]));
        OpenRegistry(new VectorServicePaneSite("ChanTile.Strip.Fader.Position", AssignerRegularity.Channel, s + chanStart, 0, idInitialized[s], parentWindow[onOffTextIndex++], new List<SelectionInfoPaneSite> { ledBitmap }));
      }
      // Meters take syncObjectCount in three runs of twelve with gaps of four: signal 0..11, gate
      // 16..27, comp 32..43.
      int chanMeterIndex = 0;
      int w;
      for (w = 0; w < lockList; w++) {
        LinePaneSite ledMeter = new LinePaneSite("ChanTile.Strip.Meter.Signal", AssignerRegularity.Channel, w + chanStart, 0, syncObjectCount[chanMeterIndex++]);
        OpenRegistry(ledMeter);
      }
      chanMeterIndex += 4;
      int x;
      for (x = 0; x < lockList; x++) {
        EmulatorEditorPaneSite ledMeter = new ProcessResolverPaneSite("ChanTile.Strip.Meter.Gate", AssignerRegularity.Channel, x + chanStart, 0, syncObjectCount[chanMeterIndex++]);
        OpenRegistry(ledMeter);
      }
      chanMeterIndex += 4;
      int y;
      for (y = 0; y < lockList; y++) {
        EmulatorEditorPaneSite ledMeter = new ProcessSetPaneSite("ChanTile.Strip.Meter.Comp", AssignerRegularity.Channel, y + chanStart, 0, syncObjectCount[chanMeterIndex++]);
        OpenRegistry(ledMeter);
      }

      // Ten side switches take colour and text slots 96..105, then the five call switches take
      // 106..110 from the same counters.
      onOffColourIndex = 96;
      onOffTextIndex = 96;
      // AssignableModeUp/Down, Flip, Screen, Swap and every CallSwitch pass
      // ToolboxTokenPaneSite.sessionPosition; the other side switches pass childHandler.
      new IconAttributePaneSite(this, "ChanTile.Side.AssignableModeUpSwitch", AssignerRegularity.Local, chanSide, 0, activeCancel[onOffColourIndex++], parentWindow[onOffTextIndex++], IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition);
      new IconAttributePaneSite(this, "ChanTile.Side.AssignableModeDownSwitch", AssignerRegularity.Local, chanSide, 0, activeCancel[onOffColourIndex++], parentWindow[onOffTextIndex++], IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition);
      new IconAttributePaneSite(this, "ChanTile.Side.MenuSwitch", AssignerRegularity.Local, chanSide, 0, activeCancel[onOffColourIndex++], parentWindow[onOffTextIndex++], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition);
      new IconAttributePaneSite(this, "ChanTile.Side.EnterSwitch", AssignerRegularity.Local, chanSide, 0, activeCancel[onOffColourIndex++], parentWindow[onOffTextIndex++], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition);
      new IconAttributePaneSite(this, "ChanTile.Side.UserSwitch", AssignerRegularity.Local, chanSide, 0, activeCancel[onOffColourIndex++], parentWindow[onOffTextIndex++], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition);
      new IconAttributePaneSite(this, "ChanTile.Side.FlipSwitch", AssignerRegularity.Local, chanSide, 0, activeCancel[onOffColourIndex++], parentWindow[onOffTextIndex++], IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition);
      new IconAttributePaneSite(this, "ChanTile.Side.LayerUpSwitch", AssignerRegularity.Local, chanSide, 0, activeCancel[onOffColourIndex++], parentWindow[onOffTextIndex++], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition);
      new IconAttributePaneSite(this, "ChanTile.Side.LayerDownSwitch", AssignerRegularity.Local, chanSide, 0, activeCancel[onOffColourIndex++], parentWindow[onOffTextIndex++], IconAttributePaneSite.ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition);
      new IconAttributePaneSite(this, "ChanTile.Side.ScreenSwitch", AssignerRegularity.Local, chanSide, 0, activeCancel[onOffColourIndex++], parentWindow[onOffTextIndex++], IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition);
      new IconAttributePaneSite(this, "ChanTile.Side.SwapSwitch", AssignerRegularity.Local, chanSide, 0, activeCancel[onOffColourIndex++], parentWindow[onOffTextIndex++], IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition);
      for (int callIndex = filterInitialized;
          callIndex <= firstCaption; callIndex++) {
        // Call switches share chanSide and are told apart by the fourth argument, callIndex 1 to
        // 5.
        new IconAttributePaneSite(this, "ChanTile.Side.CallSwitch", AssignerRegularity.Local, chanSide, callIndex, activeCancel[onOffColourIndex++], parentWindow[onOffTextIndex++], IconAttributePaneSite.ToolboxTokenPaneSite.sessionPosition, DatabaseListPaneSite.ServerStreamPaneSite.childHandler, IconAttributePaneSite.PageInfoPaneSite.sessionPosition);
      }

      // Side flags continue text at 140: menu 140, layer 141, banks 142..146, ending just before
      // encoder slot 147. Bitmaps start at activeOptions[13], after the menu at 12: layer 13,
      // banks 14..18.
      onOffTextIndex = 140;
      chanBitmapIndex = 13;
      OpenRegistry(new FormInfoPaneSite("ChanTile.Side.Menu.Flag", AssignerRegularity.Local, chanSide, 0, parentWindow[onOffTextIndex++], null, DatabaseListPaneSite.ServerStreamPaneSite.childHandler));
      OpenRegistry(new FormInfoPaneSite("ChanTile.Side.Layer.Flag", AssignerRegularity.Local, chanSide, 0, parentWindow[onOffTextIndex++], null, DatabaseListPaneSite.ServerStreamPaneSite.childHandler));
      OpenRegistry(new EmulatorListPaneSite("ChanTile.Side.Layer.BitmapDisplay", AssignerRegularity.Local, chanSide, 0, activeOptions[chanBitmapIndex++]));
      for (int bankIndex = filterInitialized; bankIndex <= firstCaption; bankIndex++) {
        OpenRegistry(new FormInfoPaneSite("ChanTile.Side.Bank.Flag", AssignerRegularity.Local, chanSide, bankIndex, parentWindow[onOffTextIndex++], null, DatabaseListPaneSite.ServerStreamPaneSite.childHandler));
        OpenRegistry(new OptionsEventArgsPaneSite("ChanTile.Side.Bank.BitmapDisplay", AssignerRegularity.Local, chanSide, bankIndex, activeOptions[chanBitmapIndex++]));
      }
      
      // Runs last in the constructor and recomputes chanSide and chanStart instead of taking the
      // locals.
      RegisterTemplate();
    }

    public override TileValueEventArgs ReplacePlugin() {
      // Assigned before base.ReplacePlugin() is called; StripOffset uses the same formula as
      // chanStart, so it equals the first strip's channel number.
      dataCache = new ChanTileValueEventArgs {
        NumStrips = lockList,
        StripOffset = (DisableStub(urlList) * lockList) + 1
      };
      return base.ReplacePlugin(); 
    }

    private void RegisterTemplate() {
      int chanSide = DisableStub(urlList) + 1;
      int chanStart = (DisableStub(urlList) * lockList) + 1;
      // Every function entry goes to the one shared BitmapStreamPaneSite instance from Singleton.
      BitmapStreamPaneSite toolbox = Singleton<BitmapStreamPaneSite>.Instance;

      for (int chanIndex = 0;
        chanIndex < lockList; chanIndex++) {
        // Per strip: six push-switch entries (indexes 0..5), then one select, one encoder and one
        // fader entry, each addressed by the strip's channel number.
        for (int i = 0; i < 6; i++) {
          toolbox.SaveToolbox(new PaneLoaderPaneSite("ChanTile.TestPushSwitchFunction",
            AssignerRegularity.Channel, chanIndex + chanStart, i));
        }
        toolbox.SaveToolbox(new ControlDictionaryPaneSite("ChanTile.TestSelectSwitchFunction",
          AssignerRegularity.Channel, chanIndex + chanStart, 0, 1));
        toolbox.SaveToolbox(new EditorTablePaneSite("ChanTile.TestEncoderFunction",
          AssignerRegularity.Channel, chanIndex + chanStart));
        // The fader entry receives the AttachTemplate values of the three meter types built in the
        // constructor: comp, gate and signal.
        toolbox.SaveToolbox(new QueueInvokerPaneSite("ChanTile.TestFaderFunction",
          AssignerRegularity.Channel, chanIndex + chanStart, 0,
          ProcessSetPaneSite.AttachTemplate, ProcessResolverPaneSite.AttachTemplate, LinePaneSite.AttachTemplate));
      }
      // Eight side push entries (lockList - 4), indexes 0..7, on chanSide.
      for (int sideIndex = 0; sideIndex < (lockList - 4); sideIndex++) {
        toolbox.SaveToolbox(new PaneLoaderPaneSite("ChanTile.TestSidePushSwitchFunction",
          AssignerRegularity.Local, chanSide, sideIndex));
      }
      // Seven side display entries, indexes 0..6, bounded by windowHandle.
      for (int displayIndex = 0; displayIndex < windowHandle; displayIndex++) {
        toolbox.SaveToolbox(new ControlDictionaryPaneSite("ChanTile.TestSideDisplaySwitchFunction",
          AssignerRegularity.Local, chanSide, displayIndex, 2));
      }
    }
  }
}
