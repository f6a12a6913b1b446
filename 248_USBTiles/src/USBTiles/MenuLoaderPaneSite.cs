using System;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
	/// <summary>
	/// Assigner control that passes the backlight brightness to a delegate
	/// </summary>
    [ExcludeFromCodeCoverage]
	public class MenuLoaderPaneSite : AssignerControl
	{
		#region Private variables

		private readonly ViewAttributePaneSite brightnessHandler;
		public delegate void ViewAttributePaneSite(double brightness);

		#endregion

		//===========================================================================
		#region Constructors

		/// <summary>
		/// Create instance of backlight brightness user control
		/// </summary>
		/// <param name="childHandler">Delegate to call with new brightness</param>
		/// <param name="sessionPosition">Control type</param>
		/// <param name="idInstance">Control position</param>
		/// <param name="userDataAvailable">Control id</param>
		/// <param name="containerInstance">Container control id</param>
		public MenuLoaderPaneSite(ViewAttributePaneSite childHandler, string sessionPosition, AssignerRegularity idInstance, int userDataAvailable, int containerInstance)
			: base(sessionPosition, idInstance, userDataAvailable, containerInstance)
		{
			// Invoked directly from Display with no null check, so the caller must supply a
			// handler.
			brightnessHandler = childHandler;
		}

		#endregion
		//===========================================================================
		#region Prepare

		/// <summary>
		/// Prepare for brightness display
		/// </summary>
		/// <param name="e">Parameter of type PrepareEventArgs</param>
		public override void Prepare(PrepareEventArgs e)
		{
		}

		#endregion
		//===========================================================================
		#region Display

		/// <summary>
		/// Display brightness
		/// </summary>
		/// <param name="e">Parameter of type ValueEventArgs</param>
		public override void Display(ValueEventArgs e)
		{
			// Only real-valued events reach the handler; any other ValueEventArgs is dropped
			// without trace.
			if (null != (e as RealValueEventArgs))
			{
				brightnessHandler((e as RealValueEventArgs).RealValue);
			}
		}

		#endregion
	}
}
