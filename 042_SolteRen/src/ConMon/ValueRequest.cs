/*
 * Generic callback request holding one value of any type, set only by the constructor and shown in
 * brackets after the base text by ToString.
 */
using SolteRen.Dex;
using SolteRen.Dex.Protocol;

namespace SolteRen.ConMon
{
	/// <summary>
	/// 
	/// Value request base class.
	/// 
	/// </summary>
	
	public class ValueRequest<TValue> : RequestWithCallback<ValueRequest<TValue>>
	{
		public TValue Value 
		{ 
			get { return m_value; }
		}

		public ValueRequest(TValue value)
		{
			m_value = value;
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			
			TValue value = m_value;
			
			// A null value appends nothing, giving empty brackets.
			sb.Append(base.ToString())
				.Append("[").Append(value).Append("]");
			
			return sb.ToString();
		}
		
		private TValue m_value;
	}
}
