/*
 * Code-behind for a load and save button strip that opens the virtual keyboard for Save As and
 * exposes three Style dependency properties so a host can restyle the panel and its buttons. The
 * Save As click reads the keyboard title and the default file name from a LoadSaveButtonsViewModel
 * DataContext. If the DataContext is another type, it falls back to empty strings. It then shows
 * the keyboard attached to SaveAsTextBox, prefilled with that name.
 */
using System.Windows;
using System.Windows.Controls;
using JetBrains.Annotations;
using PRIRORA.UIFramework.FileBrowser;
using PRIRORA.VirtualKeyboard;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
	/// <summary>
    /// Interaction logic for LiveLoadSaveButtonsView.xaml
    /// </summary>
    public partial class LiveLoadSaveButtonsView
    {
	    public LiveLoadSaveButtonsView()
	    {
		    InitializeComponent();
	    }

	    private void SaveAsButton_OnClick(object sender, RoutedEventArgs e)
	    {
		    // The empty defaults let the keyboard still open, with no title or prefilled name,
		    // when the DataContext is not a LoadSaveButtonsViewModel.
		    string saveAsKeyboardTitle = "";
		    string currentFile = "";
		    if (DataContext is LoadSaveButtonsViewModel viewModel)
		    {
			    saveAsKeyboardTitle = viewModel.SaveAsKeyboardTitle;
				currentFile = viewModel.DefaultSaveAsFileName;
		    }
		    // The keyboard is attached to the text box; it keeps the case the user types in file names.
		    KeyboardWindow.ShowKeyboard(SaveAsTextBox, currentFile, positionMode: KeyboardWindow.VirtualKeyboardPositioningMode.AttachToControl, title:saveAsKeyboardTitle);
	    }

	    #region Settable Styles

	    /// <summary>
	    /// Each style property is registered with a null default Style, so it yields null until a
	    /// value is set or bound.
	    /// </summary>
	    public static readonly DependencyProperty PanelStyleProperty =
		    DependencyProperty.Register("PanelStyle", typeof(Style), typeof(LiveLoadSaveButtonsView), new PropertyMetadata(default(Style)));
	    /// <summary>
	    /// UsedImplicitly keeps analyzers from flagging this CLR wrapper, which may be reached only
	    /// through markup or bindings.
	    /// </summary>
	    [UsedImplicitly]
	    public Style PanelStyle
	    {
		    get => (Style)GetValue(PanelStyleProperty);
		    set => SetValue(PanelStyleProperty, value);
	    }

	    public static readonly DependencyProperty PriroraButtonStyleProperty =
		    DependencyProperty.Register("PriroraButtonStyle", typeof(Style), typeof(LiveLoadSaveButtonsView), new PropertyMetadata(default(Style)));
	    [UsedImplicitly]
	    public Style PriroraButtonStyle
	    {
		    get => (Style)GetValue(PriroraButtonStyleProperty);
		    set => SetValue(PriroraButtonStyleProperty, value);
	    }

	    public static readonly DependencyProperty HoldButtonStyleProperty =
		    DependencyProperty.Register("HoldButtonStyle", typeof(Style), typeof(LiveLoadSaveButtonsView), new PropertyMetadata(default(Style)));
	    [UsedImplicitly]
	    public Style HoldButtonStyle
	    {
		    get => (Style)GetValue(HoldButtonStyleProperty);
		    set => SetValue(HoldButtonStyleProperty, value);
	    }

	    #endregion
    }
}
