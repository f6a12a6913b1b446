namespace PRIRORA.IpMidi.Daw
{
	/// <summary>
	/// Message component place holder.
	/// </summary>
	public abstract class DawControlValue
	{
		//============================================
		/// <summary>
		/// Protected constructor.
		/// </summary>
		protected DawControlValue ()
		{
		}
	}	// class DawControlValue 


	//============================================
	/// <summary>
	/// Encapsulating an integer <see cref="DawControlValue"/>.
	/// </summary>
	public class IntDawControlValue : DawControlValue
	{
		private readonly int		value;

		/// <summary>
		/// Encapsulating an integer <see cref="DawControlValue"/>.
		/// </summary>
		public IntDawControlValue ( int	value )
		{
			this.value = value;
		}	// public IntDawControlValue ()

		//============================================
		/// <summary>
		/// The value that this message encapsulates.
		/// </summary>
		public int	Value
		{
			get { return this.value; }
		}	// 	public int Value

		public override string ToString ( )
		{
			// Hex formatting, for example 100 prints as 0x64.
			return string.Format ("0x{0:X}" ,Value);
		}	// public override string ToString()
	}	// class IntDawControlValue


	//============================================
	/// <summary>
	/// Encapsulating a double <see cref="DawControlValue"/>.
	/// </summary>
	public class DoubleDawControlValue : DawControlValue
	{
		private readonly double value;

		/// <summary>
		/// Encapsulating a double <see cref="DawControlValue"/>.
		/// </summary>
		public DoubleDawControlValue(double value)
		{
			this.value = value;
		}	// public DoubleDawControlValue ()

		//============================================
		/// <summary>
		/// The value that this message encapsulates.
		/// </summary>
		public double Value
		{
			get { return this.value; }
		}	// 	public double Value

		public override string ToString()
		{
			// Always four decimal places, for example 0.5 prints as 0.5000.
			return Value.ToString ("F4");
		}	// public override string ToString()
	}	// class DoubleDawControlValue


	//============================================
	/// <summary>
	/// Encapsulating an string <see cref="DawControlValue"/>.
	/// </summary>
	public class StringDawControlValue : DawControlValue
	{
		private readonly string		value;

		/// <summary>
		/// Encapsulating an string <see cref="DawControlValue"/>.
		/// </summary>
		public StringDawControlValue ( string	value )
		{
			this.value = value;
		}	// public StringDawControlValue ()

		//============================================
		/// <summary>
		/// The value that this message encapsulates.
		/// </summary>
		public string	Value
		{
			get { return this.value; }
		}	// public string Value

		public override string ToString()
		{
			return Value;
		}	// public override string ToString ()
	}	// class StringDawControlValue


	//============================================
	/// <summary>
	/// Encapsulating a switch <see cref="DawControlValue"/>.
	/// </summary>
	public class SwitchDawControlValue : DawControlValue
	{
		private readonly SwitchAction			value;

		//============================================
		/// <summary>
		/// Encapsulating a switch <see cref="DawControlValue"/>.
		/// </summary>
		public SwitchDawControlValue ( SwitchAction	value )
		{
			this.value = value;
		}	// public SwitchDawControlValue ()

		/// <summary>
		/// Shared instances; the value is read-only so they can be reused for every press or
		/// release.
		/// </summary>
		public static readonly SwitchDawControlValue Press		= new SwitchDawControlValue (SwitchAction.Press);
		public static readonly SwitchDawControlValue Release	= new SwitchDawControlValue (SwitchAction.Release);

		/// <summary>
		/// The two types of actions that a switch can take.
		/// </summary>
		public enum SwitchAction
		{
			/// <summary>
			/// The switch will be made active.
			/// </summary>
			Press,
			/// <summary>
			/// The switch will be made inactive.
			/// </summary>
			Release
		}	// SwitchAction
		//============================================

		//============================================
		/// <summary>
		/// The value that this message encapsulates.
		/// </summary>
		public SwitchAction				Value
		{
			get { return this.value; }
		}	// public SwitchAction Value 

		public override string ToString ()
		{
			return Value.ToString();
		}	// public override string ToString ()
	}	// class SwitchDawControlValue


	//============================================
	/// <summary>
	/// Encapsulating a led <see cref="DawControlValue"/>.
	/// </summary>
	public class LedDawControlValue : DawControlValue
	{
		private readonly LedState				value;

		//============================================
		/// <summary>
		/// Encapsulating a led <see cref="DawControlValue"/>.
		/// </summary>
		public LedDawControlValue ( LedState	value )
		{
			this.value = value;
		}	// public LedDawControlValue ()

		//============================================	
		public static readonly LedDawControlValue	LedOn			= new LedDawControlValue ( LedState.LedOn );
		/// <summary>
		/// Shared instances, immutable like the switch values.
		/// </summary>
		public static readonly LedDawControlValue	LedOff			= new LedDawControlValue ( LedState.LedOff);
		//============================================

		
		
		/// <summary>
		/// The two possible states of a led ("switch").
		/// </summary>
		public enum LedState
		{
			LedOff,
			LedOn
		}	// LedState
		//============================================

		//============================================
		/// <summary>
		/// The value that this message encapsulates.
		/// </summary>
		public LedState				Value
		{
			get { return this.value; }
		}	// public LedState Value

		public override string ToString ()
		{
			return Value.ToString();
		}	// public override string ToString ()
	}	// class LedDawControlValue
}	// namespace Prirora.IpMidi.Daw
