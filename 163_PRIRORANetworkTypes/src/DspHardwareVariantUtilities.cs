using System.Reflection;
using System.ComponentModel;

namespace PRIRORA.NetworkTypes
{
	public static class DspHardwareVariantUtilities
	{
		/// <summary>
		/// Return the Text Description of an enum item 
		/// </summary>
		/// <returns>The description. Returns the Item's name if no description is present</returns>
		/// <param name="value">Value.</param>
		public static string GetDescription( this DspHardwareVariant value )
		{
			// Looks up the enum field by name; a value with no named member gives a null field and
			// a NullReferenceException on the next line.
			FieldInfo fi= typeof ( DspHardwareVariant ).GetField (value.ToString());

			var attributes = (DescriptionAttribute[]) fi.GetCustomAttributes (typeof ( DescriptionAttribute ),false );
			// Only the first DescriptionAttribute is used; with none, the member name is returned.
			if ( attributes != null && attributes.Length > 0 )
			{
				return attributes [ 0 ].Description;
			}
			else
			{
				return value.ToString ();
			}
		}
	}
}
