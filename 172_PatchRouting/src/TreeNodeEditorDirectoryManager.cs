namespace PatchRouting {

  using System;
  using PRIRORA.AssignerLib;
  using PRIRORA.NetworkTypes;
  using PRIRORA.TalbeVik.Platform.FileSystem;
  using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;

  /// <summary>
  /// Implements an onscreen file browser.
  /// </summary>
  internal class TreeNodeEditorDirectoryManager : AssignerFunction, IFileBrowserDisplayHandler {
    /// <summary>
    /// The memory editor.
    /// </summary>
    private readonly LineCollectionDirectoryManager memoryEditor;

    /// <summary>
    /// Initializes a new instance of the TreeNodeEditorDirectoryManager class.
    /// </summary>
    /// <param name="name">The name of the function.</param>
    /// <param name="regularity">The regularity of the assigner.</param>
    /// <param name="portNumber">The port number.</param>
    /// <param name="hostId">The host ID.</param>
    /// <param name="displayData">The display data.</param>
    /// <param name="inputValidity">The input validity.</param>
    /// <param name="outputValidity">The output validity.</param>
    /// <param name="displayUnits">The display units.</param>
    /// <param name="ledColourType">The LED color type.</param>
    /// <param name="autoLoad">Indicates whether to load automatically.</param>
    public TreeNodeEditorDirectoryManager(string name, AssignerRegularity regularity, int portNumber, int hostId,
        ValueEventArgs displayData = null, InputValidity inputValidity = InputValidity.InputValid,
        OutputValidity outputValidity = OutputValidity.OutputValid, DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown,
        LedColourType ledColourType = LedColourType.Black, bool autoLoad = true)
      : base(name, regularity, portNumber, hostId, DisplayAs.Browser, displayData, inputValidity, outputValidity,
          displayUnits, ledColourType, autoLoad) {
      // The third argument is passed as true, and the browser is filled once straight away so the
      // display has contents before any show file event arrives.
      this.memoryEditor = new LineCollectionDirectoryManager(this, new MemoryEditorDirectoryManager(), true);
      this.memoryEditor.UpdateBrowser();

      // The show file listener is registered only after the memory editor exists, because its
      // handler calls into the memory editor.
      this.DisableXmlFile();
    }

    /// <summary>
    /// Handles the input event.
    /// </summary>
    /// <param name="e">The input event arguments.</param>
    protected override void Input(ValueEventArgs e) {
      this.memoryEditor.InputFromDisplay(e);
    }

    /// <summary>
    /// Sends browse data to the display handler.
    /// </summary>
    /// <param name="guiData">The data to be sent.</param>
    public void SendBrowseData(ValueEventArgs guiData) {
      this.SendToDisplays(guiData);
    }

    /// <summary>
    /// Reports an error message.
    /// </summary>
    /// <param name="errorStr">The error message to be reported.</param>
    public void ReportError(string errorStr) {
      this.AllSendMessage(new ErrorMsgEventArgs(errorStr, MsgAssignerArgs.StatusMessageDuration.Short));
    }

    /// <summary>
    /// Listens for showfile command details.
    /// </summary>
    private void DisableXmlFile() {
      AutoEventAssignerControl controller = new AutoEventAssignerControl(
          "PatchRoutingShowfileCommandStatusListener", AssignerRegularity.OnStream, 0, 0);

      // The handler is attached before the controller is assigned, so a change delivered during
      // assignment is not missed.
      controller.DisplayChanged += this.ConnectAspect;
      Assigner.TheAssigner.AssignByName(
          controller, "ShowfileCommandDetails", AssignerRegularity.OnChange, 0, 0, AssignerFunctionLocation.Private);
    }

    /// <summary>
    /// Refreshes the browser when the showfile has been updated.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The command details.</param>
    private void ConnectAspect(object sender, EventArgs e) {
      // All other command types and argument types are ignored; only a show file update causes the
      // store to be refreshed.
      if (e is CommandDetailsValueEventArgs details && details.CmdType == CommandType.ShowfileUpdated) {
        this.memoryEditor.UpdateStore();
      }
    }

    /// <summary>
    /// Creates the display names for the browser items.
    /// </summary>
    public class MemoryEditorDirectoryManager : DisplayNameCreator {
      /// <summary>
      /// Creates the display name for the given item.
      /// </summary>
      /// <param name="di">The item to create the display name for.</param>
      public override void MakeDisplayName(DirItem di) {
        // The name is split at the last dot, so "a.b.csv" keeps "a.b" as the name; if no dot is
        // present, the index passed is -1.
        this.SetNameAndExtension(di, di.ItemName.LastIndexOf('.'));
        // Directories show their raw item name, while files show the display name from their
        // metadata.
        di.UIName = di.IsDirectoryType ? di.ItemName : di.ItemMetaData.DisplayName;
      }
    }
  }

}
