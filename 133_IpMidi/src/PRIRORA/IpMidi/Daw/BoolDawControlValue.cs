namespace PRIRORA.IpMidi.Daw
{
	//============================================
	/// <summary>
	/// Encapsulating a boolean <see cref="DawControlValue"/>, such as a button, touch or LED state.
	/// </summary>
	public class BoolDawControlValue : DawControlValue
	{
		private readonly bool		value;

		public BoolDawControlValue ( bool	value )
		{
			this.value = value;
		}

		public bool	Value
		{
			get { return this.value; }
		}

		public override string ToString ( )
		{
			return Value.ToString ();
		}
	}	// class BoolDawControlValue
}
