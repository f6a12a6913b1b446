using System.Windows.Controls;

namespace MetersDisplay
{
	/// <summary>
	/// Visual presenter for a VM of type <see cref="QueueSiteGroupAttribute"/>
	/// </summary>
	public partial class MenuTokenGroupAttribute
	{
		public MenuTokenGroupAttribute()
		{
			// Builds the grid, border, scale and signal meter declared in the markup.
			this.InitializeComponent();
		}
	}
}
