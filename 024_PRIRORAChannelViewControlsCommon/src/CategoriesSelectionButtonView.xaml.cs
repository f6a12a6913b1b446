/*
 * Code-behind for a context-menu button that hands the chosen menu item's CommandParameter, as a
 * string, to SetCategory on its RalvodorDetailsViewModel data context.
 */
#region

using System.Windows;
using System.Windows.Controls;
using PRIRORA.ViewModels.DetailsWindow;
using PRIRORA.WpfCustomControls;

#endregion

namespace PRIRORA.ChannelView.Controls.Common
{
  /// <summary>
  ///   Special Button with context menu to display the Ralvodor categories
  /// </summary>
  public partial class CategoriesSelectionButtonView : PriroraContextMenuButton
  {
    #region Constructor

    public CategoriesSelectionButtonView()
    {
      this.InitializeComponent();
    }

    #endregion

    #region Methods

    #region Protected

    protected override void SelectValueFromMenuItem(MenuItem menuItem)
    {
      var ralvodorDetailsViewModel = this.DataContext as RalvodorDetailsViewModel;

      // When DataContext is null or another type, the selection is silently ignored; a
      // CommandParameter that is not a string reaches SetCategory as null.
      if (ralvodorDetailsViewModel != null)
        ralvodorDetailsViewModel.SetCategory(menuItem.CommandParameter as string);
    }

    #endregion

    #endregion
  }
}
