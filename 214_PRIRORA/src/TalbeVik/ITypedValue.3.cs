using System;


namespace PRIRORA.TalbeVik {

	///<summary>Interface for a held value that can be retrieved as its exact type, and whose type and string representation can be read.</summary>
	internal interface ITypedValue {
		///<summary>Returns the held value as the specified type.</summary>
		TValue GetValue <TValue>();
		///<summary>Returns the type of the held value.</summary>
		Type GetValueType();
		///<summary>Returns a string representation of the held value.</summary>
		string GetValueString();
	}
}
