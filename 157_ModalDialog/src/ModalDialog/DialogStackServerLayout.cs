using System;
using System.Collections.Generic;
using System.Threading;

namespace PRIRORA.ModalDialogLib
{
  /// <summary>
  /// Represents a single Modal Dialog
  /// </summary>
  public class DialogStackServerLayout
  {
    /// <summary>
    /// AutoResetEvent wakes one waiter per response and then resets, so a second CleanAddin call
    /// blocks until another response arrives.
    /// </summary>
    readonly AutoResetEvent DialogResponseReceivedEvent = new AutoResetEvent(false);

    /// <summary>
    /// Gets or sets the type of the modal dialog.
    /// </summary>
    public PRIRORA.ModalDialogLib.DialogType DialogType { get; set; }
    /// <summary>
    /// Gets or sets the dialog identifier.
    /// </summary>
    /// <value>The dialog identifier.</value>
    public Guid DialogId { get; set; }
    /// <summary>
    /// Gets or sets the display targets.
    /// </summary>
    public PRIRORA.ModalDialogLib.NetworkDisplayScope DialogDisplayScope { get; set; }
    /// <summary>
    /// Gets or sets the dialog display target.
    /// </summary>
    public PRIRORA.ModalDialogLib.AppDisplayScope DialogDisplayTarget { get; set; }
    /// <summary>
    /// Gets or sets the type of the button.
    /// </summary>
    public PRIRORA.ModalDialogLib.UserPromptButtonType ButtonType { get; set; }
    /// <summary>
    /// Gets or sets the button display targets.
    /// </summary>
    public PRIRORA.ModalDialogLib.NetworkDisplayScope ButtonDisplayScope { get; set; }
    /// <summary>
    /// Gets the MAC address list.
    /// </summary>
    public List<String> MacAddressList { get; private set; }
    /// <summary>
    /// Gets or sets the title text.
    /// </summary>
    /// <value>The title text.</value>
    public string TitleText { get; set; }
    /// <summary>
    /// Gets or sets the body text.
    /// </summary>
    /// <value>The body text.</value>
    public string BodyText { get; set; }
    /// <summary>
    /// Gets or sets the progress as a percentage [0-100][-1] - use -1 for 'unknown/indeterminate' progress
    /// </summary>
    public float Progress { get; set; }
    /// <summary>
    /// Gets or sets the on response received.
    /// </summary>
    public TextFileDictionaryServerLayout OnResponseReceived{ get; set; }
    /// <summary>
    /// Gets the response data.
    /// </summary>
    public PRIRORA.ModalDialogLib.DialogResponseData Response { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="DialogStackServerLayout"/> class.
    /// </summary>
    /// <param name="dialogType">Type of the dialog.</param>
    /// <param name="titleText">The title text.</param>
    /// <param name="bodyText">The body text.</param>
    public DialogStackServerLayout(PRIRORA.ModalDialogLib.DialogType dialogType, string titleText, string bodyText)
    {
      // Dialog and button scopes both default to the top-most client, and the dialog targets all
      // application displays.
      SortReference(dialogType, titleText, bodyText);
      DialogDisplayTarget = PRIRORA.ModalDialogLib.AppDisplayScope.All;
      DialogDisplayScope = ButtonDisplayScope =  PRIRORA.ModalDialogLib.NetworkDisplayScope.TopMostClient;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DialogStackServerLayout"/> class.
    /// </summary>
    /// <param name="dialogType">Type of the dialog.</param>
    /// <param name="titleText">The title text.</param>
    /// <param name="bodyText">The body text.</param>
    /// <param name="displayTargets">The display targets.</param>
    /// <param name="appDisplayTarget">The application display target.</param>
    public DialogStackServerLayout(PRIRORA.ModalDialogLib.DialogType dialogType, string titleText, string bodyText, 
      PRIRORA.ModalDialogLib.NetworkDisplayScope displayTargets, PRIRORA.ModalDialogLib.AppDisplayScope appDisplayTarget)
    {
      // The button scope follows the dialog scope here; set ButtonDisplayScope afterwards to show
      // buttons on fewer clients.
      SortReference(dialogType, titleText, bodyText);
      DialogDisplayScope = ButtonDisplayScope = displayTargets;
      DialogDisplayTarget = appDisplayTarget;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DialogStackServerLayout"/> class.
    /// </summary>
    /// <param name="dialogType">Type of the dialog.</param>
    /// <param name="titleText">The title text.</param>
    /// <param name="bodyText">The body text.</param>
    /// <param name="macAddresses">The MAC addresses.</param>
    public DialogStackServerLayout(PRIRORA.ModalDialogLib.DialogType dialogType, string titleText, string bodyText, List<string> macAddresses)
      : this(dialogType, titleText, bodyText)
    {
      // The chained constructor already ran SortReference; this second call resets the same
      // fields and leaves AttachNode subscribed to OnResponseReceived only once.
      SortReference(dialogType, titleText, bodyText);
      DialogDisplayTarget = PRIRORA.ModalDialogLib.AppDisplayScope.All;
      DialogDisplayScope = ButtonDisplayScope =  PRIRORA.ModalDialogLib.NetworkDisplayScope.MacAddressListedClients;
      // The list is stored by reference, so later changes by the caller alter the targeted
      // clients.
      MacAddressList = macAddresses;
    }

    private void SortReference(PRIRORA.ModalDialogLib.DialogType dialogType, string titleText, string bodyText)
    {
      // The identifier stays empty until the caller assigns DialogId.
      DialogId = Guid.Empty;
      DialogType = dialogType;
      // Only UserPrompt dialogs get a default Ok button; every other type starts with no buttons.
      ButtonType = dialogType == PRIRORA.ModalDialogLib.DialogType.UserPrompt ? PRIRORA.ModalDialogLib.UserPromptButtonType.Ok : PRIRORA.ModalDialogLib.UserPromptButtonType.None;
      TitleText = titleText;
      BodyText = bodyText;

      // A placeholder response, so Response is never null before a real one arrives.
      Response = new PRIRORA.ModalDialogLib.DialogResponseData(Guid.Empty, PRIRORA.ModalDialogLib.ResponseType.None, "");

      // Invoking OnResponseReceived stores the response and releases any thread waiting in
      // CleanAddin.
      OnResponseReceived -= AttachNode;
      OnResponseReceived += AttachNode;
    }

    /// <summary>
    /// Used to wait for response data from the dialog
    /// </summary>
    /// <param name="timeout">[Optional][-1] timeout in miliseconds</param>
    /// <returns><see cref="T:System.True" /> if response received, <see cref="T:System.False"/> if timeout occurred - True if waiting indefinately and response recieving</returns>
    public bool CleanAddin(int timeout = -1)
    {
      // A timeout of -1 waits indefinitely; a response delivered before the call leaves the event
      // set, so this returns true at once.
      bool signaled = DialogResponseReceivedEvent.WaitOne(timeout);
      return signaled;
    }

    private void AttachNode(PRIRORA.ModalDialogLib.DialogResponseData responseData)
    {
      // Response is assigned before Set so a woken waiter reads the new data.
      Response = responseData;
      DialogResponseReceivedEvent.Set();
    }

    /// <summary>
    /// Converts to string.
    /// </summary>
    /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
    public override string ToString()
    {
      return string.Format("ID={0} type={1} Title={2}", DialogId, DialogType, TitleText);
    }
  }

}
