using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
	/// <summary>
	/// Value panel for the image designer
	/// </summary>
	[ExcludeFromCodeCoverage]
	public abstract class AssemblySitePaneSite : NodePaneSite, SelectionInfoPaneSite
	{
		#region Private Variables

		protected PrepareEventArgs uriAvailable;

		#endregion
		//===========================================================================
		#region Protected abstract methods

		protected abstract void UncheckActivity(PrepareEventArgs childHandler);
		protected abstract void ConnectStub(ValueDisplayStringGenerator childHandler, RealValueEventArgs sessionPosition);

		#endregion
		//===========================================================================
		//===========================================================================
		#region Constructor

		/// <summary>
		/// Construct instance
		/// </summary>
		/// <param name="childHandler">Control type</param>
		/// <param name="sessionPosition">Position</param>
		/// <param name="idInstance">Unique control id</param>
		/// <param name="userDataAvailable">Container position</param>
		/// <param name="containerInstance">Container control</param>
		protected AssemblySitePaneSite(string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, ImageTreePaneSite containerInstance)
            : base(childHandler, sessionPosition, idInstance, userDataAvailable, containerInstance)
	      {
         }

		#endregion
      //===========================================================================
		#region Prepare

		/// <summary>
		/// Prepare
		/// </summary>
		/// <param name="childHandler">Prepare event argument</param>
		public virtual void GeneratePlugin(PrepareEventArgs childHandler)
		{
			// Keeps a clone instead of the caller's object, and only replaces it when the prepare
			// data changes.
			if (null == uriAvailable || !uriAvailable.Equals(childHandler))
			{
				uriAvailable = (PrepareEventArgs)childHandler.Clone();
			}
			UncheckActivity(childHandler);
		}

		#endregion
      //===========================================================================
		#region Display

		/// <summary>
		/// Display
		/// </summary>
		/// <param name="childHandler">Display string generator</param>
		/// <param name="sessionPosition">Value event argument</param>
		/// <param name="idInstance">Whether the value is being adjusted</param>
		public virtual void TestDockingPane(ValueDisplayStringGenerator childHandler, RealValueEventArgs sessionPosition, bool idInstance)
		{
			ConnectStub(childHandler, sessionPosition);
		}

		#endregion
      //===========================================================================
		#region LayoutOutputStringAsTable method

		/// <summary>
		/// Try the supplied strings from longest to shortest and lay out the first one that fits
		/// in the given area. Strings that do not fit are removed from the list.
		/// </summary>
		/// <param name="childHandler">The list of candidate strings</param>
		/// <param name="sessionPosition">The horizontal offset</param>
		/// <param name="idInstance">The vertical offset</param>
		/// <param name="userDataAvailable">The width of the area</param>
		/// <param name="containerInstance">The height of the area</param>
		/// <param name="nameHandle">The style to apply to the text</param>
		/// <param name="firstVersion">Text layout flag passed to the layout</param>
		/// <returns>The string that fits, or null if none does.</returns>
		protected string ExitComponent(List<string> childHandler, int sessionPosition, int idInstance, int userDataAvailable, int containerInstance, PageDesignerPaneSite.MemoryConverterPaneSite nameHandle = PageDesignerPaneSite.MemoryConverterPaneSite.idInstance, bool firstVersion = true)
      {
			if(childHandler != null)
			{
				var matrix = new NetworkListPaneSite();
				while (childHandler.Count > 0)
				{
					// Picks the longest remaining string; on equal lengths the later one wins.
					var candidate = new StringMatcher {Value = childHandler.Aggregate("", (longest, next) => longest.Length > next.Length ? longest : next)};
					if (candidate.Value != null &&
						matrix.SortContext(candidate.Value, sessionPosition, idInstance, userDataAvailable, containerInstance, nameHandle, firstVersion, StringAlignment.Center,
											  childHandler.Count == 1, false, false))
					{
						return candidate.Value;
      }
					// Removes every copy of the string that did not fit, so the loop always ends;
					// the caller's list is changed.
					childHandler.RemoveAll(candidate.Matches);
				}
			}
			return null;
		}
      #endregion
	    #region StringMatcher
		private sealed class StringMatcher
	    {
		    public string Value;
		    public bool Matches(string text)
    {
			    return text == this.Value;
		    }
	    }
      #endregion
   }
}
