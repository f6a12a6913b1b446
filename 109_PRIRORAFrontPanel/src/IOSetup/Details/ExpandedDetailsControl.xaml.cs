/*
 * Clears the focused item whenever the data context changes, so a focus chosen while one object
 * was bound does not carry over to the next object bound to these expanded details.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
  /// <summary>
  /// Interaction logic for ExpandedDetailsControl.xaml
  /// </summary>
  public partial class ExpandedDetailsControl : PRIRORA.WpfCustomControls.FocusedContextControl
  {
    public ExpandedDetailsControl()
    {
      InitializeComponent();

      DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
    {
      FocusedDataContext = null;
    }
  }
}
