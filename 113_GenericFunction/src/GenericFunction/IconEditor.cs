using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
	/// <summary>
	/// Unlike LineEditor, Storage has a public setter, so the name can be changed after
	/// construction.
	/// </summary>
	[AttributeUsage( AttributeTargets.Class, AllowMultiple = false )]
	public class IconEditor : Attribute
	{
		public IconEditor( string queryID )
		{
			Storage = queryID;
		}

		///<summary>The name of the AssignableFunction to use.</summary>
		public string Storage { get; set; }

		///<summary>Gets the name of the AssignableFunction associated with the AssignableFunctionType.</summary>
		public static string DeployCommand( object queryID, string activeFont )
		{
			// Falls back to activeFont unless exactly one IconEditor is found on the runtime type.
			var attributeArray = queryID.GetType().GetCustomAttributes( typeof ( IconEditor ), true );
			return attributeArray.Length != 1
				   ? activeFont
				   : ( ( IconEditor )attributeArray[0] ).Storage;
		}
	}
}
