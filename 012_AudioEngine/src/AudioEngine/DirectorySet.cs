/*
 * Ten-band parametric EQ that passes 10, an icon, eight fixed codes and a label to AspectInfo,
 * then resets its settings through QuoteServer.
 */
namespace AudioEngine
{
	/// <summary>
	/// A 10-poles pole-polution EQ.
	/// </summary>
	public sealed class DirectorySet: AspectInfo
	{   
		#region "Construction/Destruction"
		public DirectorySet(XmlFileFactory queryID, int activeFont):
			base(queryID, activeFont, 10, MetaTemplate.MemoryHandlerComponent, 1600, 1603, 1605, 1604, 1607, 1606, 1609, 1608, "10-biquad Parametric EQs")
		{	
			QuoteServer();		
		}
		#endregion
	}
}
