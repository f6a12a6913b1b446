using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;

namespace MetersDisplay
{
	/// <summary>
	/// Connected <see cref="Assigner"/> of the meters display.
	/// </summary>
	public class BitmapResolverGroupAttribute : ConnectedAssigner
	{
		#region Callbacks
		/// <summary>
		/// Forwards a message to the status bar.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="e">Additional information describing the event.</param>
		private static void OnStatusMessage(object sender, MsgEventArgs e)
		{
			// Relays each status message unchanged to the status bar.
			StatusBar.SendMessage(e);
		}
		#endregion // Callbacks
	}
}
