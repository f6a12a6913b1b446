/*
 * Switches a user control's icon between its normal size and a 1.6 times larger size that fills
 * its box, driven by the ZoomMode property. The base sizes are read from application resources
 * once at construction, and resizing runs only when ZoomMode changes, so the icon keeps its XAML
 * size until then.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PRIRORA.FrontPanel.Shared.Controls
{
  public partial class InteropHatchingWithIcon : UserControl
  {
    /// <summary>
    /// Scales both base dimensions, so a 20-wide icon becomes 32 wide in zoom mode.
    /// </summary>
    private const double ZoomModeMultiplier = 1.6;
    public static readonly DependencyProperty IconMarginProperty = DependencyProperty.Register(
      "IconMargin", typeof(Thickness), typeof(InteropHatchingWithIcon), new PropertyMetadata(new Thickness(1, 1, 1, 1)));

    public static readonly DependencyProperty ZoomModeProperty = DependencyProperty.Register(
      "ZoomMode", typeof(bool), typeof(InteropHatchingWithIcon), new PropertyMetadata(false, (d, e) => ((InteropHatchingWithIcon)d).UpdateIconSize()));

    private readonly double? iconWidth;

    private readonly double? iconHeight;

    public InteropHatchingWithIcon()
    {
      InitializeComponent();
      // Either lookup yields null when the resource is absent or not a double, which turns
      // resizing off entirely.
      iconHeight = Application.Current.TryFindResource("StatusBar.IconHeight") as double?;
      iconWidth = Application.Current.TryFindResource("StatusBar.IconWidth") as double?;
    }

    public Thickness IconMargin
    {
      get => (Thickness)GetValue(IconMarginProperty);
      set => SetValue(IconMarginProperty, value);
    }

    public bool ZoomMode
    {
      get => (bool)GetValue(ZoomModeProperty);
      set => SetValue(ZoomModeProperty, value);
    }

    private void UpdateIconSize()
    {
      if (!iconHeight.HasValue || !iconWidth.HasValue)
      {
        return;
      }

      // UniformToFill lets the image scale up into the enlarged box, while None keeps it at its
      // natural size.
      Icon.Stretch = ZoomMode ? Stretch.UniformToFill : Stretch.None;
      Icon.Width = ZoomMode ? iconWidth.Value * ZoomModeMultiplier : iconWidth.Value;
      Icon.Height = ZoomMode ? iconHeight.Value * ZoomModeMultiplier : iconHeight.Value;
    }
  }
}
