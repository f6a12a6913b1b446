/*
 * Popout window that hides itself when the user presses or touches the details or effect details
 * windows, or when the details window's visibility changes. Each time its own visibility changes,
 * it attaches handlers to whichever of those application windows now exist, and a flag per window
 * keeps each attachment to one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PRIRORA.FrontPanel
{
  public class PopoutWindow : WpfCustomControls.PopoutWindow
  {
    public PopoutWindow()
    {
      IsVisibleChanged += PopoutWindow_IsVisibleChanged;
    }

    /// <summary>
    /// A flag stays true until its window is found non-null, so the attachment is retried on later
    /// visibility changes.
    /// </summary>
    private bool m_firstDetailsShow = true;
    private bool m_firstEffectsShow = true;

    void PopoutWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (m_firstDetailsShow && App.DetailsWindow != null)
      {
        m_firstDetailsShow = false;
        App.DetailsWindow.IsVisibleChanged += DetailsWindow_IsVisibleChanged;
        App.DetailsWindow.PreviewMouseDown += ExternalWindow_PreviewMouseDown;
        App.DetailsWindow.PreviewTouchDown += ExternalWindow_PreviewTouchDown;
      }

      if (m_firstEffectsShow && App.EffectDetails != null)
      {
        m_firstEffectsShow = false;
        App.EffectDetails.PreviewMouseDown += ExternalWindow_PreviewMouseDown;
        App.EffectDetails.PreviewTouchDown += ExternalWindow_PreviewTouchDown;
      }
    }


    void ExternalWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      HideFromDetails();
    }

    void ExternalWindow_PreviewTouchDown(object sender, TouchEventArgs e)
    {
      HideFromDetails();
    }

    void DetailsWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      HideFromDetails();
    }

    private void HideFromDetails()
    {
      // The popout hides only while both the details window and the popout are visible, so a press
      // in the effect details window does nothing unless the details window is showing.
      if (App.DetailsWindow != null && App.DetailsWindow.IsVisible && IsVisible)
      {
        Visibility = Visibility.Hidden;
      }
    }
  }
}
