using System;

namespace PRIRORA.ModalDialogLib
{
  /// <summary>
  /// Defines a Dialog Client
  /// </summary>
  public interface QueueEditorServerLayout
  {
    /// <summary>
    /// Raised when the user answers this dialog so the manager can relay the response.
    /// </summary>
    event EventHandler<ImageFactoryServerLayout> ResponseCallback;
    /// <summary>
    /// Called by Dialog Manager to update this dialog's data
    /// </summary>
    /// <param name="data">The data.</param>
    void UpdateDialog(PaneDictionaryServerLayout data);
    /// <summary>
    /// Called by the Dialog Manager to open this dialog
    /// </summary>
    /// <returns>System.Nullable&lt;bool&gt;.</returns>
    System.Nullable<bool> OpenDialog();
    /// <summary>
    /// Called by Dialog Manager to close this dialog
    /// </summary>
    void CloseDialog();
  }

  public interface VectorManagerServerLayout
  {
    /// <summary>
    /// Raised with the display data after initialization.
    /// </summary>
    event SolutionTableServerLayout filterInitialized;
    event EventHandler<ImageFactoryServerLayout> timerInstance;
    void DisableWindow(PaneDictionaryServerLayout nextPropStore);
    void ExitActivator();
  }

  public delegate void SolutionTableServerLayout(PaneDictionaryServerLayout displayData);
}
