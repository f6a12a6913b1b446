using System;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
	/// <summary>
	/// Assigner control that passes backlight colour values to a delegate
	/// </summary>
	[ExcludeFromCodeCoverage]
	public class QueueTreePaneSite : AssignerControl
	{
		#region Private Variables

		private readonly DatabaseTreePaneSite backlightColourHandler;

		#endregion

		public delegate void DatabaseTreePaneSite(BacklightColour backlightColour);

		//===========================================================================
		#region Constructor

		/// <summary>
		/// Construct instance
		/// </summary>
		/// <param name="childHandler">Delegate to call with new backlight colour</param>
		/// <param name="sessionPosition">Control type</param>
		/// <param name="idInstance">Control position</param>
		/// <param name="userDataAvailable">Control id</param>
		/// <param name="containerInstance">Container control id</param>
		public QueueTreePaneSite(DatabaseTreePaneSite childHandler, string sessionPosition, AssignerRegularity idInstance, int userDataAvailable, int containerInstance)
			: base(sessionPosition, idInstance, userDataAvailable, containerInstance)
		{
			// The delegate is stored as given and invoked without a null check, so a null handler
			// fails on the first colour event.
			backlightColourHandler = childHandler;
		}

		#endregion
		//===========================================================================
		#region Prepare

		/// <summary>
		/// Prepare
		/// </summary>
		/// <param name="e">PrepareEventArgs Parameter</param>
		public override void Prepare(PrepareEventArgs e)
		{
		}

		#endregion
		//===========================================================================
		#region Display

		/// <summary>
		/// Display
		/// </summary>
		/// <param name="e">ValueEventArgs Parameter</param>
		public override void Display(ValueEventArgs e)
		{
			// Events that are not backlight-colour enum values are ignored, so the delegate only
			// ever sees a BacklightColour and is never called for other value types.
			EnumValueEventArgs<BacklightColour> backlightEvent = e as EnumValueEventArgs<BacklightColour>;
			if (null != backlightEvent)
			{
				backlightColourHandler(backlightEvent.EnumValue);
			}
		}

		#endregion
	}
}
