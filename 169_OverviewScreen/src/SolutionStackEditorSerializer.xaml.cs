/*
 * Code-behind for a channel bar that acts as a selection strip and selects itself on keyboard
 * focus, touch-down, or a left mouse press that did not come from a stylus. How it selects depends
 * on the main window's link mode: when it is Off, the bar's own select control sends on; otherwise
 * selection goes to the selection manager assigned through the interface property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.ViewModel.Channel;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Base;

namespace OverviewScreen
{
  /// <summary>
  /// Interaction logic for OverviewChannelBar.xaml
  /// </summary>
  public partial class OverviewChannelBar : ISelectionStrip
  {
    #region Fields

    /// <summary>
    /// Set only through ISelectionStrip.SelectionManager, and UncheckReference uses it whenever
    /// link mode is not Off, so it must be assigned before then.
    /// </summary>
    private ISelectionManager m_selectionManager;

    #endregion

    public OverviewChannelBar()
    {
      InitializeComponent();
    }

    ISelectionManager ISelectionStrip.SelectionManager
    {
      get { return m_selectionManager; }
      set { m_selectionManager = value; }
    }

    LedSwitchAssignerControlViewModel ISelectionStrip.SelectSwitch => (DataContext as OverviewChannelBarViewModel)?.GlobalStripControlsSelectSwitch;

    bool ISelectionStrip.HasTouches => AreAnyTouchesOver;

    private void UncheckReference()
    {
      // The cast below depends on the main window's DataContext being the overview screen view
      // model.
      PriroraAssert.Assert(Application.Current.MainWindow?.DataContext is OverviewScreenViewModel);
      if (((OverviewScreenViewModel)Application.Current.MainWindow.DataContext).OverviewScreenControlsLinkMode.Value == PathLinkMode.Off)
      {
        (DataContext as OverviewChannelBarViewModel)?.OverviewBarSelect.SendOn();
      }
      else
      {
        ((ISelectionStrip)this).SelectionManager.PerformManagedSelection((ISelectionStrip)this);
      }
    }

    private void OverviewChannelBar_OnGotFocus(object sender, RoutedEventArgs e)
    {
      UncheckReference();
    }

    private void OverviewChannelBar_OnPreviewTouchDown(object sender, TouchEventArgs e)
    {
      UncheckReference();
    }

    private void OverviewChannelBar_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // WPF promotes touch and stylus input to mouse events that carry a StylusDevice, and the
      // preview touch-down handler has already selected for those.
      if (e.StylusDevice != null)
        return;

      UncheckReference();
    }
  }
}
