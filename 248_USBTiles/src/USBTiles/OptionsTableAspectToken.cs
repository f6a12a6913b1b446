/*
 * Abstract base for value display tiles. ViewXmlFile keeps a copy of the latest distinct
 * preparation in activeReason, which subclasses can replay later, and then hands the call to
 * ProcessVector. BatchBuildResource ignores its flag and calls ViewDialog. DeleteToolbar picks the
 * longest text that fits a given box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
	/// <summary>
	/// A class to show an LED on a DataBankControl
	/// </summary>
	public abstract class OptionsTableAspectToken : ToolboxHelperAspectToken, DatabaseEditorAspectToken
	{
		#region Fields

		protected PrepareEventArgs activeReason;

		#endregion Fields

		#region Constructor
		protected OptionsTableAspectToken( string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, PaneCollectionAspectToken pathCache)
			: base( queryID, activeFont, sessionCache, uriHandle, pathCache)
		{
			// do nothing
		} // Constructor

		#endregion

		#region Public Methods

		public virtual void ViewXmlFile( PrepareEventArgs queryID )
		{
			// A new copy is made only when nothing is stored or the incoming arguments differ from
			// the stored ones.
			if ( ( activeReason == null ) || !activeReason.Equals( queryID ) )
			{
				activeReason = (PrepareEventArgs)queryID.Clone();
			}

			ProcessVector( queryID );
		} // ViewXmlFile

		public virtual void BatchBuildResource( ValueDisplayStringGenerator queryID, RealValueEventArgs activeFont, bool sessionCache )
		{
			ViewDialog( queryID, activeFont );
		} // BatchBuildResource

		#endregion Public Methods

		#region Protected Methods

		protected abstract void ProcessVector( PrepareEventArgs queryID );

		protected abstract void ViewDialog( ValueDisplayStringGenerator queryID, RealValueEventArgs activeFont );
		#endregion Protected Methods

		/// <summary>
		/// Tries candidates longest first and returns the first one CloneMenu accepts, or null when
		/// none fit or the list is null. The caller's list is emptied as it goes. Example: for
		/// "AB", "ABCD", "ABC" it tries "ABCD", then "ABC", then "AB", passing true for the
		/// last-candidate flag only on the final try.
		/// </summary>
		protected string DeleteToolbar( List<string> queryID, int activeFont, int sessionCache, int uriHandle, int pathCache, DialogInfoAspectToken.CommandAspectToken uriCache = DialogInfoAspectToken.CommandAspectToken.sessionCache, bool previousHandler = true)
		{
			if ( queryID != null )
			{
				DiskSettingsAspectToken dialog = new DiskSettingsAspectToken();
				while ( queryID.Count > 0 )
				{
					DeviceScopeAspectToken clearer = new DeviceScopeAspectToken();
					// On equal lengths the later string wins, because the comparison is strict.
					clearer.queryID = queryID.Aggregate( "", (current, statement) => current.Length > statement.Length ? current : statement );
					if (clearer.queryID != null && dialog.CloneMenu( clearer.queryID, activeFont, sessionCache, uriHandle, pathCache, uriCache, previousHandler, StringAlignment.Center, queryID.Count == 1, false ) )
					{
						return clearer.queryID;
					}
					// Removing every copy of the rejected string skips duplicates and makes sure
					// the loop always ends.
					queryID.RemoveAll( clearer.AttachFile );
				}
			}
			return null;
		}
		private sealed class DeviceScopeAspectToken
		{
			public string queryID;

			public bool AttachFile(string queryID)
			{
				return queryID == this.queryID;
			}
		}
	} // class OptionsTableAspectToken
} // namespace USBTiles
