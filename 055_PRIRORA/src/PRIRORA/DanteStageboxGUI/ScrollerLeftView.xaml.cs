/*
 * Left scroller control exposing a bindable EndStopLeft flag, false by default. NetworkView sets
 * it true when the device list's horizontal offset is exactly zero.
 */
using System.Windows;

namespace PRIRORA.DanteStageboxGUI
{
  /// <summary>
  /// Interaction logic for ScrollerLeftView.xaml
  /// </summary>
  public partial class ScrollerLeftView
  {
    public ScrollerLeftView()
    {
      InitializeComponent ();
    }

    #region DependencyProperties

    public static readonly DependencyProperty EndStopLeftProperty = DependencyProperty.Register( "EndStopLeft", typeof(bool), typeof(ScrollerLeftView ),
      new PropertyMetadata( false ) );

    public bool EndStopLeft
    {
      get => (bool)this.GetValue( EndStopLeftProperty );
      set => this.SetValue( EndStopLeftProperty, value );
    }

    #endregion
  }
}
