namespace PRIRORA.IpMidi.Daw
{
	//============================================
	/// <summary>
	/// Encapsulating an enumerated <see cref="DawControlValue"/>, such as a channel's automation mode.
	/// </summary>
	public class EnumDawControlValue<TEnum> : DawControlValue where TEnum : struct
	{
		private readonly TEnum		value;

		public EnumDawControlValue ( TEnum	value )
		{
			this.value = value;
		}

		public TEnum	Value
		{
			get { return this.value; }
		}

		public override string ToString ( )
		{
			return Value.ToString ();
		}
	}	// class EnumDawControlValue
}
