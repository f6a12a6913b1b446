/*
 * ActivityInfo is a user control that exposes two bindable settings: IsInfoTextHidden, which
 * defaults to false, and FreqLabelFontSize, which defaults to 10. Both are plain dependency
 * properties with no change callbacks, so any effect they have comes from bindings in the
 * control's markup.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.NetworkTypes;
using PRIRORA.GUIFramework.Assigner;

namespace FrontPanel.Shared
{
  public partial class ActivityInfo : UserControl
  {
    public ActivityInfo()
    {
      InitializeComponent();
    }

    public static readonly DependencyProperty IsInfoTextHiddenProperty = DependencyProperty.Register("IsInfoTextHidden", typeof(bool), typeof(ActivityInfo), new PropertyMetadata(false));
    public bool IsInfoTextHidden
    {
      get { return (bool)GetValue(IsInfoTextHiddenProperty); }
      set { SetValue(IsInfoTextHiddenProperty, value); }
    }

    /// <summary>
    /// The default of 10 is a double literal, matching the property type that WPF checks when the
    /// property is registered.
    /// </summary>
    public static readonly DependencyProperty FreqLabelFontSizeProperty = DependencyProperty.Register("FreqLabelFontSize", typeof(double), typeof(ActivityInfo), new PropertyMetadata(10d));
    public double FreqLabelFontSize
    {
      get { return (double)GetValue(FreqLabelFontSizeProperty); }
      set { SetValue(FreqLabelFontSizeProperty, value); }
    }
  }
}
