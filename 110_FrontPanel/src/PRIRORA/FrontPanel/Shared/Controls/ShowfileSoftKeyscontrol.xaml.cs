/*
 * Sets up console soft keys for saving the current showfile and for saving it under a new name.
 * Outside design mode, the constructor creates assigner functions whose callbacks queue work on
 * the application dispatcher. Save calls the view model's save method. Save As opens a centred
 * virtual keyboard on the name text box, filled in with the view model's default file name and
 * title.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;
using System.Windows;
using System.ComponentModel;

namespace PRIRORA.FrontPanel.Shared.Controls
{
  public partial class ShowfileSoftKeysControl
  {
    public ShowfileSoftKeysControl()
    {
      InitializeComponent();

      // Registration is skipped in the designer, so the design view creates no assigner functions.
      if (!DesignerProperties.GetIsInDesignMode(this))
      {
        RegisterAssignerFunctions();
      }
    }

    private void RegisterAssignerFunctions()
    {
      new EventTriggerSwitchAssignerFunction(
        "ShowfileSaveAs",
        AssignerRegularity.PerConsole,
        0,
        0,
        new[] { "SvAs", "Showfile Save As"},
        OnShowfileSaveAs,
        pressedLedStatus: LedStatus.On);

      new EventTriggerSwitchAssignerFunction(
        "ShowfileSave",
        AssignerRegularity.PerConsole,
        0,
        0,
        new[] { "Save", "Showfile Save"},
        OnShowfileSave,
        pressedLedStatus: LedStatus.On);

      // The press-and-hold save switch is created only when there is no separate setup menu.
      if (!Options.Options.HasSeparateSetupMenu)
      {
        new PressHoldSwitch(
          "ShowfileSave",
          AssignerRegularity.PerConsole,
          0,
          0,
          AssignerFunctionLocation.Here,
         "ShowfileSaveSwitch");
      }

    }

    private void OnShowfileSave()
    {
      // BeginInvoke queues the save on the UI thread and returns at once.
      Application.Current.Dispatcher.BeginInvoke(new System.Action(SaveShow));
    }

    private void OnShowfileSaveAs()
    {
      Application.Current.Dispatcher.BeginInvoke(new System.Action(ShowSaveAsKeyboard));
    }

    private void SaveShow()
    {
      (DataContext as PRIRORA.ViewModel.ShowfilesViewModel)?.SaveCurrentShow();
    }

    private void ShowSaveAsKeyboard()
    {
      string Title = "";
      string Text = "";

      // If the DataContext is not a ShowfilesViewModel, the keyboard still opens, but without the
      // model's title or default name.
      if (DataContext is PRIRORA.ViewModel.ShowfilesViewModel model)
      {
        Title = model.LoadSaveButtons.SaveAsKeyboardTitle;
        Text = model.LoadSaveButtons.DefaultSaveAsFileName;
      }

      VirtualKeyboard.KeyboardWindow.ShowKeyboard(nameTextBox, Text,
        VirtualKeyboard.KeyboardWindow.VirtualKeyboardPositioningMode.Center, Title);
    }
  }
}
