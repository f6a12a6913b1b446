using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
   /// <summary>
   /// Cue panel for the diamond panel
   /// </summary>
   [ExcludeFromCodeCoverage]
   internal class IconEventArgsPaneSite : NodePaneSite
   {
      #region inner class

	  private class CueLabel
      {
         private readonly string text;
         private readonly PageDesignerPaneSite.MemoryConverterPaneSite style;
         private readonly int offset;

         public CueLabel(string text, int offset = 0)
         {
            this.text = text;
            this.style = PageDesignerPaneSite.MemoryConverterPaneSite.idInstance;
            this.offset = offset;
         }

         public CueLabel(string text, PageDesignerPaneSite.MemoryConverterPaneSite style, int offset = 0)
         {
            this.text = text;
            this.style = style;
            this.offset = offset;
         }

         public string Text
         {
            get { return text; }
         }
         public PageDesignerPaneSite.MemoryConverterPaneSite Style
         {
            get { return style; }
         }
         public int Offset
         {
            get { return offset; }
         }
         public override string ToString()
         {
            return text;
         }
      }

		#endregion

		#region Constructor

      /// <summary>
      /// Standard constructor
      /// </summary>
      /// <param name="childHandler">Adjusted to set the Control Type</param>
      /// <param name="sessionPosition">Base control position of the DUG</param>
      /// <param name="idInstance">Base unique id of the DUG</param>
      /// <param name="userDataAvailable">Container control position of the DUG</param>
      /// <param name="containerInstance">Container DUG for the new object</param>
	  public IconEventArgsPaneSite(string childHandler, PRIRORA.NetworkTypes.AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, ImageTreePaneSite containerInstance)
         : base(childHandler, sessionPosition, idInstance, userDataAvailable, containerInstance)
      {
      }
      #endregion

		#region Methods

		#region APublic

		public override void Display(ValueEventArgs e)
		{
			var convertEventArgs = e as CueNavigatorValueEventArgs;
         if (null == convertEventArgs)
         {
            base.Display(e);
         }
         else
         {
				base.Display(BuildCueDisplay(convertEventArgs));
			}
      }
      #endregion
      #region APrivate
		/// <summary>
		/// Get the first unskipped cue before the supplied index (or skipped if cue unskipping is active)
		/// </summary>
		/// <param name="cues">Collection of cues</param>
		/// <param name="index">Index position in the collection</param>
		/// <returns>First cue found or null</returns>
		private static CueValueEventArgs FindPreviousCue(CueNavigatorValueEventArgs cues, int index)
		{
			// Walks backwards from just before index; skipped cues are passed over unless
			// SkipBypass is set.
			while (index > 0)
			{
				index--;
				if (!cues.CueList[index].Skip || cues.SkipBypass)
				{
					return cues.CueList[index];
				}
			}
			return null;
		}

      /// <summary>
      /// Get the first unskipped cue after the supplied index (or skipped if cue unskipping is active)
      /// </summary>
      /// <param name="cues">Collection of cues</param>
      /// <param name="index">Index position in the collection</param>
      /// <returns>First cue found or null</returns>
		private static CueValueEventArgs FindNextCue(CueNavigatorValueEventArgs cues, int index)
		{
			// Stops at the last element, so a selected last cue has no next cue.
			while (index < cues.CueList.Count - 1)
			{
				index++;
				if (!cues.CueList[index].Skip || cues.SkipBypass)
				{
					return cues.CueList[index];
				}
			}
			return null;
		}

		#endregion
      #region private
      
      private static void AddCueLabel(List<CueLabel> labels, int selectedCueId, int currentCueId, CueValueEventArgs cue, bool currentHasChanges)
		{
			// A selected cue that is not current is shown in dashes with offset 1.
			if (cue.UniqueId == selectedCueId && cue.UniqueId != currentCueId)
			{
				labels.Add(new CueLabel("-" + cue.CueNumber + " " + cue.SceneName + "-", 1));
			}
			else if (cue.UniqueId == currentCueId)
			{
				// The current cue shows a diamond between number and name when it has changes,
				// otherwise a space.
				var changed = currentHasChanges ? '♦' : ' ';
				labels.Add(new CueLabel(cue.CueNumber + changed + cue.SceneName, PageDesignerPaneSite.MemoryConverterPaneSite.userDataAvailable));

			}
			else
			{
				labels.Add(new CueLabel(cue.CueNumber + " " + cue.SceneName));
			}
			}

		private static MethodLayoutPaneSite BuildCueDisplay(CueNavigatorValueEventArgs cues)
		{
			var matrix = new NetworkListPaneSite();
			var listDataName = new List<CueLabel>();
			// Stays -1 when the selected id is not in the list, and only the Error label is shown.
			int index = -1;
			for (int iLoop = 0; iLoop < cues.CueList.Count; iLoop++)
			{
				if (cues.SelectedCueId == cues.CueList[iLoop].UniqueId)
				{
					index = iLoop;
               break;
				}
      }
			if (index >= 0)
         {
				var previousCondition = FindPreviousCue(cues, index);
				if (null != previousCondition)
					{
					AddCueLabel(listDataName, cues.SelectedCueId, cues.CurrentCueId, previousCondition, cues.CurrentHasChanges);
				}
				else
				{
					// A dash placeholder keeps the selected cue in the middle row when nothing
					// comes before it.
					listDataName.Add(new CueLabel("--------"));
				}

				AddCueLabel(listDataName, cues.SelectedCueId, cues.CurrentCueId, cues.CueList[index], cues.CurrentHasChanges);

				var nextCondition = FindNextCue(cues, index);
				if (null != nextCondition)
				{
					AddCueLabel(listDataName, cues.SelectedCueId, cues.CurrentCueId, nextCondition, cues.CurrentHasChanges);
				}
            else
            {
					listDataName.Add(new CueLabel("--------"));

            }
			}
			else
			{
				listDataName.Add(new CueLabel("Error"));
			}
			// Splits the 32-pixel height evenly between rows: three labels get 10 each and one
			// label gets 32.
			int titlePosition = 32 / listDataName.Count;
			int iposition = 0;
			foreach (var label in listDataName)
			{
				matrix.ChangeGroup(label.Text, label.Offset, 0, iposition, 48, titlePosition, label.Style, false);
				iposition += titlePosition;
			}
			return new MethodLayoutPaneSite(matrix);
		}
      
      #endregion
		#endregion
	}
}
