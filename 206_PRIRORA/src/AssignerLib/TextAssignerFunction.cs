using System;

using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
	/// <summary>This AssignerFunction derivative provides for a single text output value with a XXXdisabled/enabled input.</summary>
	/// <remarks>The Input function may be optionally set to call an action when text data is input.  Note that you may not
	/// connect the text value to an output in this case.</remarks>
	public class TextAssignerFunction : AssignerFunction
	{
		/// <summary>
		/// Null when built with the first constructor, in which case text input is accepted but
		/// discarded.
		/// </summary>
		private readonly Action<string> _NewTextAction;


		/// <summary>Initialise a new instance of this class.</summary>
		public TextAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
									ValueEventArgs initialValue)
			: base(name, regularity, regular, index,
				   DisplayAs.Text, initialValue,
				   InputValidity.XXXXXenabled, OutputValidity.XXXXXenabled, DisplayUnits.Absolute,
				   LedColourType.ColourRed, true)
		{
		}

		/// <summary>Initialise a new instance of this class.  The Input method of this class will call
		/// a specified action when text data is received.  Note that you may not connect the text value to an output
		/// in this case.</summary>
		public TextAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
									ValueEventArgs initialValue, Action<string> newTextAction)
			: this(name, regularity, regular, index, initialValue)
		{
			_NewTextAction = newTextAction;
		}

		/// <summary>Call this method to update all connected controls with a new text value, or call it
		/// with an empty string to clear the last displayed value.</summary>
		public void SendValue(string textValue)
		{
			SendToDisplays(new TextValueEventArgs(textValue));
		}

		/// <summary>Overriden Input handler to react to text values.</summary>
		protected internal override void Input(ValueEventArgs e)
		{
			// Input that is not text is ignored silently.
			TextValueEventArgs tvEventArgs = e as TextValueEventArgs;
			if (tvEventArgs != null)
			{
				// The text is passed to the action only; it is not echoed to the displays here.
				_NewTextAction?.Invoke(tvEventArgs.TxtValue);
			}
		}
	}
}
