/*
 * Declares an interface with a plain EventHandler event and operations taking file sites, option
 * and toolbar-manager enum values, stream services, action invokers and a
 * BitmapEditorRegistryTree.
 */
namespace PRIRORA.GenericFunctionLib
{
  using System;

  using PRIRORA.AssignerLib;
  using PRIRORA.GenericFunctionLib;
  using PRIRORA.NetworkTypes;

  public interface ContextListRegistryTree
  {
    #region General

    event EventHandler lastOptions;

    void DisableOutline();

    void UnregisterLine();

    void ToggleStub();

    void GenerateDrive(
      FileSiteRegistryTree fileSite,
      OptionsCollectionRegistryTree option,
      StreamServiceRegistryTree streamService);

    void DisposeConfig(int index);

    void InsertNetwork();

    void FreeDrive(double value);

    void ChangeCommand(BitmapEditorRegistryTree bitmapEditor, ActionInvokerRegistryTree actionInvoker);

    /// <summary>
    /// flag is passed by ref, so an implementation can change the caller's bool; the call also
    /// takes a ReferenceAttributeRegistryTree enum value.
    /// </summary>
    void SaveDockingPane(ref bool flag, StreamServiceRegistryTree streamService, ReferenceAttributeRegistryTree attribute);

    void DisableProject(StreamServiceRegistryTree streamService, ToolbarManagerRegistryTree toolbarManager, ActionInvokerRegistryTree actionInvoker);

    #endregion
  }
}
