/*
 * Relays modal dialogs instead of drawing them. Display raises DialogStatusChange with a copy
 * built from the given DisplayData, and Hide raises it with null whatever id is passed.
 */
using System;
using PRIRORA.ModalDialogLib;

namespace OverviewScreen
{
	internal class ToolboxEditorActivityService : IModalDialogDisplay
	{
		public event DialogStatusChangeEventHandler DialogStatusChange;
		/// <summary>
		/// Add and remove are empty, so subscribers are dropped and this event never fires.
		/// </summary>
		event EventHandler<DialogResponseDataEventArgs> IModalDialogDisplay.ResponseCallback { add { } remove { } }

		public void Display(DisplayData displayData)
		{
			if(DialogStatusChange != null)
				DialogStatusChange(new DisplayData(displayData));
		}

		public void Hide(Guid id)
		{
			if(DialogStatusChange != null)
				DialogStatusChange(null);
		}
	}
}
