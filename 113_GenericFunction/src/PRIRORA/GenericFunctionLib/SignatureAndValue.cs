using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib{
	///<summary>A tuple class of a signature/value pair for migrating signature values.</summary>
	public class SignatureAndValue{
		///<summary>Ctor.</summary>
		public SignatureAndValue(string sig,ValueEventArgs val){
			// Neither argument is checked, so a null signature or value is stored as given.
			m_signature=sig;
			m_value=val;
		}
		///<summary>The signature.</summary>
		private readonly string m_signature;

		///<summary>The signature.</summary>
		public string Signature {get{return(m_signature);}}

		///<summary>The value.</summary>
		private readonly ValueEventArgs m_value;
		
		///<summary>The value.</summary>
		public ValueEventArgs Value {get{return(m_value);}}
	}
}
