/*
 * Builds a DatabaseAttribute from the serializer and deviceHeader, with 1 as the third base
 * argument.
 */
#region Using Directives


using PRIRORA.UtilsLib;

#endregion // Using Directives


namespace AudioEngine
{
	public class TextFileType : DatabaseAttribute
	{
		public TextFileType( ComponentSerializer XmlNode, int deviceHeader )
			: base( XmlNode, deviceHeader, 1 )
		{ }
	}
}
