using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared.ApplicationViewController
{
	/// <summary>
	/// Application to bring to front
	/// </summary>
	public class ApplicationViewSelectionEventArgs : EventArgs
	{
		/// <summary>
		/// False means an open window is only activated and not shown again.
		/// </summary>
		private bool show;
		/// <summary>
		/// Screen to show or bring to the foreground.
		/// </summary>
		private ScreenID screenId;

		/// <summary>
		/// Ctor
		/// </summary>
		public ApplicationViewSelectionEventArgs()
		{
		}

		/// <summary>
		/// should the window be shown, or just activated if already open.
		/// </summary>
		public bool Show
		{
			get
			{
				return show;
			}
			set
			{
				show = value;
			}
		}

		/// <summary>
		/// The screen id to show (or bring to the foreground)
		/// </summary>
		public ScreenID ScreenId
		{
			get
			{
				return screenId;
			}
			set
			{
				screenId = value;
			}
		}
	}
}
