/*
 * Extends PriroraButton with a bindable boolean IsAlert dependency property that defaults to false
 * and is read and written through the IsAlert wrapper.
 */
using System.Windows;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.DanteStageboxGUI
{
  public class ScrollerView : PriroraButton
  {
    #region Dependency Properties

    public static readonly DependencyProperty IsAlertProperty = DependencyProperty.Register( "IsAlert",
      typeof(bool), 
      typeof(ScrollerView ), 
      new PropertyMetadata( false ) );

    public bool IsAlert
    {
      get => (bool)GetValue( IsAlertProperty ); 
      set => SetValue( IsAlertProperty, value );
    }

    #endregion
  }
}
