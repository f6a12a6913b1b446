namespace USBTiles {
  using System;
  using System.Drawing;

  using PRIRORA.AssignerLib;
  using PRIRORA.DisplayUtils;
  using PRIRORA.NetworkTypes;
  using PRIRORA.UtilsLib;

  /// <summary>Cue pane class.</summary>
  public class SymbolTreeAspectToken : NetworkStreamAspectToken {
    /// <summary>The window disposed.</summary>
    private const int windowDisposed = 0;

    /// <summary>The child id.</summary>
    private const int childId = 8;

    /// <summary>The options list.</summary>
    private const int optionsList = 16;

    /// <summary>The node ID.</summary>
    private const int nodeID = 48;

    /// <summary>The session count.</summary>
    private const int sessionCount = 16;

    /// <summary>The container handle.</summary>
    private const int containerHandle = 8;

    /// <summary>The prop store initialized.</summary>
    private const int propStoreInitialized = 2;

    /// <summary>The next ID.</summary>
    private const int nextId = 1;

    /// <summary>The options position.</summary>
    private const int optionsPosition = 25;

    /// <summary>The window count.</summary>
    private const int windowCount = 1;

    /// <summary>The session list.</summary>
    private const int sessionList = 26;

    /// <summary>The timer instance.</summary>
    private const int timerInstance = 22;

    /// <summary>The root generator.</summary>
    private const int rootGenerator = 6;

    /// <summary>The last timer.</summary>
    private const DialogInfoAspectToken.CommandAspectToken lastTimer = DialogInfoAspectToken.CommandAspectToken.sessionCache;

    /// <summary>The parent window.</summary>
    private const DialogInfoAspectToken.CommandAspectToken parentWindow = DialogInfoAspectToken.CommandAspectToken.activeFont;

    /// <summary>The session length.</summary>
    private bool sessionLength;

    /// <summary>The keywords length.</summary>
    private bool keywordsLength;

    /// <summary>The last log.</summary>
    private readonly DockingPaneAspectToken lastLog;

    /// <summary>The data map.</summary>
    private string dataMap;

    /// <summary>The timer count.</summary>
    private bool timerCount;

    /// <summary>The name available.</summary>
    private readonly string[] nameAvailable = new string[2];

    /// <summary>Initializes a new instance of the <see cref="SymbolTreeAspectToken" /> class.</summary>
    /// <param name="queryID">The query ID.</param>
    /// <param name="activeFont">The Active Font.</param>
    /// <param name="sessionCache">The session cache.</param>
    /// <param name="uriHandle">The URI handle.</param>
    /// <param name="pathCache">The path cache.</param>
    /// <param name="uriCache">The URI cache.</param>
    public SymbolTreeAspectToken(TemplateInfoAspectToken queryID, string activeFont, AssignerRegularity sessionCache, int uriHandle, int pathCache, PaneCollectionAspectToken uriCache)

      : base(activeFont, sessionCache, uriHandle, pathCache, uriCache) {
      // The FlipToFader LED drives the detach state and the line-two highlight. It is loaded
      // through queryID, unlike the other three controls, which use named assigner functions.
      var e1 = new EventAssignerControl(activeFont + ".FlipToFader", sessionCache, uriHandle, pathCache);

      e1.DisplayChanged += this.DetachBuilder;
      queryID.LoadStream(e1);

      var e2 = new EventAssignerControl(activeFont + ".ShowFollowDetail", sessionCache, uriHandle, pathCache);

      e2.DisplayChanged += this.ToggleAssembly;
      Assigner.TheAssigner.AssignByName(e2, "TileShowFollowDetailFn", sessionCache, uriHandle, pathCache, AssignerFunctionLocation.CustomTimer);

      var e3 = new EventAssignerControl(activeFont + ".QueriedPathLabel", sessionCache, uriHandle, pathCache);

      e3.DisplayChanged += this.SelectMenuItem;
      // The path label is bound at the docking location with zero indices, so it is not tied to
      // this tile's own position.
      Assigner.TheAssigner.AssignByName(e3, "QueryManager.QueriedPathLabelFunc", AssignerRegularity.ParentDockingLocation, 0, 0, AssignerFunctionLocation.CustomTimer);

      var e4 = new EventAssignerControl(activeFont + ".QueryState", sessionCache, uriHandle, pathCache);

      e4.DisplayChanged += this.CheckXmlFile;
      Assigner.TheAssigner.AssignByName(e4, "FlipAndFollowGroupAssigner.QueryStateFunc", sessionCache, uriHandle, 0, AssignerFunctionLocation.CustomTimer);
      // The forwarder is created before this tile registers itself with queryID.
      this.lastLog = new DockingPaneAspectToken(this);
      queryID.LoadStream(this);
    }

    /// <summary>Handles a change of the query state.</summary>
    /// <param name="queryID">The query ID.</param>
    /// <param name="activeFont">The Active Font.</param>
    private void CheckXmlFile(object queryID, ValueEventArgs activeFont) {
      var e1 = activeFont as LedValueEventArgs;

      if (e1 == null) {
        return;
      }

      // Any LED status other than Hidden counts as visible, so both lit and flashing states switch
      // the top line to the query path.
      this.timerCount = e1.LedStatus != LedStatus.Hidden;
      this.RemoveDomain();
    }

    /// <summary>Selects the menu item.</summary>
    /// <param name="queryID">The query ID.</param>
    /// <param name="activeFont">The Active Font.</param>
    private void SelectMenuItem(object queryID, ValueEventArgs activeFont) {
      var e1 = activeFont as TextValueEventArgs;

      if (e1 == null) {
        return;
      }

      // The "Q " prefix marks the path as a query label. Because the path is stored even while the
      // query state is hidden, it reappears as soon as the state becomes visible.
      this.dataMap = $"Q {e1.TxtValue}";
      this.RemoveDomain();
    }

    /// <summary>Toggles the follow.</summary>
    /// <param name="queryID">The query ID.</param>
    /// <param name="activeFont">The Active Font.</param>
    private void ToggleAssembly(object queryID, ValueEventArgs activeFont) {
      var e1 = activeFont as LedValueEventArgs;

      if (e1 == null) {
        return;
      }

      // Like the other handlers, this one redraws so the Follow/Detail text appears at once.
      this.keywordsLength = e1.LedStatus == LedStatus.Latched;
      this.RemoveDomain();
    }

    /// <summary>See base class docs.</summary>
    /// <param name="queryID">The query ID.</param>
    public override void ViewXmlFile(PrepareEventArgs queryID) {
      // The args are cloned before being kept, so later changes the caller makes to the passed
      // instance can't alter the stored state. The clone is skipped when an equal copy is already
      // held.
      if (this.activeReason == null || !this.activeReason.Equals(queryID)) {
        this.activeReason = (PrepareEventArgs)queryID.Clone();
      }

      this.ProcessVector(queryID);
    }

    /// <summary>Opens the view.</summary>
    /// <param name="queryID">The query ID.</param>
    public void OpenView(PrepareEventArgs queryID) {
      if (this.activeReason == null || !this.activeReason.Equals(queryID)) {
        this.activeReason = (PrepareEventArgs)queryID.Clone();
      }

      // The stored args are always refreshed, but the legend is redrawn only while detach is
      // latched.
      if (this.sessionLength) {
        this.ProcessVector(queryID);
      }
    }

    /// <summary>Process update request.</summary>
    /// <param name="queryID">The query ID.</param>
    protected override void ProcessVector(PrepareEventArgs queryID) {
      // Every drawing entry point returns early when BatchBuildEmulator is nonzero, so nothing is
      // drawn in that mode.
      if (Singleton<DeploymentInfoAspectToken>.Instance.BatchBuildEmulator != 0) {
        return;
      }

      // A null or empty legend list clears line two, so a stale legend is not left on the display.
      if (queryID.Legends == null || queryID.Legends.Count < 1) {
        this.nameAvailable[1] = null;
      } else {
        // The list is copied before DeleteToolbar receives it, so the caller's Legends collection
        // is not what gets passed in.
        this.nameAvailable[1] = this.DeleteToolbar(new System.Collections.Generic.List<string>(queryID.Legends), 0, 16, nodeID, 8, DialogInfoAspectToken.CommandAspectToken.sessionCache, true);
      }

      this.RemoveDomain();
    }

    /// <summary>Views the dialog.</summary>
    /// <param name="queryID">The query ID.</param>
    /// <param name="activeFont">The Active Font.</param>
    protected override void ViewDialog(ValueDisplayStringGenerator queryID, RealValueEventArgs activeFont) {
      if (Singleton<DeploymentInfoAspectToken>.Instance.BatchBuildEmulator != 0) {
        return;
      }

      // A value can't be formatted until prepare args have been stored by ViewXmlFile or OpenView,
      // so before that nothing is drawn.
      if (this.activeReason == null) {
        return;
      }

      DiskSettingsAspectToken c = this.captionLength.Bitmap;
      var displayStr = queryID.FullDisplayString(activeFont, this.activeReason);

      if (c == null || displayStr == null) {
        return;
      }

      c.CloneMenu(this.nameAvailable[0], 0, 8, nodeID, 8, DialogInfoAspectToken.CommandAspectToken.sessionCache, true, StringAlignment.Center, true, false, false);
      // The value replaces line two in the same slot the legend uses, and it takes the detach
      // highlight.
      c.CloneMenu(displayStr, 0, 16, nodeID, 8, DialogInfoAspectToken.CommandAspectToken.sessionCache, false, StringAlignment.Center, true, this.sessionLength, false);
      this.captionLength.UncheckEmulator();
    }

    /// <summary>Opens the bitmap.</summary>
    /// <param name="queryID">The query ID.</param>
    public void OpenBitmap(ValueEventArgs queryID) {
      if (Singleton<DeploymentInfoAspectToken>.Instance.BatchBuildEmulator != 0) {
        return;
      }

      var stringListArgs = queryID as StringListValueEventArgs;

      if (stringListArgs != null) {
        this.nameAvailable[0] = stringListArgs.StringListValue == null ? null : this.DeleteToolbar(new System.Collections.Generic.List<string>(stringListArgs.StringListValue), 0, 8, nodeID, 8, DialogInfoAspectToken.CommandAspectToken.sessionCache, true);
      } else {
        var txtValueEvent = queryID as TextValueEventArgs;

        if (txtValueEvent != null) {
          // Temporary text is ignored entirely, so the stored name stays and no redraw happens.
          if (txtValueEvent is TempTextValueEventArgs) {
            return;
          }

          this.nameAvailable[0] = txtValueEvent.TxtValue;
        } else {
          // Any other args type clears the name, so line one falls back to null.
          this.nameAvailable[0] = null;
        }
      }

      this.RemoveDomain();
    }

    /// <summary>Loads the data.</summary>
    /// <param name="queryID">The query ID.</param>
    /// <param name="activeFont">The Active Font.</param>
    /// <exception cref="ArgumentOutOfRangeException">If the argument is out of range.</exception>
    public void LoadSelection(EmulatorDesignerAspectToken.PageInfoAspectToken queryID, ValueEventArgs activeFont) {
      if (Singleton<DeploymentInfoAspectToken>.Instance.BatchBuildEmulator != 0) {
        return;
      }

      int textLocation;
      int locationNoDefault;
      int lineStyleLocation;
      StringAlignment strAlignment;

      // This switch picks the three layout slots. Both Near positions start at x 1, while the Far
      // position starts at x 25 and is right-aligned. Any other value throws before anything is
      // drawn.
      switch (queryID) {
        case EmulatorDesignerAspectToken.PageInfoAspectToken.queryID:
          textLocation = 1;
          locationNoDefault = 1;
          lineStyleLocation = nodeID;
          strAlignment = StringAlignment.Near;
          break;
        case EmulatorDesignerAspectToken.PageInfoAspectToken.activeFont:
          textLocation = 1;
          locationNoDefault = sessionList;
          lineStyleLocation = timerInstance;
          strAlignment = StringAlignment.Near;
          break;
        case EmulatorDesignerAspectToken.PageInfoAspectToken.sessionCache:
          textLocation = optionsPosition;
          locationNoDefault = sessionList;
          lineStyleLocation = timerInstance;
          strAlignment = StringAlignment.Far;
          break;
        default:
          throw new ArgumentOutOfRangeException("location");
      }

      string text;

      // While follow is latched, the value text is blanked so it doesn't overlap the Follow/Detail
      // labels.
      if (this.keywordsLength) {
        text = null;
      } else {
        var txtValueEvent = activeFont as TextValueEventArgs;

        if (txtValueEvent != null) {
          text = txtValueEvent.TxtValue;
        } else {
          var strListEvent = activeFont as StringListValueEventArgs;

          if (strListEvent != null) {
            var txtList = strListEvent.StringListValue;

            if (txtList == null || txtList.Count < 1) {
              text = null;
            } else {
              // Lists are fitted into the slot's own box, so the text can be reduced to fit that
              // width.
              text = this.DeleteToolbar(new System.Collections.Generic.List<string>(txtList), textLocation, locationNoDefault, lineStyleLocation, 6, DialogInfoAspectToken.CommandAspectToken.activeFont, false);
            }
          } else {
            // "---" is shown for args that are neither text nor a string list, so an unknown type
            // still draws a visible placeholder.
            text = "---";
          }
        }
      }

      this.captionLength.Bitmap.CloneMenu(text, textLocation, locationNoDefault, lineStyleLocation, 6, DialogInfoAspectToken.CommandAspectToken.activeFont, false, strAlignment, true, false, false);
      this.captionLength.UncheckEmulator();
    }

    /// <summary>Indicates whether detach should be shown.</summary>
    /// <param name="queryID">The query ID.</param>
    /// <param name="activeFont">The Active Font.</param>
    private void DetachBuilder(object queryID, ValueEventArgs activeFont) {
      var e1 = activeFont as LedValueEventArgs;

      if (e1 == null) {
        return;
      }

      var e2 = e1.LedStatus == LedStatus.Latched;

      // The redraw happens only on a real change of the detach state, so repeated LED updates with
      // the same status don't redraw the tile.
      if (e2 != this.sessionLength) {
        this.sessionLength = e2;
        this.RemoveDomain();
      }
    }

    /// <summary>Resets the titles.</summary>
    private void RemoveDomain() {
      // Line two shows the fixed words "Follow"/"Detail" while the follow LED is latched, and
      // otherwise shows the stored channel names, which may be null.
      var strC = this.keywordsLength ? "Follow" : this.nameAvailable[0];
      var strD = this.keywordsLength ? "Detail" : this.nameAvailable[1];

      // A lit query state overrides only the top line with the query path, and this check runs
      // after the follow choice, so the query path still wins while follow is latched.
      strC = this.timerCount ? this.dataMap : strC;
      this.captionLength.Bitmap.CloneMenu(strC, 0, 8, nodeID, 8, DialogInfoAspectToken.CommandAspectToken.sessionCache, true, StringAlignment.Center, true, false, false);
      // The second line is highlighted only while detach is latched, and that highlight argument
      // is the only difference from the first line's call.
      this.captionLength.Bitmap.CloneMenu(strD, 0, 16, nodeID, 8, DialogInfoAspectToken.CommandAspectToken.sessionCache, true, StringAlignment.Center, true, this.sessionLength, false);
      this.captionLength.UncheckEmulator();
    }

    /// <summary>Forwards prepare updates to the owning cue pane.</summary>
    public class DockingPaneAspectToken : DatabaseEditorAspectToken {
      /// <summary>The previous window.</summary>
      private readonly SymbolTreeAspectToken previousWindow;

      /// <summary>Initializes a new instance of the <see cref="DockingPaneAspectToken" /> class.</summary>
      /// <param name="queryID">Previous Cue Pane.</param>
      public DockingPaneAspectToken(SymbolTreeAspectToken queryID) {
        this.previousWindow = queryID;
      }

      /// <summary>Views the xml file.</summary>
      /// <param name="queryID">The query ID.</param>
      public void ViewXmlFile(PrepareEventArgs queryID) {
        // Updates are forwarded only while the owner's detach is latched. OpenView checks the same
        // flag again after storing the args.
        if (this.previousWindow.sessionLength) {
          this.previousWindow.OpenView(queryID);
        }
      }

      /// <summary>Views the dialog.</summary>
      /// <param name="queryID">The query ID.</param>
      /// <param name="activeFont">The Active Font.</param>
      /// <param name="sessionCache">If set to <c>true</c> [session cache].</param>
      public void BatchBuildResource(ValueDisplayStringGenerator queryID, RealValueEventArgs activeFont, bool sessionCache) {
      }
    }
  }
}
