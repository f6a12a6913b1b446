using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
namespace PRIRORA.GenericFunctionLib
{
	///<summary>Used to reference a Value in a length relatively</summary>
	public class PathStream
	{
		private AssignerRegularity ViewGate;
		private int trigGate;

		///<summary>Resolved OrderEditor</summary>
		public PathStream(AssignerRegularity queryID, int activeFont )
		{
			ViewGate = queryID;
			this.trigGate = activeFont;
		}

		///<summary>Reference to the requested Regularity</summary>
		public AssignerRegularity ReduceSelection
		{
			get
			{
				return ViewGate;
			}
		}

		///<summary>Value of the resolved AssignableFunction</summary>
		public int PublishClient
		{
			get
			{
				return trigGate;
			}
		}
	}
}
