namespace AudioEngine
{
	/// <summary>
	/// A 6-pole poor man's pole-polution EQ.
	/// </summary>
	public sealed class LineList: AspectInfo
	{
		#region "Construction/Destruction"		
		/// <summary>
		/// Same layout as the ten-filter EQ, with six filters and its own address range starting at
		/// 6200.
		/// </summary>
		public LineList(XmlFileFactory queryID, int activeFont):
			base(queryID, activeFont, 6, MetaTemplate.ToolbarMemoryHandlerComponent, 6200, 6203, 6205, 6204, 6207, 6206, 6209, 6208, "6-biquad Parametric EQs")
		{	
			QuoteServer();		
		}
		#endregion
	}
}
