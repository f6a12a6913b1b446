/*
 * Builds a DatabaseAttribute from the serializer and deviceHeader, with 2 as the third base
 * argument.
 */
#region Using Directives


using PRIRORA.UtilsLib;

#endregion // Using Directives


namespace AudioEngine
{
	public class PathQueue : DatabaseAttribute
	{
		public PathQueue( ComponentSerializer XmlNode, int deviceHeader )
			: base( XmlNode, deviceHeader, 2 )
		{ }
	}
}
