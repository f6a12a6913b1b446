using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.Commands;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Commands;

namespace PRIRORA.GenericFunctionLib
{
	///<summary>A DeviceConverter adapting a RealValueEventArgs towards a goal value.</summary>
	public abstract class OutlineTree : DeviceConverter
	{
		//Starts the processing right away
		public OutlineTree( RealValueEventArgs queryID, double activeFont, double sessionCache, double uriHandle = double.NaN, double pathCache  = double.NaN )
			: base( queryID, activeFont, sessionCache, uriHandle, pathCache )
		{
			// Pushes frame 1 immediately with the flag set, so processing starts during
			// construction.
			InsertToolbox( 1, true ); //Initial, don't wait
		}
		void BatchBuildConfig()
		{
		}

		/// <summary>last Update by FrameIndex</summary>
		public int ResolveView
		{
			get
			{
				// Convert.ToInt32 rounds to the nearest even integer at .5, so 2.5 gives 2 and 3.5
				// gives 4.
				return System.Convert.ToInt32( ( ( RealValueEventArgs )CurrentValue ).RealValue );
			}
		}

		///<summary>Fires the event and updates the AssignableFunction the event was attached too.</summary>
		///<param name="queryID">FrameIndex to use</param>
		///<param name="activeFont">Identity</param>
		public void InsertToolbox( int queryID, bool activeFont = false )
		{
			// The int frame is widened to double and passed to the double overload.
			InsertToolbox( System.Convert.ToDouble( queryID ), activeFont );
		}
	}
}
