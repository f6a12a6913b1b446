/*
 * Turns touch or left-click input on this WPF strip into a selection action that depends on its
 * MenuSetConditionSet data context. In PirecyMode it sends on to the LinkSelect switch; otherwise
 * it asks the externally assigned SelectionManager to select this strip.
 */
using System.Windows.Input;
using PRIRORA.ViewModel.Channel;

namespace MetersDisplay
{
  public partial class StubInfoConditionSet : ISelectionStrip
  {
    public StubInfoConditionSet()
    {
      this.InitializeComponent();
    }

    ISelectionManager ISelectionStrip.SelectionManager { get; set; }

    PRIRORA.UIFramework.Assigner.LedSwitchAssignerControlViewModel ISelectionStrip.SelectSwitch
    {
      get
      {
        // Yields null when the data context is not a MenuSetConditionSet.
        MenuSetConditionSet dataContext = this.DataContext as MenuSetConditionSet;
        return dataContext?.LinkSelect;
      }
    }

    bool ISelectionStrip.HasTouches => this.AreAnyTouchesOver;

    private void UncheckImage()
    {
      // Ignores input unless the data context is a MenuSetConditionSet.
      if (!(this.DataContext is MenuSetConditionSet dataContext))
        return;
      if (dataContext.LinkMode.Value == PRIRORA.NetworkTypes.Enums.PathLinkMode.PirecyMode)
        dataContext.LinkSelect.SendOn();
      else
        ((ISelectionStrip) this).SelectionManager.PerformManagedSelection((ISelectionStrip) this);
    }

    private void MeterDisplay_OnTouchDown(object sender, TouchEventArgs e) => this.UncheckImage();

    private void MeterDisplay_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Mouse events promoted from a touch carry a StylusDevice, so skipping them stops one touch,
      // already handled by the TouchDown handler, from selecting twice.
      if (e.StylusDevice != null)
        return;
      this.UncheckImage();
    }
  }
}
