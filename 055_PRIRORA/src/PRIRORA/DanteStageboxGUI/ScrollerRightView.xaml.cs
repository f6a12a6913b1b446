/*
 * Right scroller control exposing a bindable EndStopRight flag, false by default. NetworkView sets
 * it true once the device list's horizontal offset reaches its scrollable width.
 */
using System.Windows;

namespace PRIRORA.DanteStageboxGUI
{
  /// <summary>
  /// Interaction logic for ScrollerRightView.xaml
  /// </summary>
  public partial class ScrollerRightView
  {
    public ScrollerRightView()
    {
      InitializeComponent ();
    }

    #region DependencyProperties

    public static readonly DependencyProperty EndStopRightProperty = DependencyProperty.Register( "EndStopRight", typeof(bool), typeof(ScrollerRightView ),
      new PropertyMetadata( false ) );

    public bool EndStopRight
    {
      get => (bool)this.GetValue( EndStopRightProperty );
      set => this.SetValue( EndStopRightProperty, value );
    }

    #endregion
  }
}
