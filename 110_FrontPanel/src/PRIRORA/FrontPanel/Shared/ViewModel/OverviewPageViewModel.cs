using System.Windows.Input;

namespace PRIRORA.FrontPanel.Shared.ViewModel
{
	/// <summary>
	/// One page button of the overview navigation: its text, the paging value it selects, whether
	/// it is shown, may be selected and is the current page, and the command that selects it. A
	/// padding button has no text, no value and no command.
	/// </summary>
	public class OverviewPageViewModel
	{
		public OverviewPageViewModel(string content, int value, bool isVisible, bool isSelectable, bool isSelected,
			ICommand selectCommand)
		{
			Content = content;
			Value = value;
			IsVisible = isVisible;
			IsSelectable = isSelectable;
			IsSelected = isSelected;
			SelectCommand = selectCommand;
		}

		public string Content { get; }

		public int Value { get; }

		public bool IsVisible { get; }

		public bool IsSelectable { get; }

		public bool IsSelected { get; }

		public ICommand SelectCommand { get; }
	}
}
