/*
 * Relays dialog display and hide requests to DialogStatusChange subscribers: a new DisplayData
 * built from the input on display, null on hide. ResponseCallback subscriptions are ignored.
 */
using System;
using PRIRORA.ModalDialogLib;

namespace OverviewScreen
{
	class EditorFactoryBuilderType : IModalDialogDisplay
	{
		public event DialogStatusChangeEventHandler DialogStatusChange;
		event EventHandler<DialogResponseDataEventArgs> IModalDialogDisplay.ResponseCallback { add { } remove { } }

		public void Display(DisplayData displayData)
		{
			DialogStatusChange?.Invoke(new DisplayData(displayData));
		}
		public void Hide()
		{
			DialogStatusChange?.Invoke(null);
		}
	}
}
