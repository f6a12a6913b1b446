/*
 * Turns a cue navigator value into a tile page of up to three text lines: the nearest usable cue
 * before the selected one, the selected cue, and the nearest usable cue after it. Any other value
 * goes to the base Display unchanged. ViewMenu finds the selected cue, ListPlugin and AddStub find
 * its neighbours, ExitAspect formats each line, and the lines are then stacked top to bottom.
 */
using System.Collections.Generic;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
	/// <summary>
	/// Sends messages to the USB device as configuration messages.
	/// </summary>
	/// <remarks>
	/// Encapsulates the sending of a string to the USB device in 
	/// a LED control (SPICheatyLED)
	/// </remarks>
	internal class BuilderTypeAspectToken : ToolboxHelperAspectToken
	{
		public BuilderTypeAspectToken( string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, PaneCollectionAspectToken pathCache)
			: base( queryID, activeFont, sessionCache, uriHandle, pathCache)
		{
		} // Constructor

		public override void Display( ValueEventArgs e )
		{
			CueNavigatorValueEventArgs sceneMenu = e as CueNavigatorValueEventArgs;
			if ( sceneMenu == null )
			{
				base.Display(e);
			}
			else
			{
				base.Display( ViewMenu( sceneMenu ) );
			}
		} // Display


		/// <summary>
		/// Scans backwards from the entry just before index activeFont and returns the first cue
		/// not marked Skip, or simply the previous cue when SkipBypass is set; returns null when
		/// activeFont is 0 or every earlier cue is skipped.
		/// </summary>
		private static CueValueEventArgs ListPlugin(CueNavigatorValueEventArgs queryID, int activeFont)
		{
			while ( activeFont > 0 )
			{
				activeFont--;

				if ( !queryID.CueList[activeFont].Skip || queryID.SkipBypass )
				{
					return queryID.CueList[activeFont];
				}
			}

			return null;
		}
		
		/// <summary>
		/// Same as ListPlugin but scanning forwards; returns null when activeFont is already the
		/// last index or every later cue is skipped.
		/// </summary>
		private static CueValueEventArgs AddStub(CueNavigatorValueEventArgs queryID, int activeFont)
		{
			while ( activeFont < queryID.CueList.Count - 1 )
			{
				activeFont++;

				if ( !queryID.CueList[activeFont].Skip || queryID.SkipBypass )
				{
					return queryID.CueList[activeFont];
				}
			}

			return null;
		}

		/// <summary>
		/// activeFont is the selected id, sessionCache the current id and pathCache whether the
		/// current cue has changes. A cue that is selected but not current is wrapped in dashes and
		/// carries 1 as its int; the current cue uses the uriHandle command with '♦' or a space
		/// between number and name.
		/// </summary>
		private static void ExitAspect(IList<StubStreamAspectToken> queryID, int activeFont, int sessionCache, CueValueEventArgs uriHandle, bool pathCache )
		{
			if ( uriHandle.UniqueId == activeFont && uriHandle.UniqueId != sessionCache )
			{
				queryID.Add(new StubStreamAspectToken("-"+uriHandle.CueNumber+" "+uriHandle.SceneName+"-", 1));
			}
			else if (uriHandle.UniqueId == sessionCache)
			{
				char currentIndicator = pathCache ? '♦' : ' ';
				queryID.Add( new StubStreamAspectToken(uriHandle.CueNumber+currentIndicator+uriHandle.SceneName, DialogInfoAspectToken.CommandAspectToken.uriHandle) );
			}
			else 
			{
				queryID.Add( new StubStreamAspectToken(uriHandle.CueNumber+" "+uriHandle.SceneName) );
			}
		}

		private static PageServiceAspectToken ViewMenu(CueNavigatorValueEventArgs queryID)
		{
			DiskSettingsAspectToken dialog = new DiskSettingsAspectToken();
			List<StubStreamAspectToken> mlddlist = new List<StubStreamAspectToken>();

			int selectedCueIndex = -1;

			// With duplicate ids the earliest match wins; no match leaves -1.
			for ( int i = 0; i < queryID.CueList.Count; i++)
			{
				if ( queryID.SelectedCueId == queryID.CueList[i].UniqueId )
				{
					selectedCueIndex = i;
					break;
				}
			}

			if ( selectedCueIndex >= 0 )
			{
				var prevCue = ListPlugin( queryID, selectedCueIndex );
				if ( prevCue != null )
				{
					ExitAspect( mlddlist, queryID.SelectedCueId, queryID.CurrentCueId, prevCue, queryID.CurrentHasChanges );
				}
				else
				{
					// The dashed placeholder keeps the selected cue on the middle line.
					mlddlist.Add( new StubStreamAspectToken( "--------" ) );
				}

				ExitAspect( mlddlist, queryID.SelectedCueId, queryID.CurrentCueId, queryID.CueList[selectedCueIndex], queryID.CurrentHasChanges );

				var nextCue = AddStub( queryID, selectedCueIndex );
				if ( nextCue != null )
				{
					ExitAspect( mlddlist, queryID.SelectedCueId, queryID.CurrentCueId, nextCue, queryID.CurrentHasChanges );
				}
				else
				{
					mlddlist.Add( new StubStreamAspectToken( "--------" ) );
				}
			}
			else
			{
				mlddlist.Add( new StubStreamAspectToken( "Error" ) );
			}
			// Three lines give 10 units each at offsets 0, 10 and 20; a lone Error line gets all
			// 32. The list always holds at least one entry here.
			int lineHeight = 32/mlddlist.Count;
			int lineCount = 0;

			foreach ( StubStreamAspectToken m in mlddlist )
			{
				dialog.SaveContext( m.PublishClient, m.SortPlugin, 0, lineCount, 48, lineHeight, m.BatchBuildTemplate );
				lineCount += lineHeight;
			}

			return new PageServiceAspectToken( dialog );
		}

		/// <summary>
		/// The constructor taking text and an int always uses CommandAspectToken.sessionCache.
		/// </summary>
		private class StubStreamAspectToken
		{
			private readonly string queryID;
			private readonly DialogInfoAspectToken.CommandAspectToken activeFont;
			private readonly int sessionCache;

			public StubStreamAspectToken( string queryID, int activeFont = 0)
			{
				this.queryID = queryID;
				this.activeFont = DialogInfoAspectToken.CommandAspectToken.sessionCache;
				this.sessionCache = activeFont;
			}

			public StubStreamAspectToken( string queryID, DialogInfoAspectToken.CommandAspectToken activeFont, int sessionCache = 0 )
			{
				this.queryID = queryID;
				this.activeFont = activeFont;
				this.sessionCache = sessionCache;
			}
			public string PublishClient{ get { return queryID; } }
			public DialogInfoAspectToken.CommandAspectToken BatchBuildTemplate{ get { return activeFont; } }
			public int SortPlugin{ get { return sessionCache; } }

			public override string ToString()
			{
				return queryID;
			}
		}


	} // class BuilderTypeAspectToken
} // namespace USBTiles
