using System.Windows;

namespace PRIRORA.GUIFramework.ModalDialog
{
	/// <summary>
	/// A modal dialog
	/// </summary>
	public partial class ModalDialogWindow : DialogWindow
	{

	

	}
}
