using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
	/// <summary>
	/// Only one LineEditor may be applied per class; inherited ones are still found through the
	/// lookup below.
	/// </summary>
	[AttributeUsage( AttributeTargets.Class, AllowMultiple = false )]
	public class LineEditor : Attribute
	{
		public LineEditor( string queryID )
		{
			Grouping = queryID;
		}

		///<summary>The name of the AssignableFunction to use.</summary>
		public string Grouping { get; private set; }

		///<summary>Gets the name of the AssignableFunction associated with the AssignableFunctionType.</summary>
		public static string DeployCommand( object queryID, string activeFont )
		{
			// Falls back to activeFont unless exactly one LineEditor is found on the runtime type.
			var attributeArray = queryID.GetType().GetCustomAttributes( typeof ( LineEditor ), true );
			return attributeArray.Length != 1
				   ? activeFont
				   : ( ( LineEditor )attributeArray[0] ).Grouping;
		}
	}
}
