/*
 * Keeps the showfile manager's commands in step with its file browser: changes to the browser's
 * edit mode or templates mode switch load/save commands, template commands and notes editing on or
 * off.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.FileBrowser;
using PRIRORA.ViewModel;

namespace PRIRORA.FrontPanel.Data
{
  public class LiveShowfileManagerViewModel : ShowfilesViewModel
  {
    public LiveShowfileManagerViewModel()
    {
      ((DualPaneFileBrowserViewModel)this.FileBrowser).EditModeEnabledChangeHandler += OnEditModeChanged;
      this.FileBrowser.Templates.LoadTemplatesModeActiveChanged += OnTemplatesModeChanged;
    }

    void OnTemplatesModeChanged(object sender, EventArgs e)
    {
      this.LoadSaveButtons.SetSaveCommandsAllowed(this.FileBrowser.Templates.NoTemplatesModeActive);
      this.Notes.SetEditDisabled(!this.FileBrowser.Templates.NoTemplatesModeActive);
    }

    void OnEditModeChanged(bool editenabled)
    {
      // While edit mode is on, every load/save and template command stays locked out until edit
      // mode ends.
      this.LoadSaveButtons.SetAnyCommandsAllowed(!editenabled);
      this.FileBrowser.Templates.SetAnyTemplatesModeCommandsAllowed(!editenabled);
    }
  }
}
