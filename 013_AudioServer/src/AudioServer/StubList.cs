/*
 * An enum editor that chooses among the Input, PreFader and PostAll feed points, starting at the
 * value given. UpdateHardware remembers the last feed point it saw. It raises currentVariable on
 * the first call and whenever the value changes, so repeated updates with the same feed point
 * raise nothing.
 */
using System;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common;

namespace AudioServer
{
	internal class StubList : EditorManager<PathMainSoloFeedPoint>
	{
		/// <summary>
		/// Null until the first hardware update, which makes that first update always raise the
		/// event.
		/// </summary>
		private PathMainSoloFeedPoint? nextVersion;

		#region Private Fields

		private static readonly string[] nextUri = new [] { "Feed" };
		/// <summary>
		/// The only feed points offered by the editor, in this order.
		/// </summary>
		private static readonly PathMainSoloFeedPoint[] categoryPosition = new[] { PathMainSoloFeedPoint.Input, PathMainSoloFeedPoint.PreFader, PathMainSoloFeedPoint.PostAll };

		#endregion Private Fields

		#region Public Events

		public event EventHandler currentVariable;

		#endregion Public Events

		#region Public Constructors

		public StubList(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, PathMainSoloFeedPoint activeNames) : base(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, activeNames, false, categoryPosition)
		{
			nextVersion = null;
		}

		#endregion Public Constructors

		#region Private Methods

		private void CleanIcon()
		{
			EventHandler e = currentVariable;

			if (e != null)
			{
				e(this, EventArgs.Empty);
			}
		}

		#endregion Private Methods

		#region Protected Methods

		protected override void UpdateHardware()
		{
			// Example: a first update at PreFader raises the event, a second at PreFader does not,
			// and a change to PostAll raises it again.
			if (!nextVersion.HasValue || CurrentEnumValue.EnumValue != nextVersion)
			{
				// Stored before raising, so handlers that read the value see the new feed point.
				this.nextVersion = CurrentEnumValue.EnumValue;
				this.CleanIcon();
			}
		}

		#endregion Protected Methods
	}
}
